/*
 * Shows a user's name as an image element. The constructor tries once to get a name from
 * SteamFriends.B. If the result is null, empty or "[unknown]", it stores MonoFont from the screen
 * manager and leaves text empty. Otherwise ApplyName stores the name and passes it to LoadTexture.
 */
using Records.Interop;
using Protocols;
using Callbacks;
using Interop2;
using c;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Components
{
    public class PlayerNameLabel : ImageElement
    {
        SpriteFont font;
        ViewHandle user;
        string text = "";
        public PlayerNameLabel(ViewHandle user) : base(0.0255f)
        {
            this.user = user;
            Padding = new Vector4(0.02f, 0.005f, 0f, 0f);
            string name = SteamFriends.B(user);
            if (name == null || name == "" || name == "[unknown]")
            {
                font = GameContext.GetCurrent().GetScreenManager().MonoFont();
                return;
            }
            this.ApplyName(name);
        }
        public override bool Update(GameTime gameTime, Controller controller)
        {
            // An empty text means no name has been accepted yet. Lookups repeat on every Update
            // until ApplyName runs, and each one waits for SteamFriends.a(user, true) to return
            // false.
            if (text.Length == 0 && !SteamFriends.a(user, true))
            {
                string name = SteamFriends.B(user);
                if (name != null && name != "" && name != "[unknown]")
                {
                    this.ApplyName(name);
                }
            }
            return base.Update(gameTime, controller);
        }
        private void ApplyName(string name)
        {
            text = name;
            base.LoadTexture(name);
        }
    }
}
