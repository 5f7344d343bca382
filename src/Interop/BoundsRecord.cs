/*
 * Defines record 113 with four unsigned position and size fields and a depth, laid out in
 * declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (BoundsRecord.TypeCode)]
  public struct BoundsRecord
  {
    public const int TypeCode = 113;
    public uint Left;
    public uint Top;
    /// <summary>
    /// Width and Height share bytes 8 to 11, so Depth lands at 12 and the record is 16 bytes with
    /// no padding.
    /// </summary>
    public ushort Width;
    public ushort Height;
    public uint Depth;
  }
}
