/*
 * Implements a shop wagon that a worker can carry, drop onto a train car or couple to a train, and
 * that shows a popup describing its type and level. Four Sender fields replicate the type, the
 * train it is attached to, the upgrade level and the upgrade step, and their setters feed back
 * into SetWagonType, SetTrain, SetQuantity and RebuildInfoPanel. RebuildInfoPanel replaces the
 * child WagonBase model and rebuilds the popup, whose per-frame callback opens a detail dialog
 * when the secondary action is pressed. Each frame, Add follows the carrying worker's animation
 * pose until the wagon is attached to a train, after which its position and rotation are local to
 * that train.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Newtonsoft.Json.Linq;
using Effects;
using Game.Terrain;
using Rendering;
using Callbacks;
using Support;
using Layout;
using Components;
using Contracts;
using Gameplay;
using Entities;
using Screens;
using Scripting;
using Interop2;
using Protocols;
using Statistics;
using Profiles;
using Discord;
using Presentation;

namespace Wagons
{
	/// <summary>
	/// Wagon is both a shop item and an ITrackPiece; the interface members are mapped onto the
	/// class's own Position2 and Velocity accessors further down.
	/// </summary>
	public class Wagon : ShopItem, ITrackPiece, IEntityBehavior, IAnimatable, Scripting.IUpdatable, IRenderVisitor
	{
		/// <summary>
		/// Observers replicates the wagon type, AttachedTracks the train this wagon hangs on, and
		/// ExtraFlags the upgrade level; all three are created in Initialize.
		/// </summary>
		protected Sender Observers; public Sender AttachedTracks; public Sender ExtraFlags;
		/// <summary>
		/// Replicates upgradeStep; a received value also rebuilds the info panel.
		/// </summary>
		protected Sender IntegerValues;
		/// <summary>
		/// Added to base.Thrust() at the end of RebuildInfoPanel to give the final index.
		/// </summary>
		protected int upgradeStep;
		/// <summary>
		/// Read through Drag() and written through SetQuantity; it decides which Buff upgrade text
		/// is used and whether bonus columns appear in the detail dialog.
		/// </summary>
		private int upgradeLevel;

		public MeshBuilder GetStaticMesh () { return this.meshBuilder; }
		/// <summary>
		/// Pushes every synced sender in a fixed order, so a reader must pull them back in exactly
		/// this order.
		/// </summary>
		public override void Serialize (ref LqBuffer buffer)
		{
			buffer.PushAll (this.Observers, AttachedTracks, ExtraFlags, IntegerValues, OwnerSync, SlotSync, QuantitySync, PlacedSync, PositionXMotion, PositionYMotion, VelocityXMotion, VelocityYMotion, StateMotion, updateQueue, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slots);
		}
		public override Vector3 Velocity2 ()
		{
			return this.Movement;
		}
		public override void Velocity (Vector3 value)
		{
			this.Movement = value;
		}
		/// <summary>
		/// When attached to a train, the position is kept locally and the matrix is invalidated,
		/// not passed to the base setter.
		/// </summary>
		public override Vector3 Position2
		{
			get {
				return this.position;
			}
			set {
				if (this.GetLayer () != null) {
					this.position = value;
					this.InvalidateMatrix ();
					return;
				}
				base.Position2 = value;
			}
		}
		/// <summary>
		/// Returns the rotation field; SetVelocity below is its setter and follows the same
		/// attached/detached rule as Position2.
		/// </summary>
		public override Vector3 Velocity ()
		{
			return this.rotation;
		}
		public override void SetVelocity (Vector3 value)
		{
			if (this.GetLayer () != null) {
				this.rotation = value;
				this.InvalidateMatrix ();
				return;
			}
			base.SetVelocity (value);
		}
		public int Drag ()
		{
			return this.upgradeLevel;
		}
		/// <summary>
		/// Setting the level rebuilds the whole panel and model, so the model always sees the
		/// current level.
		/// </summary>
		public void SetQuantity (int level)
		{
			this.upgradeLevel = level;
			this.RebuildInfoPanel ();
		}
		public ItemKind Thrust ()
		{
			return this.wagonType;
		}
		/// <summary>
		/// A type change throws away the old model and popup through RebuildInfoPanel.
		/// </summary>
		public void SetWagonType (ItemKind kind)
		{
			this.wagonType = kind;
			this.Observers.Remove (this);
			this.RebuildInfoPanel ();
		}
		public override SceneObject FindSelectableRoot ()
		{
			if (this.IsPlacing) {
				return null;
			}
			return base.FindSelectableRoot ();
		}
		/// <summary>
		/// Maps the wagon type to a base index and four string ids, recreates the model, and
		/// rebuilds the popup and its detail dialog; a type outside the listed cases sets index -1
		/// and leaves every id but the description at None.
		/// </summary>
		protected virtual void RebuildInfoPanel ()
		{
			Strings.Instance descriptionId = Strings.Instance.NormalTrainEngineDescription;
			Strings.Instance upgradeId = Strings.Instance.None;
			Strings.Instance nameId = Strings.Instance.None;
			Strings.Instance descriptionExtended = Strings.Instance.None;
			switch (this.wagonType) {
			case ItemKind.Tank:
				base.SetIndex (1);
				descriptionId = Strings.Instance.TankWagonDescription;
				upgradeId = Strings.Instance.TankWagonUpgrade;
				nameId = Strings.Instance.TankWagonName;
				descriptionExtended = Strings.Instance.TankWagonDescriptionExtended;
				break;
			case ItemKind.Light:
				base.SetIndex (1);
				descriptionId = Strings.Instance.LightWagonDescription;
				upgradeId = Strings.Instance.LightWagonUpgrade;
				nameId = Strings.Instance.LightWagonName;
				descriptionExtended = Strings.Instance.LightWagonDescriptionExtended;
				break;
			case ItemKind.Compass:
				base.SetIndex (1);
				descriptionId = Strings.Instance.CompassWagonDescription;
				upgradeId = Strings.Instance.CompassWagonUpgrade;
				nameId = Strings.Instance.CompassWagonName;
				descriptionExtended = Strings.Instance.CompassWagonDescriptionExtended;
				break;
			case ItemKind.Transformer:
				base.SetIndex (1);
				descriptionId = Strings.Instance.TransformerWagonDescription;
				upgradeId = Strings.Instance.TransformerWagonUpgrade;
				nameId = Strings.Instance.TransformerWagonName;
				descriptionExtended = Strings.Instance.TransformerWagonDescriptionExtended;
				break;
			case ItemKind.SlotMachine:
				base.SetIndex (1);
				descriptionId = Strings.Instance.SlotWagonDescription;
				upgradeId = Strings.Instance.SlotWagonUpgrade;
				nameId = Strings.Instance.SlotWagonName;
				descriptionExtended = Strings.Instance.SlotWagonDescriptionExtended;
				break;
			case ItemKind.Crafting:
				base.SetIndex (1);
				descriptionId = Strings.Instance.CraftingWagonDescription;
				upgradeId = Strings.Instance.CraftingWagonUpgrade;
				nameId = Strings.Instance.CraftingWagonName;
				descriptionExtended = Strings.Instance.CraftingWagonDescriptionExtended;
				break;
			case ItemKind.Milk:
				base.SetIndex (2);
				descriptionId = Strings.Instance.MilkWagonDescription;
				upgradeId = Strings.Instance.MilkWagonUpgrade;
				nameId = Strings.Instance.MilkWagonName;
				descriptionExtended = Strings.Instance.MilkWagonDescriptionExtended;
				break;
			case ItemKind.Supercharger:
				base.SetIndex (2);
				descriptionId = Strings.Instance.SuperChargerDescription;
				upgradeId = Strings.Instance.SuperChargerWagonUpgrade;
				nameId = Strings.Instance.SuperChargerWagonName;
				descriptionExtended = Strings.Instance.SuperChargerDescriptionExtended;
				break;
			case ItemKind.Box:
				base.SetIndex (2);
				descriptionId = Strings.Instance.BoxWagonDescription;
				upgradeId = Strings.Instance.BoxWagonUpgrade;
				nameId = Strings.Instance.BoxWagonName;
				descriptionExtended = Strings.Instance.BoxWagonDescriptionExtended;
				break;
			case ItemKind.Dynamite:
				base.SetIndex (2);
				descriptionId = Strings.Instance.DynamiteWagonDescription;
				upgradeId = Strings.Instance.DynamiteWagonUpgrade;
				nameId = Strings.Instance.DynamiteWagonName;
				descriptionExtended = Strings.Instance.DynamiteWagonDescriptionExtended;
				break;
			case ItemKind.Buff:
				base.SetIndex (2);
				descriptionId = Strings.Instance.BucketBuffWagonDescription;
				// Only level 1 uses the first Buff upgrade text; levels 0, 2 and above all use the
				// second.
				if (Drag () == 1)
					upgradeId = Strings.Instance.BucketBuffWagonUpgrade;
				else
					upgradeId = Strings.Instance.BucketBuffWagonUpgrade2;
				nameId = Strings.Instance.BucketBuffWagonName;
				descriptionExtended = Strings.Instance.BucketBuffWagonDescriptionExtended;
				break;
			case ItemKind.Ghost:
				base.SetIndex (2);
				descriptionId = Strings.Instance.GhostWagonDescription;
				upgradeId = Strings.Instance.GhostWagonUpgrade;
				nameId = Strings.Instance.GhostWagonName;
				descriptionExtended = Strings.Instance.GhostWagonDescriptionExtended;
				break;
			case ItemKind.Brake:
				base.SetIndex (2);
				descriptionId = Strings.Instance.BrakeWagonDescription;
				upgradeId = Strings.Instance.BrakeWagonUpgrade2;
				nameId = Strings.Instance.BrakeWagonName;
				descriptionExtended = Strings.Instance.BrakeWagonDescriptionExtended;
				break;
			case ItemKind.Collector:
				base.SetIndex (2);
				descriptionId = Strings.Instance.CollectorWagonDescription;
				upgradeId = Strings.Instance.CollectorWagonUpgrade;
				nameId = Strings.Instance.CollectorWagonName;
				descriptionExtended = Strings.Instance.CollectorWagonDescriptionExtended;
				break;
			case ItemKind.Mine:
				base.SetIndex (2);
				descriptionId = Strings.Instance.MinerWagonDescription;
				upgradeId = Strings.Instance.MinerWagonUpgrade;
				nameId = Strings.Instance.MinerWagonName;
				descriptionExtended = Strings.Instance.MinerWagonDescriptionExtended;
				break;
			default:
				base.SetIndex (-1);
				break;
			}
			// The old model is destroyed before the replacement is created, so at most one model
			// is ever parented to this wagon.
			if (this.wagonModel != null) {
				this.wagonModel.Destroy();
				this.wagonModel = null;
			}
			// Create may return null. In that case the popup, description and render state
			// are not rebuilt at all.
			this.wagonModel = WagonBase.Create (this.wagonType);
			if (this.wagonModel != null) {
				// The level is copied into the model here, so SetLevel must run before
				// SetWagonType for the model to see it.
				this.wagonModel.SetLevel (this.Drag ());
				this.wagonModel.Parent = this;
				this.renderState = this.wagonModel.RenderState;
				// The plain description is used unless the TierUnit branch below replaces it with
				// the model-formatted upgrade text.
				this.description = Strings.GetText (descriptionId);
				if (this.infoPopup != null) {
					this.infoPopup.Destroy (false);
					this.infoPopup = null;
				}
				if (this is TierUnit) {
					this.description = this.wagonModel.FormatDescription (Strings.GetText (upgradeId));
				}
				LayoutElement title;
				// With no name sprite registered for this type the title is plain text; otherwise
				// a RichText shows the sprite node found under that name before the description.
				if (string.IsNullOrEmpty (WagonNames.GetWagonName (Thrust ()))) {
					title = new TextLabel (this.description, false);
					(title as TextLabel).FontScale = 3f;
				} else {
					title = new RichText (new ShapeTimeline ("\uE000 " + this.description, new List<SpriteAnimation> {
						((SceneObject)this).GetPrimaryService ().FindNode (WagonNames.GetWagonName (Thrust ()))
					}), false);
					(title as RichText).FontScale = 3f;
				}
				// The prompt advertises the same SecondaryAction button that the update callback
				// below listens for.
				Profiles.ButtonPrompt infoPrompt = new Profiles.ButtonPrompt (Strings.GetText (Strings.Instance.Info), new ControllerState.Button[] {
					ControllerState.Button.SecondaryAction
				});
				infoPrompt.FontScale = 3f;
				LayoutElement panel = (StackPanel)NodeBuilder.CreateStyled (null, null, null, null, null, null, null, null, null, null).WithStyle (
					(StackPanel)NodeBuilder.Create ()
						.WithStyle (title, null, null, null, null, null, null, null, null)
						.WithStyle (infoPrompt, null, new Vector4? (new Vector4 (0f, 0.05f, 0f, 0f)), null, null, null, null, new GameEngine.Align? (GameEngine.Align.Right | GameEngine.Align.Up), new GameEngine.AxisMatch? (GameEngine.AxisMatch.None)),
					new Vector4? (new Vector4 (0.025f, 0.035f, 0.025f, 0.025f)), null, null, null, null, null, null, null, null, null, null, null);
				// Cleared on every rebuild so a dialog left open by a previous model cannot block
				// the new popup.
				this.infoDialogOpen = false;
				panel.UpdateCallback += delegate(GameTime gameTime, Controller input, bool handled) {
					// The dialog opens only once per press: it needs the popup to be shown, no
					// dialog open already, and the button to be pressed on the given controller.
					if (!this.infoDialogOpen && this.infoPopup != null && this.infoPopup.IsShown () && GameContext.GetCurrent ().GetWorldState ().IsPressed (ControllerState.Button.SecondaryAction, true, controller: input)) {
						// When the callback gets no controller, the one that pressed the button is
						// looked up so the dialog can be focused on it.
						Controller activeInput = input ?? GameContext.GetCurrent ().GetWorldState ().FindPressed (ControllerState.Button.SecondaryAction, true);
						this.infoDialogOpen = true;
						this.infoPopup.BeginFadeOut ();
						string[] lines = Strings.GetText (descriptionExtended).Split (new char[] {
							'\n'
						});
						List<Pair<string, string>> rows = this.wagonModel.GetStats ();
						List<LayoutElement> items = new List<LayoutElement> ();
						for (int i = 0; i < lines.Length; i++) {
							string line = lines [i];
							if (i >= rows.Count) {
								items.Add (new TextLabel (line, false));
								break;
							}
							Pair<string, string> row = rows [i];
							LayoutElement cell = null;
							// A value starting with "Emoji/" is loaded as an image, not printed as
							// text.
							if (row.First.StartsWith ("Emoji/")) {
								cell = new ScalableNode (GameContext.GetCurrent ().GetScreenManager ().LoadSettings (row.First), 0.041f);
								cell.Padding = new Vector4 (-0.007f);
							} else {
								cell = new TextLabel (row.First, false);
							}
							// An empty second column leaves the cell as it is; a non-emoji second
							// column is shown in dark orange only when the level is above 0 and is
							// dropped at level 0.
							if (!string.IsNullOrEmpty (row.Second)) {
								if (row.Second.StartsWith ("Emoji/")) {
									ScalableNode icon = new ScalableNode (GameContext.GetCurrent ().GetScreenManager ().LoadSettings (row.Second), 0.041f);
									icon.Padding = new Vector4 (-0.007f);
									cell = (StackPanel)NodeBuilder.CreateStyled (null, null, null, null, null, null, null, null, new GameEngine.Stacking? (GameEngine.Stacking.Horizontal), null)
										.WithStyle (cell, null, null, null, null, null, null, null, null)
										.WithStyle (icon, null, null, null, null, null, null, null, null);
								} else if (this.Drag () > 0) {
									TextLabel bonus = new TextLabel (row.Second, false);
									bonus.TextColor = Color.DarkOrange;
									cell = (StackPanel)NodeBuilder.CreateStyled (null, null, null, null, null, null, null, null, new GameEngine.Stacking? (GameEngine.Stacking.Horizontal), null)
										.WithStyle (cell, null, null, null, null, null, null, null, null)
										.WithStyle (bonus, null, null, null, null, null, null, null, null, null, null, false);
								}
							}
							// Each row lays out the description line first and then its stat cell,
							// with a small top margin between rows.
							StackPanel item = (StackPanel)NodeBuilder.CreateToggle ()
								.WithStyle (new TextLabel (line, false), null, null, null, null, null, null, null, null, null, null, false)
								.WithStyle (cell, null, null, null, null, null, null, null, null);
							item.Margin = new Vector4 (0f, 0.015f, 0f, 0f);
							items.Add (item);
						}
						// The picture is loaded from "Wagons/" plus the model's render state name,
						// so each model needs an asset under that path.
						string modelName = this.wagonModel.RenderState.Name;
						NodeBuilder dialogBuilder = NodeBuilder.CreateStyled (null, null, null, null, null, null, null, null, null, null);
						NodeBuilder content = NodeBuilder.Create ()
							.WithStyle (new TextLabel (this.description, false), null, null, null, null, null, null, null, null, null, null, false)
							.WithStyle (new TextLabel (" ", false), null, null, null, null, null, null, null, null, null, null, false)
							.WithChildren (items);
						ScalableNode picture = new ScalableNode (((SceneObject)this).GetPrimaryService ().LoadSettings ("Wagons/" + modelName), 0.2f);
						StackPanel body = (StackPanel)content
							.WithStyle (picture, null, null, null, null, null, null, new GameEngine.Align? (GameEngine.Align.CenterV | GameEngine.Align.CenterH), new GameEngine.AxisMatch? (GameEngine.AxisMatch.None))
							.WithStyle (new Profiles.Spacer (new Vector2 (0.45f, 0f)), null, null, null, null, null, null, null, null);
						LayoutElement dialogContent = (StackPanel)dialogBuilder.WithStyle (body, null, null, null, null, null, null, null, null, null, new float? (1f), null, null);
						((OptInPanel)(object)MenuFactory2.CreateHoverPopup (Strings.GetText (nameId), dialogContent, delegate {
							this.infoDialogOpen = false;
						}, false)).ActiveInput = activeInput;
					}
				};
				// The new popup starts faded out; Add fades it in when its conditions are met.
				this.infoPopup = LabelFactory.Wrap (panel, true, GameEngine.Align.CenterH | GameEngine.Align.Down);
				this.infoPopup.BeginFadeOut ();
				this.Attach (this.infoPopup);
			}
			// All three branches set the index to base.Thrust() plus upgradeStep; with
			// base.Thrust() at 2 and a step of 1 the index becomes 3.
			if (base.Thrust () <= 1) {
				base.SetIndex (base.Thrust () + this.upgradeStep);
				return;
			}
			if (base.Thrust () == 2) {
				base.SetIndex (base.Thrust () + this.upgradeStep);
				return;
			}
			if (base.Thrust () >= 3) {
				base.SetIndex (base.Thrust () + this.upgradeStep);
			}
		}
		/// <summary>
		/// The wagon counts as solid only while it is being placed.
		/// </summary>
		public override bool IsSolid
		{
			get { return this.IsPlacing; }
		}
		private string description = string.Empty;
		public WagonBase GetLayer ()
		{
			return this.currentTrain;
		}
		public void SetTrain (WagonBase train)
		{
			// Attaching to the same train again would add this wagon to AttachedParts twice, so it
			// returns early.
			if (train == this.currentTrain) {
				return;
			}
			// These branches keep this wagon in the AttachedParts list of exactly the train it points to,
			// and in no other.
			if (train == null) {
				if (this.currentTrain != null) {
					this.currentTrain.AttachedParts.Remove (this);
				}
			} else {
				if (this.currentTrain == null) {
					train.AttachedParts.Add (this);
				} else {
					if (this.currentTrain != train) {
						this.currentTrain.AttachedParts.Remove (this);
						train.AttachedParts.Add (this);
					}
				}
			}
			this.currentTrain = train;
			// On a train the wagon uses a local matrix, is settled and pinned, and the train model
			// is set to idle.
			if (this.GetLayer () != null) {
				this.GetLayer ().RenderState.Play (AnimationData.Type.Idle);
				this.useLocalMatrix = true;
				this.Settled = true;
				this.Pinned = true;
				base.HasPendingOverride = false;
			} else {
				this.useLocalMatrix = false;
				this.Settled = false;
				base.HasPendingOverride = false;
				this.Pinned = false;
				base.Position2 = Vector3.Zero;
				base.SetVelocity (Vector3.Zero);
			}
			this.AttachedTracks.Remove (this);
		}
		public override void Destroy()
		{
			// Detaching first removes this wagon from the train's AttachedParts before the children are
			// released.
			this.SetTrain (null);
			base.Destroy();
		}
		public bool IsBlocked ()
		{
			return false;
		}
		public void SetSelectable (bool value)
		{
		}
		public bool IsLocked ()
		{
			return false;
		}
		public void ApplyState (bool value)
		{
		}
		/// <summary>
		/// GetMass always returns 1.6, Mass ignores its argument, and the lock and selection
		/// members above do nothing.
		/// </summary>
		public float GetMass ()
		{
			return 1.6f;
		}
		public void Mass (float value)
		{
		}
		Vector3 ITrackPiece.Position { get { return this.Position2; } set { this.Position2 = value; } }
		/// <summary>
		/// The track direction reads and writes the rotation, while SetOffset below writes Movement
		/// through the Velocity overload.
		/// </summary>
		Vector3 ITrackPiece.Direction { get { return this.Velocity (); } set { this.SetVelocity (value); } }
		void ITrackPiece.SetOffset (Vector3 value) { this.Velocity (value); }
		/// <summary>
		/// Replaces the base class's motion senders with the wagon's own: the velocity and position
		/// motions are released, and the x and y notifiers are rebuilt against the local position
		/// field.
		/// </summary>
		public override void Initialize ()
		{
			base.Initialize ();
			this.VelocityXMotion.TryRelease ();
			this.VelocityYMotion.TryRelease ();
			this.PositionXMotion.TryRelease ();
			this.PositionYMotion.TryRelease ();
			this.xNotifier.TryRelease ();
			this.yNotifier.TryRelease ();
			// The setters compare the value first, so the matrix is invalidated only when the
			// coordinate actually changes.
			this.xNotifier = LqFactory.Create<float> (this.animationClock, owner => ((Wagon)owner).position.X, (owner, value) => {
				Wagon wagon = (Wagon)owner;
				if (wagon.position.X != value) {
					wagon.position.X = value;
					wagon.InvalidateMatrix ();
				}
			});
			this.yNotifier = LqFactory.Create<float> (this.animationClock, owner => ((Wagon)owner).position.Y, (owner, value) => {
				Wagon wagon = (Wagon)owner;
				if (wagon.position.Y != value) {
					wagon.position.Y = value;
					wagon.InvalidateMatrix ();
				}
			});
			// The type travels as a byte, so ItemKind values must fit in 0 to 255; applying a
			// received value runs the full SetWagonType rebuild.
			this.Observers = LqFactory.Create<byte> (Priority.High, owner => (byte)((Wagon)owner).Thrust (), (owner, value) => ((Wagon)owner).SetWagonType ((ItemKind)value));
			// The train travels as a reference that FindById resolves; applying it goes through
			// SetTrain, which keeps the AttachedParts lists in step.
			this.AttachedTracks = NetSerializers.CreateSender<WagonBase> (Priority.Medium, owner => ((Wagon)owner).GetLayer (), (owner, value) => ((Wagon)owner).SetTrain (value), ((Context)this).FindById);
			this.IntegerValues = LqFactory.Create<int> (Priority.High, owner => ((Wagon)owner).upgradeStep, (owner, value) => {
				Wagon wagon = (Wagon)owner;
				wagon.upgradeStep = value;
				wagon.RebuildInfoPanel ();
			});
			// The level also travels as a byte, so levels above 255 wrap; 300 would arrive as 44.
			this.ExtraFlags = LqFactory.Create<byte> (Priority.High, owner => (byte)((Wagon)owner).Drag (), (owner, value) => {
				Wagon wagon = (Wagon)owner;
				wagon.SetQuantity (value);
				wagon.RebuildInfoPanel ();
			});
		}
		/// <summary>
		/// The 1.6 by 0.9 shape is passed to the base constructor, with -1 as its last argument.
		/// </summary>
		public Wagon (StandScreen screen, int step, ItemKind kind = ItemKind.None, int level = 0) : base (new Shape (1.6f, 0.9f, 0f, 0f), screen, -1)
		{
			this.upgradeStep = step;
			// An empty placeholder popup exists from the start, so Add and OnActionUpdated have a
			// popup to work on even if no model is ever created.
			this.infoPopup = LabelFactory.CreateEmptyMessage ("");
			this.infoPopup.BeginFadeOut ();
			// The level is set before the type, because SetWagonType's rebuild copies the current
			// level into the new model.
			this.SetQuantity (level);
			this.SetWagonType (kind);
		}
		public virtual bool CanAttach (WagonBase train)
		{
			// A wagon can attach only to a wagon on a train, and only when the train has room for it or
			// can give up the wagon it replaces.
			return train.GetTrain () != null && (train.GetTrain ().HasRoomForCars () || train.GetTrain ().CanRemoveWagon (train, this.GetSlot () != null));
		}
		public override void Reset ()
		{
			base.Reset ();
		}
		/// <summary>
		/// Focuses the popup on the controller of the worker that is acting on the wagon, so the
		/// Info button reacts to that player.
		/// </summary>
		protected override void OnActionUpdated (UpdateContext context, Worker worker, SceneObject target)
		{
			base.OnActionUpdated (context, worker, target);
			if (this.infoPopup != null)
				this.infoPopup.SetFocusedInput (worker.GetAssignedController ());
		}
		/// <summary>
		/// A pinned wagon, which includes any wagon attached to a train, cannot be picked up, and
		/// neither can one whose worker's state machine is active.
		/// </summary>
		public override bool CanInteractWith (Worker worker, SceneObject target)
		{
			return !this.Pinned && !worker.stateMachine.IsActive ();
		}
		private bool infoDialogOpen;
		private ItemKind wagonType;
		private WagonBase wagonModel;
		public bool IsPlacing;
		private WagonBase currentTrain;
		private FadeTransition infoPopup;
		private readonly MeshBuilder meshBuilder;
		private bool wasPendingOverride;
		/// <summary>
		/// Couples the wagon to the train car it currently points at; without a layer or train it
		/// does nothing.
		/// </summary>
		public virtual void RequestReplace ()
		{
			if (this.GetLayer () == null || this.GetLayer ().GetTrain () == null) {
				return;
			}
			// The parent is captured so the confirm callback can tell whether the wagon was moved
			// while the dialog was open.
			IMovable previousParent = this.Parent;
			// On a full train a shop wagon replaces the one it is dropped on for good, so the player is
			// asked first.
			if (!this.GetLayer ().GetTrain ().HasRoomForCars () && this.GetSlot () != null) {
				MenuFactory2.CreateConfirmDialog (Strings.GetText (Strings.Instance.SureToReplace), Strings.GetText (Strings.Instance.ReplacingAWagonCanNotBeUndone), delegate {
					// The replacement is dropped if the wagon was removed, left the zoom area,
					// ShopItem.GetLayer() returns true, or its parent changed in the meantime.
					if (this.Removed || !this.IsInZoomArea || ((ShopItem)this).GetLayer () || this.Parent != previousParent) {
						return;
					}
					WagonBase train = this.GetLayer ();
					this.Parent = train;
					this.SetTrain (train);
					this.AddChild (new WagonCoupler (this));
				}, delegate {
				}, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
				return;
			}
			// Parent is set before SetTrain; since the new parent is a WagonBase, OnParentChanged
			// does not detach the wagon again.
			WagonBase currentLayer = this.GetLayer ();
			this.Parent = currentLayer;
			this.SetTrain (currentLayer);
			this.AddChild (new WagonCoupler (this));
		}
		/// <summary>
		/// Any parent other than a worker or a train car detaches the wagon, which resets its pose
		/// and flags through SetTrain(null).
		/// </summary>
		protected override void OnParentChanged (IMovable parent)
		{
			if (!(parent is Worker) && !(parent is WagonBase)) {
				this.SetTrain (null);
			}
			base.OnParentChanged (parent);
		}
		/// <summary>
		/// Runs only on a change of HasPendingOverride: the wagon becomes the slot's selected piece
		/// when it turns true, and when it turns false the selection is cleared only if it is still
		/// this wagon, so another piece's selection stays intact.
		/// </summary>
		private void UpdateSlotSelection ()
		{
			if (this.wasPendingOverride != base.HasPendingOverride) {
				if (this.GetSlot () != null) {
					if (!base.HasPendingOverride) {
						if (this.GetSlot ().GetSelectedPiece () == this) {
							this.GetSlot ().SetSelectedPiece (null);
						}
					} else {
						this.GetSlot ().SetSelectedPiece (this);
					}
				}
				this.wasPendingOverride = base.HasPendingOverride;
			}
		}
		public override void Remove (FrameContext frame)
		{
			// Uses the same squared-distance threshold as Draw; a model at (0.5, 0.5, 0) gives
			// exactly 0.5 and is skipped.
			if (this.wagonModel != null && this.wagonModel.WorldPosition.LengthSquared () > 0.5f && (this.IsPlacing || base.IsInZoomArea)) {
				((SceneObject)this.wagonModel).Remove (frame);
			}
		}
		public void PreDraw (FrameContext frame)
		{
		}
		public void Draw (FrameContext frame)
		{
			// Models within the 0.5 squared-distance threshold of the origin are never drawn, and
			// the rest are drawn only while in the zoom area or being placed.
			if (this.wagonModel != null && this.wagonModel.WorldPosition.LengthSquared () > 0.5f) {
				if (!base.IsInZoomArea && !this.IsPlacing) {
					return;
				}
				IEntityBehavior behavior;
				if (ObjectLookup.TryCast<IEntityBehavior, WagonBase> (this.wagonModel, out behavior)) {
					behavior.Draw (frame);
				}
			}
		}
		public override void Add (FrameContext frame)
		{
			this.UpdateSlotSelection ();
			// The popup shows only while a worker is using the wagon, loose and not linked to a
			// parent.
			bool showPopup = base.movement.IsRunning && !this.Pinned && !base.HasParentLink;
			// IsNotHidden keeps a popup that is already fading in from being restarted, and an
			// open detail dialog keeps it hidden.
			if (showPopup && (!this.infoPopup.IsNotHidden () && !this.infoDialogOpen)) {
				this.infoPopup.BeginFadeIn ();
			}
			if (!showPopup && this.infoPopup.IsShown ()) {
				this.infoPopup.BeginFadeOut ();
			}
			// The model mirrors the wagon's pinned and override flags each frame.
			if (this.wagonModel != null) {
				((SceneObject)this.wagonModel).Pinned = this.Pinned;
				((SceneObject)this.wagonModel).HasPendingOverride = base.HasPendingOverride;
			}
			// Only a wagon not on a train follows its carrier; on a train the local position set
			// through SetTrain and Position2 is kept.
			if (this.wagonModel != null && !this.useLocalMatrix) {
				Worker worker;
				if (ObjectLookup.TryCast<Worker, IMovable> (this.Parent, out worker)) {
					Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> pose;
					// The pose comes from the animation cache, keyed by worker id, animation type
					// and "Wagon", and is indexed by the worker's current frame; the three float
					// arrays give x, y and z.
					if (GameContext.GetCurrent ().GetScreenManager ().GetAnimationCache ().TryGetEntry (worker.GetWorkerId (), worker.RenderState.GetAnimationType (), "Wagon", out pose)) {
						int frameIndex = worker.RenderState.GetFrame ();
						this.Position2 = new Vector3 (pose.Second [frameIndex], pose.Third [frameIndex], pose.Fourth [frameIndex]);
						// The rotation turns only around z, by the negated third value of the
						// frame's first entry; it returns right away so the zeroing branch is not
						// reached.
						this.SetVelocity (new Vector3 (0f, 0f, -pose.First [frameIndex].Third));
						return;
					}
				} else {
					// With no worker as parent, position and rotation are reset to zero each
					// frame.
					this.Position2 = Vector3.Zero;
					this.SetVelocity (Vector3.Zero);
				}
			}
		}
	}
}
