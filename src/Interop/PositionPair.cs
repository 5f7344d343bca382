/*
 * Defines record 1321, which pairs a start Target with an end Range.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (PositionPair.TypeCode)]
  public struct PositionPair
  {
    /// <summary>
    /// Shares its fields with OffsetPair; the TypeCode alone distinguishes them.
    /// </summary>
    public const int TypeCode = 1321;
    public Support.Target Start;
    public Support.Range End;
  }
}
