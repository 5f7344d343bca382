/*
 * Builds one fixed level layout when constructed: a grid of tiles decoded from a character map,
 * then trees, grass, track pieces and a tunnel placed on top by grid position. The constructor
 * calls CellWidth, which runs a 20 by 20 loop creating a tile per cell, reading rock heights from
 * a table in step with the map, and then creates each content object through small factory
 * helpers. Every tile and content placement goes through clipped wrappers that drop anything whose
 * first index is 11 or more, so only rows 0 to 10 reach the base grid. The trees, grass and track
 * pieces are also kept in public fields.
 */
using Microsoft.Xna.Framework;
using Contracts;
using Gameplay;
using Screens;
using Game.Terrain;
using Components;
using Entities;
using Rendering;

namespace Layout
{
	public class TrackLevel : ControlBase
	{
		// One character per cell: B block, R rock, T terrain, t terrain variant, P planted bush, p unset bush.
		private static readonly string[] TileRows = new string[]
		{
			"BBBBBBBBBBBRRRBBBBBB",
			"BBBBBBBBBBRRRRBRRBBB",
			"BBBBBBPBBRRRRRRRRRRB",
			"BBBTPPPBBRRRRRRRRRRR",
			"BTtPPTPPPTRRRRRRRRRR",
			"TtTTPPPPpTPPRRRRRRRR",
			"TTtpPPPtTTTTtRRRRRRR",
			"TTTTppTTTPPTTTRRRRRR",
			"tTTTTTTTTppPtPPPRTTR",
			"tTTTttTTTTTTTTpPPPPP",
			"TTTTTTtTtTTTTTTTTpPT"
		};

		/// <summary>
		/// Heights for HardRock tiles, one per 'R' in TileRows, consumed in row-then-column order
		/// through the rock counter in CellWidth; both hold 63 entries. The first R (row 0, column
		/// 11) gets the first value, and the first R of row 1 (column 10) gets the fourth, after
		/// row 0's three. Adding an R without adding a height here would read past the end of this
		/// array.
		/// </summary>
		private static readonly float[] RockHeights = new float[]
		{
			0.02468389f, 0.3702022f, 0.02008297f,
			0.01284432f, 1.326356f, 0.9129461f, 0.6278341f, 0.6576821f, 0.01192943f,
			0.03157222f, 1.061421f, 3.360657f, 1.972034f, 1.810385f, 3.017341f, 2.686834f, 1.537822f, 0.009471461f, 0.009682892f,
			0.06615891f, 1.647323f, 2.363804f, 1.175425f, 2.116989f, 3.874604f, 3.840594f, 2.734102f, 0.3578458f, 0.5206721f, 0.01018562f,
			0.03106954f, 0.0649137f, 1.113949f, 2.17419f, 4.444448f, 5.775237f, 3.189993f, 2.879106f, 1.15985f, 0.4155549f,
			0.02464767f, 0.8356128f, 3.099092f, 3.448481f, 4.667712f, 2.259192f, 1.119871f, 0.3290652f,
			0.03388617f, 1.744159f, 2.517661f, 3.141099f, 3.52229f, 0.9395502f, 0.3553029f,
			0.03067135f, 1.033037f, 2.836444f, 2.12955f, 1.96596f, 0.3313364f,
			0.5807521f, 0.009307026f
		};

		/// <summary>
		/// Each content field is assigned once in CellWidth from its factory call, with the same
		/// text passed as the object's label.
		/// </summary>
		public PropertyState Tree0;
		public PropertyState Tree1;
		public PropertyState Tree2;
		public PropertyState Tree3;
		public ParamSetting Grass0;
		public PropertyState Tree4;
		public PropertyState Tree5;
		public PropertyState Tree6;
		public PropertyState Tree7;
		public PropertyState Tree8;
		public ParamSetting Grass1;
		public PropertyState Tree9;
		public PropertyState Tree10;
		public PropertyState Tree11;
		public PropertyState Tree12;
		public PropertyState Tree13;
		public PropertyState Tree14;
		public PropertyState Tree15;
		public ParamSetting Grass2;
		public PropertyState Tree16;
		public PropertyState Tree17;
		public PropertyState Tree18;
		public PropertyState Tree19;
		public ParamSetting Grass3;
		public TrackPiece Track0;
		public TrackPiece Track1;
		public TrackPiece Track2;
		public TrackPiece Track3;
		public PropertyState Tree20;
		public PropertyState Tree21;
		public TrackPiece Track5;
		public PropertyState Tree22;
		public PropertyState Tree23;
		public ParamSetting Grass6;
		public TrackPiece Track6;
		public PropertyState Tree24;
		public PropertyState Tree25;
		public PropertyState Tree26;
		public ParamSetting Grass5;
		public PropertyState Tree27;
		public PropertyState Tree28;
		public PropertyState Tree29;
		public ParamSetting Grass10;
		public ParamSetting Grass11;
		public ParamSetting Grass12;
		public TrackPiece Track7;
		public TrackPiece Track8;
		public TrackPiece Track9;
		public TrackPiece Track10;
		public PropertyState Tree30;
		public PropertyState Tree31;
		public PropertyState Tree32;
		public PropertyState Tree33;
		public PropertyState Tree34;
		public PropertyState Tree35;
		public ParamSetting Grass13;
		public ParamSetting Grass4;
		public TrackPiece Track11;
		public PropertyState Tree36;
		public PropertyState Tree37;
		/// <summary>
		/// The base constructor runs first; the body then builds the whole layout, so a new
		/// instance is fully populated when construction returns.
		/// </summary>
		public TrackLevel() : base(20, 20, true, Kind.Option0)
		{
			this.CellWidth();
		}
		/// <summary>
		/// Forwards to base.SetTile only when the first index q is below 11; for 11 or more the
		/// tile is dropped without notice, which is how rows 11 to 19 of the loop never reach the
		/// grid. The second index is not checked here.
		/// </summary>
		private void SetTileClipped(int q, int r, WorldObject s)
		{
			if (q >= 11)
			{
				return;
			}
			base.SetTile(q, r, s);
		}
		/// <summary>
		/// Same clipping rule as SetTileClipped, for content. Every content position used in
		/// CellWidth has a first index of at most 10, so none is dropped.
		/// </summary>
		private void PlaceContentClipped(int q, int r, SceneObject s)
		{
			if (q >= 11)
			{
				return;
			}
			base.PlaceContentAt(q, r, s);
		}
		/// <summary>
		/// Maps one map character to a new tile. The rock counter is passed by ref so only 'R'
		/// cells consume a height and the next 'R' gets the next entry. Any character not listed,
		/// including the 'B' used for rows past the map, yields a BlockObject.
		/// </summary>
		private WorldObject CreateTile(char cell, ref int rock)
		{
			switch (cell)
			{
				case 'R':
				{
					Game.Terrain.HardRock hardRock = new Game.Terrain.HardRock();
					hardRock.SetBaseHeight(RockHeights[rock++]);
					return hardRock;
				}
				case 'T':
				case 't':
				{
					TerrainTile terrain = new TerrainTile();
					// Both letters build the same TerrainTile type; only lowercase 't' sets the
					// variant flag to true.
					terrain.SetVariant(cell == 't');
					return terrain;
				}
				case 'P':
				{
					// 'P' and 'p' differ only in the tree origin they set and in the RGBA tint.
					Plant plant = new Plant();
					plant.SetKind(PropertyState.TreeOrigin.Planted);
					plant.SetTint(new Microsoft.Xna.Framework.Color(42, 16, 16, 255));
					return plant;
				}
				case 'p':
				{
					Plant plant = new Plant();
					plant.SetKind(PropertyState.TreeOrigin.Unset);
					plant.SetTint(new Microsoft.Xna.Framework.Color(112, 20, 8, 255));
					return plant;
				}
				default:
					return new BlockObject();
			}
		}
		/// <summary>
		/// Creates a tree with fixed physics settings (zero mass and drag, friction 0.2, zero
		/// vectors), places it at (row, col) through the clipped helper and returns it for the
		/// caller to store.
		/// </summary>
		private PropertyState CreateTree(PropertyState.GrowthStage stage, PropertyState.TreeOrigin origin, string label, float rotation, int row, int col)
		{
			PropertyState tree = new PropertyState();
			tree.SetGrowthStage(stage);
			tree.SetTreeOrigin(origin);
			tree.Mass(0f);
			tree.Friction(0.2f);
			tree.Drag(0f);
			tree.Thrust(new Vector3(0f, 0f, 0f));
			tree.Velocity(new Vector3(0f, 0f, 0f));
			tree.Drift(new Vector3(0f, 0f, 0f));
			tree.SetLabel(label);
			tree.SetLayer(Kind.Option1);
			// The rotation argument goes into the z component of SetVelocity; the earlier Velocity
			// call sets a separate, zero vector.
			tree.SetVelocity(new Vector3(0f, 0f, rotation));
			tree.SetPosition(new Vector3(1f, 1f, 1f));
			tree.SetDirty(false);
			this.PlaceContentClipped(row, col, tree);
			return tree;
		}
		/// <summary>
		/// Grass gets the same label, layer, zero SetVelocity, unit SetPosition and cleared dirty
		/// flag as trees, but none of the physics setters.
		/// </summary>
		private ParamSetting CreateGrass(string label, int row, int col)
		{
			ParamSetting grass = new ParamSetting();
			grass.SetLabel(label);
			grass.SetLayer(Kind.Option1);
			grass.SetVelocity(new Vector3(0f, 0f, 0f));
			grass.SetPosition(new Vector3(1f, 1f, 1f));
			grass.SetDirty(false);
			this.PlaceContentClipped(row, col, grass);
			return grass;
		}
		/// <summary>
		/// When a flag is false its setters are skipped and the piece keeps whatever TrackPiece
		/// starts with. CellWidth passes both flags for Track0 to Track3, neither for Track5 and
		/// only withLayer for Track6 to Track11.
		/// </summary>
		private TrackPiece CreateTrack(string label, int row, int col, bool withLayer, bool withTransform)
		{
			TrackPiece track = new TrackPiece();
			track.SetLabel(label);
			if (withLayer)
			{
				track.SetLayer(Kind.Option0);
			}
			if (withTransform)
			{
				track.SetVelocity(new Vector3(0f, 0f, 0f));
				track.SetPosition(new Vector3(1f, 1f, 1f));
			}
			track.SetRecursing(false);
			this.PlaceContentClipped(row, col, track);
			return track;
		}
		/// <summary>
		/// Fills the grid in two passes: a tile for every cell, then content. The order matters
		/// because the tunnel step reads TileAt(6, 12), which must already hold the tile from the
		/// first pass.
		/// </summary>
		public void CellWidth()
		{
			this.Height(20);
			this.Width(11);
			// Counts 'R' cells seen so far and indexes RockHeights; starting at zero keeps the
			// table lined up with the map.
			int rock = 0;
			for (int row = 0; row < 20; row++)
			{
				// Rows 11 to 19 have no map line, so cells is null and every cell there becomes
				// 'B'; those BlockObjects are created and configured but then dropped by
				// SetTileClipped.
				string cells = row < TileRows.Length ? TileRows[row] : null;
				for (int col = 0; col < 20; col++)
				{
					// Indexing by col needs each map line to have at least 20 characters; every
					// line has exactly 20.
					char cell = cells == null ? 'B' : cells[col];
					WorldObject tile = this.CreateTile(cell, ref rock);
					// Every tile gets the same stage, offsets, kind and cleared dirty flag,
					// whatever its type.
					tile.SetStage(0);
					tile.SetOffsetX(0);
					tile.SetOffsetY(-2);
					tile.SetKind(Kind.Option1);
					tile.SetDirty(false);
					this.SetTileClipped(row, col, tile);
				}
			}
			PropertyState.GrowthStage young = PropertyState.GrowthStage.Young;
			PropertyState.GrowthStage grown = PropertyState.GrowthStage.Grown;
			PropertyState.TreeOrigin planted = PropertyState.TreeOrigin.Planted;
			PropertyState.TreeOrigin unset = PropertyState.TreeOrigin.Unset;
			// Content rows run from 2 to 10, all inside the clipped range.
			Tree0 = this.CreateTree(young, planted, "Tree0", 5.087495f, 2, 6);
			Tree1 = this.CreateTree(grown, planted, "Tree1", 4.444882f, 3, 4);
			Tree2 = this.CreateTree(grown, planted, "Tree2", 2.564513f, 3, 5);
			Tree3 = this.CreateTree(grown, planted, "Tree3", 2.006906f, 3, 6);
			Grass0 = this.CreateGrass("Grass0", 4, 2);
			Tree4 = this.CreateTree(young, planted, "Tree4", 5.171281f, 4, 3);
			Tree5 = this.CreateTree(young, planted, "Tree5", 0.8150108f, 4, 4);
			Tree6 = this.CreateTree(young, planted, "Tree6", 2.347266f, 4, 6);
			Tree7 = this.CreateTree(grown, planted, "Tree7", 3.38288f, 4, 7);
			Tree8 = this.CreateTree(young, planted, "Tree8", 1.899294f, 4, 8);
			Grass1 = this.CreateGrass("Grass1", 5, 1);
			Tree9 = this.CreateTree(grown, planted, "Tree9", 1.698741f, 5, 4);
			Tree10 = this.CreateTree(grown, planted, "Tree10", 3.835345f, 5, 5);
			Tree11 = this.CreateTree(young, planted, "Tree11", 4.183848f, 5, 6);
			Tree12 = this.CreateTree(young, planted, "Tree12", 3.796276f, 5, 7);
			Tree13 = this.CreateTree(grown, unset, "Tree13", 5.316505f, 5, 8);
			Tree14 = this.CreateTree(young, planted, "Tree14", 5.455476f, 5, 10);
			Tree15 = this.CreateTree(grown, planted, "Tree15", 4.133501f, 5, 11);
			Grass2 = this.CreateGrass("Grass2", 6, 2);
			Tree16 = this.CreateTree(young, unset, "Tree16", 5.877694f, 6, 3);
			Tree17 = this.CreateTree(grown, planted, "Tree17", 1.847288f, 6, 4);
			Tree18 = this.CreateTree(young, planted, "Tree18", 4.510812f, 6, 5);
			Tree19 = this.CreateTree(grown, planted, "Tree19", 4.206637f, 6, 6);
			Grass3 = this.CreateGrass("Grass3", 6, 7);
			Track0 = this.CreateTrack("Track0", 6, 8, true, true);
			Track1 = this.CreateTrack("Track1", 6, 9, true, true);
			Track2 = this.CreateTrack("Track2", 6, 10, true, true);
			Track3 = this.CreateTrack("Track3", 6, 11, true, true);
			// The tunnel is set up inline rather than through a helper and is not kept in a field.
			// Its SetVelocity z component, -1.5707964, is minus pi over two.
			Tunnel tunnel = new Tunnel();
			tunnel.SetVelocity(new Vector3(0f, 0f, -1.5707964f));
			tunnel.SetLabel("Tunnel");
			tunnel.SetLayer(Kind.Option0);
			tunnel.SetPosition(new Vector3(1f, 1f, 1f));
			tunnel.SetDirty(false);
			this.PlaceContentClipped(6, 12, tunnel);
			// Clears Hidden on the tile at (6, 12), which the first pass filled with a 't' terrain
			// tile from row 6 of the map.
			this.TileAt(6, 12).Hidden = false;
			Tree20 = this.CreateTree(grown, unset, "Tree20", 2.639321f, 7, 4);
			Tree21 = this.CreateTree(young, unset, "Tree21", 5.452316f, 7, 5);
			// Track5 is the only piece created with neither layer nor transform set.
			Track5 = this.CreateTrack("Track5", 7, 8, false, false);
			Tree22 = this.CreateTree(young, planted, "Tree22", 1.34998f, 7, 9);
			Tree23 = this.CreateTree(young, planted, "Tree23", 4.431242f, 7, 10);
			Grass6 = this.CreateGrass("Grass6", 8, 0);
			Track6 = this.CreateTrack("Track6", 8, 8, true, false);
			Tree24 = this.CreateTree(young, unset, "Tree24", 0.8280485f, 8, 9);
			Tree25 = this.CreateTree(young, unset, "Tree25", 1.767378f, 8, 10);
			Tree26 = this.CreateTree(grown, planted, "Tree26", 0.5559488f, 8, 11);
			Grass5 = this.CreateGrass("Grass5", 8, 12);
			Tree27 = this.CreateTree(young, planted, "Tree27", 0.6478655f, 8, 13);
			Tree28 = this.CreateTree(young, planted, "Tree28", 3.258253f, 8, 14);
			Tree29 = this.CreateTree(young, planted, "Tree29", 4.67594f, 8, 15);
			Grass10 = this.CreateGrass("Grass10", 9, 0);
			Grass11 = this.CreateGrass("Grass11", 9, 4);
			Grass12 = this.CreateGrass("Grass12", 9, 5);
			Track7 = this.CreateTrack("Track7", 9, 8, true, false);
			Track8 = this.CreateTrack("Track8", 9, 9, true, false);
			Track9 = this.CreateTrack("Track9", 9, 10, true, false);
			Track10 = this.CreateTrack("Track10", 9, 11, true, false);
			Tree30 = this.CreateTree(young, unset, "Tree30", 0.5508155f, 9, 14);
			Tree31 = this.CreateTree(young, planted, "Tree31", 4.785959f, 9, 15);
			Tree32 = this.CreateTree(young, planted, "Tree32", 4.106621f, 9, 16);
			Tree33 = this.CreateTree(young, planted, "Tree33", 0.07465681f, 9, 17);
			Tree34 = this.CreateTree(young, planted, "Tree34", 2.335247f, 9, 18);
			Tree35 = this.CreateTree(young, planted, "Tree35", 5.073842f, 9, 19);
			Grass13 = this.CreateGrass("Grass13", 10, 6);
			Grass4 = this.CreateGrass("Grass4", 10, 8);
			Track11 = this.CreateTrack("Track11", 10, 11, true, false);
			Tree36 = this.CreateTree(young, unset, "Tree36", 4.481036f, 10, 17);
			Tree37 = this.CreateTree(young, planted, "Tree37", 0.6751911f, 10, 18);
		}
	}
}
