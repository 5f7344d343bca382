/*
 * A track piece that holds at most one wagon, shows an icon for craft, tank and dynamite wagons,
 * and forwards Add and Remove to the wagon. wagonSignal syncs the wagon reference, resolved by id,
 * through SetWagon. PlaceWagon and TakeWagon set or clear the wagon and call wagonSignal.Remove
 * after the change.
 */
using Microsoft.Xna.Framework;
using Callbacks;
using Discord;
using Entities;
using Game.Terrain;
using Interop2;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Wagons2;

namespace Gameplay
{
	public class Hub : TrackPiece, IEventSink
	{
		private Sender wagonSignal;

		private Entry iconEntry;

		private WagonBase wagon;

		private Vector3 iconOffset = new Vector3(0f, 0f, 1.3f);

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(wagonSignal, activeSignal, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public WagonBase GetWagon()
		{
			return wagon;
		}

		public void SetWagon(WagonBase value)
		{
			wagon = value;
			if (wagon != null)
			{
				// Other wagon types keep whatever icon was set before. A null wagon keeps it too,
				// and Handle then draws nothing because it checks the wagon.
				if (wagon is CraftWagon)
				{
					iconEntry = GetPrimaryService().LoadSettings("PowerUps/Track/Track");
				}
				else if (wagon is TankWagon)
				{
					iconEntry = GetPrimaryService().LoadSettings("PowerUps/Tank/Tank");
				}
				else if (wagon is DynamiteWagon2)
				{
					iconEntry = GetPrimaryService().LoadSettings("PowerUps/Dynamite/Dynamite");
				}
				if (wagon != null)
				{
					GetWagon().SetHub(this);
					// Sound and particles only while the hub is managed (in its session), so a
					// wagon synced in elsewhere does not replay them.
					if (Managed)
					{
						GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_shop_item_place", position, GetLayer(), null);
						Profiles.ParticleEmitter emitter = new Profiles.ParticleEmitter(wagon.RenderState.GetMesh(), Profiles.ParticleEmitter.EmitterPreset.Default);
						emitter.Position = wagon.WorldPosition;
						emitter.Velocity = wagon.Velocity();
						emitter.Restart();
						AddChild((Context)new Emitter(emitter, false));
					}
				}
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			wagonSignal = NetSerializers.CreateSender(Priority.High, (Context entity) => (entity as Hub).GetWagon(), delegate(Context entity, WagonBase value)
			{
				(entity as Hub).SetWagon(value);
			}, FindById);
		}

		public Hub(WagonBase wagon)
			: base(true, false)
		{
			// SetWagon runs here and again inside PlaceWagon, so a wagon passed to the constructor
			// gets its hub set more than once.
			SetWagon(wagon);
			Selectable = false;
			if (wagon != null)
			{
				PlaceWagon(wagon);
			}
		}

		public void PlaceWagon(WagonBase wagon)
		{
			if (wagon != null)
			{
				SetWagon(wagon);
				GetWagon().SetHub(this);
				if (!GetWagon().Managed)
				{
					// Adds the wagon as a child only when it is not managed yet, so it is not added
					// twice.
					AddChild((Context)GetWagon());
				}
				wagonSignal.Remove(this);
			}
		}

		public WagonBase TakeWagon()
		{
			// Needs a wagon: with none, GetWagon() returns null and this first call throws. The
			// wagon is unlinked before the field is cleared.
			GetWagon().SetHub((Hub)null);
			WagonBase result = GetWagon();
			SetWagon(null);
			wagonSignal.Remove(this);
			return result;
		}

		public override void Add(FrameContext frame)
		{
			base.Add(frame);
			if (wagon != null)
			{
				wagon.Add(frame);
			}
		}

		public override void Remove(FrameContext frame)
		{
			base.Remove(frame);
			if (wagon != null)
			{
				wagon.Remove(frame);
			}
		}

		public override bool IsOpenTowards(TrackMap map)
		{
			return false;
		}

		public void Handle(FrameContext frame)
		{
			if (GameContext.GetCurrent().GetDebugMode())
			{
				return;
			}
			if (iconEntry != null && GetWagon() != null)
			{
				// The icon sits 1.3 above the hub, at scale 1.
				frame.Input2.Batcher.DrawSpriteWorld(iconEntry, WorldPosition + iconOffset, 1f);
			}
		}
	}
}
