/*
 * Picks a behavior for each worker. A worker whose layer is set gets a move-to task. Otherwise a
 * nested action asks the pathfinder for a path to a tile whose center is outside the view, stores
 * that path and lets the base aiming behaviour run it.
 */
namespace Scripting
{
	public class PathChooser : TaskBehavior<Gameplay.Worker>
	{
		public PathChooser()
		{
			this.SetActive(false);
		}

		protected override void PlanBehavior(Presentation.BehaviorResult<Gameplay.Worker> q, Gameplay.Worker r, Entities.TrackMap s)
		{
			if (r.GetLayer() != null)
			{
				this.SetBehavior(new Presentation.MoveToTask());
				return;
			}
			this.SetBehavior(new PathToTargetAction());
		}

		private class PathToTargetAction : AimingBehaviour
		{

			public override Presentation.BehaviorResult<Gameplay.Worker> Execute(Statistics.UpdateContext q, Gameplay.Worker r)
			{
				var Akm = new PathContext();
				Akm.Context = q;
				if (r.GetLayer() != null)
				{
					return null;
				}
				// The search runs only while no path is held, so a stored path is reused on later
				// updates.
				if (!this.HasPath())
				{
					Akm.Destination = default(Discord.GridPoint2);
					// An X of -1 marks that no tile has matched yet; the predicate overwrites it.
					Akm.Destination.X = -1;

					var dbl = Akm.Context.Input.Pathfinder.FindPathToPredicate(r, r.Position2, (Discord.GridPoint2 Abj) =>
					{
						if (!Entities.TrackMap.IsInsideView(Akm.Context.Input.GetTileCenter(Abj)))
						{
							Akm.Destination = Abj;
							return true;
						}
						return false;
					}, (Discord.GridPoint2 Abk, Discord.GridPoint2 Abl) => System.Math.Max(0, Abl.X - Abk.X), 30, -1, true);
					if (dbl != null)
					{
						this.SetPath(dbl);
					}
					else
					{
						return null;
					}
				}
				Presentation.BehaviorResult<Gameplay.Worker> Abm = base.Execute(Akm.Context, r);
				if (Abm == null)
				{
					return null;
				}
				return Abm;
			}

			public PathToTargetAction()
			{
			}

			private sealed class PathContext
			{
				public Statistics.UpdateContext Context;
				public Discord.GridPoint2 Destination;
			}
		}
	}
}
