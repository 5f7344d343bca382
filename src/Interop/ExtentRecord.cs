/*
 * Defines record 152 holding a count, a 64-bit size and a kind byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ExtentRecord.TypeCode)]
  public struct ExtentRecord
  {
    public const int TypeCode = 152;
    public uint Count;
    /// <summary>
    /// Pack = 4 caps alignment at 4, so Size sits at offset 4 rather than 8; Kind follows at 12 and
    /// the total rounds up to 16.
    /// </summary>
    public ulong Size;
    public byte Kind;
  }
}
