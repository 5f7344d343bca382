/*
 * Places one credit entry in the world, picked by a GridPoint2 key whose X is the section index
 * and Y the entry index in CreditsCatalog. The catalog supplies the entry's role, name, model and
 * featured flag. Initialize creates tracked state whose getter reads the key through GetEntryKey
 * and whose setter writes it through SetEntryKey. Each frame, Add compares the player's X position
 * with a window derived from the key and opens or closes a label banner, while Remove draws the
 * entry's model.
 */
using System.Collections.Generic;
using Contracts;
using Scripting;
using Interop2;
using Components;
using Microsoft.Xna.Framework;
using global::Support;

namespace Game.Terrain
{
    class CreditEntryTrigger : SceneObject
    {
        string role;
        string entryName;
        bool sectionScrolls;
        FadeTransition banner;
        protected Profiles.Sender TrackedState;
        bool isFeatured;

        float triggerWidth = 1;

        Discord.GridPoint2 entryKey = Discord.GridPoint2.InvalidTile;
        Discord.GridPoint2 GetEntryKey() { return entryKey; }

        /// <summary>
        /// Work happens only when the key changes, so passing the same key again keeps the loaded
        /// model and its random rotation. A key with no catalog entry leaves the previous role,
        /// name and model in place.
        /// </summary>
        void SetEntryKey(Discord.GridPoint2 key)
        {
            if (!entryKey.Equals(key))
            {
                entryKey = key;
                TrackedState.Remove(this);
                var entry = global::Statistics.CreditsCatalog.GetEntry(entryKey.X, entryKey.Y);
                if (entry != null)
                {
                    var section = global::Statistics.CreditsCatalog.GetSection(entryKey.X);
                    if (section != null)
                    {
                        sectionScrolls = section.IsScrolling;
                        // For a scrolling section the window spans the whole section: with 5
                        // entries, triggerWidth becomes 5 instead of the default 1.
                        if (sectionScrolls)
                            triggerWidth = section.Entries.Count;
                    }

                    role = entry.Role;
                    entryName = entry.Name;
                    renderState = GetPrimaryService().LoadModel(entry.AssetName);
                    isFeatured = entry.IsFeatured;
                    // Every model except the crate model gets a random Z rotation.
                    if(renderState.Name != "Crate_1")
                        rotation.Z = GetPrimaryService().NextAngle();
                }
            }
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(TrackedState, updateQueue, xNotifier, this.yNotifier, zNotifier, this.worldNotifier, this.parentNotifier, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Both lambdas cast the context back to this class, so the tracked key is read through
            // GetEntryKey and applied through SetEntryKey.
            TrackedState = Callbacks.LqFactory.Create<Discord.GridPoint2>(animationClock, context => (context as CreditEntryTrigger).GetEntryKey(), (context, value) => (context as CreditEntryTrigger).SetEntryKey(value));
        }

        public CreditEntryTrigger(Discord.GridPoint2 key) : base(false, Callbacks.Priority.Medium, Scripting.Switch.On)
        {
            this.SetEntryKey(key);
        }

        bool IsPlayerInRange(FrameContext frame)
        {
            var origin = WorldPosition;
            // Uses the head of the first track if there is one, else the first unit, else 0; the 7
            // added next shifts that point before the comparison.
            var playerX = frame.Input.Tracks.Count > 0 ? frame.Input.Tracks[0].GetHeadPosition().X : (frame.Input.GetUnits().Count > 0 ? frame.Input.GetUnits()[0].WorldPosition.X : 0);
            playerX += 7.0f;
            // Scrolling entries shift the window left by the entry index Y. For example, origin X
            // 20, Y 3 and width 5 accept offset player positions from 17 to 22.
            if (sectionScrolls)
                return playerX >= origin.X - GetEntryKey().Y && playerX <= origin.X - GetEntryKey().Y + triggerWidth;
            return playerX >= origin.X && playerX <= origin.X + triggerWidth;

        }

        public override BoundingBox GetBounds()
        {
            if(RenderState != null)
                return base.GetBounds();
            return new BoundingBox();
        }

        public override void Add(FrameContext frame)
        {
            // Parent is stopped only on the first frame; the flag keeps later frames from stopping
            // it again.
            if (!parentStopped)
            {
                parentStopped = true;
                Parent?.Stop();
            }
            if (IsPlayerInRange(frame))
            {
                // A banner is built at most once per stay in range, and never for an empty name.
                if (banner == null && !string.IsNullOrEmpty(entryName))
                {
                    // With a role, two labels are shown, and the flag passed is set for featured
                    // entries or when the current language uses an Asian script. Without a role,
                    // the name alone is wrapped with an empty animation list.
                    if (!string.IsNullOrEmpty(role))
                        banner = LabelFactory.CreateTwoLabels(role, entryName, isFeatured || global::Protocols.LanguageExtensions.IsAsianScript(global::Protocols.Strings.GetCurrentLanguage()), 1.8f, 3f);
                    else
                        banner = LabelFactory.WrapMessage(new Discord.ShapeTimeline(entryName, new List<SpriteAnimation>()), isFeatured);
                    this.Attach(banner);
                }
            }
            else if (banner != null)
            {
                // Leaving the range closes the banner and drops the reference, so re-entering the
                // range builds a new one.
                banner.RequestClose();
                banner = null;
            }
        }

        public static float BaseOffset;

        bool parentStopped = false;

        public override void Remove(FrameContext frame)
        {
            // Draws the loaded model at this object's transform, if a model was loaded.
            if (renderState != null) renderState.Draw(this.TransformMatrix, frame.Input2, Permissions.Option8);
        }
    }
}
