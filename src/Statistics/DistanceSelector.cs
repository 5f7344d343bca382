/*
 * A selector of distances in 35 m steps, built from the first train and rebuilt whenever the unit
 * count changes or the list is empty. The chosen index is kept in a static field, so a list filled
 * from empty restores the last choice made in any instance.
 */
using Microsoft.Xna.Framework;

namespace Statistics
{
    public class DistanceSelector : Gameplay.SelectorControl<int>
    {
        /// <summary>
        /// Static, so it is shared by every DistanceSelector and outlives each one.
        /// </summary>
        private static int lastSelectedIndex;

        public override void Serialize(ref Callbacks.LqBuffer buffer)
        {
            buffer.PushAll(selectionBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, base.Slot);
        }

        private int playerCount;

        public DistanceSelector() : base(Protocols.Strings.Instance.Distance, Scripting.Switch.On, true)
        {
            base.GetTextBox().SetKind(Contracts.Kind.Option0, false);
            SetVisibility(Contracts.Kind.Option0);
            // -1 can never equal a real unit count, so the first Apply always rebuilds.
            playerCount = -1;
        }

        public bool ApplyAnimations()
        {
            // Usable only with items present and a positive zoom level; Station.Apply uses the
            // same test.
            return (items.Count > 0 && Protocols.GameContext.GetCurrent().GetViewManager().ZoomLevel > 0f);
        }

        public override void Apply(UpdateContext context)
        {
            if (this.ApplyAnimations())
            {
                base.Apply(context);
            }
            // The list is rebuilt whenever the player count changes, including the first update,
            // and while it is still empty, so trains loaded later fill it.
            if (context.Input.GetUnits().Count != this.playerCount || items.Count == 0)
            {
                this.playerCount = context.Input.GetUnits().Count;
                this.RebuildItems(context);
            }
        }

        public override void Draw(Interop2.FrameContext frame)
        {
            base.Draw(frame);
        }

        private void RebuildItems(UpdateContext context)
        {
            bool wasEmpty = items.Count == 0;
            items.Clear();
            // With no trains, the list stays empty and is retried on the next Apply.
            if (context.Input.Tracks.Count != 0)
            {
                Effects.Train train = context.Input.Tracks[0];
                int step = 35;
                // With AllowTelemetry there are 58 entries from 0 to 1995 m; without it there are
                // 33 entries from 0 to 1120 m.
                for (int i = 0; i <= (Protocols.GameContext.AllowTelemetry ? 57 : 32); i++)
                {
                    int distance = step * i;
                    Effects.Train.ComputeAcceleration(train.GetTrainClass(), distance, this.playerCount, true, true);
                    items.Add(new Callbacks.ItemSlot<int>(distance, $"{distance}m"));
                }
                // The stored index is restored only when the list was empty before this rebuild.
                if (wasEmpty)
                {
                    this.SelectIndex(lastSelectedIndex);
                }
            }
        }

        protected override void Attach(int index)
        {
            base.Attach(index);
            // Each attach saves the current index for the next list built from empty.
            lastSelectedIndex = SelectedIndex();
        }
    }
}
