/*
 * Runs the station shop between runs. It builds a grid of offers (three upgrade slots, three
 * new-wagon slots and one engine slot), keeps the list of placed pieces, and weighs a level budget
 * against the cost of the pieces taken. Level, pieces, the stopped flag and the robot are mirrored
 * through Sender objects that Initialize creates. Each update, Prepare recounts what has been
 * spent and Apply releases pieces until spending fits the level. Layout, UpdateLabels and Draw
 * position, label and show the hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Entities;
using Game.Terrain;
using GameEngine;
using Gameplay;
using Interop2;
using Layout;
using Microsoft.Xna.Framework;
using Presentation;
using Profiles;
using Protocols;
using Rendering;
using Scripting;
using Statistics;
using Support;
using Wagons;
using Wagons2;

namespace Screens
{
	public sealed class StandScreen : Context, IEntityBehavior, IAnimatable, Scripting.IUpdatable, IRenderVisitor, IMovement, IRenderContext
	{
		/// <summary>
		/// A null SaveCode gives a fresh Loader; otherwise the random source is taken from the save
		/// code.
		/// </summary>
		public StandScreen(SaveCode code) : base(Switch.On)
		{
			if (code == null)
			{
				this.random = new Loader();
			}
			else
			{
				this.random = code.ForObject(this, 0);
			}
			this.continueHint = new Hint(true);
			this.saveHint = new Hint(true);
			this.upgradeHint = new Hint(true);
			this.newWagonHint = new Hint(true);
			this.newEngineHint = new Hint(true);
			// This changes nothing, because level already starts at 0, so levelSync, which stays
			// unset until Initialize runs, is not touched.
			this.SetLevel(0);
			// Returns without effect while pieces is empty.
			this.UpdateLabels();
		}

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(this.levelSync, this.piecesSync, this.stoppedSync, this.vehicleSignal, (Sender)this.Slot);
		}

		public Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		public int GetLevel()
		{
			return this.level;
		}

		public void SetLevel(int value)
		{
			// Only a real change reaches levelSync and relabels the hints, which keeps the
			// constructor's SetLevel(0) from touching the not yet created sender.
			if (value != this.level)
			{
				this.level = value;
				this.levelSync.Remove(this);
				this.UpdateLabels();
			}
		}

		public int GetFreeSpace()
		{
			// Goes negative only when spent exceeds level, which Apply works down again; level 5
			// with 3 spent leaves 2.
			return this.level - this.spent;
		}

		public Hint GetContinueButton()
		{
			return this.continueHint;
		}

		public Hint GetSaveButton()
		{
			return this.saveHint;
		}

		public Wagon GetSelectedPiece()
		{
			return this.selectedPiece;
		}

		public void SetSelectedPiece(Wagon value)
		{
			this.selectedPiece = value;
		}

		public MeshBuilder GetStaticMesh()
		{
			return null;
		}

		private bool GetStoppedFlag()
		{
			return this.stopped;
		}

		private void SetStoppedFlag(bool value)
		{
			this.stopped = value;
			// Unlike SetLevel, this calls stoppedSync even when the value does not change.
			this.stoppedSync.Remove(this);
		}

		public bool IsStopped()
		{
			return this.GetStoppedFlag();
		}

		public bool IsLocked()
		{
			return false;
		}

		public BoundingBox GetBounds()
		{
			// With the default fields, the box spans x from -10 to 30 and y from -5 to 35.
			return new BoundingBox(this.center - this.extent, this.center + this.extent);
		}

		public bool HasAnyStopped()
		{
			// Reads GetLayer of the first Locomotive in pieces; with no locomotive, the result is
			// false.
			bool? bought = this.pieces.FirstOrDefault((ShopItem q) => q is Locomotive)?.GetLayer();
			return bought.GetValueOrDefault(false);
		}

		public override void Initialize()
		{
			base.Initialize();
			// Each getter and setter casts the passed context back to StandScreen and works on its
			// fields; values set through levelSync and stoppedSync go through SetLevel and
			// SetStoppedFlag, and values set through piecesSync go through ApplyPieces.
			this.levelSync = LqFactory.Create<int>(Priority.High, new ValueFactory<int>((Context context) => (context as StandScreen).level), new ItemHandler<int>((Context context, int value) => (context as StandScreen).SetLevel(value)));
			this.stoppedSync = LqFactory.Create<bool>(Priority.High, new ValueFactory<bool>((Context context) => (context as StandScreen).GetStoppedFlag()), new ItemHandler<bool>((Context context, bool value) => (context as StandScreen).SetStoppedFlag(value)));
			this.piecesSync = NetSerializers.CreateSender<ShopItem>(Priority.High, new ValueFactory<List<ShopItem>>((Context context) => (context as StandScreen).pieces), new ItemHandler<List<ShopItem>>(this.ApplyPieces), new Func<int, Context>(this.FindById));
			this.vehicleSignal = NetSerializers.CreateSender<Robot>(Priority.High, new ValueFactory<Robot>((Context context) => (context as StandScreen).robot), new ItemHandler<Robot>((Context context, Robot value) => (context as StandScreen).robot = value), new Func<int, Context>(this.FindById));
		}

		private int CountOwned(Effects.Train train, int tier, ItemKind kind)
		{
			// Counts the train's wagons of this kind at or above the tier, plus the TierUnits in
			// pieces whose Thrust matches the kind, whose Drag matches the tier and whose GetLayer
			// is false; one level-2 wagon and one such unit give 2 for tier 2.
			return train.GetWagonList().Where((WagonBase q) => q.GetKind() == kind && q.GetLevel() >= tier).Count<WagonBase>() + this.pieces.Where(delegate(ShopItem q)
			{
				TierUnit unit;
				return ObjectLookup.TryCast<TierUnit, ShopItem>(q, out unit) && unit.Thrust() == kind && unit.Drag() == tier && !((ShopItem)unit).GetLayer();
			}).Count<ShopItem>();
		}

		public void UpgradePiece(UpdateContext context, ShopItem item, WagonBase wagon)
		{
			// The wagon must be on a train, and the item must have an owner and belong to this
			// stand; otherwise nothing happens.
			if (wagon != null && wagon.GetTrain() != null && item != null && item.GetOwner() != null && this.pieces.Contains(item))
			{
				// Wagons at MaxLevel, or of kind None, get no upgrade.
				if (wagon.GetLevel() < wagon.MaxLevel && wagon.GetKind() != ItemKind.None)
				{
					int owned = this.CountOwned(wagon.GetTrain(), wagon.GetLevel() + 1, wagon.GetKind());
					TierUnit upgrade = new TierUnit(wagon.GetKind(), wagon.GetLevel() + 1, owned, this);
					((ShopItem)upgrade).SetQuantity(item.Drag());
					// The new unit takes over the old item's slot number, and the old item gets
					// -1, which UpdateLabels skips when Drag returns it. The old item moves to the
					// end of pieces rather than leaving the list.
					item.SetQuantity(-1);
					int index = this.pieces.IndexOf(item);
					this.pieces[index] = upgrade;
					this.pieces.Add(item);
					this.piecesSync.Remove(this);
					// The upgrade is placed on the tile under the old item's owner.
					context.Input.PlaceNodeAt(upgrade, TrackMap.ToTile(item.GetOwner().WorldPosition), false);
					((ShopItem)upgrade).GetPrimaryService();
				}
			}
		}

		public IEnumerable<ShopItem> GetPieces()
		{
			return this.pieces;
		}

		public ControlBase BuildGrid(Effects.Train train, Kind kind)
		{
			// Deducts what was spent from level and clears the previous offers before new ones are
			// built.
			this.ResetStand();
			// The grid is extent.X by extent.Y tiles, which is 20 by 20 with the default extent,
			// and every tile starts as an EmptyTile.
			ControlBase grid = new ControlBase((int)this.extent.X, (int)this.extent.Y, true, Kind.Option0);
			for (int i = 0; i < grid.Width(); i++)
			{
				for (int j = 0; j < grid.Height(); j++)
				{
					grid.SetTile(i, j, new EmptyTile(new GridPoint2(i, j)));
				}
			}
			grid.Style = kind;
			List<Pair<int, ItemKind>> upgrades = new List<Pair<int, ItemKind>>();
			Dictionary<ItemKind, int> counts = new Dictionary<ItemKind, int>(DelegateEqualityComparer<ItemKind>.Default());
			foreach (WagonBase wagon in train.GetWagonList())
			{
				if (!counts.ContainsKey(wagon.GetKind()))
				{
					counts[wagon.GetKind()] = 0;
				}
				counts[wagon.GetKind()]++;
				// Each wagon below its MaxLevel adds a pair of next level and kind, so two equal
				// wagons add the same pair twice.
				if (wagon.GetLevel() < wagon.MaxLevel && wagon.GetKind() != ItemKind.None)
				{
					upgrades.Add(PairFactory.Create<int, ItemKind>(wagon.GetLevel() + 1, wagon.GetKind()));
				}
			}
			// Pairs that the previous build did not offer are picked first; once they run out,
			// picks come from the remaining pairs. With four pairs, one of them offered last time,
			// all three picks are fresh.
			List<Pair<int, ItemKind>> fresh = upgrades.Where(this.IsNotOffered).ToList<Pair<int, ItemKind>>();
			List<Pair<int, ItemKind>> chosen = new List<Pair<int, ItemKind>>();
			// At most three upgrades go into row 0; fewer pairs leave slots empty.
			for (int k = 0; k < 3; k++)
			{
				if (upgrades.Count > 0)
				{
					Pair<int, ItemKind> pick;
					if (fresh.Count > 0)
					{
						int index = this.random.NextIntBelow(fresh.Count);
						pick = fresh[index];
						fresh.RemoveAt(index);
						upgrades.Remove(pick);
					}
					else
					{
						int index2 = this.random.NextIntBelow(upgrades.Count);
						pick = upgrades[index2];
						upgrades.RemoveAt(index2);
					}
					int owned = this.CountOwned(train, pick.First, pick.Second);
					this.PlacePiece(grid, 0, k, new TierUnit(pick.Second, pick.First, owned, this), false);
					chosen.Add(pick);
				}
			}
			// Stored so that the next BuildGrid can prefer different upgrades.
			this.offeredUpgrades = chosen;
			// With replays enabled and the train head before x 50, a fixed set of three wagons and
			// an Option2 locomotive replaces the random offers.
			if (GameContext.EnableReplays && train.GetHeadPosition().X < 50f)
			{
				this.PlacePiece(grid, 1, 0, new Wagon(this, 0, ItemKind.Portal, 0), false);
				this.PlacePiece(grid, 1, 1, new Wagon(this, 0, ItemKind.Ghost, 0), false);
				this.PlacePiece(grid, 1, 2, new Wagon(this, 0, ItemKind.Supercharger, 0), false);
				this.PlacePiece(grid, 2, 1, new Locomotive(this, Kind.Option2), false);
			}
			else
			{
				List<ItemKind> kinds = new List<ItemKind>();
				kinds.Add(ItemKind.Box);
				kinds.Add(ItemKind.Compass);
				kinds.Add(ItemKind.Light);
				kinds.Add(ItemKind.Collector);
				kinds.Add(ItemKind.Tank);
				kinds.Add(ItemKind.Crafting);
				kinds.Add(ItemKind.Dynamite);
				kinds.Add(ItemKind.Buff);
				// SlotMachine needs both the setting and the debug camera; allowing mods adds Buff
				// a second time.
				if (GameContext.GetCurrent().GetSettings().GetBool("SupporterWagon", false) && GameContext.GetUseDebugCamera())
				{
					kinds.Add(ItemKind.SlotMachine);
				}
				if (GameContext.GetCurrent().GetAllowMods())
				{
					kinds.Add(ItemKind.Buff);
				}
				kinds.Add(ItemKind.Transformer);
				kinds.Add(ItemKind.Cannon);
				kinds.Add(ItemKind.Mine);
				kinds.Add(ItemKind.Brake);
				if (train.GetTrainClass() == Kind.Option1)
				{
					kinds.Add(ItemKind.Milk);
				}
				// List.Remove drops only the first match, so when Buff was added twice, a train
				// carrying a BuffWagon still leaves one Buff in the pool.
				if (train.GetWagonList().Any((WagonBase q) => q is LightWagon))
				{
					kinds.Remove(ItemKind.Light);
				}
				if (train.GetWagonList().Any((WagonBase q) => q is MilkWagon))
				{
					kinds.Remove(ItemKind.Milk);
				}
				if (train.GetWagonList().Any((WagonBase q) => q is CompassWagon))
				{
					kinds.Remove(ItemKind.Compass);
				}
				if (train.GetWagonList().Any((WagonBase q) => q is BuffWagon))
				{
					kinds.Remove(ItemKind.Buff);
				}
				// wagonTable is a field and is not reset in BuildGrid.
				foreach (ItemKind itemKind in kinds)
				{
					this.wagonTable.AddWeight(itemKind, 1f);
				}
				this.offeredKinds.Clear();
				// Three draws, each followed by Disable on the drawn kind before the next draw;
				// each new wagon gets the train's current count of that kind, or 0 when the train
				// has none.
				for (int l = 0; l < 3; l++)
				{
					ItemKind picked = ItemKind.None;
					picked = this.wagonTable.PickFrom(this.random);
					int count = 0;
					counts.TryGetValue(picked, out count);
					this.PlacePiece(grid, 1, l, new Wagon(this, count, picked, 0), false);
					this.offeredKinds.Add(picked);
					this.wagonTable.Disable(picked);
				}
				bool advanced = false;
				// For Option8, the first PlayerProgress entity decides between a Totem and a
				// locomotive; if none is found, a Totem is offered.
				if (kind == Kind.Option8)
				{
					EntityFilter<PlayerProgress> filter = base.CreateFilter<PlayerProgress>(false);
					filter.Refresh();
					if (filter.Items.Count > 0)
					{
						advanced = filter.Items.First<PlayerProgress>().IsAdvanced();
					}
					filter.Dispose();
				}
				// Option0 leaves the engine slot empty.
				if (kind == Kind.Option8 && !advanced)
				{
					this.PlacePiece(grid, 2, 1, new Totem(this), false);
				}
				else if (kind != Kind.Option0)
				{
					this.PlacePiece(grid, 2, 1, new Locomotive(this, kind), false);
				}
			}
			grid.Overlay = new GridBounds((Scalar)5, Scalar.Zero());
			return grid;
		}

		public void ResetStand()
		{
			this.SetStoppedFlag(false);
			StatisticsUpdate.Schedule(this, StatisticsType.BoltsSpent, StatisticsCategory.Add, (float)this.spent, null, null);
			// Deducts what was spent: level 10 with 4 spent becomes 6.
			this.SetLevel(this.GetFreeSpace());
			foreach (ShopItem item in this.pieces)
			{
				item.SetAwake(false);
			}
			if (this.robot != null)
			{
				this.robot.SetAwake(false);
				this.robot = null;
				this.vehicleSignal.Remove(this);
			}
			this.pieces.Clear();
			this.piecesSync.Remove(this);
			// With pieces now empty, this sets spent to 0.
			this.RecountSpent();
		}

		private int RowY(int row)
		{
			// Heights for the upgrade, new-wagon and engine rows; any row other than 0 or 1 maps
			// to 7.
			if (row == 0)
			{
				return 17;
			}
			if (row == 1)
			{
				return 12;
			}
			return 7;
		}

		private void PlacePiece(ControlBase grid, int row, int column, ShopItem item, bool notify = false)
		{
			// Row 1, column 2 lands at x 4, y 10 and gets slot number 5; column positions wrap
			// every three.
			int y = this.RowY(row) - 2;
			int x = 2 * (column % 3);
			this.pieces.Add(item);
			// BuildGrid passes false, so it does not call piecesSync for each piece it places.
			if (notify)
			{
				this.piecesSync.Remove(this);
			}
			grid.PlaceContentAt(x, y, item);
			item.SetQuantity(3 * row + column);
			item.GetPrimaryService();
		}

		public void AttachEngine(Character character, GridPoint2 tile)
		{
			// The robot starts 13 tiles right of the tile and one tile down, drifting down and
			// left, with the speaker parented to it.
			base.AddChild(new ComboEffect(tile, this, character));
			this.piecesSync.Remove(this);
			this.robot = new Robot(false);
			this.vehicleSignal.Remove(this);
			RadioSpeaker speaker = new RadioSpeaker();
			base.AddChild(speaker);
			base.AddChild(this.robot);
			((SceneNode)speaker).Parent = this.robot;
			((SceneNode)this.robot).Position2 = new Vector3((float)(tile.X + 13), -1f, 0f);
			((PhysicsBody)this.robot).Drift(new Vector3(-0.7f, -0.7f, 0f));
			this.robot.UpdateFacing();
		}

		public void Layout(GridPoint2 tile, Character character)
		{
			// The hints form a column five tiles right of the tile, each at the RowY height of its
			// row, with the save hint at y 0 and the continue hint one tile left of the tile.
			float column = (float)(tile.X + 5);
			if (this.lastColumn != column)
			{
				this.continueHint.SetSize(new Vector2(5.5f, 2.5f));
				this.continueHint.SetPosition(new Vector3((float)(tile.X - 1), (float)tile.Y, 0f));
				this.center = new Vector3(column, (float)tile.Y, 0f);
				this.upgradeHint.SetPosition(new Vector3(column, (float)this.RowY(0), 0f));
				this.upgradeHint.SetSize(new Vector2(9f, 4f));
				this.newWagonHint.SetPosition(new Vector3(column, (float)this.RowY(1), 0f));
				this.newWagonHint.SetSize(new Vector2(9f, 4f));
				this.newEngineHint.SetPosition(new Vector3(column, (float)this.RowY(2), 0f));
				this.newEngineHint.SetSize(new Vector2(9f, 4f));
				this.saveHint.SetPosition(new Vector3(column, 0f, 0f));
				this.saveHint.SetSize(new Vector2(9f, 2.5f));
				this.UpdateLabels();
				if (this.listeners != null)
				{
					// Each registered render pass is asked to track this screen after the layout
					// changes.
					ObjectLookup.ForEach<IRenderPass, StandScreen>(this.listeners, (IRenderPass pass, StandScreen screen) => pass.TrackDirty(screen), this);
				}
			}
			// Runs once per stop, and only on the master: the flag stays set until ResetStand
			// clears it, and the tutorial step is added at most once and only when none exists.
			if (!this.GetStoppedFlag() && this.IsMaster)
			{
				this.SetStoppedFlag(true);
				if (!this.tutorialShown)
				{
					if (!this.HasComponent<ShopTutorialStep>())
					{
						base.AddChild(new ShopTutorialStep(this.upgradeHint.GetPosition(), this.newWagonHint.GetPosition(), this.newEngineHint.GetPosition(), character));
					}
					this.tutorialShown = true;
				}
			}
		}

		public void Draw(FrameContext frame)
		{
			// Hints are drawn only while the station view (blueprint radius) is open.
			if (frame.Input2.ZoomLevel > 0f)
			{
				this.saveHint.Draw(frame);
				this.continueHint.Draw(frame);
				this.upgradeHint.Draw(frame);
				this.newWagonHint.Draw(frame);
				this.newEngineHint.Draw(frame);
			}
		}

		public bool CanFit(ShopItem item)
		{
			// Compares the free budget with the item's Thrust, the same value RecountSpent adds up
			// as cost.
			return this.GetFreeSpace() >= item.Thrust();
		}

		private void UpdateLabels()
		{
			// Skipped while no pieces exist, which covers the call from the constructor.
			if (this.pieces.Count != 0)
			{
				string[] labels = new string[3];
				// Asian scripts get twice the spacing.
				string padding = (LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()) ? "        " : "    ");
				labels[0] = (LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()) ? "        " : "    ");
				labels[1] = (LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()) ? "        " : "    ");
				labels[2] = (LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()) ? "        " : "    ");
				foreach (ShopItem item in this.pieces)
				{
					// Each placed item appends its Thrust to the label of its row, where the row
					// is Drag divided by 3; items with -1 and rows past 2 are ignored. Two row-1
					// items costing 2 and 3 add a padded 2 and a padded 3.
					if (item.Drag() != -1)
					{
						int row = item.Drag() / 3;
						if (row <= 2)
						{
							labels[row] = labels[row] + padding + item.Thrust().ToString() + "   ";
						}
					}
				}
				this.continueHint.SetText(Strings.GetText(Strings.Instance.ContinueStandHere), null);
				this.saveHint.SetText(Strings.GetText(Strings.Instance.SaveAndExitStandHere), null);
				this.upgradeHint.SetText(labels[0] + "\n " + Strings.GetText(Strings.Instance.WagonUpgrade), null);
				this.newWagonHint.SetText(labels[1] + "\n " + Strings.GetText(Strings.Instance.NewWagon), null);
				padding = (LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage()) ? "                 " : "         ");
				// The engine hint shows costs for a locomotive, only padding for a totem, and a
				// to-be-continued text when the engine slot is empty.
				if (this.pieces.Any((ShopItem q) => q is Locomotive))
				{
					this.newEngineHint.SetText(padding + labels[2] + "\n " + Strings.GetText(Strings.Instance.NewEngine), null);
				}
				else if (this.pieces.Any((ShopItem q) => q is Totem))
				{
					this.newEngineHint.SetText(padding + "\n " + Strings.GetText(Strings.Instance.NewEngine), null);
				}
				else
				{
					this.newEngineHint.SetText(Strings.GetText(Strings.Instance.ToBeContinued), null);
				}
				this.GetSaveButton().SetTextOffset(9f, 0.5f);
			}
		}

		public void PreDraw(FrameContext frame)
		{
			if (this.robot != null)
			{
				// A local worker standing in the save hint makes the robot show its explanation
				// once, and leaving hides it; the text depends on whether replays are enabled.
				if (this.GetSaveButton().FindInside(frame.Input.GetUnits(), (Worker q) => q.IsLocal) != null)
				{
					if (!this.robot.textLabel.IsNotHidden())
					{
						if (GameContext.EnableReplays)
						{
							this.robot.SetLabelText(Strings.GetText(Strings.Instance.SavegamesFullVersionOnly));
						}
						else
						{
							this.robot.SetLabelText(Strings.GetText(Strings.Instance.SaveAndQuitExplanation));
						}
						this.robot.textLabel.Show();
						return;
					}
				}
				else
				{
					this.robot.textLabel.Hide();
				}
			}
		}

		private void RecountSpent()
		{
			// The old free space is kept so that labels refresh only when it changes.
			int before = this.GetFreeSpace();
			this.spent = 0;
			foreach (ShopItem item in this.pieces)
			{
				// A piece counts as spent when a worker or a wagon holds it, or when its GetLayer
				// is true.
				if (item.Parent is Worker || item.GetLayer() || item.Parent is WagonBase)
				{
					this.spent += item.Thrust();
				}
			}
			if (before != this.GetFreeSpace())
			{
				this.UpdateLabels();
			}
		}

		public void Prepare(UpdateContext context)
		{
			this.RecountSpent();
		}

		public void Apply(UpdateContext context)
		{
			// Pieces with GetLayer true are detached and, if they are wagons, unlinked from their
			// train; pieces held by a worker or a wagon are left as they are; all other pieces get
			// GetSecondaryService.
			foreach (ShopItem item in this.pieces)
			{
				if (item.Parent is Worker || item.GetLayer() || item.Parent is WagonBase)
				{
					if (item.GetLayer())
					{
						((SceneNode)item).Parent = null;
						Wagon wagon;
						if (ObjectLookup.TryCast<Wagon, ShopItem>(item, out wagon))
						{
							wagon.SetTrain(null);
						}
					}
				}
				else
				{
					item.GetSecondaryService();
				}
			}
			int index = 0;
			// While spending exceeds level, GetSecondaryService is called on the pieces in list
			// order, with a recount on each pass, until the budget fits.
			while (this.spent > this.GetLevel())
			{
				this.RecountSpent();
				if (this.pieces.Count > index)
				{
					this.pieces[index].GetSecondaryService();
					index++;
				}
			}
		}

		public void AddLevel(int amount = 1)
		{
			this.SetLevel(this.GetLevel() + amount);
			// Records the new level as a maximum statistic.
			StatisticsUpdate.Schedule(this, StatisticsType.MaxScrews, StatisticsCategory.Max, (float)this.GetLevel(), null, null);
		}

		public void SetProgress(float value, bool save)
		{
			// Save progress applies only without replays; otherwise the value drives the continue
			// hint. The other hint is always reset and hidden.
			if (save && !GameContext.EnableReplays)
			{
				this.saveHint.SetProgress(value);
				this.saveHint.SetVisible(value > 0f);
				this.continueHint.SetProgress(0f);
				this.continueHint.SetVisible(false);
			}
			else
			{
				this.continueHint.SetProgress(value);
				this.continueHint.SetVisible(value > 0f);
				this.saveHint.SetProgress(0f);
				this.saveHint.SetVisible(false);
			}
			// A positive value starts the confirm sound under the name uiConfirm; zero or less
			// stops it.
			if (value > 0f)
			{
				GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_UI_confirm", null, Kind.Option0, "uiConfirm");
				return;
			}
			GameContext.GetCurrent().GetUserSession().StopSoundByName("uiConfirm");
		}

		private void ApplyPieces(Context context, List<ShopItem> value)
		{
			(context as StandScreen).pieces = value;
			this.UpdateLabels();
		}

		private bool IsNotOffered(Pair<int, ItemKind> upgrade)
		{
			// Compares against the upgrades chosen by the previous BuildGrid.
			return !this.offeredUpgrades.Contains(upgrade);
		}

		private Sender levelSync;

		private Sender piecesSync;

		private Sender stoppedSync;

		/// <summary>
		/// Total budget; GetFreeSpace subtracts spent from it.
		/// </summary>
		private int level;

		/// <summary>
		/// Sum of Thrust over the pieces that RecountSpent counts.
		/// </summary>
		private int spent;

		private Hint continueHint;

		private Hint saveHint;

		private Hint upgradeHint;

		private Hint newWagonHint;

		private Hint newEngineHint;

		/// <summary>
		/// Kinds drawn in the latest BuildGrid.
		/// </summary>
		private List<ItemKind> offeredKinds = new List<ItemKind>();

		private List<Pair<int, ItemKind>> offeredUpgrades = new List<Pair<int, ItemKind>>();

		private WeightedTable<ItemKind> wagonTable = new WeightedTable<ItemKind>();

		/// <summary>
		/// Center and half-size of GetBounds; the X and Y of extent also set the grid size.
		/// </summary>
		private Vector3 center = new Vector3(10f, 15f, 0.1f);

		private Vector3 extent = new Vector3(20f, 20f, 0f);

		/// <summary>
		/// Offers in placement order, including upgraded items moved to the end.
		/// </summary>
		private List<ShopItem> pieces = new List<ShopItem>();

		private Wagon selectedPiece;

		private bool stopped;

		/// <summary>
		/// Set once the first tutorial step is handled, so the step is not added again.
		/// </summary>
		private bool tutorialShown;

		private Loader random;

		private Robot robot;

		private int lastColumn = -1;

		protected Sender vehicleSignal;
	}
}
