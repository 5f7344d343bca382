/*
 * Builds the character progress display, made of a grid of character models and two progress bars.
 * CharacterGrid lays a 50 by 20 map of empty tiles on its first Apply. It then places one
 * WorkerActor per character id, one column per group, and pins each actor whose id is not in
 * GetFilteredIds. WorkerActor loads the character's model and shows its name label only while its
 * movement runs. It is persistent and never accepts interaction. UnlockProgressBar shows points
 * earned toward the next level as total minus remaining.
 */
using Microsoft.Xna.Framework;

using Callbacks;
using Components;
using Discord;
using Effects;
using Entities;
using Interop2;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Gameplay
{
	public class WorkerActor : SceneObject
	{
		public WorkerActor(int id) : base(false, Priority.Medium, Switch.Off)
		{
			characterId = id;
			renderState =
				GetPrimaryService().LoadModel("Worker_" + id.ToString());
			// Id 31 loads a separate model with a hat, which replaces the one just loaded.
			if (id == 31)
			{
				renderState = GetPrimaryService().LoadModel("Worker_31_With_Hat");
			}
			nameLabel = LabelFactory.CreateEmptyMessage(AssetLibrary.GetCharacterName(id));
			nameLabel.BaseOffset = new Vector3(0f, 0f, 1.2f);
			AddChild(nameLabel);
			// The name label starts fading out. Add shows it only while the action timer runs.
			nameLabel.BeginFadeOut();
			// -1.57079637 is -π/2, a quarter turn about Z.
			rotation.Z = -1.57079637f;
			movement.Duration = 20f;
		}

		public override bool IsPersistent()
		{
			return true;
		}

		public override bool CanInteractWith(Worker a, SceneObject b)
		{
			return false;
		}

		public override void Add(FrameContext a)
		{
			var flag = movement.IsRunning;
			if (flag)
			{
				nameLabel.BeginFadeIn();
			}
			if (!flag && nameLabel.IsShown())
			{
				nameLabel.BeginFadeOut();
			}
			base.Add(a);
		}

		public override void ProcessAction(UpdateContext a, Worker b, SceneObject c = null)
		{
			base.ProcessAction(a, b, c);
		}

		public override void Remove(FrameContext a)
		{
			// Base removal is skipped while Removed is set.
			if (!Removed)
			{
				base.Remove(a);
			}
		}

		private int characterId;

		private FadeTransition nameLabel;
	}

	public class UnlockProgressBar : ScaledWidget
	{
		public UnlockProgressBar() : base(!GameplayScreen.IsSettingEnabled(), 18f, 1.5f, "", Switch.Off)
		{
			var progress = GameContext.GetCurrent().GetMenuController();
			int total = progress.GetPointsForLevel();
			int remaining = progress.GetRemainingPoints();
			// Example: a level needing 10 points with 4 remaining shows 6 of 10.
			SetProgress(total - remaining, total);
		}
	}

	public class CharacterGrid : ScaledWidget, IMovement, Scripting.IUpdatable
	{
		public CharacterGrid() : base(!GameplayScreen.IsSettingEnabled(), 2 * AssetLibrary.GetGroupedIds().Count, 8.5f, Strings.GetText(Strings.Instance.CharactersUnlocked), Switch.Off)
		{
			SetProgress(AssetLibrary.GetFilteredIds().Count, AssetLibrary.GetAvailableIds().Count);
		}

		public Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public void BuildGrid(UpdateContext a)
		{
			var floor = new Screens.TileMap();
			int columns = 50;
			floor.tiles = new WorldObject[columns, 20];
			for (int i = 0; i < columns; i++)
			{
				for (int j = 0; j < 20; j++)
				{
					floor.tiles[i, j] = new EmptyTile(new GridPoint2(i, j));
				}
			}
			a.Input.AddMapPart(floor);
			var progress = GameContext.GetCurrent().GetMenuController();
			var list = AssetLibrary.GetFilteredIds();
			int x = 9;
			// Columns start at x 9 and move 2 per group. Within a group, actors sit at y 13, 15,
			// 17 and so on.
			int y = 11 + 2;
			foreach (var group in AssetLibrary.GetGroupedIds())
			{
				int index = 0;
				foreach (int characterId in group)
				{
					var actor = new WorkerActor(characterId);
					a.Input.PlaceNodeAt(actor, (GridPoint2)PairFactory.Create(x, y + 2 * index), false);
					actor.Pinned = !list.Contains(characterId);
					index++;
				}
				x += 2;
			}
			built = true;
		}

		public void Apply(UpdateContext a)
		{
			// BuildGrid runs only once, because built stays set after the first call.
			if (!built)
			{
				BuildGrid(a);
			}
		}

		private bool built;
	}
}
