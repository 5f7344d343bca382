/*
 * Defines record 1107, which pairs a kind byte with an int value.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (CodeRecord.TypeCode)]
  public struct CodeRecord
  {
    public const int TypeCode = 1107;
    public byte Kind;
    /// <summary>
    /// Int alignment puts Value at offset 4, leaving three padding bytes after Kind, for a total of
    /// 8 bytes.
    /// </summary>
    public int Value;
  }
}
