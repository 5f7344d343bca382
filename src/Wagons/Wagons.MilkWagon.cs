/*
 * Runs a milk wagon that leashes nearby creatures through a passenger list and ropes rather than
 * as children. While the wagon works, milk builds up for each passenger. A Worker can drink one
 * unit to gain status flags for the species present. TryLink adds the creature directly on the
 * authority peer. Other peers add a WagonLink child, which repeats the link where authority holds.
 * Each change to the passenger list follows the order DetachPassengers, change the list,
 * AttachPassengers, so pinning, herd links and ropes keep matching the list. Attach prunes
 * passengers that are gone and adds milk. Add rebuilds deferred ropes, handles airborne changes,
 * the hint label and flags, and simulates the ropes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Callbacks;
using Components;
using Contracts;
using Effects;
using Game.Terrain;
using Gameplay;
using Interop2;
using Presentation;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using Wagons2;

namespace Wagons
{
	public class MilkWagon : WagonBase
	{
		protected Sender ProgressSprite;
		protected Sender PassengerBinding;

		MeshNode milkModel;
		/// <summary>
		/// Fill meshes for level 2; the mesh at index n-1 shows n whole units of milk.
		/// </summary>
		MeshNode[] milkStages;
		/// <summary>
		/// Milk in units; Attach caps it at Capacity, and each drink uses one unit.
		/// </summary>
		float milk;
		MeshNode plungerModel;
		/// <summary>
		/// A leash of 4 units, kept squared to compare with LengthSquared.
		/// </summary>
		const float MaxLeashDistanceSquared = 16f;
		/// <summary>
		/// Species bits built up from the passengers; they are cleared once milk falls below one
		/// unit.
		/// </summary>
		CommodityFlags flags;
		/// <summary>
		/// Holds only this wagon and is passed to creatures as their herd or targets.
		/// </summary>
		List<PhysicsBody> herdLeaders;
		/// <summary>
		/// Set when a rope could not be made because the wagon's ground position was the origin;
		/// Add retries the rope.
		/// </summary>
		bool ropesPending;
		/// <summary>
		/// Keeps the Dash hint to a single appearance.
		/// </summary>
		bool dashShown;
		FadeTransition hint;
		/// <summary>
		/// The Airborne value Add last saw, used to notice changes.
		/// </summary>
		bool wasAirborne;

		Vector3 ropeAnchorOffset;
		Vector3 ropeTargetOffset;
		Vector3 milkOffset;
		List<Rope> ropes;
		List<Creature> passengers;

		public override void Serialize(ref LqBuffer state)
		{
			state.PushAll(ProgressSprite, PassengerBinding, upgradeSync, slotSync, indexSync, burnSync, damageSync,
				PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion,
				updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier,
				(Sender) Slot);
		}

		public override ItemKind GetKind()
		{
			return ItemKind.Milk;
		}

		public override bool CanTake(SceneObject item)
		{
			return item is Creature;
		}

		float Milk
		{
			get { return milk; }
			set
			{
				// Every write goes through ProgressSprite, and dropping below one unit clears the
				// species bonus.
				milk = value;
				ProgressSprite.Remove(this);

				if (Milk < 1f)
					flags = CommodityFlags.None;
			}
		}

		float MilkRate
		{
			get
			{
				// Units per passenger per second: 0.05 with no boost, and 0.1 when the boosted
				// level is one above the level.
				return 0.05f * (1 + Math.Max(0, GetBoostedLevel() - GetLevel()));
			}
		}

		int Capacity
		{
			// Capacity is 2, 4 and 6 for levels 0, 1 and 2.
			get { return 2 + GetLevel() * 2; }
		}

		public int PassengerCount
		{
			get { return passengers.Count; }
		}

		public CommodityFlags GetActiveFlags()
		{
			return flags;
		}

		public float GetProgressValue()
		{
			return milk;
		}

		public override string FormatDescription(string format)
		{
			return string.Format(format, 2);
		}

		public override List<Pair<string, string>> GetStats()
		{
			return new List<Pair<string, string>>
			{
				PairFactory.Create<string, string>("2", "+" + (GetLevel() * 2).ToString()),
				PairFactory.Create<string, string>("Emoji/Cow", null)
			};
		}

		CommodityFlags CollectFlags()
		{
			CommodityFlags result = CommodityFlags.None;
			// For each passenger, the first matching type sets its bit; other creature types add
			// nothing.
			foreach (Creature passenger in passengers)
			{
				if (passenger is Walrus)
					result |= CommodityFlags.Walrus;
				else if (passenger is Cow)
					result |= CommodityFlags.Cow;
				else if (passenger is CamelCreature)
					result |= CommodityFlags.Camel;
				else if (passenger is BlobCreature)
					result |= CommodityFlags.Blob;
				else if (passenger is Pufferfish)
					result |= CommodityFlags.Pufferfish;
			}
			return result;
		}

		public void Reset()
		{
			// Fills the milk to capacity only when passengers exist, then releases all of them and
			// trims every rope.
			if (passengers.Count > 0)
				Milk = Capacity;

			DetachPassengers();
			passengers.Clear();
			AttachPassengers();
		}

		void DetachPassengers()
		{
			for (int i = 0; i < passengers.Count; i++)
			{
				Creature passenger = passengers[i];
				// Unpins and unsuspends the passengers without changing the list.
				passenger.Pinned = false;
				passenger.SetSuspended(false);
			}
		}

		void AttachPassengers()
		{
			for (int i = 0; i < passengers.Count; i++)
			{
				Creature passenger = passengers[i];
				// Only an airborne wagon suspends and pins its passengers.
				if (Airborne)
				{
					passenger.SetSuspended(true);
					passenger.Pinned = true;
				}

				Cow cow;
				CamelCreature camel;
				BlobCreature blob;
				Pufferfish pufferfish;
				// Cows, camels and pufferfish get herdLeaders; a blob is marked captured and led
				// by this wagon.
				if (ObjectLookup.TryCast<Cow, Creature>(passenger, out cow))
					cow.AssignHerd(herdLeaders, this);
				else if (ObjectLookup.TryCast<CamelCreature, Creature>(passenger, out camel))
					camel.SetFollowers(herdLeaders, this);
				else if (ObjectLookup.TryCast<Pufferfish, Creature>(passenger, out pufferfish))
					pufferfish.SetTargets(herdLeaders, this);
				else if (ObjectLookup.TryCast<BlobCreature, Creature>(passenger, out blob))
				{
					blob.isCaptured = true;
					blob.SetLeader(this);
				}

				Vector3 anchor = WorldPosition;
				anchor.Z = 0f;
				// Ropes pair with passengers by index, and a rope with its connect sounds is made
				// only for an index that has none yet.
				if (ropes.Count <= i)
				{
					// At the world origin, rope creation is deferred through ropesPending.
					if (anchor != Vector3.Zero)
					{
						Vector3 target = passenger.WorldPosition;
						target.Z = 0f;
						ropes.Add(new Rope(anchor + ropeAnchorOffset, target + passenger.GetLookOffset(), 4, 0.1f));
						passenger.PlaySound(true, null);
						GetTertiaryService().PlaySoundByName("sfx_wagon_milk_connect", anchor, GetLayer(), null);
					}
					else
						ropesPending = true;
				}
			}

			// Ropes left over after passengers go are trimmed from the end.
			while (ropes.Count > passengers.Count)
				ropes.RemoveAt(ropes.Count - 1);

			PassengerBinding.Remove(this);

			// The Cow hint closes with the first passenger as long as the Dash hint has not
			// appeared.
			if (passengers.Count > 0 && !dashShown && hint != null)
			{
				hint.RequestClose();
				hint = null;
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			ProgressSprite = LqFactory.Create<float>(Priority.High, wagon => (wagon as MilkWagon).Milk,
				(wagon, value) => (wagon as MilkWagon).Milk = value);
			// Incoming passenger lists go through SetPassengers, so old passengers are detached
			// before the swap.
			PassengerBinding = NetSerializers.CreateSender<Creature>(Priority.High, wagon => (wagon as MilkWagon).passengers,
				SetPassengers, FindById);
			// The base update queue is released before it is replaced with one that carries the
			// flags as a byte on animationClock.
			updateQueue.TryRelease();
			updateQueue = LqFactory.Create<byte>(animationClock, wagon => (byte)(wagon as MilkWagon).flags,
				(wagon, value) => (wagon as MilkWagon).flags = (CommodityFlags)value);
		}

		public MilkWagon()
			: base("MilkWagon_1", 1.6f, 0.75f, Switch.On)
		{
			ropeAnchorOffset = new Vector3(0f, 0f, 1f);
			ropeTargetOffset = new Vector3(0f, 0f, 0.3f);
			milkOffset = new Vector3(0f, 0f, 0.625f);
			ropes = new List<Rope>();
			passengers = new List<Creature>();
			RefreshLevelVisuals();

			plungerModel = GetPrimaryService().CreateAsset("Plunger_1", AnimationData.Type.Idle);
			herdLeaders = new List<PhysicsBody>();
			herdLeaders.Add(this);

			milkStages = new MeshNode[6];
			for (int i = 1; i <= 6; ++i)
				milkStages[i - 1] = GetPrimaryService().CreateAsset(
					"MilkWagonMilk_3_" + i.ToString(), AnimationData.Type.Idle);
		}

		protected override void AttachSprite()
		{
			base.AttachSprite();

			hint = LabelFactory.CreateEmojiLabel("Cow");
			// offset up
			hint.BaseOffset = new Vector3(0, 0, 1.6f);
			Attach(hint);
		}

		public void Pour(Worker drinker)
		{
			// Needs one whole unit, and grants the flags before the unit is subtracted.
			if (Milk >= 1f)
			{
				drinker.AddStatusFlags(flags);
				Milk = Milk - 1f;
			}
		}

		public override bool TryRelease(bool mustManuallyBeAccepted, bool mustBeVisible, Worker drinker)
		{
			// Drinkers who already have a speed boost are refused. Sound and hint handling run on
			// every peer, but milk changes only under local authority.
			if (Milk >= 1f && !drinker.HasSpeedBoost())
			{
				if (!mustManuallyBeAccepted)
				{
					GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_wagon_milk_drink",
						WorldPosition, GetLayer(), null);

					// The first drink after the Dash hint appears closes the hint.
					if (hint != null && dashShown)
					{
						hint.RequestClose();
						hint = null;
					}

					if (IsLocalAuthority)
						Pour(drinker);
				}

				return true;
			}

			return false;
		}

		protected override void ReleaseCargo()
		{
			base.ReleaseCargo();

			if (hint != null)
			{
				hint.Destroy(false);
				hint = null;
			}

			DetachPassengers();
			passengers.Clear();
			AttachPassengers();
		}

		protected override void DropCargo()
		{
			base.DropCargo();

			DetachPassengers();
			passengers.Clear();
			AttachPassengers();
		}

		protected override void RefreshLevelVisuals()
		{
			base.RefreshLevelVisuals();
			int level = GetLevel() + 1;
			if (level >= 3)
				level = 3;
			if (level <= 1)
				level = 1;
			renderState = GetPrimaryService().LoadModel("MilkWagon_" + level.ToString());

			// Only levels 1 and 2 load a single fill mesh; level 3 draws from milkStages instead.
			if (level <= 2)
				milkModel = GetPrimaryService().CreateAsset("MilkWagonMilk_" + level.ToString(),
					AnimationData.Type.Idle);
		}

		public override void Attach(UpdateContext state)
		{
			if (GameContext.EnableReplays)
				return;

			base.Attach(state);

			// Passengers that left are collected first, because removing them inside the foreach
			// would break the enumeration.
			List<Creature> gone = new List<Creature>();
			foreach (Creature passenger in passengers)
			{
				// A passenger leaves when it is removed, gains a parent, or is 4 or more units
				// from the wagon.
				if (passenger.Removed || passenger.Parent != null
					|| (passenger.WorldPosition - WorldPosition).LengthSquared() >= MaxLeashDistanceSquared)
				{
					gone.Add(passenger);
				}
			}

			if (gone.Count > 0)
			{
				DetachPassengers();

				foreach (Creature passenger in gone)
					passengers.Remove(passenger);

				AttachPassengers();
			}

			if (!IsBlocked() && !IsInZoomArea)
			{
				foreach (Creature passenger in passengers)
				{
					// Adds once per passenger; for example, 3 passengers at 0.05 over 1/60 s give
					// 0.0025, which is then capped.
					Milk = Milk + (float) state.Time.ElapsedGameTime.TotalSeconds * MilkRate;
				}
				if (Milk >= Capacity)
					Milk = Capacity;
			}
		}

		int CountSpecies()
		{
			HashSet<Type> species = new HashSet<Type>();

			foreach (Creature passenger in passengers)
				species.Add(passenger.GetType());

			return species.Count;
		}

		public bool Contains(Creature passenger)
		{
			return passengers.Contains(passenger);
		}

		public override bool TryLink(SceneObject item, bool mustManuallyBeAccepted)
		{
			if (base.TryLink(item, mustManuallyBeAccepted))
			{
				return true;
			}

			if (IsBlocked())
			{
				return false;
			}

			if (mustManuallyBeAccepted)
			{
				// Manual acceptance is a dry run that accepts only creatures not already on the
				// list.
				return item is Creature && !passengers.Contains((Creature) item);
			}

			if (IsLocalAuthority)
			{
				if (item is Creature && !passengers.Contains((Creature) item))
				{
					Creature passenger = item as Creature;
					// The creature is first detached from any parent with its transform kept, then
					// added between DetachPassengers and AttachPassengers, and the statistics are
					// scheduled.
					passenger.ClearParentKeepingTransform();

					DetachPassengers();
					passengers.Add(passenger);
					AttachPassengers();

					StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.MaxAnimalsAtMilkWagon,
						StatisticsCategory.Max, passengers.Count, null, null);
					StatisticsUpdate.Schedule(this, GameEngine.StatisticsType.MaxDifferentAnimalsAtMilkWagon,
						StatisticsCategory.Max, CountSpecies(), null, null);

					return true;
				}

				return false;
			}

			if (item is Creature && !passengers.Contains((Creature) item))
			{
				item.ClearParentKeepingTransform();

				// Without authority, a WagonLink child carries the request to the authority peer.
				AddChild(new WagonLink(this, item as Creature));

				return true;
			}

			return false;
		}

		public override bool CanLinkTo(SceneObject item)
		{
			if (base.CanLinkTo(item))
			{
				return true;
			}

			// if broken cannot serve someone
			if (IsBlocked())
				return false;

			// Any creature qualifies, even one that is already a passenger.
			if (item is Creature)
				return true;

			return false;
		}

		public override void Draw(Matrix grounded, Matrix basic, FrameContext state, Permissions permissions)
		{
			base.Draw(grounded, basic, state, permissions);

			if (Milk > 0f)
			{
				if (GetLevel() <= 1)
				{
					// At level 1 or below, the fill mesh is scaled vertically by Milk/Capacity;
					// for example, 1 unit of 2 draws at half height.
					Matrix milkTransform = Matrix.CreateScale(1f, 1f, Milk / Capacity);
					milkTransform.Translation = milkOffset;

					milkModel.Draw(grounded * milkTransform, state.Input2, permissions);
				}
				else if (GetLevel() == 2)
				{
					// At level 2, whole units pick the stage: 3.7 becomes stage 3 and draws
					// milkStages[2].
					int stage = (int) Milk;
					if (stage >= 1 && stage <= 6)
					{
						if (milkStages == null)
							RefreshLevelVisuals();
						milkStages[stage - 1].Draw(grounded, state.Input2, permissions);
					}
				}
			}

			// Plungers and ropes are drawn only while the zoom area is small.
			if (GameContext.GetCurrent().GetViewManager().ZoomLevel < 10f)
			{
				int index = 0;
				foreach (Creature passenger in passengers)
				{
					// A plunger is drawn at each passenger's look offset, and the rope with the
					// same index is drawn beside it.
					plungerModel.Draw(passenger.TransformMatrix *
						Matrix.CreateTranslation(passenger.GetLookOffset()),
						state.Input2, Permissions.Option8);
					if (ropes.Count > index)
						ropes[index].Draw(state);
					index++;
				}
			}
		}

		public override void Add(FrameContext state)
		{
			base.Add(state);

			// Retries ropes that were deferred at the origin, and sets the flag again if the wagon
			// is still there.
			if (ropesPending)
			{
				ropesPending = false;

				for (int i = 0; i < passengers.Count; i++)
				{
					Creature passenger = passengers[i];
					Vector3 anchor = WorldPosition;
					anchor.Z = 0f;
					if (ropes.Count <= i)
					{
						if (anchor != Vector3.Zero)
						{
							Vector3 target = passenger.WorldPosition;
							target.Z = 0f;
							ropes.Add(new Rope(anchor + ropeAnchorOffset, target + passenger.GetLookOffset(), 4, 0.1f));
						}
						else
							ropesPending = true;
					}
				}
			}

			// A change in Airborne reruns the detach and attach steps, so pinning follows the
			// wagon.
			if (wasAirborne != Airborne)
			{
				DetachPassengers();
				AttachPassengers();
				wasAirborne = Airborne;
			}

			// Once a whole unit exists, the Dash hint replaces the Cow hint, and dashShown keeps
			// this to once.
			if (Milk >= 1f && !dashShown)
			{
				if (hint != null)
					hint.Destroy(false);
				hint = LabelFactory.CreateEmojiLabel("Dash");
				// offset up
				hint.BaseOffset = new Vector3(0, 0, 1.6f);
				Attach(hint);
				dashShown = true;
			}

			// Bits are added every frame, so they last until the Milk setter clears them.
			flags |= CollectFlags();

			int index = 0;
			foreach (Creature passenger in passengers)
			{
				if (ropes.Count > index)
				{
					Rope rope = ropes[index];
					// Rope ends track the wagon and each passenger every frame before the rope is
					// simulated.
					rope.GetHead().SetPosition(WorldPosition + ropeAnchorOffset);
					rope.GetTail().SetPosition(passenger.WorldPosition + passenger.GetLookOffset() + ropeTargetOffset);
					rope.Simulate(state.PreviousTime);
				}
				index++;
			}
		}

		void SetPassengers(Context wagon, List<Creature> value)
		{
			(wagon as MilkWagon).DetachPassengers();
			(wagon as MilkWagon).passengers = value;
			AttachPassengers();
		}
	}
}
