/*
 * Cools one wagon when updated by setting its heat to zero, then calls SetAwake(false) whether or
 * not a wagon was present. The wagon sits in a field that the sender built in Initialize reads and
 * writes, and Serialize writes that sender and Slot into the buffer.
 */
namespace Effects {

    internal class CarBinding : global::Scripting.Context, global::Layout.IScalable, global::Scripting.IUpdatable {

        global::Gameplay.WagonBase piece;

        global::Profiles.Sender pieceBinding;

        public override void Serialize(ref global::Callbacks.LqBuffer buffer) {
            buffer.PushAll(this.pieceBinding, (global::Profiles.Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            // The sender reaches the field by casting the context it is handed to this class, and
            // it resolves references through FindById.
            this.pieceBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Effects.CarBinding)context).piece, (context, value) => ((global::Effects.CarBinding)context).piece = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
        }

        public CarBinding(global::Gameplay.WagonBase piece)
            : base(global::Scripting.Switch.On) {
            this.piece = piece;
        }

        public int Scale() {
            return 0;
        }

        public void Resize(global::Statistics.UpdateContext context) {
            if (this.piece != null)
                this.piece.SetHeat(0f);
            this.SetAwake(false);
        }

    }

}
