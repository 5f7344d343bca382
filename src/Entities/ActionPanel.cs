/*
 * Shows one scripted action at a time as a fading HUD text panel and reports its outcome.
 * BeginAction starts an action at once when the panel is Idle, or queues it and closes the current
 * one. Apply, run each update, moves the panel through Idle, Entering, Active and Exiting, and
 * evaluates the action only while Active. Draw ticks the shared Timer that times the Entering and
 * Exiting phases, so the phase changes in Apply depend on the panel being drawn. State, progress
 * text and result each have a Sender binding built in Initialize, and a change to any of them
 * calls Remove on its binding.
 */
using System;
using System.Collections.Generic;
using Protocols;
using Statistics;
using Rendering;
using Scripting;
using Interop2;
using Profiles;
using Layout;
using Effects;
using Callbacks;
using Contracts;
using Microsoft.Xna.Framework;

namespace Entities
{
	public class ActionPanel : TextWidget, IMovement, IUpdatable
	{
		/// <summary>
		/// ReadState and WriteState convert this enum to and from a byte, so the member order fixes
		/// the values: Idle is 0, Entering 1, Active 2 and Exiting 3.
		/// </summary>
		protected enum ActionState
		{
			Idle,
			Entering,
			Active,
			Exiting
		}

		/// <summary>
		/// Change this only through SetState, which also restarts Timer and calls Remove on
		/// StateBinding.
		/// </summary>
		private ActionPanel.ActionState state;

		/// <summary>
		/// Set to the same node as CurrentAction whenever an action starts, whether directly or
		/// from the pending slot.
		/// </summary>
		protected ISceneNode ActiveAction;

		/// <summary>
		/// Holds an action that arrived while another was showing. Apply moves it into
		/// CurrentAction once the exit fade has finished, and a later BeginAction call overwrites
		/// it.
		/// </summary>
		protected ISceneNode PendingAction;

		protected ISceneNode CurrentAction;

		/// <summary>
		/// Outcome of the last evaluation. It is passed to onCompleted and picks the tint used
		/// while Exiting.
		/// </summary>
		private bool succeeded;

		protected StepContext ActionContext;

		/// <summary>
		/// Invoked from FinishAction only when the panel was Active, so an action finished during
		/// Entering reports nothing.
		/// </summary>
		private Action<ISceneNode, bool> onCompleted;

		protected const SortOrder HudLayer = SortOrder.None;

		protected Sender StateBinding;

		protected Sender TextBinding;

		protected Sender ResultBinding;

		private CountdownSnapshot<int, float, float> progress;

		private float fade;

		/// <summary>
		/// One countdown serves both fades. SetState starts it on entering either fade phase, and
		/// Apply stops it on leaving them.
		/// </summary>
		protected Countdown Timer = new Countdown(3f, Priority.Low, null, false);

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(StateBinding, TextBinding, ResultBinding, (Sender)Slot);
		}

		public Scripting.Layer Layer()
		{
			return Scripting.Layer.Front;
		}

		protected ActionPanel.ActionState GetState()
		{
			return state;
		}

		/// <summary>
		/// Does nothing when the state is unchanged, so repeated calls neither restart Timer nor
		/// call Remove on the binding again.
		/// </summary>
		protected void SetState(ActionPanel.ActionState q)
		{
			if (state != q)
			{
				state = q;
				StateBinding.Remove(this);
				if (state == ActionPanel.ActionState.Entering || state == ActionPanel.ActionState.Exiting)
				{
					Timer.Start();
				}
			}
		}

		public ISceneNode GetCurrentAction()
		{
			return CurrentAction;
		}

		public bool IsSucceeded()
		{
			return succeeded;
		}

		public Action<ISceneNode, bool> GetOnCompleted()
		{
			return onCompleted;
		}

		public void SetOnCompleted(Action<ISceneNode, bool> q)
		{
			onCompleted = q;
		}

		private CountdownSnapshot<int, float, float> GetProgress()
		{
			return progress;
		}

		/// <summary>
		/// Rebuilds the text only when one of the three fields differs from the stored snapshot. A
		/// snapshot equal to the one set in the constructor therefore leaves the text unbuilt.
		/// </summary>
		private void SetProgress(CountdownSnapshot<int, float, float> q)
		{
			if (q.First != progress.First || q.Second != progress.Second || q.Third != progress.Third)
			{
				progress = q;
				float r = progress.Third;
				float s = progress.Second;
				Strings.Instance u = (Strings.Instance)progress.First;
				string text;
				if (r == 0f && s == 0f)
				{
					text = Strings.GetText(u);
				}
				else
				{
					// With Second = 2 and Third = 5, argument 1 is Second and argument 2 is Third,
					// so the text reads "name (2/5)". Argument 0 is not referenced in the format.
					text = string.Format(Strings.GetText(u) + " ({1}/{2})", (object)r, (object)s, (object)r);
				}
				SetSegments(new[] { Strings.BuildPromptFromBindings("\uE000 " + text, new List<SpriteAnimation> { GameContext.GetCurrent().GetScreenManager().FindNode("Scroll") }) });
				TextBinding.Remove(this);
			}
		}

		/// <summary>
		/// The base setup runs first. Each accessor delegate is created once, on first use, and
		/// then shared by every panel through the static cache fields.
		/// </summary>
		public override void Initialize()
		{
			base.Initialize();
			TextBinding = LqFactory.Create<CountdownSnapshot<int, float, float>>(Priority.High, ActionPanelCache.ProgressStateGetter ?? (ActionPanelCache.ProgressStateGetter = new ValueFactory<CountdownSnapshot<int, float, float>>(ActionPanelCache.Instance.ReadProgressState)), ActionPanelCache.ProgressStateSetter ?? (ActionPanelCache.ProgressStateSetter = new ItemHandler<CountdownSnapshot<int, float, float>>(ActionPanelCache.Instance.WriteProgressState)));
			StateBinding = LqFactory.Create<byte>(Priority.High, ActionPanelCache.StateGetter ?? (ActionPanelCache.StateGetter = new ValueFactory<byte>(ActionPanelCache.Instance.ReadState)), ActionPanelCache.StateSetter ?? (ActionPanelCache.StateSetter = new ItemHandler<byte>(ActionPanelCache.Instance.WriteState)));
			ResultBinding = LqFactory.Create<bool>(Priority.High, ActionPanelCache.ResultGetter ?? (ActionPanelCache.ResultGetter = new ValueFactory<bool>(ActionPanelCache.Instance.ReadResult)), ActionPanelCache.ResultSetter ?? (ActionPanelCache.ResultSetter = new ItemHandler<bool>(ActionPanelCache.Instance.WriteResult)));
		}

		public ActionPanel()
		{
			progress = PairFactory.Create<int, float, float>(244, 0f, 0f);
			ActionContext = new StepContext();
			tint = new Color(30, 30, 30, 180);
		}

		/// <summary>
		/// Does nothing without a current action. Broken and Reached both end the action through
		/// FinishAction, with failure and success respectively. Pending and the default mode only
		/// set the result, and any other mode leaves it as it was. Remove is called on
		/// ResultBinding in every case that gets past the null check.
		/// </summary>
		protected void EvaluateAction(UpdateContext q)
		{
			if (CurrentAction == null)
			{
				return;
			}
			StatisticsRecord record = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.None);
			ActionContext.World = q;
			ActionContext.Scene = record;
			RenderMode mode = CurrentAction.Resolve(ActionContext);
			if (mode == RenderMode.Broken)
			{
				succeeded = false;
				FinishAction();
			}
			else if (mode == RenderMode.Reached)
			{
				succeeded = true;
				FinishAction();
			}
			else if (mode == RenderMode.Pending)
			{
				succeeded = false;
			}
			else if (mode == default(RenderMode))
			{
				succeeded = true;
			}
			ResultBinding.Remove(this);
		}

		/// <summary>
		/// The game-events record is reset and placed in ActionContext before any state check, so a
		/// queued call resets it too.
		/// </summary>
		public void BeginAction(UpdateContext q, ISceneNode r)
		{
			GameContext.GetCurrent().GetGameEvents().ResetAndGet(SortOrder.None);
			ActionContext.World = q;
			ActionContext.Scene = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.None);
			if (GetState() == ActionPanel.ActionState.Idle && r != null)
			{
				SetState(ActionPanel.ActionState.Entering);
				CurrentAction = r;
				ActiveAction = CurrentAction;
				SetProgress(CurrentAction.CreateSpawnRequest(ActionContext));
				Timer.Start();
				return;
			}
			// Reached when the panel is busy or r is null. A null r clears the queue, and with no
			// current action FinishAction then only sets the state to Idle.
			PendingAction = r;
			FinishAction();
		}

		/// <summary>
		/// Moves a running action into the exit fade. Calling it again while already Exiting
		/// neither restarts the timer nor invokes onCompleted a second time, since that callback
		/// needs the Active state.
		/// </summary>
		public void FinishAction()
		{
			if (CurrentAction == null)
			{
				SetState(ActionPanel.ActionState.Idle);
				return;
			}
			if (CurrentAction != null && GetState() == ActionPanel.ActionState.Active)
			{
				GetOnCompleted()?.Invoke(CurrentAction, succeeded);
			}
			if (GetState() != ActionPanel.ActionState.Exiting)
			{
				SetState(ActionPanel.ActionState.Exiting);
				Timer.Start();
			}
		}

		/// <summary>
		/// Order of checks: an expired exit fade hands over to the pending action, an expired entry
		/// fade becomes Active, and only an Active panel evaluates its action. The tick that
		/// switches to Active returns before any evaluation runs.
		/// </summary>
		public virtual void Apply(UpdateContext q)
		{
			if (GetState() == ActionPanel.ActionState.Exiting && Timer.IsExpired)
			{
				Timer.Stop();
				SetState(ActionPanel.ActionState.Idle);
				// A queued action starts its own entry fade at once. Without one, the panel stays
				// Idle with no current action.
				CurrentAction = PendingAction;
				PendingAction = null;
				if (CurrentAction != null)
				{
					ActiveAction = CurrentAction;
					tint = Color.Black;
					SetState(ActionPanel.ActionState.Entering);
					Timer.Start();
					SetProgress(CurrentAction.CreateSpawnRequest(ActionContext));
					return;
				}
			}
			else
			{
				if (GetState() == ActionPanel.ActionState.Entering && Timer.IsExpired)
				{
					SetState(ActionPanel.ActionState.Active);
					Timer.Stop();
					return;
				}
				if (GetState() == ActionPanel.ActionState.Active && CurrentAction != null)
				{
					EvaluateAction(q);
					// The progress text is refreshed even when EvaluateAction has just finished
					// the action, because CurrentAction stays set until the exit fade has run out.
					SetProgress(CurrentAction.CreateSpawnRequest(ActionContext));
				}
			}
		}

		public void TickTimer(FrameContext q)
		{
			Timer.ApplyState(q);
		}

		/// <summary>
		/// q = 0 gives 0 and q = 1 gives 1; the curve rises smoothly between them, so fractions
		/// from 0 to 1 give a single fade.
		/// </summary>
		private float Ease(float q)
		{
			// At q = 0.5 the cosine is 0, which gives 0.5, so opacity is half at the middle of a
			// fade.
			return 0.5f * (float)(Math.Cos((double)q * 3.141592653589793 - 3.141592653589793) + 1.0);
		}

		public override Vector2 Draw(FrameContext q, float r, Vector2 s, Vector2 u)
		{
			// The countdown only advances here, so a panel that is never drawn never leaves
			// Entering or Exiting.
			TickTimer(q);
			if (GetState() == ActionPanel.ActionState.Idle)
			{
				return Vector2.Zero;
			}
			if (GetState() == ActionPanel.ActionState.Exiting)
			{
				tint = (succeeded ? new Color(126, 204, 31, 150) : new Color(219, 72, 46, 150));
			}
			else
			{
				tint = new Color(30, 30, 30, 180);
			}
			if (Timer.IsRunning && !Timer.IsExpired)
			{
				float f = Timer.GetElapsedFraction();
				// Entering fades in on the elapsed fraction and Exiting fades out on its
				// complement. For example, at a fraction of 0.25 an exiting panel has opacity
				// Ease(0.75), about 0.85.
				opacity = Ease((GetState() == ActionPanel.ActionState.Entering) ? f : (1f - f));
			}
			else if (GetState() == ActionPanel.ActionState.Active)
			{
				opacity = 1f;
			}
			return base.Draw(q, r, s, u);
		}

		/// <summary>
		/// Bridges the bindings to private members. Each accessor casts the Context to ActionPanel,
		/// so these delegates work only on panels.
		/// </summary>
		[Serializable]
		private sealed class ActionPanelCache
		{
			public static ValueFactory<CountdownSnapshot<int, float, float>> ProgressStateGetter;

			public static ItemHandler<CountdownSnapshot<int, float, float>> ProgressStateSetter;

			public static ValueFactory<byte> StateGetter;

			public static ItemHandler<byte> StateSetter;

			public static ValueFactory<bool> ResultGetter;

			public static ItemHandler<bool> ResultSetter;

			public static readonly ActionPanelCache Instance;

			static ActionPanelCache()
			{
				Instance = new ActionPanelCache();
			}

			public ActionPanelCache()
			{
			}

			internal CountdownSnapshot<int, float, float> ReadProgressState(Context q)
			{
				return ((ActionPanel)q).GetProgress();
			}

			internal void WriteProgressState(Context q, CountdownSnapshot<int, float, float> r)
			{
				((ActionPanel)q).SetProgress(r);
			}

			internal byte ReadState(Context q)
			{
				return (byte)((ActionPanel)q).GetState();
			}

			internal void WriteState(Context q, byte r)
			{
				((ActionPanel)q).SetState((ActionPanel.ActionState)r);
			}

			internal bool ReadResult(Context q)
			{
				return ((ActionPanel)q).succeeded;
			}

			internal void WriteResult(Context q, bool r)
			{
				((ActionPanel)q).succeeded = r;
			}
		}
	}
}
