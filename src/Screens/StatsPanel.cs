/*
 * A stats panel for one HighScoreTable. It shows a heading with the game mode, score and rank
 * headings, and three columns (now, local, world). Each column has text and a bar whose depth is
 * its score over 100, or over 240 for quick games. A value of −1 hides a column's text and bar.
 * composeTexts always sets the world values to −1, so that column is never shown. Layout happens
 * in SetEnabled, which the Position2 setter triggers.
 */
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
	public class StatsPanel : SceneNode, IEntityBehavior, IAnimatable, IUpdatable, IRenderVisitor, IPositioned, IEntityResizer
	{
		private Hint heading, scoreHeading, rankHeading, nowColumn, totalLabel, total;
		private const float rankFlagSize = 1.5f, flagSize = 1.0f, LINE_LENGTH = 11.0f, LINE_HEIGHT = 5.5f, BORDER_GAP = 0.1f;

		readonly MeshBuilder style;
		private HighScoreTable lastFrame;

		public override void Serialize(ref LqBuffer buffer)
		{
			buffer.PushAll(xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
		}

		public override Vector3 Position2
		{
			get
			{
				return base.Position2;
			}
			set
			{
				base.Position2 = value;
				this.SetEnabled(false);
			}
		}

		public BoundingBox GetBounds()
		{
			return new BoundingBox(WorldPosition, WorldPosition + Position());
		}

		public MeshBuilder GetStaticMesh()
		{
			return style;
		}

		private int rankedTeamRank = -1, rankedTeamLength = -1, rankedTeamPosition = -1;
		private int normalTeamLength = -1, normalTeamPosition = -1;

		public StatsPanel(HighScoreTable lastScreenFrame = null) : base(false, Priority.High, Scripting.Switch.On)
		{
			// The table is the argument if one is given, otherwise the shared instance. If both
			// are null, a sample table with fixed numbers is used.
			if (lastScreenFrame == null)
				this.lastFrame = HighScoreTable.Instance;
			else
				this.lastFrame = lastScreenFrame;
			if (lastFrame == null)
			{
				lastFrame = new HighScoreTable(new SaveCode());
				lastFrame.LastScore = 2;
				lastFrame.LastRank = 2;
				lastFrame.BestScore = 3;
				lastFrame.HighlightIndex = 6;
			}

			this.SetPosition(new Vector3(LINE_LENGTH, LINE_HEIGHT, 1));
			heading = new Hint();
			scoreHeading = new Hint();
			rankHeading = new Hint();
			nowColumn = new Hint();
			totalLabel = new Hint();
			total = new Hint();
			heading.SetShowBackground(false);
			scoreHeading.SetShowBackground(false);
			rankHeading.SetShowBackground(false);
			nowColumn.SetShowBackground(false);
			totalLabel.SetShowBackground(false);
			total.SetShowBackground(false);
			nowColumn.SetBorderWidth(0f);
			totalLabel.SetBorderWidth(0f);
			total.SetBorderWidth(0f);
			nowColumn.SetOutcome(Outcome.Option0);
			totalLabel.SetOutcome(Outcome.Option0);
			total.SetOutcome(Outcome.Option0);
			heading.SetSize(new Vector2(LINE_LENGTH, rankFlagSize));
			scoreHeading.SetSize(new Vector2(LINE_LENGTH, 2));
			rankHeading.SetSize(new Vector2(LINE_LENGTH, 2));

			// Each column is 1.5 wide and 2 + 2 − 1 − 0.1 = 2.9 high.
			var totalSize = new Vector2(rankFlagSize, scoreHeading.GetSize().Y + rankHeading.GetSize().Y - 1f - BORDER_GAP);

			nowColumn.SetSize(totalSize);
			totalLabel.SetSize(totalSize);
			total.SetSize(totalSize);

			heading.SetText(Strings.GetText(Strings.Instance.Stats)+ ": " + lastFrame.GameMode, null);
			scoreHeading.SetText(Strings.GetText(Strings.Instance.Score), null);
			rankHeading.SetText(Strings.GetText(Strings.Instance.Rank), null);
			scoreHeading.SetTextScale(0.8f);
			rankHeading.SetTextScale(0.8f);
			nowColumn.SetTextScale(0.7f);
			totalLabel.SetTextScale(0.7f);
			total.SetTextScale(0.7f);

			composeTexts();
		}

		private void composeTexts()
		{
			// The rank shown is LastRank plus one, so a LastRank of 2 shows 3.
			rankedTeamRank = lastFrame.LastRank + 1;
			rankedTeamLength = lastFrame.LastScore;
			normalTeamLength = lastFrame.BestScore;
			// While rankedTeamPosition stays -1, Draw and Process skip the world column
			// entirely.
			rankedTeamPosition = -1;
			normalTeamPosition = -1;
			// The now column shows the last score under its label.
			nowColumn.SetText(Strings.GetText(Strings.Instance.Now) + "\n" + lastFrame.FormatScore(rankedTeamLength), null);
			// The local column shows the best score, and then the rank after a blank line.
			totalLabel.SetText(Strings.GetText(Strings.Instance.Local) + "\n" + lastFrame.FormatScore(normalTeamLength) + "\n\n" + rankedTeamRank, null);
			total.SetText(Strings.GetText(Strings.Instance.World) + "\n" + lastFrame.FormatScore(rankedTeamPosition) + "\n\n" + normalTeamPosition, null);
		}

		public override void SetEnabled(bool enabled)
		{
			base.SetEnabled(enabled);
			heading.SetPosition(WorldPosition);
			scoreHeading.SetPosition(WorldPosition + new Vector3(0, -heading.GetSize().Y,0));
			rankHeading.SetPosition(scoreHeading.GetPosition() + new Vector3(0, -scoreHeading.GetSize().Y, 0));
			// The first column sits 5.5 to the right of and 1.1 below the score heading.
			nowColumn.SetPosition(scoreHeading.GetPosition() + new Vector3(LINE_HEIGHT, -1.1f, 0));
			// Each following column is offset by its left neighbour's text width plus 0.1, but
			// never by less than 1.5.
			totalLabel.SetPosition(nowColumn.GetPosition() + new Vector3(Math.Max (nowColumn.GetTextWidth() + BORDER_GAP, rankFlagSize),0f,0));
			total.SetPosition(totalLabel.GetPosition() + new Vector3(Math.Max(totalLabel.GetTextWidth() + BORDER_GAP, rankFlagSize), 0, 0));
		}
		public void Draw(FrameContext frame)
		{
			heading.Draw(frame);
			scoreHeading.Draw(frame);
			rankHeading.Draw(frame);
			// -1 marks a missing value. That column's text is skipped, and Process skips its bar
			// the same way.
			if (rankedTeamLength != -1)
				nowColumn.Draw(frame);
			if (normalTeamLength != -1)
				totalLabel.Draw(frame);
			if (rankedTeamPosition != -1)
				total.Draw(frame);
		}

		public void Process(FrameContext frame)
		{
			if (rankedTeamLength != -1)
				renderBox(frame, nowColumn.GetPosition(), rankedTeamLength);
			if (normalTeamLength != -1)
				renderBox(frame, totalLabel.GetPosition(), normalTeamLength);
			if (rankedTeamPosition != -1)
				renderBox(frame, total.GetPosition(), rankedTeamPosition);
		}

		private void renderBox(FrameContext frame, Vector3 screenPosition, int score)
		{
			// The bar depth is score / 100, so 50 gives 0.5. Quick games use 240, so 120 gives
			// 0.5.
			float gameOverScore = 100.0f;
			if (lastFrame.IsQuick())
				gameOverScore = 240.0f;
			// The bar is 1.5 wide and shifted 0.75 right and 0.6 up from the column's position.
			frame.Input2.QueueDefaultInstance(new InstancedVertex(Matrix.CreateScale(rankFlagSize, 1, (float)score / gameOverScore)
				* Matrix.CreateTranslation((screenPosition + new Vector3(rankFlagSize/2, 0.6f, 0))),
				new Vector4(0.9999f, 1, 1, 1), 0.00001f));
		}

		public void PreDraw(FrameContext frame) { }

		public void PreUpdate(FrameContext frame) { }
		public void Attach(GameModeBase mode)
		{
			(mode as Context).AddChild(this);
			// The panel is attached as a child of the mode and parented to it.
			base.Parent = (IMovable)mode;
			return;
		}
	}
}
