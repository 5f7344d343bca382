/*
 * Three floor buttons are driven by the workers that context.Input.GetUnits() returns on each
 * update. TutorialStartButton fires its confirm action only after a Countdown has run out while
 * every worker stands inside its text box. While it waits, PreDraw shows the countdown's progress
 * and loops a confirm sound. BackActionButton runs OnSelected when a worker matching an optional
 * filter presses it, subject to several gates: a renderer transition, a frame cooldown, an enabled
 * flag and a confirm predicate. ToggleButton flips its state on a press and picks one of four
 * alignment styles from the pair and multiline flags. It exposes its state and text-box kind
 * through Sender bindings that Serialize pushes. Both of these later buttons ignore presses while
 * the renderer's screen is an OptInPanel, and they click the text box when a worker releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Rendering;
using Interop2;
using Layout;
using Presentation;
using Entities;
using Gameplay;
using Microsoft.Xna.Framework.Graphics;
using Discord;
using Profiles;
using Contracts;
using Components;

namespace Gameplay
{
	/// <summary>
	/// A button that triggers an action once a worker has stood on it long enough.
	/// </summary>
	public class TutorialStartButton : TextEntity, IPositioned, IMovement, IUpdatable
	{
		/// <summary>
		/// Records whether the countdown was running at the end of the last PreDraw. This lets the
		/// confirm sound start only on the frame the countdown begins running.
		/// </summary>
		private bool firstPress;

		private System.Action<UpdateContext> _onConfimAction;
		public System.Action<UpdateContext> OnConfirm()
		{
			return _onConfimAction;
		}
		public void OnConfirm(System.Action<UpdateContext> action)
		{
			_onConfimAction = action;
		}

		/// <summary>
		/// The hold timer. Apply starts it when every worker is inside the box and advances it with
		/// ApplyState. It is stopped as soon as any worker leaves.
		/// </summary>
		private Countdown guiEvent = new Countdown(4f, Priority.Low, null, false);
		public TutorialStartButton(Strings.Instance textId, string format = null, System.Action<UpdateContext> onConfirm = null, Axis axis = Axis.Option0, Scripting.Switch mode = Scripting.Switch.Off) : base(mode)
		{
			if (onConfirm != null)
				OnConfirm(OnConfirm() + onConfirm);
			base.Attach(Hint.Alignment.Brl);
			base.SetText(textId, format, axis, null);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public override void PreDraw(FrameContext frame)
		{
			base.PreDraw(frame);
			// The elapsed fraction drives the text box's progress display. It falls back to 0
			// while the countdown is idle.
			var edgeActivation = this.guiEvent.IsRunning ? this.guiEvent.GetElapsedFraction() : 0;
			textBox.SetProgress(edgeActivation);
			if (firstPress == false && this.guiEvent.IsRunning)
			{
				// The sound key carries EntityId, so stopping it ends only this button's loop.
				GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_UI_confirm", new Vector3?(Position2), Kind.Option0, "uiConfirm" + EntityId);
			}
			else if (!this.guiEvent.IsRunning)
			{
				// The sound is stopped on every PreDraw while the countdown is idle, not only on
				// the frame it stops.
				GameContext.GetCurrent().GetUserSession().StopSoundByName("uiConfirm" + EntityId);
			}
			firstPress = this.guiEvent.IsRunning;
		}

		/** A worker stands on the button. */
		public virtual void Apply(UpdateContext context)
		{
			// The box is highlighted as soon as any worker is inside it, even though confirming
			// needs all of them.
			textBox.SetActive(textBox.FindInside(context.Input.GetUnits(), null) != null);
			// ContainsAll requires every worker to be inside. If a single worker is outside, the
			// else branch stops the countdown.
			if (textBox.ContainsAll(context.Input.GetUnits()))
			{
				if (!guiEvent.IsRunning)
				{
					guiEvent.Start();
				}
				guiEvent.ApplyState(context);
				if (guiEvent.IsExpired)
				{
					// The confirm action runs only once ApplyState has advanced the countdown to
					// expiry. The null-conditional call skips it when no action is set.
					OnConfirm()?.Invoke(context);
				}
			}
			else
			{
				guiEvent.Stop();
			}
		}
	}
	/// <summary>
	/// A button that invokes its action when a matching worker stands on it.
	/// </summary>
	public class BackActionButton : TextEntity, IMovement, IUpdatable
	{
		public Hint.Alignment Anchor()
		{
			return textBox.GetAlignment();
		}
		public void Attach(Hint.Alignment alignment)
		{
			textBox.SetAlignment(alignment);
		}

		private Predicate<Worker> _triggerRobot;
		public Predicate<Worker> TargetFilter()
		{
			return _triggerRobot;
		}
		/// <summary>
		/// The text box's worker filter for a predicate (null stays null: any worker).
		/// </summary>
		internal static Func<Worker, bool> AsFilter(Predicate<Worker> filter)
		{
			// The text box queries take a Func, so the Predicate is wrapped in one. A null filter
			// stays null, which means any worker matches.
			return filter == null ? null : new Func<Worker, bool>(filter);
		}

		public void TargetFilter(Predicate<Worker> robotFilter)
		{
			_triggerRobot = robotFilter;
		}

		private Predicate<UpdateContext> _filter;
		public Predicate<UpdateContext> ConfirmFilter()
		{
			return _filter;
		}
		public void ConfirmFilter(Predicate<UpdateContext> filter)
		{
			_filter = filter;
		}

		private System.Action<UpdateContext, Worker> _onConfimAction;
		public System.Action<UpdateContext, Worker> OnSelected()
		{
			return _onConfimAction;
		}
		public void OnSelected(System.Action<UpdateContext, Worker> action)
		{
			_onConfimAction = action;
		}

		/// <summary>
		/// Cooldown counted in Apply calls. Starting at 5 makes the button ignore its first five
		/// updates, and firing sets it to 30.
		/// </summary>
		private int currentFrame = 5;

		private bool _guardianNeeded = true;
		public bool IsEnabled()
		{
			return _guardianNeeded;
		}
		public void IsEnabled(bool enabled)
		{
			_guardianNeeded = enabled;
		}

		public BackActionButton(Strings.Instance textId, string format, System.Action<UpdateContext, Worker> onSelected = null, Hint.Alignment alignment = Hint.Alignment.BrT, Axis axis = Axis.Option0, Scripting.Switch mode = Scripting.Switch.Off, System.Collections.Generic.List<Entry> entries = null, bool allowDuringReplays = true, bool textFlag = false) : base(mode)
		{
			// With replays enabled, a button built with allowDuringReplays false starts disabled.
			if (GameContext.EnableReplays && !allowDuringReplays)
				this.IsEnabled(false);
			textBox.Uppercase = textFlag;
			if (format == null)
				format = "{0}";
			if (onSelected != null)
				OnSelected(OnSelected() + onSelected);
			base.SetText(textId, format, axis, entries);
			base.Attach(alignment);
		}

		/// <summary>
		/// Replaces only the Y component of the text box size and keeps the current X.
		/// </summary>
		public void SetWidth(float height)
		{
			textBox.SetSize(new Vector2(textBox.GetSize().X, height));
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		public void Apply(UpdateContext context)
		{
			// Apply does nothing during a renderer transition, and the cooldown does not count
			// down then either.
			if (GameContext.GetCurrent().GetRenderer().IsTransitioning())
				return;
			if (this.currentFrame > 0)
			{
				this.currentFrame--;
				return;
			}
			// The button is inactive when it is disabled or when a set ConfirmFilter rejects this
			// update. In that case both highlight and press detection are skipped.
			if (!IsEnabled() || ConfirmFilter() != null && !ConfirmFilter()(context))
			{
				textBox.SetActive(false);
				return;
			}
			textBox.SetActive(textBox.FindInside(context.Input.GetUnits(), AsFilter(TargetFilter())) != null);
			// Only workers passing TargetFilter can press the button. A null filter lets any
			// worker press it.
			Worker worker = textBox.FindPressed(context.Input.GetUnits(), AsFilter(TargetFilter()));
			if (worker != null)
			{
				var optInPanel = GameContext.GetCurrent().GetRenderer().GetScreen() as OptInPanel;
				if (optInPanel != null)
					return;

				OnSelected()?.Invoke(context, worker);

				// After firing, the next 30 Apply calls are ignored, which keeps one press from
				// triggering the action again right away.
				currentFrame = 30;
			}
			// The release check runs on every update independently of the press and only plays the
			// text box's click.
			worker = textBox.FindReleased(context.Input.GetUnits(), AsFilter(TargetFilter()));
			if(worker != null)
			{
				textBox.Click();
			}
		}
	}

	/// <summary>
	/// A button that toggles its state each time a worker steps on it.
	/// </summary>
	public class ToggleButton : TextEntity, IMovement, IUpdatable
	{
		/// <summary>
		/// Both bindings are created in Initialize and are pushed first by Serialize, ahead of the
		/// position notifiers.
		/// </summary>
		protected Sender stateBinding;
		protected Sender toggleBinding;
		protected bool isPair;
		protected bool isMultiline;

		/// <summary>
		/// The toggle state. SetOn writes it and then restyles the text box.
		/// </summary>
		private bool _confirmed;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(stateBinding, toggleBinding, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
		}

		public bool IsOn()
		{
			return _confirmed;
		}
		public void SetOn(bool toggled)
		{
			_confirmed = toggled;
			toggleBinding.Remove(this);
			// The style is chosen by pair, then by multiline, then by state, which gives four
			// alignment pairs. The multiline variants also set the outcome to Option0.
			if(isPair)
			{
				if(!isMultiline)
				{
					textBox.SetAlignment(_confirmed ? Hint.Alignment.BrG : Hint.Alignment.BrJ);
				}
				else
				{
					textBox.SetAlignment(_confirmed ? Hint.Alignment.BruI : Hint.Alignment.BruJ);
					textBox.SetOutcome(Outcome.Option0);
				}
			}
			else
			{
				if(!isMultiline)
				{
					textBox.SetAlignment(_confirmed ? Hint.Alignment.BrY : Hint.Alignment.Bsa);
				}
				else
				{
					textBox.SetAlignment(_confirmed ? Hint.Alignment.BsC : Hint.Alignment.BsD);
					textBox.SetOutcome(Outcome.Option0);
				}
			}
			// Sets the entity's extent to the text box's size after the restyle, with a depth of
			// 1.
			this.SetPosition(new Vector3(textBox.GetSize().X, textBox.GetSize().Y, 1f));
		}

		public override void Initialize()
		{
			base.Initialize();
			// Synchronizes the on/off state at medium priority. A received value goes through
			// SetOn, so the style is reapplied as well.
			toggleBinding = LqFactory.Create<bool>(Priority.Medium, (Context x) => (x as ToggleButton).IsOn(), delegate(Context x, bool value)
			{
				(x as ToggleButton).SetOn(value);
			});
			// Synchronizes the text box kind as a byte on animationClock. The setter passes false
			// to SetKind.
			stateBinding = LqFactory.Create<byte>(animationClock, (Context x) => (byte)(x as ToggleButton).GetTextBox().GetKind(), delegate(Context x, byte y)
			{
				(x as ToggleButton).GetTextBox().SetKind((Kind)y, false);
			});
		}

		/// <summary>
		/// Invoked on every toggle with the new state, the current update
		/// and the worker that pressed the button.
		/// </summary>
		public System.Action<bool, UpdateContext, Worker> Toggled;

		public ToggleButton(Strings.Instance textId, bool on, System.Action<bool, UpdateContext, Worker> onToggled = null, Scripting.Switch mode = Scripting.Switch.On, bool pair = false) : base(mode)
		{
			// Multiline is detected from a newline in the localized text. This happens before
			// SetOn so the first style already uses the multiline alignments.
			if (Strings.GetText(textId).Contains("\n"))
				isMultiline = true;
			textBox.SetVisible(textBox.IsVisible());
			Toggled = onToggled;
			isPair = pair;
			// The initial state is applied before the text is set.
			this.SetOn(on);
			base.SetText(textId, null, Axis.Option0, null);
		}


		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Back;
		}

		/// <summary>
		/// Overridable check for additional requirements of the button.
		/// </summary>
		protected virtual bool CanActivate(UpdateContext context)
		{
			return true;
		}
		
		public bool HasMatch(UpdateContext context, Predicate<Worker> filter)
		{
			// True if any worker passing the filter is inside the text box. A null filter matches
			// any worker.
			return this.textBox.FindInside(context.Input.GetUnits(), BackActionButton.AsFilter(filter)) != null;
		}

		/// <summary>
		/// Called after the button has been toggled.
		/// </summary>
		protected virtual void OnActivated(UpdateContext context) { }

		public virtual void Apply(UpdateContext context)
		{
			// A subclass can block the button through CanActivate. A blocked button is also
			// unhighlighted.
			if (!this.CanActivate(context))
			{
				textBox.SetActive(false);
				return;
			}
			textBox.SetActive(textBox.FindInside(context.Input.GetUnits(), null) != null);
			Worker worker = textBox.FindPressed(context.Input.GetUnits(), null);
			if (worker != null)
			{
				var optInPanel = GameContext.GetCurrent().GetRenderer().GetScreen() as OptInPanel;
				if (optInPanel != null)
					return;
				// The state is flipped before Toggled is invoked, so the callback receives the new
				// state. OnActivated runs after the callback.
				this.SetOn(!IsOn());
				
				if (this.Toggled != null)
				{
					Toggled(IsOn(), context, worker);
				}
				this.OnActivated(context);
			}
			if (textBox.FindReleased(context.Input.GetUnits(), null) != null)
			{
				textBox.Click();
			}
		}
	}
}
