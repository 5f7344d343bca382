/*
 * Holds a 35 by 20 grid of colours sampled from a level's tiles and moves it between the level, a
 * shared screen store and a pixel buffer. LoadFrom fills the grid and sets a pending flag. The
 * next PreUpdate then publishes the board through SetSerializable, or, with nothing pending, pulls
 * changed bytes from the same RenderFlags.Board slot and decodes them with Read. Write and Read
 * fix the byte layout for that exchange. CopyToBuffer copies the grid into a caller's colour
 * buffer and clears NeedsRedraw, which PreUpdate sets after each publish or pull.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Policy;
using GameEngine;
using Microsoft.Xna.Framework;
using Contracts;
using Discord;
using Entities;
using Game.Terrain;
using Interop2;
using Profiles;
using Rendering;
using Scripting;
using Wagons2;

namespace Components
{
    public class PuzzleBoard : Context, IEntityResizer, Layout.IAnimatable, Scripting.IUpdatable, Protocols.ISerializable
    {

        /// <summary>
        /// Written after the colours by Write; LoadFrom sets it to the seed it is given.
        /// </summary>
        public int Depth;
        /// <summary>
        /// Set by LoadFrom so the next PreUpdate publishes this board instead of reading; PreUpdate
        /// clears it again.
        /// </summary>
        bool setData = false;
        public bool NeedsRedraw = false;

        /// <summary>
        /// 700 cells, one per grid position, addressed only through IndexOf.
        /// </summary>
        Microsoft.Xna.Framework.Color[] Data = new Color[35 * 20];

        /// <summary>
        /// Passed by ref to TryGetBytesIfChanged on every PreUpdate that has nothing pending; it
        /// starts at 127.
        /// </summary>
        private byte DataId = (byte)127;
        public PuzzleBoard() : base(Switch.Off)
        {
        }
        /// <summary>
        /// Rows are stored with y flipped: (0,0) maps to 665 and (34,19) to 34, so x 0..34 and y
        /// 0..19 cover indices 0..699 exactly.
        /// </summary>
        private int IndexOf(int x, int y) { return x + ((19 - y) * 35); }
        public unsafe void CopyToBuffer(Color* d, int pCurrRev)
        {
            NeedsRedraw = false;
            // For pCurrRev 10 this gives 25 columns, written to destination columns 10..34, so x +
            // pCurrRev stays below 35.
            int colAmount = Math.Min(35 - pCurrRev, 35);
            for (int x = 0; x < colAmount; x++)
            {
                for (int y = 0; y < 20; y++)
                {
                    int destX = MinimapOverlay.GetPixelIndex(x + pCurrRev, y);
                    d[destX] = Data[IndexOf(x, y)];
                }
            }
        }


        /// <summary>
        /// Layout is 700 packed uint32 colours followed by Depth; Read must read in exactly
        /// this order.
        /// </summary>
        public void Write(BinaryWriter w)
        {
            for (int t = 0; t < Data.Length; ++t)
            {
                w.Write(Data[t].PackedValue);
            }
            w.Write(Depth);
        }

        /// <summary>
        /// Overwrites Data in place; the stream needs 2804 bytes (700 × 4 + 4), or BinaryReader
        /// throws at the end of the stream.
        /// </summary>
        public void Read(BinaryReader r)
        {
            for (int t = 0; t < Data.Length; ++t)
            {
                Data[t].PackedValue = r.ReadUInt32();
            }
            Depth = r.ReadInt32();
        }

        public void LoadFrom(LevelBase t, int pSeed, bool useCamera)
        {
            setData = true;
            Depth = pSeed;
            for (int x = 0; x < 35; ++x)
            {
                for (int y = 0; y < 20; ++y)
                {
                    int index = IndexOf(x, y);
                    // Each cell starts transparent, so cells stay transparent when the level is
                    // null, when the column lies past t.GetColumns(), or when useCamera skips a
                    // tile that is not highlighted.
                    Data[index] = Color.Transparent;
                    if (t != null && x < t.GetColumns())
                    {
                        var node = t.GetTiles()[x, y];
                        if (!useCamera || node.IsHighlighted)
                        {



                            // The track piece is taken from the tile's occupant, or else from the
                            // tile's children.
                            TrackPiece _mediaComponent = node.Occupant as TrackPiece;
                            if (_mediaComponent == null)
                            {
                                _mediaComponent = node.FindChild<TrackPiece>();
                            }
                            var colour = node.TintColor();

                            if (node.GetKind() == Kind.Option6)
                            {
                                // The offset is 0.05 × 0.3 × (0, 0.3, 1) = (0, 0.0045, 0.015);
                                // multiplied by 255 and truncated to byte, it adds 0, 1 and 3 to
                                // R, G and B of this local copy of the tint.
                                Microsoft.Xna.Framework.Vector3 vector3 = 0.05f * (new Microsoft.Xna.Framework.Vector3(0.0f, 0.3f, 1f) * 0.3f);
                                colour.R += (byte)(vector3.X * 255f);
                                colour.G += (byte)(vector3.Y * 255f);
                                colour.B += (byte)(vector3.Z * 255f);
                            }

                            // The checks below run in order and each overwrites Data[index], so a
                            // Pickup occupant wins over a ScrewPart, which wins over a connected
                            // rail piece.
                            Data[index] = colour;
                            if (_mediaComponent != null && _mediaComponent.ConnectedRail != null)
                            {
                                if (_mediaComponent.IsDisabled)
                                {
                                    Data[index] = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[22]);
                                }
                                else
                                {
                                    Data[index] = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[22]);
                                }
                            }
                            if (node.Occupant is ScrewPart)
                            {
                                Data[index] = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[36]);
                            }
                            if (node.Occupant is Pickup)
                            {
                                Data[index] = AssetLibrary.ConvertColorToGamma(AssetLibrary.colorPalette[1]);
                            }

                        }
                    }
                }
            }

        }
        private string GetDataString()
        {
            // Exports the grid as DOT text with one node per cell, each coloured by FormatNode.
            return GraphvizExporter.ToDotGrid(new Func<int, int, GraphvizExporter.GraphNode>(FormatNode), 35, 20, false);
        }

        public void PreUpdate(FrameContext net)
        {
            if (setData)
            {
                // Publishes this board under RenderFlags.Board; NeedsRedraw stays true until
                // CopyToBuffer runs.
                net.Screen.SetSerializable<PuzzleBoard>(RenderFlags.Board, this);
                NeedsRedraw = true;
                setData = false;
            }
            else
            {
                byte[] data;
                // When data comes back null the grid is left as it was and no redraw is flagged.
                net.Screen.TryGetBytesIfChanged(RenderFlags.Board, ref DataId, out data);
                if (data != null)
                {
                    Read(new BinaryReader(new System.IO.MemoryStream(data)));
                    NeedsRedraw = true;
                }

            }
        }

        public void Process(FrameContext n)
        {

        }

        private GraphvizExporter.GraphNode FormatNode(int x, int y)
        {
            int index = IndexOf(x, y);
            var currentColor = Data[index];
            var dat = new GraphvizExporter.GraphNode("Node_" + x + "_" + y);

            // Fill is hex RGBA, so opaque red gives #FF0000FF.
            dat.FillColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", currentColor.R, currentColor.G, currentColor.B, currentColor.A);


            return dat;
        }


    }
}
