/*
 * Builds a credits scene from a LayoutPanel, groups its blocks into sections matched to catalog
 * sections in order, places triggers for section titles and entries, and splits the grid into
 * chunks of Size columns. Generate serves one chunk per call through currentIndex. The first call
 * also builds the chunks and, when given a source or PresetGrid, embeds that grid into the first
 * chunk. IsOpenEnded reports whether another chunk remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Effects;
using Components;

namespace Layout
{
    public class PatchLayerGenerator : Rendering.Generator
    {
        /// <summary>
        /// When set, it is used as the first level instead of a copy made from the Generate
        /// arguments.
        /// </summary>
        public Rendering.ControlBase PresetGrid;
        /// <summary>
        /// Holds -1 before the first Generate call; each call advances it by one.
        /// </summary>
        private int currentIndex = -1;
        private List<Rendering.ControlBase> chunks;

        public PatchLayerGenerator()
        {
            // Chunk width later passed to SplitIntoChunks.
            Size = 45;
        }
        /// <summary>
        /// Makes two passes per column. The first starts a new section at each Breakable, taking
        /// the next catalog section in order, and adds the unbroken run of TargetBlock and Acorn
        /// cells directly before and after it in that column. The second attaches each TargetBlock,
        /// Breakable or Acorn to the first section that holds the cell itself or the left-column
        /// cell in rows cmj - 1 to cmj + 2. It then turns the cell into a cell-mode CellView and
        /// wires its triggers and links.
        /// </summary>
        public static Rendering.ControlBase BuildPatchGrid(int q)
        {
            var buildingInfos = Statistics.CreditsCatalog.GetSections();
            var crater = new LayoutPanel(q);
            var sections = new List<Pair<Statistics.CreditSection, HashSet<Discord.GridPoint2>>>();
            var counters = new List<int>();
            int k = 0;
            for (int cmi = 0; cmi < crater.Width(); cmi++)
            {
                for (int cmj = 0; cmj < crater.Height(); cmj++)
                {
                    if (crater.ContentAt(cmi, cmj) is Gameplay.Breakable)
                    {
                        // k advances once per Breakable, so the catalog needs at least as many
                        // sections as the panel has Breakables.
                        var info = buildingInfos[k];
                        counters.Add(0);
                        var section = new HashSet<Discord.GridPoint2>();
                        sections.Add(PairFactory.Create(info, section));
                        k++;
                        section.Add(new Discord.GridPoint2(cmi, cmj));
                        int cmk;
                        for (cmk = cmj - 1; cmk >= 0; cmk--)
                        {
                            var nn = crater.ContentAt(cmi, cmk);
                            if (!(nn is Game.Terrain.TargetBlock || nn is Gameplay.Acorn))
                                break;
                            section.Add(new Discord.GridPoint2(cmi, cmk));
                        }

                        for (cmk = cmj + 1; cmk < crater.Height(); cmk++)
                        {
                            var nn = crater.ContentAt(cmi, cmk);
                            if (!(nn is Game.Terrain.TargetBlock || nn is Gameplay.Acorn))
                                break;
                            section.Add(new Discord.GridPoint2(cmi, cmk));
                        }
                    }
                }
                for (int cmj = 0; cmj < crater.Height(); cmj++)
                {
                    var nn = crater.ContentAt(cmi, cmj);
                    Statistics.CreditSection info = null;
                    if (nn is Game.Terrain.TargetBlock || nn is Gameplay.Breakable || nn is Gameplay.Acorn)
                    {
                        HashSet<Discord.GridPoint2> set = null;
                        // Sections are tried in creation order, and adding the cell lets a section
                        // reach further right in the next column.
                        for (int cmk = 0; cmk < sections.Count; cmk++)
                        {
                            if (sections[cmk].Second.Contains(new Discord.GridPoint2(cmi - 1, cmj)) ||
                                sections[cmk].Second.Contains(new Discord.GridPoint2(cmi - 1, cmj + 1)) ||
                                sections[cmk].Second.Contains(new Discord.GridPoint2(cmi - 1, cmj + 2)) ||
                                sections[cmk].Second.Contains(new Discord.GridPoint2(cmi - 1, cmj - 1)) ||
                                sections[cmk].Second.Contains(new Discord.GridPoint2(cmi, cmj)))
                            {
                                info = sections[cmk].First;
                                set = sections[cmk].Second;
                                break;
                            }
                        }
                        // A block touching no section is only logged; it is still converted below
                        // but gets no trigger.
                        if (set is null)
                        {
                            Protocols.Log.Write("building at invalid position (no category found) in Credits Patch", Protocols.Log.LogLevel.Error);
                        }
                        else
                        {
                            set.Add(new Discord.GridPoint2(cmi, cmj));
                        }
                        var n = new Gameplay.CellView();
                        n.IsCellMode = true;
                        n.SetKind(Contracts.Kind.Option8);
                        // The content is cleared here, and any trigger placed below replaces it.
                        crater.SetTile(cmi, cmj, n);
                        crater.PlaceContentAt(cmi, cmj, null);
                    }
                    else
                    {
                        // Every other cell keeps its tile, which is set to Option8 when one
                        // exists.
                        var ph = crater.TileAt(cmi, cmj);
                        if (ph is not null)
                            ph.SetKind(Contracts.Kind.Option8);
                    }
                    if (nn is not null)
                        nn.SetLayer(Contracts.Kind.Option8);

                    // info is set only in the branch that placed a CellView, so ph is that view.
                    if (info is not null)
                    {
                        var ph = crater.TileAt(cmi, cmj) as Gameplay.CellView;
                        var left = crater.TileAt(cmi - 1, cmj) as Gameplay.CellView;
                        var right = crater.TileAt(cmi, cmj - 1) as Gameplay.CellView;
                        // left is the previous column and right the previous row. A neighbour's
                        // Center flag marks this cell's Left or Top, and when this cell becomes an
                        // entry it marks those neighbours' Right and Bottom in turn.
                        if (left is not null && left.State.Center)
                        {
                            ph.State.Left = true;
                        }
                        if (right is not null && right.State.Center)
                        {
                            ph.State.Top = true;
                        }
                        if (nn is Gameplay.Acorn)
                        {
                            // Counts acorns per section, and only the first info.Entries.Count of
                            // them get an entry trigger. Example: with 2 entries, the third acorn
                            // in the section gets n = 2 and no trigger.
                            int n = counters[info.Index]++;
                            if (info.Entries.Count > n)
                            {
                                crater.PlaceContentAt(cmi, cmj, new Game.Terrain.CreditEntryTrigger(new Discord.GridPoint2(info.Index, n)));
                                ph.State.Center = true;
                                if (left is not null)
                                {
                                    left.State.Right = true;
                                }
                                if (right is not null)
                                {
                                    right.State.Bottom = true;
                                }
                            }
                        }
                        else if (nn is Gameplay.Breakable)
                        {
                            // The section's Breakable becomes its title trigger.
                            crater.PlaceContentAt(cmi, cmj, new Game.Terrain.CreditsTrigger(info.Index));
                        }
                    }
                }
            }
            return crater;
        }

        /// <summary>
        /// Builds the credits grid from q and splits it into chunks of Size columns, 45 unless
        /// changed after construction.
        /// </summary>
        private void PrepareLevels(int q, int r = 0xA)
        {
            var levels = BuildPatchGrid(q);
            chunks = levels.SplitIntoChunks(Size);
        }
        public bool IsOpenEnded
        {
            get
            {
                // True before the first Generate call and while at least one chunk remains after
                // the current one.
                return chunks is null || currentIndex < chunks.Count - 1;
            }
        }
        /// <summary>
        /// Each call returns the next chunk as a PlayLevel at depth 0xA. chunks[currentIndex]
        /// throws once every chunk has been served, so IsOpenEnded should be checked before
        /// calling.
        /// </summary>
        public override Rendering.LevelBase Generate(Rendering.LevelBase q, Screens.TileMap r)
        {
            currentIndex++;
            Rendering.ControlBase levelToLoad = null;
            if (currentIndex == 0)
            {
                // Source-grid path: rows are trimmed to the last highlighted row as in the other
                // generators, and only highlighted tiles are copied in.
                if (PresetGrid is null && (q is not null || r is not null))
                {
                    int num = 0;
                    Entities.WorldObject[,] array;
                    int maxRepairs;
                    if (q is not null)
                    {
                        array = q.GetTiles();
                        maxRepairs = q.GetSpawnRadius();
                    }
                    else
                    {
                        var rr = r;
                        array = rr.tiles;
                        maxRepairs = rr.GetLayer();
                    }
                    int length = array.GetLength(0);
                    int length2 = array.GetLength(1);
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
                    levelToLoad = new Rendering.ControlBase(num + 1, length2, true, Contracts.Kind.Option0) { Style = Contracts.Kind.Option8 };
                    for (int k = 0; k < length; k++)
                    {
                        for (int l = 0; l < length2; l++)
                        {
                            var nw = array[k, l];
                            if (nw.Occupant is Game.Terrain.TrackPiece)
                            {
                                levelToLoad.ScrollX(l);
                            }
                            if (nw.IsHighlighted)
                            {
                                levelToLoad.SetTile(k, l, nw);
                            }
                        }
                    }
                    // PrepareLevels receives the copied level's width.
                    PrepareLevels(levelToLoad.Width(), maxRepairs);
                }
                else if (PresetGrid is not null)
                {
                    levelToLoad = PresetGrid;
                    PrepareLevels(PresetGrid.Width(), 0);
                }
                else
                {
                    // With neither a source nor a preset, the credits grid is built from 0.
                    PrepareLevels(0);
                }
            }
            var jr = new PlayLevel(chunks[currentIndex], Contracts.Kind.Option8);
            jr.DepthLevel = 0xA;
            if (currentIndex == 0 && levelToLoad is not null)
            {
                // Only the first chunk is flagged locked and receives the copied or preset level
                // through PlaceChunk.
                jr.LockedFlag = true;
                jr.PlaceChunk(levelToLoad, false);
            }
            return jr;
        }
    }
}
