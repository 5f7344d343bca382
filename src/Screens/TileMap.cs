/*
 * Keeps one section of a tile world as a two-dimensional grid of WorldObject tiles, placed in
 * world space by OffsetX and OffsetY, and turns it into up to three render meshes. Callers use
 * world coordinates; they are shifted into local grid indices before any array access, and
 * off-grid reads come back from TileAt instead of indexing the array. Each Prepare call first
 * drops meshes when marked, then rebuilds meshes when needsRebuild is set, and then may start a
 * fade-in. A fade-in splits the grid into regions, one FadingNode per region, staggered by
 * distance from the camera. When every node's delay has finished, the map does a full rebuild, and
 * the next Draw removes the nodes and moves the map to Stable.
 */
namespace Screens;

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

using Support;
using Entities;
using Gameplay;
using Rendering;
using Discord;
using Contracts;
using Protocols;
using Effects;
using Statistics;
using Profiles;
using Presentation;
using Layout;
using Scripting;
using Callbacks;
using Components;
using Interop2;
using Game.Terrain;
using HardRock = Game.Terrain.HardRock;

/// <summary>
/// Networked map section: Initialize creates the senders that Serialize pushes and that SetTile
/// uses, so Initialize must run before either is called.
/// </summary>
public class TileMap : Context, IEntityBehavior, IAnimatable, Scripting.IUpdatable, IRenderVisitor, IRenderContext {
	/// <summary>
	/// Column read at row 0 by the fade checks: an EmptyTile there turns off the fade and its build
	/// sound.
	/// </summary>
	public const int CheckColumn = 20;

	private Sender layerSender;
	private Sender offsetXSender;
	private Sender offsetYSender;
	private Sender tilesSender;
	private Sender terrainSender;
	/// <summary>
	/// Fade state: Stable means no fade will start; Transient and Initial decide which tiles are
	/// kept out of the regions and how FadingNode is set up.
	/// </summary>
	private MapMode mode;
	/// <summary>
	/// Section joined to this one's left side; AddTileToMesh reads its last column to decide
	/// whether column 0 draws a left face.
	/// </summary>
	private TileMap northMap;
	/// <summary>
	/// Set by Draw while an Initial-mode fade is running, so the next Prepare disposes the three
	/// whole-map meshes.
	/// </summary>
	private bool disposeMeshesPending;
	/// <summary>
	/// Indexed [x, y] in local grid coordinates; the first dimension is the width and the second is
	/// the height.
	/// </summary>
	public WorldObject[,] tiles;
	private MeshNode primaryMesh;
	private MeshNode secondaryMesh;
	private MeshNode decoratedMesh;
	public int OffsetX;
	public int OffsetY;
	private BoundingBox bounds;
	private MeshBuilder staticTiles;
	/// <summary>
	/// Set whenever tiles or fade state change; Prepare consumes it through RebuildMeshes, and
	/// UpdateFading will not start a fade while it is set.
	/// </summary>
	private bool needsRebuild;
	private int layer;
	private List<GridPoint2> spawnCells;
	private List<GridPoint2> blockedCells;
	private List<FadingNode> fadingNodes;
	private bool fadeFinished;
	/// <summary>
	/// When false, RebuildMeshes puts only tiles that are both selected and highlighted into the
	/// three render meshes.
	/// </summary>
	private bool buildAll;
	public bool Suppressed;
	private HashSet<GridPoint2> visibleCells;
	private Rendering.LevelBase mapData;
	private Kind terrainType;
	private Dictionary<Vector2, bool> cellFlags;
	private MeshBuilder dynamicTiles;
	/// <summary>
	/// Raised from OnNodeFaded once every fading node has finished its delay.
	/// </summary>
	public Action BuildCompleted;

	public TileMap() : base(Switch.On) {
	}

	/// <summary>
	/// OffsetX is set before LoadCells, so spawn cells are shifted by it; OffsetY is still 0 at
	/// that point.
	/// </summary>
	public TileMap(int offsetX, Rendering.LevelBase mapData, TileMap northMap = null, int layer = 10) : this() {
		this.mapData = mapData;
		this.SetTerrainType(mapData.GetTheme());
		this.OffsetX = offsetX;
		this.tiles = mapData.GetTiles();
		this.northMap = northMap;
		this.layer = layer;
		if (mapData.GetSpawnPoints() != null) {
			this.LoadCells(mapData.GetSpawnPoints());
			// Reverses the spawn list in place, so the last spawn point listed in the level data
			// comes first.
			this.GetSpawnCells()?.Reverse();
		}
		this.needsRebuild = true;
	}

	public override void Serialize(ref LqBuffer buffer) {
		buffer.PushAll(layerSender, offsetXSender, offsetYSender, tilesSender, terrainSender, (Sender)Slot);
	}

	public Layer GetLayerKind() {
		return Layer.Front;
	}

	public void ResetMode() {
		mode = MapMode.Initial;
	}

	public int GetWidth() {
		if (tiles != null)
			return tiles.GetLength(0);
		return 0;
	}

	public int GetHeight() {
		if (tiles != null)
			return tiles.GetLength(1);
		return 0;
	}

	public void SetTile(int x, int y, WorldObject tile) {
		if (tile == null)
			Log.Write("Warning! Setting null tile!", Log.LogLevel.Info);
		// The old tile is destroyed before the new one takes its cell, so only one object holds
		// the slot.
		if (tiles[x, y] != null)
			tiles[x, y].Destroy(false);
		if (tile != null && !tile.Managed)
			base.AddChild(tile);
		tiles[x, y] = tile;
		// Marks the tile grid as changed for the network sender; the mesh rebuild runs on the next
		// Prepare.
		tilesSender.Remove(this);
		needsRebuild = true;
	}

	public T FindTile<T>() where T : SceneObject {
		// Enumerates a 2D array with y changing fastest, so the first match is found by scanning
		// column by column.
		foreach (WorldObject tile in tiles) {
			if (tile.Occupant is T found)
				return found;
		}
		return default(T);
	}

	public BoundingBox GetBounds() {
		return bounds;
	}

	public MeshBuilder GetStaticMesh() {
		return staticTiles;
	}

	public int GetLayer() {
		return layer;
	}

	public List<GridPoint2> GetSpawnCells() {
		return spawnCells;
	}

	public List<GridPoint2> GetBlockedCells() {
		return blockedCells;
	}

	public void LoadCells(List<GridPoint2> cells) {
		// Both collections are replaced on every call, and the shifted cells are added to both of
		// them.
		spawnCells = new List<GridPoint2>();
		visibleCells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
		if (cells != null) {
			foreach (GridPoint2 cell in cells) {
				// Stores world coordinates: a cell at (2, 5) with OffsetX 40 and OffsetY 0 becomes
				// (42, 5).
				GetVisibleCells().Add((GridPoint2)PairFactory.Create<int, int>(cell.X + OffsetX, cell.Y + OffsetY));
				GetSpawnCells().Add((GridPoint2)PairFactory.Create<int, int>(cell.X + OffsetX, cell.Y + OffsetY));
			}
		}
	}

	public HashSet<GridPoint2> GetVisibleCells() {
		return visibleCells;
	}

	public override void Initialize() {
		base.Initialize();
		offsetXSender = LqFactory.Create<int>(Priority.High,
			context => ((TileMap)context).OffsetX,
			(context, value) => ((TileMap)context).OffsetX = value);
		offsetYSender = LqFactory.Create<int>(Priority.High,
			context => ((TileMap)context).OffsetY,
			(context, value) => ((TileMap)context).OffsetY = value);
		tilesSender = NetSerializers.CreateSender<WorldObject>(Priority.High,
			context => ((TileMap)context).tiles,
			(context, value) => {
				TileMap map = (TileMap)context;
				map.tiles = value;
				// A received grid can have null entries; those are filled before the rebuild so
				// the mesh code can index every cell.
				map.FillMissingTiles();
				map.needsRebuild = true;
			},
			this.FindById);
		layerSender = LqFactory.Create<int>(Priority.High,
			context => ((TileMap)context).GetLayer(),
			(context, value) => ((TileMap)context).layer = value);
		terrainSender = LqFactory.Create<byte>(Priority.High,
			context => (byte)((TileMap)context).GetTerrainType(),
			(context, value) => ((TileMap)context).SetTerrainType((Kind)value));
	}

	public Rendering.LevelBase GetMapData() {
		return mapData;
	}

	/// <summary>
	/// Puts a plain TerrainTile of the map's terrain kind into each null cell and logs the
	/// position.
	/// </summary>
	private void FillMissingTiles() {
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				if (tiles[x, y] == null) {
					Log.Write("Missing tile at (" + x.ToString() + ", " + y.ToString() + ") xOffset=" + OffsetX.ToString(), Log.LogLevel.Error);
					tiles[x, y] = new TerrainTile(GetTerrainType(), (GridPoint2)PairFactory.Create<int, int>(x, y), false);
				}
			}
		}
	}

	public Kind GetTerrainType() {
		return terrainType;
	}

	public void SetTerrainType(Kind kind) {
		terrainType = kind;
	}

	public Dictionary<Vector2, bool> GetCellFlags() {
		return cellFlags;
	}

	internal void SetCellFlags(Dictionary<Vector2, bool> flags) {
		cellFlags = flags;
	}

	public MeshBuilder GetDynamicTiles() {
		return dynamicTiles;
	}

	/// <summary>
	/// Destroying the map also destroys every tile that is not highlighted.
	/// </summary>
	public override void Destroy() {
		base.Destroy();
		DisposeMeshes();
		northMap = null;
		if (fadingNodes != null) {
			foreach (FadingNode node in fadingNodes) {
				node.Disable();
			}
		}
		ClearUnlockedTiles();
	}

	private void DisposeMeshes() {
		if (primaryMesh != null) {
			primaryMesh.Dispose3();
			primaryMesh = null;
		}
		if (secondaryMesh != null) {
			secondaryMesh.Dispose3();
			secondaryMesh = null;
		}
		if (decoratedMesh != null) {
			decoratedMesh.Dispose3();
			decoratedMesh = null;
		}
	}

	public void MarkRebuild() {
		needsRebuild = true;
	}

	/// <summary>
	/// Adds tiles to this context and sets their offsets and kind. Tiles that are both highlighted
	/// and selected are left alone.
	/// </summary>
	public void UpdateTiles() {
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				tiles[x, y].SetOffsetX(OffsetX);
				tiles[x, y].SetOffsetY(OffsetY);
				// Secondary occupants are positioned at the cell centre in world space and added
				// as children of this map.
				if (!tiles[x, y].IsHighlighted || !tiles[x, y].IsSelected) {
					base.AddChild(tiles[x, y]);
					if (tiles[x, y].GetKind() == default(Kind)) {
						tiles[x, y].SetKind(GetTerrainType());
					}
					if (tiles[x, y].HasSecondaryObject()) {
						((SceneNode)tiles[x, y].SecondaryOccupant).Position2 = GetLocalWorldPosition(x, y);
						base.AddChild((Context)tiles[x, y].SecondaryOccupant);
					}
				}
			}
		}

		// Second pass, run after every tile has its offsets and kind set, so that neighbor updates
		// read tiles that are already set up.
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				if (!tiles[x, y].IsHighlighted || !tiles[x, y].IsSelected) {
					if (tiles[x, y] is IStatisticsSink sink)
						sink.UpdateNeighbors(GetNeighbors(x, y), GetHeight());
					tiles[x, y].Attach();
				}
			}
		}
	}

	internal void ResetAll(bool keepLocked) {
		DisposeMeshes();
		northMap = null;
		if (fadingNodes != null) {
			foreach (FadingNode node in fadingNodes) {
				node.Disable();
			}
		}
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				// With keepLocked, highlighted tiles survive; all other tiles are destroyed before
				// the map itself is.
				if (!keepLocked || !tiles[x, y].IsHighlighted)
					tiles[x, y].Destroy(false);
			}
		}
		this.Destroy(false);
	}

	/// <summary>
	/// True only in Stable mode.
	/// </summary>
	internal bool IsNonDefaultMode() {
		return mode != MapMode.Transient && mode != MapMode.Initial;
	}

	public MeshNode GetPrimaryBatch() {
		return primaryMesh;
	}

	/// <summary>
	/// Coordinates below OffsetX go negative, as in ToLocalY, so they fall off this section's grid.
	/// </summary>
	private int ToLocalX(int x) {
		if (x >= OffsetX)
			return x - OffsetX;
		return x - OffsetX;
	}

	private int ToLocalY(int y) {
		return y - OffsetY;
	}

	public IMovable GetTileAt(GridPoint2 pos) {
		return this.GetTileAtCoords(pos.X, pos.Y);
	}

	/// <summary>
	/// World coordinates in, occupant out; null when the cell is off this section or its occupant
	/// is removed.
	/// </summary>
	public IMovable GetTileAtCoords(int x, int y) {
		x = this.ToLocalX(x);
		y = this.ToLocalY(y);
		return this.FindWalkable(x, y);
	}

	public IMovable FindWalkable(int x, int y) {
		if (x < 0 || y < 0 || x >= GetWidth() || y >= GetHeight())
			return null;
		// A removed occupant counts as empty. A child that is not an IMovable also yields null.
		Context occupant = tiles[x, y].Child as Context;
		if (occupant != null && occupant.Removed)
			return null;
		return occupant as IMovable;
	}

	public bool TryPlace(IMovable entity, int x, int y, bool merge = false) {
		x = this.ToLocalX(x);
		y = this.ToLocalY(y);
		return this.PlaceLocal(entity, x, y, merge);
	}

	public bool TryPlaceAt(IMovable entity, GridPoint2 pos, bool merge = false) {
		return this.TryPlace(entity, pos.X, pos.Y, merge);
	}

	/// <summary>
	/// Returns false only when the cell is off-grid or an existing decoration that is not hidden
	/// refuses the link. Otherwise it returns true, including when entity is null.
	/// </summary>
	private bool PlaceLocal(IMovable entity, int x, int y, bool merge) {
		if (x < 0 || y < 0 || x >= GetWidth() || y >= GetHeight())
			return false;
		Context existing = tiles[x, y].Decoration;
		// A null entity clears a managed decoration unless merge is set.
		if (entity == null && existing != null && existing.Managed && !merge) {
			existing.Destroy(true);
			existing = null;
		}

		if (entity != null) {
			if (existing != null) {
				// The new entity first tries to link with the existing decoration; the branch
				// below runs only when that is not possible.
				if (!(entity is SceneObject) || !(existing is SceneObject) ||
				    !(existing as SceneObject).TryLink(entity as SceneObject, merge)) {
					// A hidden decoration is replaced when merge is off. With merge on, the entity
					// is neither placed nor rejected.
					if (existing is SceneObject && (existing as SceneObject).Hidden) {
						if (!merge) {
							existing.Destroy(true);
							// IChildHost entities are placed at the tile's world position with no
							// parent; other entities become children of the tile.
							if (entity is IChildHost) {
								((SceneNode)entity).Position2 = tiles[x, y].WorldPosition;
								((SceneNode)entity).Parent = null;
							}
							else {
								((SceneNode)entity).Parent = tiles[x, y];
							}
						}
					}
					else
						return false;
				}
			}
			else if (!merge) {
				if (entity is IChildHost) {
					((SceneNode)entity).Position2 = tiles[x, y].WorldPosition;
					((SceneNode)entity).Parent = null;
				}
				else {
					((SceneNode)entity).Parent = tiles[x, y];
				}
			}

			// Adds the entity to this context only when this map is managed and the entity is not,
			// and only when merge is off.
			if (entity != null && Managed && !(entity as Context).Managed && !merge)
				base.AddChild(entity as Context);
		}

		return true;
	}

	public Vector3 GetWorldPosition(int x, int y) {
		x = this.ToLocalX(x);
		y = this.ToLocalY(y);
		return this.GetLocalWorldPosition(x, y);
	}

	/// <summary>
	/// Cell centre: local (3, 2) with OffsetX 40 and OffsetY 0 gives (43.5, 2.5, elevation of that
	/// tile).
	/// </summary>
	private Vector3 GetLocalWorldPosition(int x, int y) {
		int worldX = x + OffsetX;
		int worldY = y + OffsetY;
		// Off-grid cells still get a centre position, with height 0, instead of reading a tile.
		if (x < 0 || y < 0 || y >= GetHeight() || x >= GetWidth())
			return new Vector3((worldX + 0.5f) * 1f, (worldY + 0.5f) * 1f, 0f);
		return new Vector3((worldX + 0.5f) * 1f, (worldY + 0.5f) * 1f, tiles[x, y].Elevation());
	}

	public void Draw(BlueprintRenderer renderer) {
		if (primaryMesh != null)
			primaryMesh.DrawPrimitives(Matrix.Identity, renderer, Permissions.Option8 | Permissions.Option256);
		if (secondaryMesh != null)
			secondaryMesh.DrawPrimitives(Matrix.Identity, renderer,
				Permissions.Option8 | Permissions.Option16 | Permissions.Option512);
		if (decoratedMesh != null)
			decoratedMesh.DrawPrimitives(Matrix.Identity, renderer,
				Permissions.Option8 | Permissions.Option32 | Permissions.Option256);
		// The fade teardown runs here, after the final full meshes have been drawn.
		if (fadeFinished) {
			foreach (FadingNode node in fadingNodes) {
				node.Disable();
			}

			fadingNodes = null;
			fadeFinished = false;
			mode = MapMode.Stable;
		}

		// During an Initial fade the next Prepare drops the whole-map meshes, which leaves the
		// fading nodes to draw the tiles.
		if (mode == MapMode.Initial && fadingNodes != null)
			disposeMeshesPending = true;
	}

	/// <summary>
	/// Region source for Transient mode: tiles that are both highlighted and selected read as
	/// blocks and stay out of the regions.
	/// </summary>
	private WorldObject InitialRegionTile(int x, int y) {
		WorldObject tile = this.TileAt(x, y);
		if (tile.IsHighlighted && tile.IsSelected)
			return BlockObject.Attach();
		return tile;
	}

	/// <summary>
	/// Region source for the other modes: tiles that are highlighted but not yet selected read as
	/// blocks.
	/// </summary>
	private WorldObject RebuildRegionTile(int x, int y) {
		WorldObject tile = this.TileAt(x, y);
		if (tile.IsHighlighted && !tile.IsSelected)
			return BlockObject.Attach();
		return tile;
	}

	private void RebuildMeshes() {
		if (needsRebuild) {
			// With a filter set, the three render meshes hold only tiles that are selected and
			// highlighted; staticTiles always covers the whole grid.
			Func<WorldObject, bool> filter = null;
			if (!buildAll)
				filter = tile => tile.IsSelected && tile.IsHighlighted;
			// This pass also sets Position3 on every tile, which the per-region filter in
			// UpdateFading depends on.
			staticTiles = this.BuildMesh(null, false);
			CountdownSnapshot<MeshBuilder, MeshBuilder, MeshBuilder> meshes = this.BuildMeshes(filter);
			MeshBuilder first = meshes.First;
			MeshBuilder second = meshes.Second;
			MeshBuilder third = meshes.Third;
			// An empty result keeps the previous mesh instead of clearing it.
			if (second.GetVertices().Count > 0) {
				if (primaryMesh != null)
					primaryMesh.Dispose3();
				primaryMesh = new MeshNode(second, Matrix.CreateTranslation(0f, 0f, -0.001f));
			}
			if (first.GetVertices().Count > 0) {
				if (secondaryMesh != null)
					secondaryMesh.Dispose3();
				secondaryMesh = new MeshNode(first, Matrix.CreateTranslation(0f, 0f, -0.001f));
			}
			if (third.GetVertices().Count > 0) {
				if (decoratedMesh != null)
					decoratedMesh.Dispose3();
				decoratedMesh = new MeshNode(third, null);
			}
			// Bounds and render-pass notification change only when the whole-grid mesh has
			// vertices.
			if (GetStaticMesh().GetVertices().Count > 0) {
				bounds = GetStaticMesh().GetBounds();
				List<IRenderPass> passes = listeners;
				if (passes != null)
					ObjectLookup.ForEach<IRenderPass, TileMap>(passes, (pass, map) => pass.TrackDirty(map), this);
			}
			needsRebuild = false;
		}
	}

	/// <summary>
	/// Cancels any fade and moves straight to Stable with a full rebuild.
	/// </summary>
	public void ClearSegments() {
		if (fadingNodes != null) {
			foreach (FadingNode node in fadingNodes) {
				node.Disable();
			}
		}
		fadingNodes = null;
		fadeFinished = false;
		mode = MapMode.Stable;
		needsRebuild = true;
		buildAll = true;
	}

	/// <summary>
	/// Runs from both Prepare and PreDraw. Because of the early returns it starts at most one fade,
	/// and only after a rebuild has finished.
	/// </summary>
	private void UpdateFading(UpdateContext context) {
		if (Removed)
			return;
		if (needsRebuild)
			return;
		if (fadingNodes != null || mode == MapMode.Stable)
			return;

		BlueprintRenderer view = GameContext.GetCurrent().GetViewManager();
		// A frame longer than 100 ms skips the fade.
		bool skip = context != null && context.Time.ElapsedGameTime.TotalMilliseconds > 100d;
		if (!skip) {
			// The fade is also skipped when the camera, 20 units back, is already past the map's
			// right edge, when cell (9, 12) holds a Tunnel, when the check column is empty, when
			// zoomed out to 60 or more, for one-column maps, or when Suppressed is set.
			skip = view.Camera.GetOffsetX() - 20f >= OffsetX + GetWidth() ||
			       this.TileAt(9, 12) != null && this.TileAt(9, 12).Child is Tunnel ||
			       this.TileAt(CheckColumn, 0) is EmptyTile ||
			       view.ZoomLevel >= 60f ||
			       GetWidth() == 1 ||
			       Suppressed;
		}

		// Skipping gives the same end state as a finished fade: Stable, with a full rebuild.
		if (skip) {
			fadingNodes = null;
			fadeFinished = false;
			mode = MapMode.Stable;
			needsRebuild = true;
			buildAll = true;
			return;
		}

		TerritoryBuilder builder;
		if (mode == MapMode.Transient)
			builder = new TerritoryBuilder(this.InitialRegionTile, GetWidth(), GetHeight());
		else
			builder = new TerritoryBuilder(this.RebuildRegionTile, GetWidth(), GetHeight());
		Dictionary<GridPoint2, Rendering.Tile> regions = builder.BuildRegions(true, true, 4, false);
		fadingNodes = new List<FadingNode>();
		foreach (Rendering.Tile region in regions.Values.Distinct().Reverse()) {
			if (region == null)
				continue;
			float cameraX = view.Camera.GetOffsetX() - 15f;
			bool upperHalf = (float)region.Offset.Y > GetHeight() / 2f;
			// Delay grows by one unit per 20 columns to the right of a point 15 units behind the
			// camera: region x 10, OffsetX 40 and camera 30 give (50 − 15) / 20 = 1.75.
			float delay = ((float)region.Offset.X + OffsetX - cameraX) / 20f;
			// Regions at or behind that point get a small positive delay instead of zero or a
			// negative one.
			if (delay <= 0f)
				delay = 0.1f;
			// Regions whose mesh has no vertices get no node, so their tiles stay on their current
			// parent.
			MeshBuilder regionMesh = this.BuildMesh(region.Cells, false);
			CountdownSnapshot<MeshBuilder, MeshBuilder, MeshBuilder> meshes =
				this.BuildMeshes(tile => region.Cells.Contains(tile.Position3));
			if (regionMesh.GetVertices().Count != 0) {
				FadingNode node = new FadingNode(mode == MapMode.Transient, region, regionMesh, meshes.Second,
					meshes.First, meshes.Third, upperHalf, delay);
				base.AddChild(node);
				// Each region's tiles are reparented under its node so they move with the fade.
				foreach (GridPoint2 cell in region.Cells) {
					WorldObject tile = this.TileAt(cell.X, cell.Y);
					((SceneNode)tile).Parent = node;
				}

				node.Appear();
				fadingNodes.Add(node);
				node.FadeCompleted += this.OnNodeFaded;
			}
		}

		// Every tile is marked selected once the nodes exist; this changes which tiles later
		// region filters and UpdateTiles see.
		foreach (WorldObject tile in tiles) {
			tile.IsSelected = true;
		}

		if (view.ZoomLevel < 30f && (mode == MapMode.Transient || mode == MapMode.Initial) &&
		    !(this.TileAt(CheckColumn, 0) is EmptyTile) &&
		    (this.TileAt(9, 12) == null || !(this.TileAt(9, 12).Child is Tunnel))) {
			GameContext.GetCurrent().GetUserSession().PlaySoundByName("sfx_world_build", null, GetTerrainType(), null);
		}
	}

	/// <summary>
	/// A null cell set walks the whole grid row by row. Otherwise only the listed cells are added,
	/// and any cell missing from the set is drawn with open left and lower faces.
	/// </summary>
	private MeshBuilder BuildMesh(HashSet<GridPoint2> cells = null, bool attach = false) {
		MeshBuilder mesh = new MeshBuilder(0);
		if (cells == null) {
			for (int y = 0; y < GetHeight(); ++y) {
				for (int x = 0; x < GetWidth(); ++x)
					this.AddTileToMesh(null, mesh, x, y, attach);
			}
		}
		else {
			foreach (GridPoint2 cell in cells)
				this.AddTileToMesh(cells, mesh, cell.X, cell.Y, attach);
		}

		mesh.Flush();
		return mesh;
	}

	private CountdownSnapshot<MeshBuilder, MeshBuilder, MeshBuilder> BuildMeshes(Func<WorldObject, bool> filter = null) {
		// Sorts the filtered tiles into rock without a main object, decorated craters, and
		// everything else; only the ground mesh captures occupant vertices.
		HashSet<GridPoint2> rockCells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
		HashSet<GridPoint2> groundCells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
		HashSet<GridPoint2> decoratedCells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
		List<SceneObject> objects = new List<SceneObject>();
		for (int y = 0; y < GetHeight(); ++y) {
			for (int x = 0; x < GetWidth(); ++x) {
				if (filter == null || filter(tiles[x, y])) {
					SceneObject sceneObject;
					WorldObject tile = tiles[x, y];
					// Rock variants are worked out before meshing, from the tiles around each
					// rock.
					if (tile is HardRock)
						this.CountOpenSides(tile as HardRock, x, y);
					if (ObjectLookup.TryCast<SceneObject, IMovable>(tile.Child, out sceneObject))
						objects.Add(sceneObject);
					if (tile is HardRock && !tile.HasMainObject())
						rockCells.Add((GridPoint2)PairFactory.Create<int, int>(x, y));
					else if (tile is CraterTile && BiomeExtensions.IsDecorated(tile.GetKind()))
						decoratedCells.Add((GridPoint2)PairFactory.Create<int, int>(x, y));
					else
						groundCells.Add((GridPoint2)PairFactory.Create<int, int>(x, y));
				}
			}
		}

		// The order is rock, ground, decorated; RebuildMeshes puts ground in primaryMesh and rock
		// in secondaryMesh.
		return PairFactory.Create<MeshBuilder, MeshBuilder, MeshBuilder>(this.BuildMesh(rockCells, false),
			this.BuildMesh(groundCells, true), this.BuildMesh(decoratedCells, false));
	}

	private void AddTileToMesh(HashSet<GridPoint2> cells, MeshBuilder mesh, int x, int y, bool attach = false) {
		bool leftEdge = false;
		bool bottomEdge = false;
		if (tiles[x, y] == null)
			return;
		float elevation = tiles[x, y].Elevation();
		// A left face is drawn where the left neighbor is lower. At column 0 the neighboring
		// section's last column on the same row is compared, so that section must have at least
		// this many rows.
		leftEdge = leftEdge || x > 0 && tiles[x - 1, y].Elevation() < elevation;
		if (northMap != null)
			leftEdge = leftEdge || x == 0 && northMap.tiles[northMap.GetWidth() - 1, y].Elevation() < elevation;
		else
			leftEdge = leftEdge || x == 0;
		bottomEdge = bottomEdge || y > 0 && tiles[x, y - 1].Elevation() < elevation;
		bottomEdge = bottomEdge || y == 0;
		FlagSet neighbors = new FlagSet();
		neighbors.SecondFlag = this.TileAt(x, y - 1) is BlockObject;
		neighbors.FirstFlag = this.TileAt(x, y + 1) is BlockObject;
		// Off-grid reads give a block, so the side flags are guarded to count only real neighbors;
		// the up and down flags have no guard.
		neighbors.ThirdFlag = this.TileAt(x - 1, y) is BlockObject && !(x - 1 < 0);
		neighbors.FourthFlag = this.TileAt(x + 1, y) is BlockObject && x + 1 < GetWidth();
		if (tiles[x, y] is IStatisticsProvider provider)
			provider.Configure(this.GetNeighbors(x, y), neighbors, leftEdge, bottomEdge, GetHeight());
		// The provider has already been configured with the elevation-based edges. These overrides
		// only affect DrawFaces, which opens faces along a region's boundary.
		if (cells != null && !cells.Contains((GridPoint2)PairFactory.Create<int, int>(x - 1, y)))
			leftEdge = true;
		if (cells != null && !cells.Contains((GridPoint2)PairFactory.Create<int, int>(x, y - 1)))
			bottomEdge = true;
		tiles[x, y].SetOffsetX(OffsetX);
		tiles[x, y].Position3 = (GridPoint2)PairFactory.Create<int, int>(x, y);
		tiles[x, y].DrawFaces(mesh, leftEdge, bottomEdge, true, neighbors, GetHeight());
		SceneObject sceneObject;
		// With attach, the occupant captures its vertices through this map and nothing is
		// appended; otherwise its vertices are appended to the mesh.
		if (ObjectLookup.TryCast<SceneObject, IMovable>(tiles[x, y].Child, out sceneObject)) {
			if (attach) {
				sceneObject.CaptureVertices(mesh, this);
				return;
			}
			sceneObject.AppendVertices(mesh);
		}
	}

	/// <summary>
	/// Compares by reference, cell by cell, over this map's size, so the other map must be at least
	/// as large.
	/// </summary>
	public HashSet<WorldObject> CollectSharedTiles(TileMap other) {
		HashSet<WorldObject> shared = new HashSet<WorldObject>(IdentityComparer<WorldObject>.Instance);
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				if (other.tiles[x, y] == tiles[x, y])
					shared.Add(tiles[x, y]);
			}
		}

		return shared;
	}

	public void ClearLockedTiles() {
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				if (tiles[x, y].IsHighlighted)
					tiles[x, y].Destroy(false);
			}
		}
	}

	public void ClearUnlockedTiles() {
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y) {
				if (!tiles[x, y].IsHighlighted)
					tiles[x, y].Destroy(false);
			}
		}
	}

	internal WorldObject GetTileLocal(int x, int y) {
		x = this.ToLocalX(x);
		y = this.ToLocalY(y);
		return this.TileAt(x, y);
	}

	/// <summary>
	/// Off-grid reads return the result of BlockObject.SetKind for this terrain, so callers never
	/// index outside the array.
	/// </summary>
	private WorldObject TileAt(int x, int y) {
		if (x < 0 || y < 0 || x >= GetWidth() || y >= GetHeight())
			return BlockObject.SetKind(GetTerrainType());
		return tiles[x, y];
	}

	/// <summary>
	/// Neighbors are passed in the order up, down, left, right, each as the walkable occupant and
	/// then the tile.
	/// </summary>
	private TileNeighbors GetNeighbors(int x, int y) {
		return new TileNeighbors((GridPoint2)PairFactory.Create<int, int>(x, y),
			this.FindWalkable(x, y + 1) as Context, this.TileAt(x, y + 1),
			this.FindWalkable(x, y - 1) as Context, this.TileAt(x, y - 1),
			this.FindWalkable(x - 1, y) as Context, this.TileAt(x - 1, y),
			this.FindWalkable(x + 1, y) as Context, this.TileAt(x + 1, y));
	}

	/// <summary>
	/// Counts the sides that are not rock. Example: a rock at world (0, 0) with off-grid left and
	/// lower neighbors gets 2 for those sides and 2 more for the world edges.
	/// </summary>
	private void CountOpenSides(HardRock rock, int x, int y) {
		byte count = 0;
		if (!(this.TileAt(x, y + 1) is HardRock))
			++count;
		if (!(this.TileAt(x, y - 1) is HardRock))
			++count;
		if (!(this.TileAt(x - 1, y) is HardRock))
			++count;
		if (!(this.TileAt(x + 1, y) is HardRock))
			++count;
		if (OffsetX + x == 0)
			++count;
		if (OffsetY + y == 0)
			++count;
		if (OffsetY + y == GetHeight() - 1)
			++count;
		rock.Variant = count;
	}

	public void Prepare(UpdateContext context) {
		// Disposal comes first so a rebuild in the same call can create fresh meshes.
		if (disposeMeshesPending) {
			DisposeMeshes();
			disposeMeshesPending = false;
		}

		if (needsRebuild) {
			RebuildMeshes();
			GameApp.TickScreen();
		}

		// Runs after the rebuild because UpdateFading returns early while a rebuild is pending.
		this.UpdateFading(context);
	}

	public void PreDraw(FrameContext frame) {
		this.UpdateFading(frame);
	}

	public void Draw(FrameContext frame) {
		this.Draw(frame.Input2);
	}

	public void OnIdle(FrameContext frame) {
	}

	public ControlBase ToGrid() {
		ControlBase grid = new ControlBase(GetWidth(), GetHeight(), true, Kind.Option0);
		for (int x = 0; x < GetWidth(); ++x) {
			for (int y = 0; y < GetHeight(); ++y)
				grid.SetTile((GridPoint2)PairFactory.Create<int, int>(x, y), this.TileAt(x, y));
		}

		return grid;
	}

	/// <summary>
	/// Each completed fade checks every node; work starts only when all nodes report DelayDone.
	/// </summary>
	private void OnNodeFaded(FadingNode fadedNode) {
		bool allDone = true;
		foreach (FadingNode node in fadingNodes) {
			if (!node.DelayDone)
				allDone = false;
		}

		// Requests a full rebuild and marks the fade finished; the next Draw then disables the
		// nodes and sets Stable.
		if (allDone) {
			buildAll = true;
			fadeFinished = true;
			needsRebuild = true;
			BuildCompleted?.Invoke();
		}
	}

	/// <summary>
	/// ResetMode sets Initial; UpdateFading sets Stable when a fade is skipped, and Draw and
	/// ClearSegments set it when a fade ends or is cancelled.
	/// </summary>
	private enum MapMode {
		Transient = 0,
		Stable = 1,
		Initial = 2,
	}
}
