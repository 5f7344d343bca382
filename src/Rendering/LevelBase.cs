using System.Collections.Generic;

namespace Rendering
{
    using Components;
    using Contracts;
    using Discord;
    using Entities;
    using Screens;
    using Scripting;
    using Support;

    /// <summary>
    /// A grid level. Tiles are indexed [column, row], and SetTiles must be called before PlaceChunk
    /// or AddTile.
    /// </summary>
    public abstract class LevelBase
	{

        List<SceneObject> entities;

        readonly int columns;

		readonly int rows;

        List<GridPoint2> spawnPoints;

        Kind theme;

        WorldObject [,] tiles;

        public abstract bool IsTerminal();

        public abstract int GetSpawnRadius();

        public List<SceneObject> GetEntities() {
            return entities;
        }

        protected void SetEntities(List<SceneObject> value) {
            entities = value;
        }

        public int GetColumns() {
            return columns;
        }

		public int GetRows() {
			return rows;
		}

        public List<GridPoint2> GetSpawnPoints() {
            return spawnPoints;
        }

        /// <summary>
        /// Despite its name, this overload sets the spawn points, not the entities.
        /// </summary>
        public void SetEntities(List<GridPoint2> value) {
            spawnPoints = value;
        }

		protected LevelBase(Kind c, int length, int chunkSize){
			this.SetTheme (c);
			columns = length;
			rows = chunkSize;
            SetEntities (new List<SceneObject> ());
		}

        /// <summary>
        /// Copies a chunk's tiles into the level at the chunk's Overlay offset. Null tiles are
        /// always skipped, and BlockObject tiles are skipped unless removeWindow is true.
        /// </summary>
        public void PlaceChunk(ControlBase brick, bool removeWindow = false){

            int x = (int)brick.Overlay.X;
            int y = (int)brick.Overlay.Y;

            for(int xo = 0; xo < brick.Width(); xo++)
            {
                for (int yo = 0; yo < brick.Height(); yo++)
                {
                    var e = brick.ContentAt (xo, yo);
                    var g = brick.TileAt (xo, yo);

                    if (!removeWindow && g is BlockObject)
                        continue;

                    if (g == null)
                        continue;

                    g.Position3 = new GridPoint2 (x + xo, y + yo);

                    // Terrain HardRock keeps its own occupant when the content is also a HardRock.
                    if(!(g is global::Game.Terrain.HardRock && (e is Gameplay.HardRock)))
                        g.Occupant = e;

                    AddTile (g);
                }
            }
        }

		public Kind GetTheme() {
			return theme;
		}

		protected void SetTheme(Kind value) {
			theme = value;
		}

        public WorldObject [,] GetTiles() {
            return tiles;
        }

        protected void SetTiles(WorldObject [,] value) {
            tiles = value;
        }

        /// <summary>
        /// Tiles with the default kind take the level theme, and so do their children. The target
        /// cell must be inside the tile array, or the write throws.
        /// </summary>
        protected void AddTile(WorldObject c){

            if (c.GetKind () == default(Kind)) {
                c.SetKind (GetTheme ());
                c.Children.ForEach (ApplyThemeTo);
            }

            GetTiles() [c.Position3.X, c.Position3.Y] = c;
        }

        void ApplyThemeTo(IMovable id){
            SceneObject action;
            if (ObjectLookup.TryCast<SceneObject, IMovable> (id, out action)) {
                action.SetLayer (GetTheme());
            }
        }
        
    }
}
