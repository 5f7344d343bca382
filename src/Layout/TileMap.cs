/*
 * Flattens a TrackMap into one grid of TileInfo records and serializes that grid. The constructor
 * sums the widths of all map parts, takes the height from part 0, and fills each part's columns
 * shifted by its OffsetX. Write emits a version number, the width and the height as 32-bit
 * integers, then every tile column by column. Read consumes the same layout, and ToBase64 and
 * ToBytes run Write over a memory stream.
 */
using System;
using System.IO;
using Entities;
using Protocols;

namespace Layout
{
    public class TileMap : ISerializable
    {
        private TileInfo[,] tiles;
        private const int Version = 1;

        public TileInfo[,] GetTiles()
        {
            return tiles;
        }

        private void SetTiles(TileInfo[,] value)
        {
            tiles = value;
        }

        public TileMap(TrackMap map)
        {
            int width = 0;
            // Every part is assumed to share part 0's height, and every cell must be filled before
            // Write, because a null cell fails at its Write call.
            int height = map.GetPartHeight(0);
            for (int i = 0; i < map.GetMapParts().GetCount(); i++)
            {
                width += map.GetMapParts()[i].GetWidth();
            }
            SetTiles(new TileInfo[width, height]);
            for (int i = 0; i < map.GetMapParts().GetCount(); i++)
            {
                Screens.TileMap part = map.GetMapParts()[i];
                for (int x = 0; x < part.GetWidth(); x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Part columns start at OffsetX, so the offsets must keep each part inside
                        // the summed width.
                        GetTiles()[x + part.OffsetX, y] = new TileInfo(part.GetTileLocal(x + part.OffsetX, y));
                    }
                }
            }
        }

        public string ToBase64()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            Write(writer);
            writer.Flush();
            // GetBuffer avoids a copy but can be longer than the data, so only Length bytes are
            // encoded.
            return Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length);
        }

        public byte[] ToBytes()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            Write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        public void Write(BinaryWriter q)
        {
            // Layout: three 4-byte integers, then for each tile its category, terrain, count and
            // connection bytes; a 2x1 map with no connections takes 12 + 2 × 3 = 18 bytes.
            q.Write(Version);
            q.Write(GetTiles().GetLength(0));
            q.Write(GetTiles().GetLength(1));
            for (int x = 0; x < GetTiles().GetLength(0); x++)
            {
                for (int y = 0; y < GetTiles().GetLength(1); y++)
                {
                    GetTiles()[x, y].Write(q);
                }
            }
        }

        /// <summary>
        /// Reads back what Write wrote: the version, both dimensions, then the tiles.
        /// </summary>
        public void Read(BinaryReader q)
        {
            // The version is read only to advance the stream; its value is ignored.
            q.ReadInt32();
            int width = q.ReadInt32();
            int height = q.ReadInt32();
            SetTiles(new TileInfo[width, height]);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    GetTiles()[x, y] = new TileInfo();
                    GetTiles()[x, y].Read(q);
                }
            }
        }
    }
}
