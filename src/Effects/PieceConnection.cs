/*
 * Joins two wagons when updated. Both wagons first lose their parents with their transforms kept,
 * and then the authoritative peer places the second wagon directly after the first in the first
 * wagon's train. Initialize builds one sender per wagon field, and Serialize writes both senders
 * and Slot.
 */
namespace Effects {

    internal class PieceConnection : global::Scripting.Context, global::Layout.IScalable, global::Scripting.IUpdatable {

        global::Gameplay.WagonBase first;

        global::Gameplay.WagonBase second;

        protected global::Profiles.Sender FirstBinding;

        protected global::Profiles.Sender SecondBinding;

        public override void Serialize(ref global::Callbacks.LqBuffer buffer) {
            buffer.PushAll(this.FirstBinding, this.SecondBinding, (global::Profiles.Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            this.FirstBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Effects.PieceConnection)context).first, (context, value) => ((global::Effects.PieceConnection)context).first = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
            this.SecondBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Effects.PieceConnection)context).second, (context, value) => ((global::Effects.PieceConnection)context).second = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
        }

        public PieceConnection(global::Gameplay.WagonBase first, global::Gameplay.WagonBase second)
            : base(global::Scripting.Switch.On) {
            this.first = first;
            this.second = second;
        }

        public int Scale() {
            return 0;
        }

        public void Resize(global::Statistics.UpdateContext context) {
            // Runs on every peer, but only when both wagons are known; each wagon is detached from
            // its parent while keeping its transform.
            if (this.first != null && this.second != null) {
                this.first.ClearParentKeepingTransform();
                this.second.ClearParentKeepingTransform();
            }
            if (this.IsLocalAuthority) {
                if (this.first != null && this.second != null && this.first.GetTrain() != null)
                    this.first.GetTrain().InsertWagon(this.first.GetTrain().GetWagonList().IndexOf(this.first) + 1, this.second);
                // Other peers never call SetAwake(false) in this method.
                this.SetAwake(false);
            }
        }

    }

}
