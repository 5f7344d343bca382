using Protocols;
using Records.Interop;
using c;

namespace Presentation
{
    /// <summary>
    /// A store-platform user as an IItemSource: its id and its current name.
    /// </summary>
    public class MS : IItemSource
    {
        private readonly ViewHandle user;

        public MS(ViewHandle user)
        {
            this.user = user;
        }

        public ulong GetId()
        {
            return user.Value;
        }

        public string GetName()
        {
            return SteamFriends.B(user);
        }
    }
}
