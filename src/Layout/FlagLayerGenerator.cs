/*
 * Copies a source grid into a base layer in front of ExtraLayers and runs a MapGenerator with a
 * Tower, as ConfigurableLayerGenerator does. Here, though, cells that are not highlighted are
 * replaced with fresh BlockObject tiles, and the built map is returned without wrapping. The
 * source is q only when it is a VoronoiMap; otherwise it is the tile map r. The Use* properties
 * and showBorders simply hold flags, and useBase starts true.
 */
using Effects;
using Components;
using System;
using System.Linq;

namespace Layout
{
    public class FlagLayerGenerator : Rendering.Generator
    {
        private Rendering.ControlBase[] extraLayers;
        private bool useBase = true;
        public bool showBorders;
        private bool useWalls;
        private bool useRoofs;
        private bool useFloors;
        private bool useDoors;
        private bool useLights;
        /// <summary>
        /// Tower setup with ammo of rank minus 2 and poisoning always off; q = 12 gives 10 ammo.
        /// </summary>
        public Rendering.Tower CreateLayer(int q, Contracts.Kind r)
        {
            Rendering.Tower jk = new Rendering.Tower(q);
            jk.Level = Style;
            jk.Range = Size;
            jk.Rank = q;
            jk.SetTargetingHandler(Filter);
            jk.SetAmmo(jk.Rank - 2);
            jk.SetIsUpgrading(true);
            jk.SetIsSniping(true);
            jk.SetIsSlowing(true);
            jk.SetIsPoisoning(false);
            jk.SetIsSold(true);
            jk.State = r;
            jk.ApplyUpgrade();
            return jk;
        }

        /// <summary>
        /// Any q that is not a VoronoiMap is passed over in favour of r, and r.GetHeight() is read
        /// in both cases, so r must not be null.
        /// </summary>
        public override Rendering.LevelBase Generate(Rendering.LevelBase q, Screens.TileMap r)
        {
            int num = 0;
            Entities.WorldObject[,] array;
            int maxRepairs = 0;
            if (q is VoronoiGenerator.VoronoiMap)
            {
                array = q.GetTiles();
                q.GetTheme();
                maxRepairs = q.GetSpawnRadius();
            }
            else
            {
                array = r.tiles;
                r.GetTerrainType();
                maxRepairs = r.GetLayer();
            }
            int length = array.GetLength(0);
            int length2 = array.GetLength(1);
            // Each row stops at its first highlighted tile, so num ends as the largest row index
            // holding any highlight, and the layer gets num + 1 rows.
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < length2; j++)
                {
                    if (array[i, j].IsHighlighted)
                    {
                        num = Math.Max(i, num);
                        break;
                    }
                }
            }
            Rendering.ControlBase jk = new Rendering.ControlBase(num + 1, length2, true, Contracts.Kind.Option0);
            for (int k = 0; k < length; k++)
            {
                for (int l = 0; l < length2; l++)
                {
                    Entities.WorldObject nw = array[k, l];
                    // Only highlighted tiles are copied as they are, and only they can set the
                    // scroll column; every other cell gets its own BlockObject.Attach() tile.
                    if (nw.IsHighlighted)
                    {
                        if (nw.Occupant is Game.Terrain.TrackPiece)
                        {
                            jk.ScrollX(l);
                        }
                        jk.SetTile(k, l, nw);
                    }
                    else
                    {
                        jk.SetTile(k, l, Screens.BlockObject.Attach());
                    }
                }
            }
            jk.IsDirty(true);
            jk.Overlay = new App.Contracts.GridBounds(Protocols.Scalar.Zero(), Protocols.Scalar.Zero());
            // ExtraLayers is read through the property here and must be non-null for Concat.
            Rendering.ControlBase[] array2 = Enumerable.ToArray(Enumerable.Concat(new Rendering.ControlBase[]
            {
                jk
            }, ExtraLayers));
            Rendering.Tower jk2 = this.CreateLayer(r.GetHeight(), Kind);
            Rendering.MapGenerator jr = new Rendering.MapGenerator(Rng.GetKey(), array2, jk2, null);
            jr.SetStartY(maxRepairs);
            ParallelMapBuilder.RunStages(jr, true);
            return jr.BuildMap();
        }

        public Rendering.ControlBase[] ExtraLayers
        {
            get { return extraLayers; }
            set { extraLayers = value; }
        }
        public bool UseBase
        {
            get { return useBase; }
            set { useBase = value; }
        }
        public bool UseWalls
        {
            get { return useWalls; }
            set { useWalls = value; }
        }
        public bool UseRoofs
        {
            get { return useRoofs; }
            set { useRoofs = value; }
        }
        public bool UseFloors
        {
            get { return useFloors; }
            set { useFloors = value; }
        }
        public bool UseDoors
        {
            get { return useDoors; }
            set { useDoors = value; }
        }
        public bool UseLights
        {
            get { return useLights; }
            set { useLights = value; }
        }
    }
}
