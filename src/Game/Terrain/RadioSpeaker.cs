/*
 * Speaker whose two flags follow the current map, exposed as IsMovable and IsSolid. Prepare marks
 * it idle and silent when the map has no content, and active otherwise. Serialize pushes only the
 * base senders, so the flags are rebuilt by Prepare.
 */
using Callbacks;
using Components;
using Entities;
using Interop2;
using Profiles;
using Rendering;
using Screens;
using Scripting;
using Statistics;

namespace Game.Terrain
{
    public class RadioSpeaker : SceneObject, IRenderContext
    {
        private bool playing;

        public override void Serialize(ref LqBuffer q)
        {
            q.PushAll(updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsMovable
        { get {
            // True from construction until Prepare sees a map with content.
            return idle;
        } }

        [System.Runtime.CompilerServices.SpecialName]
        public override bool IsSolid
        { get {
            return this.playing;
        } }

        private bool idle = true;

        public RadioSpeaker() : base(false, Priority.Medium, Switch.On)
        {
            renderState = GetPrimaryService().LoadModel("Radio_1_Big");
        }

        public override void Remove(FrameContext q)
        {
            // A speaker that is neither solid nor inside the zoom area skips the base Remove.
            if (!IsSolid && !IsInZoomArea)
            {
                return;
            }
            base.Remove(q);
        }

        public void Prepare(UpdateContext q)
        {
            // The state only changes while the renderer's IsEnabled() is true. Otherwise the previous
            // flags are kept.
            if (global::Protocols.GameContext.GetCurrent().GetRenderer().IsEnabled())
            {
                TrackMap map = q.Input;
                // Three cases count as no content: no map, a map with zero parts, or an EmptyTile
                // at cell (0, 0).
                if (map == null || map.GetMapParts().GetCount() == 0 || map.GetTileAtCell(0, 0) is EmptyTile)
                {
                    this.idle = true;
                    this.playing = false;
                    return;
                }
                // idle and playing are always set as opposites.
                this.idle = false;
                this.playing = true;
            }
        }
    }
}
