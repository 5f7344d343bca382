/*
 * An ActionPanel whose text also shows an icon named by a label passed with each action. It
 * replaces the base progress binding with LabelBinding over a four-field state, and it repeats the
 * base BeginAction and Apply logic with SetLabelState in place of SetProgress. The label follows
 * its action through the pending slot, so a queued action keeps its own icon.
 */
using System;
using System.Collections.Generic;
using Protocols;
using Statistics;
using Callbacks;
using Rendering;
using Scripting;
using Profiles;
using Effects;
using Entities;
using Contracts;
using Microsoft.Xna.Framework;

namespace Screens
{
	public class ScrollingActionPanel : ActionPanel
	{
		private Sender LabelBinding;

		private string pendingLabel;

		private string currentLabel;

		/// <summary>
		/// The first three fields copy the action's progress snapshot, and the fourth is the icon
		/// label.
		/// </summary>
		private Quad<int, float, float, string> labelState;

		public override void Serialize(ref LqBuffer q)
		{
			q.PushAll(StateBinding, LabelBinding, ResultBinding, (Sender)Slot);
		}

		private Quad<int, float, float, string> GetLabelState()
		{
			return labelState;
		}

		private void SetLabelState(Quad<int, float, float, string> q)
		{
			// Only the three progress fields are compared, so a change to the label alone does not
			// rebuild the text.
			if (q.First != labelState.First || q.Second != labelState.Second || q.Third != labelState.Third)
			{
				labelState = q;
				float r = labelState.Third;
				float s = labelState.Second;
				Strings.Instance u = (Strings.Instance)labelState.First;
				string text;
				if (r == 0f && s == 0f)
				{
					text = Strings.GetText(u);
				}
				else
				{
					text = string.Format(Strings.GetText(u) + " ({1}/{2})", (object)r, (object)s, (object)r);
				}
				// An empty label gives plain text with no icon binding. Otherwise the label names
				// the icon node placed before the text.
				if (string.IsNullOrEmpty(q.Fourth))
				{
					SetSegments(new[] { Strings.BuildPromptFromBindings(text, new List<SpriteAnimation>()) });
				}
				else
				{
					SetSegments(new[] { Strings.BuildPromptFromBindings("\uE000 " + text, new List<SpriteAnimation> { GameContext.GetCurrent().GetScreenManager().FindNode(q.Fourth) }) });
				}
				LabelBinding.Remove(this);
			}
		}

		public override void Initialize()
		{
			base.Initialize();
			// Releases the base progress binding, since SetProgress is not called by this class.
			// Serialize sends LabelBinding in that slot.
			TextBinding.TryRelease();
			LabelBinding = LqFactory.Create<Quad<int, float, float, string>>(Priority.High, ScrollingPanelCache.LabelStateGetter ?? (ScrollingPanelCache.LabelStateGetter = new ValueFactory<Quad<int, float, float, string>>(ScrollingPanelCache.Instance.ReadLabelState)), ScrollingPanelCache.LabelStateSetter ?? (ScrollingPanelCache.LabelStateSetter = new ItemHandler<Quad<int, float, float, string>>(ScrollingPanelCache.Instance.WriteLabelState)));
		}

		public ScrollingActionPanel()
		{
		}

		/// <summary>
		/// Same flow as BeginAction. When the panel is busy, the label is queued with the action
		/// and only takes effect after the exit fade ends.
		/// </summary>
		public void BeginLabeledAction(UpdateContext q, ISceneNode r, string s)
		{
			GameContext.GetCurrent().GetGameEvents().ResetAndGet(SortOrder.None);
			ActionContext.World = q;
			ActionContext.Scene = GameContext.GetCurrent().GetGameEvents().Find(SortOrder.None);
			if (GetState() == ActionPanel.ActionState.Idle && r != null)
			{
				base.SetState(ActionPanel.ActionState.Entering);
				CurrentAction = r;
				currentLabel = s;
				ActiveAction = CurrentAction;
				CountdownSnapshot<int, float, float> snapshot = CurrentAction.CreateSpawnRequest(ActionContext);
				SetLabelState(PairFactory.Create<int, float, float, string>(snapshot.First, snapshot.Second, snapshot.Third, currentLabel));
				Timer.Start();
				return;
			}
			pendingLabel = s;
			PendingAction = r;
			FinishAction();
		}

		/// <summary>
		/// Replaces the base Apply instead of calling it. This keeps the base SetProgress, and its
		/// binding, out of the update.
		/// </summary>
		public override void Apply(UpdateContext q)
		{
			if (GetState() == ActionPanel.ActionState.Exiting && Timer.IsExpired)
			{
				Timer.Stop();
				base.SetState(ActionPanel.ActionState.Idle);
				CurrentAction = PendingAction;
				// The queued label moves with its action. Without a queued action, currentLabel
				// becomes whatever pendingLabel last held.
				currentLabel = pendingLabel;
				PendingAction = null;
				if (CurrentAction != null)
				{
					ActiveAction = CurrentAction;
					tint = Color.Black;
					base.SetState(ActionPanel.ActionState.Entering);
					Timer.Start();
					CountdownSnapshot<int, float, float> snapshot = CurrentAction.CreateSpawnRequest(ActionContext);
					SetLabelState(PairFactory.Create<int, float, float, string>(snapshot.First, snapshot.Second, snapshot.Third, currentLabel));
					return;
				}
			}
			else
			{
				if (GetState() == ActionPanel.ActionState.Entering && Timer.IsExpired)
				{
					base.SetState(ActionPanel.ActionState.Active);
					Timer.Stop();
					return;
				}
				if (GetState() == ActionPanel.ActionState.Active && CurrentAction != null)
				{
					EvaluateAction(q);
					// The label state is rebuilt from a fresh snapshot on every active tick, but
					// SetLabelState changes the text only when the progress fields differ.
					CountdownSnapshot<int, float, float> snapshot2 = CurrentAction.CreateSpawnRequest(ActionContext);
					SetLabelState(PairFactory.Create<int, float, float, string>(snapshot2.First, snapshot2.Second, snapshot2.Third, currentLabel));
				}
			}
		}

		[Serializable]
		private sealed class ScrollingPanelCache
		{
			public static ValueFactory<Quad<int, float, float, string>> LabelStateGetter;

			public static ItemHandler<Quad<int, float, float, string>> LabelStateSetter;

			public static readonly ScrollingPanelCache Instance;

			static ScrollingPanelCache()
			{
				Instance = new ScrollingPanelCache();
			}

			public ScrollingPanelCache()
			{
			}

			internal Quad<int, float, float, string> ReadLabelState(Context q)
			{
				return ((ScrollingActionPanel)q).GetLabelState();
			}

			internal void WriteLabelState(Context q, Quad<int, float, float, string> r)
			{
				((ScrollingActionPanel)q).SetLabelState(r);
			}
		}
	}
}
