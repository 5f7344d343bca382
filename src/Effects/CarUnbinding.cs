/*
 * Takes one wagon off its train when updated. Its field, sender setup and serialization follow the
 * same pattern as CarBinding, with one wagon field carried by one sender.
 */
namespace Effects {

    internal class CarUnbinding : global::Scripting.Context, global::Layout.IScalable, global::Scripting.IUpdatable {

        global::Gameplay.WagonBase piece;

        global::Profiles.Sender pieceBinding;

        public override void Serialize(ref global::Callbacks.LqBuffer buffer) {
            buffer.PushAll(this.pieceBinding, (global::Profiles.Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            this.pieceBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Effects.CarUnbinding)context).piece, (context, value) => ((global::Effects.CarUnbinding)context).piece = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
        }

        public CarUnbinding(global::Gameplay.WagonBase piece)
            : base(global::Scripting.Switch.On) {
            this.piece = piece;
        }

        public int Scale() {
            return 0;
        }

        public void Resize(global::Statistics.UpdateContext context) {
            // Only the peer with local authority changes the train, and only when the wagon and
            // its train both exist; other peers skip the removal.
            if (this.IsLocalAuthority && this.piece != null && this.piece.GetTrain() != null)
                this.piece.GetTrain().RemoveWagon(this.piece);
            // Reached on every peer, whether or not anything was removed.
            this.SetAwake(false);
        }

    }

}
