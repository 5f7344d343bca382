/*
 * Implements a thrown explosive whose fuse count sets its blast size, radius and model. Once
 * unlinked it arms, and its updates register it as a blocker and report one use to statistics. On
 * exploding it chops trees and mines rocks in the outer ring, collects other objects for which
 * CanAcceptItem holds, and tallies them for the thrower. It then spawns a DynamiteBlast, one
 * ModelExplosion per hit and sprites on nearby tiles, and finally raises OnSplash with the hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using GameEngine;
using Interop2;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using Wagons;
using Wagons2;
using Microsoft.Xna.Framework;

namespace Gameplay
{
	public class Dynamite : ExplodingProjectile
	{
		private Sender fuseSync;

		/// <summary>
		/// Keeps the DynamitesUsed statistic to one report per dynamite.
		/// </summary>
		private bool statisticsReported;

		[TimelineField]
		private int fuseCount;

		/// <summary>
		/// Last Worker that was this object's parent; this class never clears it, so it still names
		/// that worker at explosion time.
		/// </summary>
		private Worker thrower;

		private Vector3 carryOffset = new Vector3(0f, 0f, 0.4f);

		private bool pendingRegistration;

		protected AnimationData.Type Animation;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(DrawBinding, fuseSync, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, Slot);
		}

		public int GetFuseCount()
		{
			return fuseCount;
		}

		public void SetFuseCount(int count)
		{
			// Example: count 0 gives blast size 2, radius 3 and model "Dynamite_1"; count 1 gives
			// 3, 2.25 and "Dynamite_2"; from count 2 on the radius stays 1.5, and the model index
			// stops at 8.
			BlastSize = count + 2;
			int radiusStep = Math.Min(count, 2);
			SetRadius(3f - 0.75f * (float)radiusStep);
			int modelIndex = Math.Min(count + 1, 8);
			renderState = GetPrimaryService().LoadModel("Dynamite_" + modelIndex);
			// Size, radius and model are reapplied on every call; only the stored count and the
			// sender call depend on a change.
			if (fuseCount != count)
			{
				fuseCount = count;
				fuseSync.Remove(this);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			fuseSync = LqFactory.Create(Priority.Medium, delegate(Context context)
			{
				return (byte)(context as Dynamite).GetFuseCount();
			}, delegate(Context context, byte value)
			{
				(context as Dynamite).SetFuseCount(value);
			});
		}

		public Dynamite(int count = 0)
		{
			Emitter.Scale = Vector3.One * 0.1f;
			Emitter.sizeFunc = ((Loader loader) => Vector3.One * 0.08f);
			this.SetFuseCount(count);
			Selectable = true;
		}

		protected override void OnLinkChanged(bool linked)
		{
			// Unlinking always plays the animation but calls Arm only while the cooldown is not
			// running, so a burning fuse is not restarted.
			if (!linked)
			{
				renderState.Play(Animation);
				if (!Cooldown.IsRunning)
				{
					Arm();
				}
			}
		}

		public override void Arm()
		{
			base.Arm();
			if (!IsInZoomArea)
			{
				GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_dynamite_timer", WorldPosition, Marker);
			}
		}

		protected override void OnParentChanged(IMovable movable)
		{
			base.OnParentChanged(movable);
			if (movable is IAffected)
			{
				// The blocker is registered in the next Apply, which has the update context needed
				// for AddBlocker.
				pendingRegistration = true;
			}
			if (Parent is Worker)
			{
				thrower = Parent as Worker;
			}
		}

		public override void Apply(UpdateContext context)
		{
			base.Apply(context);
			if (pendingRegistration)
			{
				context.Input.AddBlocker(this);
				pendingRegistration = false;
			}
			if (Cooldown.IsExpired && !statisticsReported && thrower != null)
			{
				statisticsReported = true;
				StatisticsUpdate.Schedule(this, StatisticsType.DynamitesUsed, StatisticsCategory.Add, 1f, thrower);
			}
		}

		protected override void Explode(TrackMap map)
		{
			List<SceneObject> nearby = FindNearby(WorldPosition, BlastSize);
			// With fuse count 1 the blast size is 3, so this is 2.2 squared, 4.84, and only
			// targets at least 2.2 away get the outer-ring handling below.
			float innerRadiusSquared = (float)BlastSize - 0.8f;
			innerRadiusSquared *= innerRadiusSquared;
			bool cowCounted = false;
			bool walrusCounted = false;
			bool snowmanCounted = false;
			bool flamingoCounted = false;
			bool duckCounted = false;
			bool camelCounted = false;
			int speciesCount = 0;
			int duckCount = 0;
			int rockCount = 0;
			int creatureCount = 0;
			int treeCount = 0;
			int snowmanCount = 0;
			List<Pair<SceneObject, Vector3>> hits = new List<Pair<SceneObject, Vector3>>();
			foreach (SceneObject target in nearby)
			{
				Vector3 position = target.WorldPosition;
				// Only fuse counts 1 and 2 get this handling: a tree or rock is chopped or mined
				// twice at count 1 and once at count 2, then skips the rest of the loop. Anything
				// else falls through.
				if (GetFuseCount() >= 1 && GetFuseCount() <= 2 && (position - WorldPosition).LengthSquared() >= innerRadiusSquared)
				{
					PropertyState tree;
					if (ObjectLookup.TryCast(target, out tree))
					{
						tree.ChopOnce();
						if (GetFuseCount() == 1)
						{
							tree.ChopOnce();
						}
						continue;
					}
					ObjectProperty rock;
					if (ObjectLookup.TryCast(target, out rock))
					{
						rock.Mine();
						if (GetFuseCount() == 1)
						{
							rock.Mine();
						}
						continue;
					}
				}
				// Workers are left out here; DynamiteBlast deals with owned workers. Every
				// qualifying object joins hits, but the tallies count only when a thrower is
				// known.
				if (!(target is Worker) && target.CanAcceptItem(map))
				{
					if (thrower != null)
					{
						if (target is Creature)
						{
							creatureCount++;
							if (target is Duck)
							{
								duckCount++;
								if (!duckCounted)
								{
									duckCounted = true;
									// Each species raises speciesCount at most once per explosion,
									// however many of it are hit.
									speciesCount++;
								}
								if ((target as Duck).IsEnabled)
								{
									// snowmanCount adds every enabled Duck, Flamingo or Snowman
									// hit.
									snowmanCount++;
								}
							}
							else if (target is Walrus)
							{
								if (!walrusCounted)
								{
									walrusCounted = true;
									speciesCount++;
								}
							}
							else if (target is CamelCreature)
							{
								if (!camelCounted)
								{
									camelCounted = true;
									speciesCount++;
								}
							}
							else if (target is Cow)
							{
								if (!cowCounted)
								{
									cowCounted = true;
									speciesCount++;
								}
							}
							else if (target is Flamingo)
							{
								if (!flamingoCounted)
								{
									flamingoCounted = true;
									speciesCount++;
								}
								if ((target as Flamingo).IsEnabled)
								{
									snowmanCount++;
								}
							}
							else if (target is Snowman)
							{
								if (!snowmanCounted)
								{
									snowmanCounted = true;
									speciesCount++;
								}
								if ((target as Snowman).IsEnabled)
								{
									snowmanCount++;
								}
							}
						}
						else if (target is ObjectProperty)
						{
							rockCount++;
						}
						else if (target is PropertyState)
						{
							treeCount++;
						}
					}
					hits.Add(new Pair<SceneObject, Vector3>(target, position));
				}
			}
			if (duckCount > 0)
			{
				StatisticsUpdate.Schedule(this, StatisticsType.KilledDucksWithDynamite, StatisticsCategory.Add, duckCount, thrower);
			}
			if (creatureCount > 0)
			{
				StatisticsUpdate.Schedule(this, StatisticsType.KilledAnimals, StatisticsCategory.Add, creatureCount, thrower);
			}
			if (treeCount > 0)
			{
				StatisticsUpdate.Schedule(this, StatisticsType.TreesChopped, StatisticsCategory.Add, treeCount, thrower);
			}
			if (rockCount > 0)
			{
				StatisticsUpdate.Schedule(this, StatisticsType.RocksMined, StatisticsCategory.Add, rockCount, thrower);
			}
			if (speciesCount > 0)
			{
				// This one uses the Max category with the number of distinct species in this
				// blast.
				StatisticsUpdate.Schedule(this, StatisticsType.killedDifferentAnimalsAtOnceUsingDynamite, StatisticsCategory.Max, speciesCount, thrower);
			}
			if (snowmanCount > 0)
			{
				StatisticsUpdate.Schedule(this, StatisticsType.KilledSnowmans, StatisticsCategory.Add, snowmanCount, thrower);
			}
			AddChild(new DynamiteBlast(WorldPosition, BlastSize));
			foreach (Pair<SceneObject, Vector3> hit in hits)
			{
				SceneObject source = hit.First;
				Vector3 origin = hit.Second;
				AddChild(new ModelExplosion(source.RenderState.GetMesh(), origin, source.Velocity(), source.Position()));
			}
			// dx and dy run from -BlastSize to BlastSize - 1. With BlastSize 2 only cells with
			// dx²+dy² below 4 are kept, so (-1,1) is in and (-2,0) is out.
			for (int i = 0; i < 2 * BlastSize; i++)
			{
				for (int j = 0; j < 2 * BlastSize; j++)
				{
					GridPoint2 tile = TrackMap.ToTile(WorldPosition);
					int dx = i - BlastSize;
					int dy = j - BlastSize;
					if (dx * dx + dy * dy < BlastSize * BlastSize)
					{
						int cellX = tile.X + dx;
						int cellY = tile.Y + dy;
						// Only cells with layers (Height above zero) get a sprite.
						if (map.GetTileAtCell(cellX, cellY).Height > 0f)
						{
							AddChild(new EffectSprite(new GridPoint2(cellX, cellY), false));
						}
					}
				}
			}
			OnSplash?.Invoke(hits.Select((Pair<SceneObject, Vector3> hit) => hit.First).ToList());
		}

		protected override Vector3 GetCenter()
		{
			Vector3 result;
			if (HasParentLink)
			{
				// While linked to a parent, the center is raised by carryOffset, 0.4 on Z.
				result = WorldPosition + carryOffset;
			}
			else
			{
				result = WorldPosition;
			}
			return result;
		}

		protected override Vector3 GetTargetPoint()
		{
			float step = 0.15f;
			// Starts 0.8 above the dynamite and sinks by 0.15 times the elapsed fraction, giving
			// 0.725 at half.
			return WorldPosition + new Vector3(0f, 0f, 0.8f - step * (float)Cooldown.GetElapsedFraction());
		}

		public override void Remove(FrameContext frame)
		{
			if (Parent is DynamiteWagon2)
			{
				DynamiteWagon2 wagon = Parent as DynamiteWagon2;
				// Pins only when the parent is a DynamiteWagon2 that is pinned and has an unlit
				// fuse; every other case unpins before the base removal.
				if (!wagon.IsFuseLit() && wagon.Pinned)
				{
					base.Pinned = true;
				}
				else
				{
					base.Pinned = false;
				}
			}
			else
			{
				base.Pinned = false;
			}
			base.Remove(frame);
		}
	}
}
