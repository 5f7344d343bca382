using System.Collections.Generic;
using App.Contracts;
using Contracts;
using GameEngine;
using Layout;
using Protocols;
using Rendering;
using Xunit;

namespace Game.Tests
{
	[Collection("Game")]
	public class P4LayoutTests
	{
		[Fact]
		public void SaveCodeTextGivesBackSeedModeAndVariant()
		{
			if (GameContext.GetCurrent() == null)
			{
				GameContext.CreateGame(false).MakeCurrent();
			}
			// All bits set: the code's text holds '/' written as '-'.
			SaveCode code = new SaveCode(uint.MaxValue, GameMode.TimeAttack, Mode.Option3);
			string text = code.ToString();
			Assert.Contains("-", text);
			SaveCode back = SaveCode.FromCode(text);
			Assert.Equal(uint.MaxValue, back.GetSeed());
			Assert.Equal(GameMode.TimeAttack, back.GetGameMode());
			Assert.Equal(Mode.Option3, back.GetVariant());
			Assert.Equal(text, back.ToString());
		}

		private struct Node : IIndexedValue
		{
			public string Name;

			public int Index { get; set; }

			public int Count { get; set; }
		}

		[Fact]
		public void OpenListPopsLowestCostFirstAndTiesInPushOrder()
		{
			var open = new OpenList<Node>(1);
			open.Push(new Node { Name = "far", Index = 5 });
			open.Push(new Node { Name = "near-a", Index = 1 });
			open.Push(new Node { Name = "mid", Index = 3 });
			open.Push(new Node { Name = "near-b", Index = 1 });
			var order = new List<string>();
			while (open.Count() > 0)
				order.Add(open.Pop().Name);
			Assert.Equal(new[] { "near-a", "near-b", "mid", "far" }, order);
		}

		[Fact]
		public void CellGridTreatsRowsBeyondTheEdgeAsEmptyAndColumnsAsFilled()
		{
			var grid = new CellGrid(state => (int)state, 3, 3);
			grid.SetPredicate((x, y) => !(x == 2 && y == 2));
			// Left of column 0 counts as filled, so a full left edge is still surrounded.
			Assert.Equal(CellGrid.CellState.Single, grid.ClassifyCell(0, 1));
			// Below row 0 counts as empty: three unfilled neighbours in the lower row.
			Assert.Equal(CellGrid.CellState.Pair, grid.ClassifyCell(1, 0));
			// A cell that is not filled itself is Empty whatever surrounds it.
			Assert.Equal(CellGrid.CellState.Empty, grid.ClassifyCell(2, 2));
			Assert.Equal((int)CellGrid.CellState.Pair, grid.MapCell(1, 0));
		}
	}
}
