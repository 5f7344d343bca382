/*
 * Defines record 1323, which pairs a start Target with an end Range.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (OffsetPair.TypeCode)]
  public struct OffsetPair
  {
    public const int TypeCode = 1323;
    /// <summary>
    /// Same fields and types as PositionPair; only the TypeCode, 1323 against 1321, tells the two
    /// apart.
    /// </summary>
    public Support.Target Start;
    public Support.Range End;
  }
}
