/*
 * Builds one fixed forest map for the given kind. A 20 by 20 loop turns the character table into
 * tile objects; each 'R' takes the next entry of RockHeights, in order of x and then y. After the
 * tiles, trees, grass, track pieces and a tunnel are created through small factory helpers, placed
 * at hard-coded cells and kept in public fields. The constructor stores the kind before building,
 * because every factory stamps it onto what it creates, and both placement helpers drop anything
 * with x of 11 or more.
 */
using Microsoft.Xna.Framework;
using Contracts;
using Scripting;
using Rendering;
using Presentation;
using Entities;
using Components;
using Screens;
using Gameplay;
using Game.Terrain;

namespace Layout
{
	public class ForestLevel : ControlBase
	{
		#region Fields

		// Tile codes per column: B block, R rock, G ground, g ground variant, P planted bush, U unset bush.
		// Columns beyond this table are blocks.
		private static readonly string[] TileRows = new string[]
		{
			"BBBBBBBBBBBRRRBBBBBB",
			"BBBBBBBBBBRRRRBRRBBB",
			"BBBBBBPBBRRRRRRRRRRB",
			"BBBGPPPBBRRRRRRRRRRR",
			"BGgPPGPPPGRRRRRRRRRR",
			"GgGGPPPPUGPPRRRRRRRR",
			"GGgUPPPgGGGGgRRRRRRR",
			"GGGGUUGGGPPGGGRRRRRR",
			"gGGGGGGGGUUPgPPPRGGR",
			"gGGGggGGGGGGGGUPPPPP",
			"GGGGGGgGgGGGGGGGGUPG"
		};

		// Rock heights in the order the rocks appear in the grid.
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
		/// These public fields are null until CellWidth runs, which the constructor does. Each one
		/// holds the same instance that was placed into the grid, so code holding the level can
		/// reach a specific tree, grass patch, track piece or the tunnel by name.
		/// </summary>
		public UnitProperty Tunnel;
		public PropertyState Tree0;
		public PropertyState Tree1;
		public PropertyState Tree2;
		public PropertyState Tree3;
		public SceneObject Grass0;
		public PropertyState Tree4;
		public PropertyState Tree5;
		public PropertyState Tree6;
		public PropertyState Tree7;
		public PropertyState Tree8;
		public SceneObject Grass1;
		public PropertyState Tree9;
		public PropertyState Tree10;
		public PropertyState Tree11;
		public PropertyState Tree12;
		public PropertyState Tree13;
		public PropertyState Tree14;
		public PropertyState Tree15;
		public SceneObject Grass2;
		public PropertyState Tree16;
		public PropertyState Tree17;
		public PropertyState Tree18;
		public PropertyState Tree19;
		public SceneObject Grass3;
		public TrackPiece Track0;
		public TrackPiece Track1;
		public TrackPiece Track2;
		public TrackPiece Track3;
		public PropertyState Tree20;
		public PropertyState Tree21;
		public TrackPiece Track5;
		public PropertyState Tree22;
		public PropertyState Tree23;
		public SceneObject Grass6;
		public TrackPiece Track6;
		public PropertyState Tree24;
		public PropertyState Tree25;
		public PropertyState Tree26;
		public SceneObject Grass5;
		public PropertyState Tree27;
		public PropertyState Tree28;
		public PropertyState Tree29;
		public SceneObject Grass10;
		public SceneObject Grass11;
		public SceneObject Grass12;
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
		public SceneObject Grass13;
		public SceneObject Grass4;
		public TrackPiece Track11;
		public PropertyState Tree36;
		public PropertyState Tree37;

		/// <summary>
		/// This default is replaced in the constructor before any object is built, so no map is
		/// ever built with it.
		/// </summary>
		private Kind kind = Kind.Option6;

		#endregion

		#region Constructors

		public ForestLevel(Kind kind)
			: base(20, 20, true, Kind.Option0)
		{
			// This must come before CellWidth, since FinishTile, CreateTree, CreateGrass and
			// CreateTrack all read this.kind; swapping the two lines would stamp every object with
			// the default kind.
			this.kind = kind;
			this.CellWidth();
		}

		#endregion

		#region Methods

		private void PlaceTile(int x, int y, WorldObject tile)
		{
			// Calls with x of 11 or more are ignored, which matches the width of 11 set in
			// CellWidth and the 11 entries of TileRows. The blocks the loop creates for x from 11
			// to 19 end here.
			if (x >= 11)
			{
				return;
			}
			base.SetTile(x, y, tile);
		}

		private void PlaceObject(int x, int y, SceneObject content)
		{
			// Applies the same x limit as PlaceTile. Every hard-coded placement in CellWidth uses
			// x from 2 to 10, so each of them reaches PlaceContentAt.
			if (x >= 11)
			{
				return;
			}
			base.PlaceContentAt(x, y, content);
		}

		/// <summary>
		/// Every tile gets stage 0, offset (0, -2) and the level kind, and its dirty flag is
		/// cleared last, after all the setters have run. The same instance is returned so calls can
		/// be chained inside CreateTile.
		/// </summary>
		private WorldObject FinishTile(WorldObject tile)
		{
			tile.SetStage(0);
			tile.SetOffsetX(0);
			tile.SetOffsetY(-2);
			tile.SetKind(this.kind);
			((Context)tile).SetDirty(false);
			return tile;
		}

		/// <summary>
		/// Maps one table character to a new tile. rockIndex is passed by ref so the count carries
		/// across calls within the whole build, not just one row.
		/// </summary>
		private WorldObject CreateTile(char cell, ref int rockIndex)
		{
			switch (cell)
			{
				case 'R':
				{
					Game.Terrain.HardRock rock = new Game.Terrain.HardRock();
					// Rocks take heights strictly in order of appearance. For example, the first
					// 'R' (x 0, y 11) gets RockHeights[0], and the first 'R' at x 1 (y 10) gets
					// RockHeights[3]. TileRows holds 63 'R' cells and RockHeights holds 63 values,
					// so adding or removing an 'R' without changing the array shifts every later
					// height, or runs past the end of the array.
					rock.SetBaseHeight(RockHeights[rockIndex]);
					rockIndex++;
					return this.FinishTile(rock);
				}
				case 'G':
				case 'g':
				{
					TerrainTile ground = new TerrainTile();
					// Both ground codes produce the same type; only lowercase 'g' turns the
					// variant on.
					ground.SetVariant(cell == 'g');
					return this.FinishTile(ground);
				}
				case 'P':
				{
					Plant plant = new Plant();
					// The XNA Color(int, int, int) constructor gives full alpha. Planted and unset
					// bushes differ only in origin and in the tint set on the next line.
					plant.SetKind(PropertyState.TreeOrigin.Planted);
					plant.SetTint(new Color(42, 16, 16));
					return this.FinishTile(plant);
				}
				case 'U':
				{
					Plant plant = new Plant();
					plant.SetKind(PropertyState.TreeOrigin.Unset);
					plant.SetTint(new Color(112, 20, 8));
					return this.FinishTile(plant);
				}
				// Handles 'B' and also any character the table does not define, so an unknown code
				// becomes a block instead of raising an error.
				default:
					return this.FinishTile(new BlockObject());
			}
		}

		/// <summary>
		/// Builds a tree at rest: zero mass, drag, thrust, velocity and drift, with friction 0.2.
		/// The caller's z goes only into the later SetVelocity call as its z component. The
		/// position is set to (1, 1, 1) before placement, and the dirty flag is cleared only after
		/// every other setter has run.
		/// </summary>
		private PropertyState CreateTree(PropertyState.GrowthStage stage, PropertyState.TreeOrigin origin, string label, float z)
		{
			PropertyState tree = new PropertyState();
			tree.SetGrowthStage(stage);
			tree.SetTreeOrigin(origin);
			tree.Mass(0f);
			((PhysicsBody)tree).Friction(0.2f);
			tree.Drag(0f);
			tree.Thrust(new Vector3(0f, 0f, 0f));
			tree.Velocity(new Vector3(0f, 0f, 0f));
			tree.Drift(new Vector3(0f, 0f, 0f));
			((SceneObject)tree).SetLabel(label);
			((SceneObject)tree).SetLayer(this.kind);
			tree.SetVelocity(new Vector3(0f, 0f, z));
			((SceneNode)tree).SetPosition(new Vector3(1f, 1f, 1f));
			((Context)tree).SetDirty(false);
			return tree;
		}

		private SceneObject CreateGrass(string label)
		{
			SceneObject grass;
			// The snow test on the level kind picks the concrete type: GrassTile2 for snowy kinds,
			// ParamSetting otherwise. Both get the same label, layer, zero velocity and position.
			if (BiomeExtensions.HasSnow(this.kind))
			{
				grass = new GrassTile2();
			}
			else
			{
				grass = new ParamSetting();
			}
			grass.SetLabel(label);
			grass.SetLayer(this.kind);
			grass.SetVelocity(new Vector3(0f, 0f, 0f));
			((SceneNode)grass).SetPosition(new Vector3(1f, 1f, 1f));
			((Context)grass).SetDirty(false);
			return grass;
		}

		/// <summary>
		/// The two flags let some track pieces skip the layer stamp or the velocity and position
		/// setup. Track0 to Track3 use both, Track5 uses neither, and Track6 to Track11 get only
		/// the layer.
		/// </summary>
		private TrackPiece CreateTrack(string label, bool setLayer, bool setTransform)
		{
			TrackPiece track = new TrackPiece();
			track.SetLabel(label);
			if (setLayer)
			{
				((SceneObject)track).SetLayer(this.kind);
			}
			if (setTransform)
			{
				((SceneNode)track).SetVelocity(new Vector3(0f, 0f, 0f));
				((SceneNode)track).SetPosition(new Vector3(1f, 1f, 1f));
			}
			((Context)track).SetDirty(false);
			return track;
		}

		/// <summary>
		/// Sets the bounds, then fills the tile grid, then places the objects. It creates new
		/// instances on every call, and because rockIndex starts at 0 here, each call begins again
		/// at RockHeights[0].
		/// </summary>
		public void CellWidth()
		{
			// The width of 11 is narrower than the 20 by 20 passed to the base constructor and the
			// 20 steps of the outer loop. It matches the x limit inside PlaceTile and PlaceObject.
			this.Height(20);
			this.Width(11);

			int rockIndex = 0;
			for (int x = 0; x < 20; x++)
			{
				// TileRows is indexed by x; each string supplies the 20 y cells for that x. For x
				// from 11 to 19 there is no entry, so row is null and every cell defaults to 'B'.
				string row = x < TileRows.Length ? TileRows[x] : null;
				for (int y = 0; y < 20; y++)
				{
					char cell = row != null ? row[y] : 'B';
					// A tile is created even when PlaceTile will drop it, so for x from 11 to 19
					// the blocks are built and discarded. Rock counting is unaffected because
					// those cells are never 'R'.
					this.PlaceTile(x, y, this.CreateTile(cell, ref rockIndex));
				}
			}

			// Objects are placed in order of x and then y, at fixed cells. Most trees sit on cells
			// marked 'P' or 'U' in TileRows; for example Tree0 at (2, 6) sits on the 'P' in the
			// entry at x 2. The stage, origin and z value differ per tree.
			this.Tree0 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree0", 5.087495f);
			this.PlaceObject(2, 6, this.Tree0);
			this.Tree1 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree1", 4.444882f);
			this.PlaceObject(3, 4, this.Tree1);
			this.Tree2 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree2", 2.564513f);
			this.PlaceObject(3, 5, this.Tree2);
			this.Tree3 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree3", 2.006906f);
			this.PlaceObject(3, 6, this.Tree3);
			this.Grass0 = this.CreateGrass("Grass0");
			this.PlaceObject(4, 2, this.Grass0);
			this.Tree4 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree4", 5.171281f);
			this.PlaceObject(4, 3, this.Tree4);
			this.Tree5 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree5", 0.8150108f);
			this.PlaceObject(4, 4, this.Tree5);
			this.Tree6 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree6", 2.347266f);
			this.PlaceObject(4, 6, this.Tree6);
			this.Tree7 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree7", 3.38288f);
			this.PlaceObject(4, 7, this.Tree7);
			this.Tree8 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree8", 1.899294f);
			this.PlaceObject(4, 8, this.Tree8);
			this.Grass1 = this.CreateGrass("Grass1");
			this.PlaceObject(5, 1, this.Grass1);
			this.Tree9 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree9", 1.698741f);
			this.PlaceObject(5, 4, this.Tree9);
			this.Tree10 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree10", 3.835345f);
			this.PlaceObject(5, 5, this.Tree10);
			this.Tree11 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree11", 4.183848f);
			this.PlaceObject(5, 6, this.Tree11);
			this.Tree12 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree12", 3.796276f);
			this.PlaceObject(5, 7, this.Tree12);
			this.Tree13 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Unset, "Tree13", 5.316505f);
			this.PlaceObject(5, 8, this.Tree13);
			this.Tree14 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree14", 5.455476f);
			this.PlaceObject(5, 10, this.Tree14);
			this.Tree15 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree15", 4.133501f);
			this.PlaceObject(5, 11, this.Tree15);
			this.Grass2 = this.CreateGrass("Grass2");
			this.PlaceObject(6, 2, this.Grass2);
			this.Tree16 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree16", 5.877694f);
			this.PlaceObject(6, 3, this.Tree16);
			this.Tree17 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree17", 1.847288f);
			this.PlaceObject(6, 4, this.Tree17);
			this.Tree18 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree18", 4.510812f);
			this.PlaceObject(6, 5, this.Tree18);
			this.Tree19 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree19", 4.206637f);
			this.PlaceObject(6, 6, this.Tree19);
			this.Grass3 = this.CreateGrass("Grass3");
			this.PlaceObject(6, 7, this.Grass3);
			// Track0 to Track3 run along x 6 from y 8 to 11, with the tunnel placed right after at
			// (6, 12).
			this.Track0 = this.CreateTrack("Track0", true, true);
			this.PlaceObject(6, 8, this.Track0);
			this.Track1 = this.CreateTrack("Track1", true, true);
			this.PlaceObject(6, 9, this.Track1);
			this.Track2 = this.CreateTrack("Track2", true, true);
			this.PlaceObject(6, 10, this.Track2);
			this.Track3 = this.CreateTrack("Track3", true, true);
			this.PlaceObject(6, 11, this.Track3);
			// The tunnel is built inline instead of through a helper. It gets position (1, 1, 1)
			// plus a zeroed Position2, and its dirty flag is cleared last, like the other objects.
			this.Tunnel = new UnitProperty(true, true);
			((SceneObject)this.Tunnel).SetLabel("Tunnel");
			((SceneObject)this.Tunnel).SetLayer(this.kind);
			((SceneNode)this.Tunnel).SetPosition(new Vector3(1f, 1f, 1f));
			((SceneNode)this.Tunnel).Position2 = new Vector3(0f, 0f, 0f);
			((Context)this.Tunnel).SetDirty(false);
			this.PlaceObject(6, 12, this.Tunnel);
			this.Tree20 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Unset, "Tree20", 2.639321f);
			this.PlaceObject(7, 4, this.Tree20);
			this.Tree21 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree21", 5.452316f);
			this.PlaceObject(7, 5, this.Tree21);
			// Both flags are false, so this piece gets only its label and a cleared dirty flag: no
			// layer, velocity or position.
			this.Track5 = this.CreateTrack("Track5", false, false);
			this.PlaceObject(7, 8, this.Track5);
			this.Tree22 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree22", 1.34998f);
			this.PlaceObject(7, 9, this.Tree22);
			this.Tree23 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree23", 4.431242f);
			this.PlaceObject(7, 10, this.Tree23);
			this.Grass6 = this.CreateGrass("Grass6");
			this.PlaceObject(8, 0, this.Grass6);
			// The tracks at x 8, 9 and 10 get the level layer but skip the velocity and position
			// setup.
			this.Track6 = this.CreateTrack("Track6", true, false);
			this.PlaceObject(8, 8, this.Track6);
			this.Tree24 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree24", 0.8280485f);
			this.PlaceObject(8, 9, this.Tree24);
			this.Tree25 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree25", 1.767378f);
			this.PlaceObject(8, 10, this.Tree25);
			this.Tree26 = this.CreateTree(PropertyState.GrowthStage.Grown, PropertyState.TreeOrigin.Planted, "Tree26", 0.5559488f);
			this.PlaceObject(8, 11, this.Tree26);
			this.Grass5 = this.CreateGrass("Grass5");
			this.PlaceObject(8, 12, this.Grass5);
			this.Tree27 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree27", 0.6478655f);
			this.PlaceObject(8, 13, this.Tree27);
			this.Tree28 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree28", 3.258253f);
			this.PlaceObject(8, 14, this.Tree28);
			this.Tree29 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree29", 4.67594f);
			this.PlaceObject(8, 15, this.Tree29);
			this.Grass10 = this.CreateGrass("Grass10");
			this.PlaceObject(9, 0, this.Grass10);
			this.Grass11 = this.CreateGrass("Grass11");
			this.PlaceObject(9, 4, this.Grass11);
			this.Grass12 = this.CreateGrass("Grass12");
			this.PlaceObject(9, 5, this.Grass12);
			this.Track7 = this.CreateTrack("Track7", true, false);
			this.PlaceObject(9, 8, this.Track7);
			this.Track8 = this.CreateTrack("Track8", true, false);
			this.PlaceObject(9, 9, this.Track8);
			this.Track9 = this.CreateTrack("Track9", true, false);
			this.PlaceObject(9, 10, this.Track9);
			this.Track10 = this.CreateTrack("Track10", true, false);
			this.PlaceObject(9, 11, this.Track10);
			this.Tree30 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree30", 0.5508155f);
			this.PlaceObject(9, 14, this.Tree30);
			this.Tree31 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree31", 4.785959f);
			this.PlaceObject(9, 15, this.Tree31);
			this.Tree32 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree32", 4.106621f);
			this.PlaceObject(9, 16, this.Tree32);
			this.Tree33 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree33", 0.07465681f);
			this.PlaceObject(9, 17, this.Tree33);
			this.Tree34 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree34", 2.335247f);
			this.PlaceObject(9, 18, this.Tree34);
			this.Tree35 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree35", 5.073842f);
			this.PlaceObject(9, 19, this.Tree35);
			this.Grass13 = this.CreateGrass("Grass13");
			this.PlaceObject(10, 6, this.Grass13);
			this.Grass4 = this.CreateGrass("Grass4");
			this.PlaceObject(10, 8, this.Grass4);
			this.Track11 = this.CreateTrack("Track11", true, false);
			this.PlaceObject(10, 11, this.Track11);
			// The last two trees sit on x 10, the final column that PlaceObject accepts; placing
			// anything at x 11 or beyond would be dropped silently.
			this.Tree36 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Unset, "Tree36", 4.481036f);
			this.PlaceObject(10, 17, this.Tree36);
			this.Tree37 = this.CreateTree(PropertyState.GrowthStage.Young, PropertyState.TreeOrigin.Planted, "Tree37", 0.6751911f);
			this.PlaceObject(10, 18, this.Tree37);
		}

		#endregion
	}
}
