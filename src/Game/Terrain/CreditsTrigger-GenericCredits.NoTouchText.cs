/*
 * Shows a credits section's title as a banner while the player's offset X position lies inside a
 * two-unit window that starts at the object's world X. The section index is tracked through state
 * created in Initialize, whose setter routes into SetSectionIndex; that method looks the title up
 * in CreditsCatalog.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Game.Terrain
{
    class CreditsTrigger : Components.SceneObject
    {
        public const float TriggerOffset = 7.0f;
        const float ElevationZ = 1.5f;

        string title;
        Interop2.FadeTransition banner;
        float triggerWidth;
        Profiles.Sender indexState;
        /// <summary>
        /// Starting at -1 makes the constructor's first SetSectionIndex call count as a change,
        /// including for section 0.
        /// </summary>
        int sectionIndex = -1;

        int GetSectionIndex() { return sectionIndex; }

        void SetSectionIndex(int index)
        {
            if (sectionIndex != index)
            {
                sectionIndex = index;
                indexState.Remove(this);
                var section = global::Statistics.CreditsCatalog.GetSection(sectionIndex);
                // An out-of-range index leaves title null and triggerWidth 0, so no banner is ever
                // shown.
                if (section != null)
                {
                    title = section.Title;
                    triggerWidth = 2.0f;
                }
            }
        }

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(indexState, xNotifier, this.yNotifier, zNotifier, this.worldNotifier, this.parentNotifier, Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            indexState = Callbacks.LqFactory.Create<int>(animationClock, context => (context as CreditsTrigger).GetSectionIndex(), (context, value) => (context as CreditsTrigger).SetSectionIndex(value));
        }
        public CreditsTrigger(int section) : base(false, Callbacks.Priority.Medium, Scripting.Switch.On)
        {
            this.SetSectionIndex(section);
        }

        public override void Add(Interop2.FrameContext frame)
        {
            // Z is pinned to 1.5 every frame; the matrix is invalidated only when the value
            // actually changes.
            if (this.position.Z != ElevationZ)
            {
                this.position.Z = ElevationZ;
                this.InvalidateMatrix();
            }
            var origin = WorldPosition;
            // Takes the head of the first track, else the first unit, else 0, and then adds 7.
            var playerX = frame.Input.Tracks.Count > 0 ? frame.Input.Tracks[0].GetHeadPosition().X : (frame.Input.GetUnits().Count > 0 ? frame.Input.GetUnits()[0].WorldPosition.X : 0);
            playerX += 7.0f;
            // For example, player X 14 becomes 21 after the offset, which falls inside a window
            // from origin X 20 to 22.
            if (playerX >= origin.X && playerX <= origin.X + triggerWidth)
            {
                // The banner is created once per stay in range, and only when the section has a
                // title.
                if (banner == null && !string.IsNullOrEmpty(title))
                {
                    banner = global::Support.LabelFactory.CreateLabel(title, 3f);

                    this.Attach(banner);
                }
            }
            else if (banner != null)
            {
                // Closing and nulling the banner lets a new one appear the next time the player
                // enters the range.
                banner.RequestClose();
                banner = null;
            }
        }

        public override BoundingBox GetBounds()
        {
            var origin = WorldPosition;
            return new BoundingBox(origin, new Vector3(origin.X - 10, origin.Y, origin.Z + 5));
        }

        /// <summary>
        /// Nothing is drawn for a section title.
        /// </summary>
        public override void Remove(Interop2.FrameContext frame)
        {
        }
    }
}
