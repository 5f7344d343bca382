namespace Rendering
{
    using System;
    using System.Collections.Generic;
    using App.Contracts;
    using Components;
    using Contracts;
    using Discord;
    using Effects;
    using Entities;
    using Game.Terrain;
    using Microsoft.Xna.Framework;
    using Presentation;
    using Screens;

    /// <summary>
    /// Grid of ground tiles and a parallel grid of placed objects, both indexed [x, y], plus a free
    /// list of objects that are not tied to one cell.
    /// </summary>
    public class ControlBase
    {
        /// <summary>
        /// Same dimensions as Tiles; Resize and SplitIntoChunks keep the two arrays the same size.
        /// </summary>
        protected SceneObject[,] Contents;

        protected WorldObject[,] Tiles;

        private int scrollX;

        private int scrollY;

        public Kind Style;

        public RegionPartitioner Neighbors;

        private int width;

        private int height;

        /// <summary>
        /// Only read and written through IsDirty; nothing in this class sets it.
        /// </summary>
        private bool isDirty;

        public GridBounds Overlay;

        public int CellWidth() => this.cellWidth;

        public int CellHeight() => this.cellHeight;

        public int ScrollX() => this.scrollX;

        public void ScrollX(int value) => this.scrollX = value;

        public int ScrollY() => this.scrollY;

        public void ScrollY(int value) => this.scrollY = value;

        /// <summary>
        /// Exposes the same list instance as Entities, so callers can add to or remove from it
        /// directly.
        /// </summary>
        public List<Entity> Entities2
        {
            get => this.Entities;
        }

        public List<SceneObject> ContentList() => this.contentList;

        protected List<Entity> Entities = new List<Entity>();

        private int cellWidth = 10;
        
        private int cellHeight = 20;

        private List<SceneObject> contentList = new List<SceneObject>();

        /// <summary>
        /// By default the grid is filled with flat ground tiles.
        /// </summary>
        public ControlBase(int width = 20, int depth = 20, bool generateFlatGround = true, Kind layer = Kind.Option0)
        {
            this.ScrollX(0);
            this.ScrollY(0);

            this.width = width;
            this.height = depth;

            // Both arrays are sized from the constructor arguments before the flat-ground loop
            // reads Width and Height, which return these same values.
            this.Tiles = new WorldObject[width, depth];
            this.Contents = new SceneObject[width, depth];

            if(generateFlatGround)
            {
                for(int yIdx = 0; yIdx < this.Height(); yIdx++)
                {
                    for(int xIdx = 0; xIdx < this.Width(); xIdx++)
                    {
                        this.Tiles[xIdx, yIdx] = new TerrainTile(layer, (GridPoint2)PairFactory.Create(xIdx, yIdx), false);
                    }
                }
            }

            // The partitioner reads tiles through TileAt, so it sees later SetTile and Resize
            // changes, and gets the empty block object for cells outside the grid.
            this.Neighbors = new RegionPartitioner(new Func<int, int, WorldObject>(this.TileAt), width, depth);
            this.Style = layer;
        }

        public void SetCellSize(int cellWidth, int cellHeight)
        {
            this.cellHeight = cellHeight;
            this.cellWidth = cellWidth;
        }

        public int Width() => this.width;

        // Setting Width or Height reallocates both grids right away, so setting both in turn
        // copies the grid twice.
        public void Width(int value)
        {
            this.width = value;
            this.Resize();
        }

        public int Height() => this.height;

        public void Height(int value)
        {
            this.height = value;
            this.Resize();
        }

        public bool IsDirty() => this.isDirty;

        public void IsDirty(bool value) => this.isDirty = value;

        /// <summary>
        /// New cells are left null, not filled with ground, even when the grid was built with flat
        /// ground.
        /// </summary>
        private void Resize()
        {
            this.Tiles = this.ResizeArray(this.Tiles, this.width, this.height);
            this.Contents = this.ResizeArray(this.Contents, this.width, this.height);
        }

        /// <summary>
        /// Keeps the overlap of the old and new grid. Array.Copy treats a 2-D array as flat,
        /// row-major memory, so each copy moves one run of the second dimension for one x. For
        /// example, going from 4x6 to 3x8 copies 3 runs of 6 values, placing each at offset x*8.
        /// </summary>
        private T[,] ResizeArray<T>(T[,] source, int newWidth, int newHeight)
        {
            T[,] result = new T[newWidth, newHeight];
            int columns = Math.Min(source.GetLength(1), result.GetLength(1));
            for (int rows = Math.Min(source.GetLength(0), result.GetLength(0)), x = 0; x < rows; x++)
            {
                Array.Copy(source, x * source.GetLength(1), result, x * result.GetLength(1), columns);
            }

            return result;
        }

        /// <summary>
        /// Returns a list of all objects placed in the grid.
        /// </summary>
        /// <returns></returns>
        public List<SceneObject> GetContents()
        {
            List<SceneObject> allCells = new List<SceneObject>();

            SceneObject[,] cells = this.Contents;
            int bound0 = cells.GetUpperBound(0);
            int bound1 = cells.GetUpperBound(1);

            for(int x = cells.GetLowerBound(0); x <= bound0; x++)
            {
                for(int y = cells.GetLowerBound(1); y <= bound1; y++)
                {
                    SceneObject cell = cells[x, y];
                    if(cell != null)
                        allCells.Add(cell);
                }
            }

            return allCells;
        }

        /// <summary>
        /// Returns a list of all ground tiles in the grid.
        /// </summary>
        /// <returns></returns>
        public List<WorldObject> GetTiles()
        {
            List<WorldObject> allGroundwork = new List<WorldObject>();

            WorldObject[,] tiles = this.Tiles;
            int bound0 = tiles.GetUpperBound(0);
            int bound1 = tiles.GetUpperBound(1);

            for(int x = tiles.GetLowerBound(0); x <= bound0; x++)
            {
                for(int y = tiles.GetLowerBound(1); y <= bound1; y++)
                {
                    WorldObject ground = tiles[x, y];
                    if(ground != null)
                        allGroundwork.Add(ground);
                }
            }

            return allGroundwork;
        }

        /// <summary>
        /// Gets the object at the given cell coordinates in this grid.
        /// </summary>
        /// <param name="loc">The location of the cell to retrieve.</param>
        /// <returns></returns>
        public SceneObject GetContent(GridPoint2 loc)
        {
            return this.ContentAt(loc.X, loc.Y);
        }

        /// <summary>
        /// Gets the object at the given cell coordinates in this grid.
        /// </summary>
        /// <param name="xIdx">The horizontal position of the cell.</param>
        /// <param name="yIdx">The vertical position of the cell.</param>
        /// <returns></returns>
        public SceneObject ContentAt(int xIdx, int yIdx)
        {
            // Returns null outside the grid, while TileAt returns an empty block object. Callers
            // of each must handle the different result.
            if (xIdx < 0 || yIdx < 0 || xIdx >= this.Width() || yIdx >= this.Height())
                return null;

            return this.Contents[xIdx, yIdx];
        }

        /// <summary>
        /// Gets the ground tile that occupies the given cell in the grid.
        /// </summary>
        /// <param name="loc">The cell to check.</param>
        /// <returns></returns>
        public WorldObject GetTile(GridPoint2 loc)
        {
            return this.TileAt(loc.X, loc.Y);
        }

        /// <summary>
        /// Gets the ground tile that occupies the given cell in the grid.
        /// </summary>
        /// <param name="xIdx">The horizontal position of the tile.</param>
        /// <param name="yIdx">The vertical position of the tile.</param>
        /// <returns></returns>
        public WorldObject TileAt(int xIdx, int yIdx)
        {
            if (xIdx < 0 || yIdx < 0 || xIdx >= this.Width() || yIdx >= this.Height())
                return BlockObject.Attach();

            return this.Tiles[xIdx, yIdx];
        }

        /// <summary>
        /// Places the given tile in to the cell's location in the grid.
        /// </summary>
        /// <param name="xIdx">The horizontal position of the tile to change.</param>
        /// <param name="yIdx">The vertical position of the tile to change.</param>
        /// <param name="gens">The tile to place in to the cell's location.</param>
        public virtual void SetTile(int xIdx, int yIdx, WorldObject gens)
        {
            this.SetTile((GridPoint2)PairFactory.Create(xIdx, yIdx), gens);
        }

        /// <summary>
        /// Places the given tile in to the location in the grid.
        /// </summary>
        /// <param name="loc">The location of the tile to change.</param>
        /// <param name="ground">The tile to place in to the location.</param>
        public virtual void SetTile(GridPoint2 loc, WorldObject ground)
        {
            // Writes outside the grid are dropped without an error.
            if (loc.X >= this.Width() || loc.Y >= this.Height() || loc.X < 0 || loc.Y < 0)
                return;

            this.Tiles[loc.X, loc.Y] = ground;
        }

        public virtual void AddContentAt(int xIdx, int yIdx, SceneObject entity)
        {
            this.AddContent((GridPoint2)PairFactory.Create(xIdx, yIdx), entity);
        }

        /// <summary>
        /// Adds the given object to the content list and lets the tile at the location hold it.
        /// </summary>
        public virtual void AddContent(GridPoint2 loc, SceneObject entity)
        {
            if (loc.X >= this.Width() || loc.Y >= this.Height() || loc.X < 0 || loc.Y < 0)
                return;

            // Appended without a duplicate check, so adding the same object twice lists it twice.
            this.ContentList().Add(entity);

            WorldObject ground = this.GetTile(loc);
            if (ground != null && entity != null)
            {
                // Cell centre in world units. Cell (3, 4) gives (3.5, 4.5, 0). This assumes the
                // object is a SceneNode; any other type throws on the cast.
                Vector3 v = new Vector3(loc.X + 0.5f, loc.Y + 0.5f, 0);
                ((SceneNode)entity).Position2 = v;
                // The tile keeps only one secondary occupant, so a later add at the same cell
                // replaces it.
                ground.SecondaryOccupant = entity;
            }
        }

        /// <summary>
        /// The menu world's patches (offset 5 rows down) cover the floor its screens stand on: 50
        /// columns as the menu pages' floors, and rows -5 to 19, over the spawn row 17.
        /// </summary>
        protected const int MenuFloorWidth = 50;

        protected const int MenuFloorDepth = 25;

        /// <summary>
        /// Builds a patch from the map objects its class declares as public fields. Each field is
        /// given a new object of its type (made with its default arguments), placed in declaration
        /// order on the next cell, row by row from (0, 0); when the rows run out the patch grows
        /// upward, and every cell left without ground gets a plain terrain tile of the patch's style.
        /// </summary>
        protected void PlaceDeclaredObjects()
        {
            List<System.Reflection.FieldInfo> fields = new List<System.Reflection.FieldInfo>();
            foreach (System.Reflection.FieldInfo field in this.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
            {
                if (typeof(SceneObject).IsAssignableFrom(field.FieldType))
                {
                    fields.Add(field);
                }
            }
            int rows = (fields.Count + this.Width() - 1) / this.Width();
            if (rows > this.Height())
            {
                this.Height(rows);
            }
            for (int x = 0; x < this.Width(); x++)
            {
                for (int y = 0; y < this.Height(); y++)
                {
                    if (this.Tiles[x, y] == null)
                    {
                        this.Tiles[x, y] = new TerrainTile(this.Style, new GridPoint2(x, y), false);
                    }
                }
            }
            for (int i = 0; i < fields.Count; i++)
            {
                // The constructor taking the fewest arguments, all of them optional, with their defaults.
                System.Reflection.ConstructorInfo constructor = null;
                foreach (System.Reflection.ConstructorInfo candidate in fields[i].FieldType.GetConstructors())
                {
                    if (Array.TrueForAll(candidate.GetParameters(), parameter => parameter.IsOptional) && (constructor == null || candidate.GetParameters().Length < constructor.GetParameters().Length))
                    {
                        constructor = candidate;
                    }
                }
                if (constructor == null)
                {
                    // An abstract field type (a plain SceneObject) stays null until it is assigned.
                    continue;
                }
                SceneObject item = (SceneObject)constructor.Invoke(Array.ConvertAll(constructor.GetParameters(), parameter => parameter.DefaultValue));
                fields[i].SetValue(this, item);
                this.PlaceContentAt(i % this.Width(), i / this.Width(), item);
            }
        }

        /// <summary>
        /// Places the given object in to the cell's location in the grid.
        /// </summary>
        /// <param name="xIdx">The horizontal position of the object to change.</param>
        /// <param name="yIdx">The vertical position of the object to change.</param>
        /// <param name="entity">The object to place in to the cell's location.</param>
        public virtual void PlaceContentAt(int xIdx, int yIdx, SceneObject entity)
        {
            this.PlaceContent((GridPoint2)PairFactory.Create(xIdx, yIdx), entity);
        }

        /// <summary>
        /// Places the given object in to the location in the grid.
        /// If a tile is there, the object is attached to it.
        /// </summary>
        /// <param name="loc">The location of the object to change.</param>
        /// <param name="entity">The object to place in to the location.</param>
        public virtual void PlaceContent(GridPoint2 loc, SceneObject entity)
        {
            if (loc.X >= this.Width() || loc.Y >= this.Height() || loc.X < 0 || loc.Y < 0)
                return;

            if (entity != null)
            {
                WorldObject ground = this.GetTile(loc);
                if (ground == null)
                {
                    Vector3 v = new Vector3(loc.X + 0.5f, loc.Y + 0.5f, 0);
                    ((SceneNode)entity).Position2 = v;
                }
                else
                {
                    ((SceneNode)entity).Position2 = Vector3.Zero;
                    ((SceneNode)entity).Parent = ground;
                }
            }

            // Replaces any earlier object in the cell. A null clears the cell, but the old object
            // keeps the parent it was given.
            this.Contents[loc.X, loc.Y] = entity;
        }

        /// <summary>
        /// Returns the first object of the given type.
        /// </summary>
        public C FindFirstOfType<C>()
        {
            // Throws if nothing matches and C is a value type, because null cannot be unboxed to
            // it.
            return (C)(object)this.FindFirst(entity => entity is C);
        }

        /// <summary>
        /// Returns the first object matching the handler in this instance.
        /// </summary>
        public SceneObject FindFirst(Func<SceneObject, bool> filter)
        {
            // Searches the free list before the grid, so a listed object wins over a placed one.
            foreach(SceneObject entity in this.ContentList())
            {
                if(filter.Invoke(entity))
                    return entity;
            }

            SceneObject[,] tiles = this.Contents;
            int bound0 = tiles.GetUpperBound(0);
            int bound1 = tiles.GetUpperBound(1);

            for(int x = tiles.GetLowerBound(0); x <= bound0; x++)
            {
                for(int y = tiles.GetLowerBound(1); y <= bound1; y++)
                {
                    SceneObject entity = tiles[x, y];
                    // The filter also gets called with null for empty cells, so it must accept
                    // null.
                    if(filter.Invoke(entity))
                        return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a list of all objects that match the handler filter.
        /// </summary>
        public List<SceneObject> FindAll(Func<SceneObject, bool> filter)
        {
            List<SceneObject> results = new List<SceneObject>();
            foreach(SceneObject entity in this.ContentList())
            {
                if(filter.Invoke(entity))
                    results.Add(entity);
            }

            SceneObject[,] tiles = this.Contents;
            int bound0 = tiles.GetUpperBound(0);
            int bound1 = tiles.GetUpperBound(1);

            for(int x = tiles.GetLowerBound(0); x <= bound0; x++)
            {
                for(int y = tiles.GetLowerBound(1); y <= bound1; y++)
                {
                    SceneObject entity = tiles[x, y];
                    // The filter gets null for empty cells. An object that is both listed and
                    // placed is returned twice.
                    if(filter.Invoke(entity))
                        results.Add(entity);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns a list of all objects matching the given type.
        /// </summary>
        /// <typeparam name="C">The type that all objects should be.</typeparam>
        public List<C> GetContentsOfType<C>()
        {
            List<C> results = new List<C>();
            foreach(SceneObject entity in this.ContentList())
            {
                if(entity is C)
                    results.Add((C)(object)entity);
            }

            SceneObject[,] tiles = this.Contents;
            int bound0 = tiles.GetUpperBound(0);
            int bound1 = tiles.GetUpperBound(1);

            for(int x = tiles.GetLowerBound(0); x <= bound0; x++)
            {
                for(int y = tiles.GetLowerBound(1); y <= bound1; y++)
                {
                    SceneObject entity = tiles[x, y];
                    // A null cell never matches 'is C', so empty cells are skipped here.
                    if(entity is C)
                        results.Add((C)(object)entity);
                }
            }

            return results;
        }

        /// <summary>
        /// Returns grid segments split horizontally by the number parameter
        /// </summary>
        public List<ControlBase> SplitIntoChunks(int split = 35)
        {
            List<ControlBase> segments = new List<ControlBase>((int)Math.Ceiling((float)this.Width() / split));

            ControlBase segment = null;
            int passSegWidth = 0;
            int xSplit = split;
            for (int x = 0; x < this.Width(); x++)
            {
                if(x % split == 0)
                {
                    if(segment != null)
                        segments.Add(segment);
                    // Only the final, shorter slice shrinks xSplit; earlier slices use the full
                    // split.
                    if(this.Width() - x < split)
                        xSplit = this.Width() - x;
                    passSegWidth = x;
                    segment = new ControlBase(20, 20, true, Kind.Option0);
                    // Sets the fields directly, because the Width and Height setters would run
                    // Resize. The arrays are then replaced so the flat ground from the constructor
                    // is dropped.
                    segment.width = xSplit;
                    segment.height = this.Height();
                    segment.Tiles = new WorldObject[xSplit, this.Height()];
                    segment.Contents = new SceneObject[xSplit, this.Height()];
                }
                
                for(int y = 0; y < this.Height(); y++)
                {
                    // Passing a null object clears the slice cell. A non-null one is re-parented
                    // to the shared tile.
                    segment.SetTile(x - passSegWidth, y, this.TileAt(x, y));
                    segment.PlaceContentAt(x - passSegWidth, y, this.ContentAt(x, y));
                }
            }
            if(segment != null)
                if(segment.Width() > 0)
                    segments.Add(segment);

            return segments;
        }

        /// <summary>
        /// Orders nodes by accumulated cost, for use in a priority queue.
        /// </summary>
        private class PathNode : IComparable<PathNode>
        {
            private readonly int column;

            private readonly int row;

            private readonly int cost;

            private WorldObject tile;

            public int Column
            {
                get => this.column;
            }

            public int Row
            {
                get => this.row;
            }

            public int Cost
            {
                get => this.cost;
            }

            public PathNode(int column, int row, int cost)
            {
                this.column = column;
                this.row = row;
                this.cost = cost;
            }

            /// <summary>
            /// previous must have a tile, or previous.tile.GetType() throws. Only the
            /// three-argument constructor leaves tile null, so such a node cannot be a previous.
            /// </summary>
            public PathNode(int column, int row, WorldObject tile, PathNode previous)
            {
                this.column = column;
                this.row = row;
                this.cost = previous.Cost;
                this.tile = tile;

                // Moving onto a different tile type costs 1 more, and the rock rule below is
                // skipped.
                if (tile.GetType() != previous.tile.GetType())
                {
                    this.cost = this.Cost + 1;
                    return;
                }

                if (tile is HardRock)
                {
                    HardRock current = (HardRock)tile;
                    HardRock prior = (HardRock)previous.tile;
                    // Moving from rock onto rock with a higher value returns int.MaxValue, so that
                    // step sorts last. Adding any cost to it later would overflow.
                    if (current.EnsureOccupant() > prior.EnsureOccupant())
                        this.cost = int.MaxValue;
                }
            }

            public int CompareTo(PathNode other)
            {
                return this.Cost.CompareTo(other.Cost);
            }
        }
    }
}
