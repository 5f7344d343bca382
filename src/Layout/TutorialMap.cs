using System;
using Rendering;

namespace Layout
{
    using Contracts;
    using Discord;
    using Effects;
    using Entities;
    using Game.Terrain;
    using Gameplay;
    using Screens;
    using LevelBase = Rendering.LevelBase;

    /// <summary>
    /// Serves two fixed tutorial layouts, one per call, then empty placeholder levels. It keeps
    /// state, so the order of calls matters.
    /// </summary>
    public class TutorialMap : Generator
	{
		int cycle;

        private readonly WorldObject[,] firstLayout;
        private readonly WorldObject[,] secondLayout;

        protected int Width = 20;

        /// <summary>
        /// m must be exactly 3; any other value throws at once.
        /// </summary>
        public TutorialMap (int m, int seed){

			if (m!=3) {
				throw new Exception ("Tutorial Map needs  exactly two tiles");
			}

			// Height comes from the static DefaultHeight, read each time, so changing it after
			// construction changes the size of later levels.
			firstLayout = new WorldObject[Width,IsOpenEnded ()];
            secondLayout = new WorldObject[Width, IsOpenEnded ()];

            for(var x = 0; x < Width; x++)
            {
                for(var y = 0; y < IsOpenEnded (); y++)
                {
                    firstLayout[x, y] = new PlaceholderProp(Contracts.Kind.Option0,new GridPoint2(x,y),true);
                    secondLayout[x, y] = new PlaceholderProp(Contracts.Kind.Option0, new GridPoint2(x, y), true);
                    
                }
            }

			//Add all platforms from A to B (offset is applied when added)

			var xy = TutorialController.BuildSlots (seed);

			foreach (var xyo in xy) {
				AddPlatform (xyo.X, xyo.Y);
			}

			//The first and second structure is supposed to be used for initialization
			cycle = -1;

		}

		/// <summary>
		/// Positions at Width or beyond go to the second layout, shifted left by Width. For
		/// example, x = 25 becomes column 5 of secondLayout. Any position past 2*Width, or below
		/// zero, throws.
		/// </summary>
		void Place (WorldObject g)
		{

			var gPos = g.Position3;

			if (gPos.X >= Width) {
				var newPos = new GridPoint2(gPos.X - Width,gPos.Y);
				g.Position3 =newPos;
				secondLayout[newPos.X,newPos.Y] = g;
			} else 
			{
				firstLayout[gPos.X,gPos.Y] = g;
			}
		}
		
		/// <summary>
		/// Each platform is 11x9 cells. Later Place calls overwrite the earlier ones, so the crater
		/// and rock tiles replace the placeholders under them.
		/// </summary>
		void AddPlatform (int offsetX, int offsetY) {

			var c = Contracts.Kind.Option0;

			for(int dx =0; dx <11; dx++) {
				for(int dy =0; dy <9; dy++) {
					Place (new PlaceholderProp (c, new GridPoint2 (dx + offsetX, dy + offsetY), false));
				}
			}

			Place (new CraterTile (c, new GridPoint2 (8+ offsetX,4 + offsetY),false, 0));
			Place (new CraterTile (c, new GridPoint2 (9+ offsetX,4 + offsetY),false, 0));
            Place (new CraterTile (c, new GridPoint2 (10 + offsetX, 4 + offsetY), false, 0));
            Place (new CraterTile (c, new GridPoint2 (8 + offsetX, 0 + offsetY), false, 2));
            for (var ix = 1; ix < 8; ix++)
            {
                Place (new CraterTile (c, new GridPoint2 (8 + offsetX, ix  + offsetY), false, 0));
            }
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (7+ offsetX,8 + offsetY), 0.7f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (8+ offsetX,8 + offsetY), 1.1f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (9+ offsetX,8 + offsetY), 1.4f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (10+ offsetX,8 + offsetY), 1.3f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (8+ offsetX,7 + offsetY), 0.6f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (9+ offsetX,7 + offsetY), 0.8f));
			Place (new Game.Terrain.HardRock (c, new GridPoint2 (10+ offsetX,7 + offsetY), 1f));
		}

        protected int IsOpenEnded () {
            return DefaultHeight;
        }

		public override LevelBase Generate (LevelBase last, Screens.TileMap map) {

            cycle++;

            if (cycle == 0)
            {
                return new TutorialLevel (firstLayout);
            }

            else if (cycle == 1)
            {
                return new TutorialLevel (secondLayout);
            }
                

            // From the third call on, every level is an empty placeholder grid.
            var newActual = new WorldObject[Width,IsOpenEnded()];

            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < IsOpenEnded(); y++)
                {
                    newActual[x, y] = new PlaceholderProp(Contracts.Kind.Option0, new GridPoint2(x, y), true);
                }
            }


            return new TutorialLevel (newActual);
		}

        public static int DefaultHeight = 20;

        public class TutorialLevel: LevelBase
        {
            public TutorialLevel (WorldObject[,] actual) : base (Contracts.Kind.Option0, actual.GetLength (0), actual.GetLength (1))
            {
                SetTiles (actual);
            }
            
            public override bool IsTerminal () {
                return false;
            }

            public override int GetSpawnRadius () {
                // Integer division; with the default height of 20 the radius is 10.
                return GetRows () / 2;
            }
        }


	}
}
