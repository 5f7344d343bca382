/*
 * Links a creature to a milk wagon through a small replicated object. The constructor sets the
 * wagon and the creature. Initialize creates the two high-priority senders that replicate them. On
 * the peer with local authority, Resize passes the creature to MilkWagon.TryLink with immediate
 * acceptance.
 */
using Callbacks;
using Gameplay;
using Layout;
using Profiles;
using Scripting;
using Statistics;
using Wagons;

namespace Components
{
	public class WagonLink : Context, IScalable, IUpdatable
	{
		private Sender wagonSync;
		private Sender passengerSync;
		private MilkWagon wagon;
		private Creature passenger;

		public override void Serialize(ref LqBuffer state)
		{
			state.PushAll(wagonSync, passengerSync, (Sender) Slot);
		}

		public int Scale()
		{
			return 0;
		}

		public override void Initialize()
		{
			base.Initialize();
			// Initialize must run before Serialize, because Serialize pushes these two senders.
			wagonSync = NetSerializers.CreateSender<MilkWagon>(Priority.High, link => (link as WagonLink).wagon,
				(link, value) => (link as WagonLink).wagon = value, FindById);
			passengerSync = NetSerializers.CreateSender<Creature>(Priority.High, link => (link as WagonLink).passenger,
				(link, value) => (link as WagonLink).passenger = value, FindById);
		}

		public WagonLink(MilkWagon wagon, Creature passenger)
			: base(Switch.On)
		{
			this.wagon = wagon;
			this.passenger = passenger;
		}

		public void Resize(UpdateContext state)
		{
			// Nothing happens until both references resolve and this peer holds local authority.
			if (wagon != null && passenger != null && IsLocalAuthority)
			{
				wagon.TryLink(passenger, false);
			}
		}
	}
}
