/*
 * Builds small timed notification panels (achievements, weekly highscores, character unlocks, vote
 * kicks) and shows them one at a time at the bottom centre of the screen. The static Show methods
 * each build a popup and pass it to Enqueue. Enqueue either adds it to the renderer at once or
 * links it behind the current tail, and Unload hands the linked popup to the renderer when its
 * predecessor goes away. Each popup lays itself out in Update and slides in over one second. It
 * stays up until eight seconds, slides out over the next second, and exits after eleven.
 */
using System;
using Contracts;
using Effects;
using GameEngine;
using Interop2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Statistics;
using Support;
namespace Profiles
{
	internal class NotificationPopup : IScreen
	{
		/// <summary>
		/// Resetting the content clears its arranged state, so the next Update measures and
		/// arranges it again and recomputes the slide distance.
		/// </summary>
		public void RefreshLayout()
		{
			content.Reset();
		}
		public static void ShowHighscore(int q, int r, Mode s)
		{
			NotificationPopup.Enqueue(new NotificationPopup(q, r, s));
		}
		public static void ShowAchievement(AchievementID q)
		{
			NotificationPopup.Enqueue(new NotificationPopup(q));
		}
		public static void ShowCharacterUnlock(int q)
		{
			NotificationPopup.Enqueue(new NotificationPopup(q, false));
		}
		/// <summary>
		/// Vote kicks are dropped silently when the current language has no translation for the
		/// vote-kick template.
		/// </summary>
		public static void ShowVoteKick(string q, string r, int s)
		{
			bool flag = !Strings.HasTranslation(Strings.Instance.XVoteKickY);
			if (!flag)
			{
				NotificationPopup.Enqueue(new NotificationPopup(q, r, s));
			}
		}
		public static void ShowNewCharacter(int q)
		{
			NotificationPopup.Enqueue(new NotificationPopup(q, true));
		}
		/// <summary>
		/// Runs under a lock on the shared queue. If no popup is showing, or the tail has already
		/// started exiting, the new popup is shown at once and becomes the tail. Otherwise it is
		/// chained as the tail's next and waits for the tail's Unload.
		/// </summary>
		private static void Enqueue(NotificationPopup q)
		{
			object obj = NotificationPopup.queue;
			lock (obj)
			{
				bool flag2 = NotificationPopup.queue.Tail == null || NotificationPopup.queue.Tail.IsExiting();
				if (flag2)
				{
					NotificationPopup.queue.Tail = q;
					GameContext.GetCurrent().GetRenderer().AddScreen(q);
				}
				else
				{
					NotificationPopup.queue.Tail.next = q;
					NotificationPopup.queue.Tail = q;
				}
			}
		}
		/// <summary>
		/// Starts at 1 so the first Update triggers a relayout only if the batcher scale differs
		/// from 1.
		/// </summary>
		private float lastScale = 1f;
		protected StackPanel content = new StackPanel();
		private Vector2 offset = Vector2.Zero;
		/// <summary>
		/// The popup to show when this one unloads; set only by Enqueue.
		/// </summary>
		private NotificationPopup next;
		/// <summary>
		/// Zero means the first Update has not run yet, and that Update records the start time.
		/// </summary>
		private float startTime;
		/// <summary>
		/// Full vertical extent of the visible panel. The slide animations move the panel by up to
		/// this much.
		/// </summary>
		private float slideDistance;
		private NotificationPopup(AchievementID q)
		{
			// If "<id>_Name" or "<id>_Description" does not parse to a string id, TryParse leaves
			// the id at the enum's default value.
			Strings.Instance id;
			Enum.TryParse<Strings.Instance> ( q + "_Name", out id );
			Strings.Instance id2;
			Enum.TryParse<Strings.Instance> ( q + "_Description", out id2 );
			// The root fills the screen and positions the panel as its child. Each constructor
			// uses the same root and outer panel style, differing only in icon and text.
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, null, null, null, null, new Align?( Align.Left | Align.Up ), new AxisMatch?( AxisMatch.Horizontal | AxisMatch.Vertical ), null, null);
			NodeBuilder row = NodeBuilder.Create()
				.WithStyle(new ScalableNode( GameContext.GetCurrent().GetScreenManager().LoadSettings(AchievementExtensions.GetPath( q ) ), 0.12f), null, new Vector4(0.01f), null, null, null, null, null, null);
			StackPanel column = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel( Strings.GetText( id ), false), null, new Vector4(0f, 0.01f, 0f, 0.004f), null, null, null, null, null, null, null, new float?( 1.2f ), false)
				.WithStyle(new TextLabel( Strings.GetText( id2 ), false), null, null, null, null, null, null, null, new AxisMatch?( AxisMatch.Horizontal ), new bool?( true ), null, false)
				.WithStyle(new Spacer(new Vector2(0.5f, 0f)), null, null, null, null, null, null, null, null);
			StackPanel panel = (StackPanel)row.WithStyle(column, null, new Vector4(0.005f, 0.006f, 0f, 0f), null, null, null, null, new Align?( Align.Left | Align.Right ), null, null, null, null, null);
			this.content = (StackPanel)root.WithStyle(panel, null, new Vector4(0.03f), MenuFactory2.OverlayColor, null, null, null, new Align?( Align.CenterH | Align.Down ), new AxisMatch?( AxisMatch.None ), new Stacking?( Stacking.Horizontal ), null, null, null);
			// Zero transition times leave all on-screen motion to the offset that Update computes.
			this.IsPopup = true;
			this.SetDrawOnTop(true);
			this.TransitionOnTime = 0f;
			this.TransitionOffTime = 0f;
		}
		private NotificationPopup(string q, string r, int s)
		{
			// The first two arguments fill slots {0} and {1} of the template; the third only
			// selects the worker icon.
			string text = string.Format(Strings.GetText(Strings.Instance.XVoteKickY), q, r);
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, null, null, null, null, new Align?( Align.Left | Align.Up ), new AxisMatch?( AxisMatch.Horizontal | AxisMatch.Vertical ), null, null);
			NodeBuilder row = NodeBuilder.Create()
				.WithStyle(new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings(string.Concat(new string[]
				{
					"CharacterUnlock/Worker_", 
					s.ToString()
				})), 0.12f), null, new Vector4(0.01f), null, null, null, null, null, null);
			StackPanel column = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel( Strings.GetText( Strings.Instance.Kick ), false), null, new Vector4(0f, 0.01f, 0f, 0.004f), null, null, null, null, null, null, null, new float?( 1.2f ), false)
				.WithStyle(
					new ImageElement( text, 0.0255f ), 
					null, 
					null, 
					null, 
					null, 
					null, 
					null, 
					null, 
					new AxisMatch?( AxisMatch.Horizontal ))
				.WithStyle(new Spacer(new Vector2(0.5f, 0f)), null, null, null, null, null, null, null, null);
			StackPanel panel = (StackPanel)row.WithStyle(column, null, new Vector4(0.005f, 0.006f, 0.015f, 0f), null, null, null, null, new Align?( Align.Left | Align.Right ), null, null, null, null, null);
			this.content = (StackPanel)root.WithStyle(panel, null, new Vector4(0.03f), MenuFactory2.OverlayColor, null, null, null, new Align?( Align.CenterH | Align.Down ), new AxisMatch?( AxisMatch.None ), new Stacking?( Stacking.Horizontal ), null, null, null);
			this.IsPopup = true;
			this.SetDrawOnTop(true);
			this.TransitionOnTime = 0f;
			this.TransitionOffTime = 0f;
		}
		/// <summary>
		/// Serves both ShowCharacterUnlock (r false) and ShowNewCharacter (r true); both show the
		/// same title and worker icon q.
		/// </summary>
		private NotificationPopup(int q, bool r)
		{
			string text = string.Empty;
			ProgressSaveData progress = GameContext.GetCurrent().GetMenuController();
			// The next-unlock hint appears only for plain unlocks while the level is below the
			// number of unlockable ids. A remaining count of 3 gives the "next in X stations" text
			// with 3; any count of 1 or less gives the singular text.
			bool flag = progress.GetLevel() < AssetLibrary.unlockedIds.Count && !r;
			if (flag)
			{
				int num = progress.GetRemainingPoints();
				bool flag2 = num > 1;
				if (flag2)
				{
					text += string.Format(Strings.GetText(Strings.Instance.NextInXStations), num);
				}
				else
				{
					text += Strings.GetText(Strings.Instance.NextIn1Station);
				}
			}
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, null, null, null, null, new Align?( Align.Left | Align.Up ), new AxisMatch?( AxisMatch.Horizontal | AxisMatch.Vertical ), null, null);
			NodeBuilder row = NodeBuilder.Create()
				.WithStyle(new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings("CharacterUnlock/Worker_" + q.ToString()), 0.12f), null, new Vector4(0.01f), null, null, null, null, null, null);
			StackPanel column = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel(Strings.GetText( Strings.Instance.NewCharacterUnlocked), false), null, new Vector4(0f, 0.01f, 0f, 0.004f), null, null, null, null, null, null, null, new float?( 1.2f ), false)
				.WithStyle(new TextLabel(text, false), null, null, null, null, null, null, null, new AxisMatch?( AxisMatch.Horizontal ), new bool?( true ), null, false)
				.WithStyle(new Spacer(new Vector2(0.5f, 0f)), null, null, null, null, null, null, null, null);
			StackPanel panel = (StackPanel)row.WithStyle(column, null, new Vector4(0.005f, 0.006f, 0.015f, 0f), null, null, null, null, new Align?( Align.Left | Align.Right ), null, null, null, null, null);
			this.content = (StackPanel)root.WithStyle(panel, null, new Vector4(0.03f), MenuFactory2.OverlayColor, null, null, null, new Align?( Align.CenterH | Align.Down ), new AxisMatch?( AxisMatch.None ), new Stacking?( Stacking.Horizontal ), null, null, null);
			this.IsPopup = true;
			this.SetDrawOnTop(true);
			this.TransitionOnTime = 0f;
			this.TransitionOffTime = 0f;
		}
		private NotificationPopup(int q, int r, Mode s)
		{
			// Header reads "Highscore | Week | <difficulty of mode s>". q is the rank and r the
			// distance.
			string text = Strings.GetText(Strings.Instance.Highscore) + " | " + Strings.GetText(Strings.Instance.Week) + " | " + Strings.GetText(DifficultyExtensions.ToDifficultyId(s));
			string text2 = string.Empty;
			// Asian-script languages get rank and distance on one comma-separated line; other
			// languages put them on two lines.
			bool flag = LanguageExtensions.IsAsianScript(Strings.GetCurrentLanguage());
			if (flag)
			{
				text2 = string.Concat(new string[]
				{
					Strings.GetText(Strings.Instance.Rank),
					": ",
					q.ToString(),
					", ",
					Strings.GetText(Strings.Instance.Distance),
					": ",
					r.ToString()
				});
			}
			else
			{
				text2 = string.Concat(new string[]
				{
					Strings.GetText(Strings.Instance.Rank),
					": ",
					q.ToString(),
					"\n",
					Strings.GetText(Strings.Instance.Distance),
					": ",
					r.ToString()
				});
			}
			NodeBuilder root = NodeBuilder.CreateStyled(null, null, null, null, null, null, new Align?( Align.Left | Align.Up ), new AxisMatch?( AxisMatch.Horizontal | AxisMatch.Vertical ), null, null);
			NodeBuilder row = NodeBuilder.Create()
				.WithStyle(new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings("Achievements/2000Tracks"), 0.12f), null, new Vector4(0.01f), null, null, null, null, null, null);
			StackPanel column = (StackPanel)NodeBuilder.Create()
				.WithStyle(new TextLabel(text, false), null, new Vector4(0f, 0.01f, 0f, 0.004f), null, null, null, null, null, null, null, new float?( 1.2f ), false)
				.WithStyle(new TextLabel(text2, false), null, null, null, null, null, null, null, new AxisMatch?( AxisMatch.Horizontal ), new bool?( true ), null, false)
				.WithStyle(new Spacer(new Vector2(0.5f, 0f)), null, null, null, null, null, null, null, null);
			StackPanel panel = (StackPanel)row.WithStyle(column, null, new Vector4(0.005f, 0.006f, 0.015f, 0f), null, null, null, null, new Align?( Align.Left | Align.Right ), null, null, null, null, null);
			this.content = (StackPanel)root.WithStyle(panel, null, new Vector4(0.03f), MenuFactory2.OverlayColor, null, null, null, new Align?( Align.CenterH | Align.Down ), new AxisMatch?( AxisMatch.None ), new Stacking?( Stacking.Horizontal ), null, null, null);
			this.IsPopup = true;
			this.SetDrawOnTop(true);
			this.TransitionOnTime = 0f;
			this.TransitionOffTime = 0f;
		}
		public override void Initialize()
		{
			base.Initialize();
			// The popup takes no input, so the screens beneath keep receiving it.
			base.SetAcceptsInput(false);
		}
		/// <summary>
		/// Computes -sin(π/2·cos(π(q+r)))/s + t. With r=0, s=2, t=0.5 this eases from 0 at q=0 to 1
		/// at q=1.
		/// </summary>
		private static float Wave(float q, float r, float s, float t)
		{
			return (float)(-(float)Math.Sin(1.5707963267948966 * Math.Cos(3.141592653589793 * (double)(q + r)))) / s + t;
		}
		private static float SlideIn(float q)
		{
			// Multiplies the ease curve by a second wave and divides by that wave's value at q=1,
			// so SlideIn(0)=0 and SlideIn(1)=1. Between those points it overshoots, reaching about
			// 1.07 near q=0.8, which makes the panel bounce past its resting place.
			return NotificationPopup.Wave(q, 0f, 2f, 0.5f) * NotificationPopup.Wave(q, 0.8f, 8f, 0.75f) / NotificationPopup.Wave(1f, 0.8f, 8f, 0.75f);
		}
		private static float SlideOut(float q)
		{
			return NotificationPopup.Wave(q, 0f, 2f, 0.5f);
		}
		public override void Update(GameTime q)
		{
			base.Update(q);
			// When the UI scale changes, the content is reset so it is laid out again at the new
			// scale.
			float scale = GameContext.GetCurrent().GetViewManager().Batcher.Scale;
			bool scaleChanged = scale != this.lastScale;
			if (scaleChanged)
			{
				this.lastScale = scale;
				this.content.Reset();
			}
			bool flag = !this.content.IsArranged;
			if (flag)
			{
				this.FitToScreen();
				// Adds the first child's arranged height to the Y and W components of its padding
				// and margin, giving the distance that hides the panel fully.
				this.slideDistance = ((ContainerBase)this.content).elements[0].ArrangedSize.Y + ((ContainerBase)this.content).elements[0].Padding.Y + ((ContainerBase)this.content).elements[0].Margin.W + ((ContainerBase)this.content).elements[0].Margin.Y + ((ContainerBase)this.content).elements[0].Padding.W;
			}
			base.Update(q);
			bool flag2 = this.startTime == 0f;
			if (flag2)
			{
				this.startTime = (float)q.TotalGameTime.TotalSeconds;
			}
			// Elapsed seconds since the first Update. After 11 seconds the screen exits.
			float num = (float)(q.TotalGameTime.TotalSeconds - (double)this.startTime);
			bool flag3 = num > 11f;
			if (flag3)
			{
				this.ExitScreen();
			}
			bool flag4 = num > 8f;
			if (flag4)
			{
				// From 8 to 9 seconds the offset grows from 0 to slideDistance; after 9 seconds it
				// stays at slideDistance until the exit.
				num -= 8f;
				num = Math.Min(1f, num);
				this.offset.Y = this.slideDistance * NotificationPopup.SlideOut(num);
			}
			else
			{
				// At time 0 the offset is the full slide distance, and it reaches 0 at one second.
				// Because SlideIn overshoots, the offset briefly goes negative before settling.
				num = Math.Min(1f, num);
				this.offset.Y = this.slideDistance * (1f - NotificationPopup.SlideIn(num));
			}
		}
		public void FitToScreen()
		{
			BlueprintRenderer renderer = GameContext.GetCurrent().GetViewManager();
			// The available size is (aspect ratio, 1) divided by the batcher scale. For example, a
			// 1920×1080 viewport at scale 1 gives about (1.778, 1).
			float num = (float)renderer.ViewportWidth / (float)renderer.ViewportHeight;
			LayoutElement.LayoutContext context = new LayoutElement.LayoutContext(new Vector2(num, 1f) / renderer.Batcher.Scale);
			// Measures repeatedly until the content reports itself arranged, then arranges width
			// and height against the available size.
			while (!this.content.IsArranged)
			{
				((LayoutElement)this.content).EnsureMeasured(context);
			}
			((LayoutElement)this.content).ArrangeHorizontal(context.AvailableSize.X);
			((LayoutElement)this.content).ArrangeVertical(context.AvailableSize.Y);
		}
		public override void Unload()
		{
			base.Unload();
			// Handing the chained popup to the renderer here keeps the popups in sequence: each
			// one appears only after the previous one unloads.
			bool flag = this.next != null;
			if (flag)
			{
				GameContext.GetCurrent().GetRenderer().AddScreen(this.next);
			}
		}
		public override void Draw(RenderTarget2D q, BlueprintRenderer r, GameTime s)
		{
			// Nothing is drawn until Update has laid out the content.
			bool flag = !this.content.IsArranged;
			if (!flag)
			{
				OverlayRenderer batcher = r.Batcher;
				r.Batcher.ClearOverlay();
				// Content is drawn into the overlay, shifted by the slide offset, and then
				// presented onto target q.
				batcher.DrawOverlayTarget(null, null);
				this.content.Draw(batcher, s, this.offset, 1f);
				batcher.EndBatch();
				r.Batcher.PresentOverlay(q);
			}
		}
		/// <summary>
		/// Shared by every popup and used both as the lock object and as the holder of the most
		/// recently queued popup.
		/// </summary>
		private static NotificationQueue queue = new NotificationQueue();
		private class NotificationQueue
		{
			public NotificationPopup Tail;
		}
	}
}
