/*
 * Defines record 3405 with a Range minimum and a Target maximum.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (RangeRecord.TypeCode)]
  public struct RangeRecord
  {
    public const int TypeCode = 3405;
    /// <summary>
    /// Minimum and Maximum have different types, Range and Target, so the two are not
    /// interchangeable.
    /// </summary>
    public Support.Range Minimum;
    public Support.Target Maximum;
  }
}
