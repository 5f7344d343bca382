/*
 * Defines record 1101 with explicit offsets: a raw 64-bit value at 0, an owning ActionCode at 8
 * and a ViewHandle at 12.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Explicit, Pack = 4)]
  [Records.Interop.RecordId (UnionRecord.TypeCode)]
  public struct UnionRecord
  {
    public const int TypeCode = 1101;
    [FieldOffset (0)]
    public ulong RawValue;
    /// <summary>
    /// Owner must fit in four bytes; anything larger would overlap View at offset 12.
    /// </summary>
    [FieldOffset (8)]
    public Codes.ActionCode Owner;
    [FieldOffset (12)]
    public Records.Interop.ViewHandle View;
  }
}
