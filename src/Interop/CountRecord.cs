/*
 * Defines record 1106 with a kind byte, a Source, and a mode byte among three ints, in declaration
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (CountRecord.TypeCode)]
  public struct CountRecord
  {
    public const int TypeCode = 1106;
    public byte Kind;
    public Support.Source Source;
    public int First;
    /// <summary>
    /// Second is int-aligned, so three padding bytes follow Mode.
    /// </summary>
    public byte Mode;
    public int Second;
    public int Third;
  }
}
