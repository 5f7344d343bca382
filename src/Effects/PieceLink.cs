/*
 * Hands a wagon to a worker by making the worker the wagon's parent. Initialize builds one sender
 * for the wagon and one for the worker, and Serialize writes both senders and Slot.
 */
namespace Effects {

    internal class PieceLink : global::Scripting.Context, global::Layout.IScalable, global::Scripting.IUpdatable {

        global::Gameplay.WagonBase piece;

        global::Gameplay.Worker worker;

        protected global::Profiles.Sender PieceBinding;

        protected global::Profiles.Sender SocketBinding;

        public override void Serialize(ref global::Callbacks.LqBuffer buffer) {
            buffer.PushAll(this.PieceBinding, this.SocketBinding, (global::Profiles.Sender)Slot);
        }

        public override void Initialize() {
            base.Initialize();
            this.PieceBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.WagonBase>(global::Callbacks.Priority.Medium, context => ((global::Effects.PieceLink)context).piece, (context, value) => ((global::Effects.PieceLink)context).piece = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
            this.SocketBinding = global::Statistics.NetSerializers.CreateSender<global::Gameplay.Worker>(global::Callbacks.Priority.Medium, context => ((global::Effects.PieceLink)context).worker, (context, value) => ((global::Effects.PieceLink)context).worker = value, new global::System.Func<int, global::Scripting.Context>(this.FindById));
        }

        public PieceLink(global::Gameplay.WagonBase piece, global::Gameplay.Worker worker)
            : base(global::Scripting.Switch.On) {
            this.piece = piece;
            this.worker = worker;
        }

        public int Scale() {
            return 0;
        }

        public void Resize(global::Statistics.UpdateContext context) {
            // Every peer sets the parent whenever both references are present; if either is null,
            // the parent is left as it was.
            if (this.piece != null && this.worker != null)
                this.piece.Parent = this.worker;
            // Only the authoritative peer calls SetAwake(false), and it does so even when the
            // parent could not be set.
            if (this.IsLocalAuthority)
                this.SetAwake(false);
        }

    }

}
