using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using Protocols;
using Statistics;
using Callbacks;
using Scripting;
using Rendering;
using Discord;
using Interop2;
using Layout;
using Profiles;
using Presentation;
using Entities;
using Game.Terrain;
using Gameplay;
using Contracts;
using System.Linq;

namespace Screens
{
	/// <summary>
	/// Statistics panel: heading, score and rank headings, and three value columns, each with a
	/// score bar.
	/// </summary>
	public class StatsPanel : SceneNode, IEntityBehavior, IAnimatable, IUpdatable, IRenderVisitor, IPositioned, IEntityResizer
	{
		private Hint heading, scoreHeading, rankHeading, nowColumn, totalLabel, total;
		private const float rankFlagSize = 1.5f, flagSize = 1.0f, LINE_LENGTH = 11.0f, LINE_HEIGHT = 5.5f, BORDER_GAP = 0.1f;

		readonly MeshBuilder style;
		private HighScoreTable lastFrame;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)BEE);
		}

		public override Vector3 Position5()
		{
			return base.Position2;
		}

		public override void Position(Vector3 position)
		{
			base.Position2 = position;
			this.SetEnabled(false);
		}

		public BoundingBox Bounds()
		{
			return new BoundingBox(WorldPosition, WorldPosition + Position());
		}

		public MeshBuilder Style()
		{
			return style;
		}

		private int rankedTeamRank = -1, rankedTeamLength = -1, rankedTeamPosition = -1;
		private int normalTeamLength = -1, normalTeamPosition = -1;

		public StatsPanel(HighScoreTable lastScreenFrame = null) : base(false, Priority.High, Scripting.Switch.On)
		{
			// Falls back to the shared table, then to a table filled with fixed sample values, so
			// the panel always has something to show.
			if (lastScreenFrame == null)
				this.lastFrame = HighScoreTable.Instance;
			else
				this.lastFrame = lastScreenFrame;
			if (lastFrame == null)
			{
				lastFrame = new HighScoreTable(new SaveCode());
				lastFrame.a(2);
				lastFrame.A(2);
				lastFrame.B(3);
				lastFrame.b(6);
			}

			this.SetPosition(new Vector3(LINE_LENGTH, LINE_HEIGHT, 1));
			heading = new Hint();
			scoreHeading = new Hint();
			rankHeading = new Hint();
			nowColumn = new Hint();
			totalLabel = new Hint();
			total = new Hint();
			heading.b(false);
			scoreHeading.b(false);
			rankHeading.b(false);
			nowColumn.b(false);
			totalLabel.b(false);
			total.b(false);
			nowColumn.A(0f);
			totalLabel.A(0f);
			total.A(0f);
			nowColumn.A(Outcome.Option0);
			totalLabel.A(Outcome.Option0);
			total.A(Outcome.Option0);
			heading.A(new Vector2(LINE_LENGTH, rankFlagSize));
			scoreHeading.A(new Vector2(LINE_LENGTH, 2));
			rankHeading.A(new Vector2(LINE_LENGTH, 2));

			// With the heading heights of 2 set above, this is 2 + 2 - 1 - 0.1 = 2.9.
			var totalSize = new Vector2(rankFlagSize, scoreHeading.H().Y + rankHeading.H().Y - 1f - BORDER_GAP);

			nowColumn.A(totalSize);
			totalLabel.A(totalSize);
			total.A(totalSize);

			heading.A(Strings.GetText(Strings.Instance.Stats)+ ": " + lastFrame.GameMode(), null);
			scoreHeading.A(Strings.GetText(Strings.Instance.Score), null);
			rankHeading.A(Strings.GetText(Strings.Instance.Rank), null);
			scoreHeading.B(0.8f);
			rankHeading.B(0.8f);
			nowColumn.B(0.7f);
			totalLabel.B(0.7f);
			total.B(0.7f);

			composeTexts();
		}

		private void composeTexts()
		{
			// Shown rank is one-based: A() of 0 displays as 1.
			rankedTeamRank = lastFrame.A() + 1;
			rankedTeamLength = lastFrame.a();
			normalTeamLength = lastFrame.b();
			// While rankedTeamPosition stays -1, DrawLabels and DrawBars skip the world column
			// entirely.
			rankedTeamPosition = -1;
			normalTeamPosition = -1;
			nowColumn.A(Strings.GetText(Strings.Instance.Now) + "\n" + lastFrame.FormatScore(rankedTeamLength), null);
			totalLabel.A(Strings.GetText(Strings.Instance.Local) + "\n" + lastFrame.FormatScore(normalTeamLength) + "\n\n" + rankedTeamRank, null);
			total.A(Strings.GetText(Strings.Instance.World) + "\n" + lastFrame.FormatScore(rankedTeamPosition) + "\n\n" + normalTeamPosition, null);
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			heading.a(WorldPosition);
			scoreHeading.a(WorldPosition + new Vector3(0, -heading.H().Y,0));
			rankHeading.a(scoreHeading.I() + new Vector3(0, -scoreHeading.H().Y, 0));
			nowColumn.a(scoreHeading.I() + new Vector3(LINE_HEIGHT, -1.1f, 0));
			// Each column steps right by its neighbour's width plus the gap, but never less than
			// rankFlagSize, so short text still leaves room for a 1.5-wide bar.
			totalLabel.a(nowColumn.I() + new Vector3(Math.Max (nowColumn.j() + BORDER_GAP, rankFlagSize),0f,0));
			total.a(totalLabel.I() + new Vector3(Math.Max(totalLabel.j() + BORDER_GAP, rankFlagSize), 0, 0));
		}
		public void DrawLabels(FrameContext frame)
		{
			heading.A(frame);
			scoreHeading.A(frame);
			rankHeading.A(frame);
			// -1 marks a missing value. That column's text is skipped, and DrawBars skips its bar
			// the same way.
			if (rankedTeamLength != -1)
				nowColumn.A(frame);
			if (normalTeamLength != -1)
				totalLabel.A(frame);
			if (rankedTeamPosition != -1)
				total.A(frame);
		}

		public void DrawBars(FrameContext frame)
		{
			if (rankedTeamLength != -1)
				renderBox(frame, nowColumn.I());
			if (normalTeamLength != -1)
				renderBox(frame, totalLabel.I());
			if (rankedTeamPosition != -1)
				renderBox(frame, total.I());
		}

		private void renderBox(FrameContext frame, Vector3 screenPosition)
		{
			// Bar height is the score over a cap of 100, or 240 in quick games. A score of 50 in a
			// normal game gives a bar at 0.5 scale.
			float gameOverScore = 100.0f;
			if (lastFrame.IsQuick())
				gameOverScore = 240.0f;
			frame.Input2.A(new InstancedVertex(Matrix.CreateScale(rankFlagSize, 1, (float)rankedTeamLength / gameOverScore)
				* Matrix.CreateTranslation((screenPosition + new Vector3(rankFlagSize/2, 0.6f, 0))),
				new Vector4(0.9999f, 1, 1, 1), 0.00001f));
		}

		public void DrawBackground(FrameContext frame) { }

		public void DrawForeground(FrameContext frame) { }
		public void Attach(GameModeBase mode)
		{
			(mode as Context).A(this);
			base.Parent = (IMovable)mode;
			return;
		}
	}
}
