/*
 * Defines record 1105 joining a Source to a Link with an int weight.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (LinkedRecord.TypeCode)]
  public struct LinkedRecord
  {
    public const int TypeCode = 1105;
    public Support.Source Source;
    public Support.Link Target;
    /// <summary>
    /// Weight is the last field, so fields added after it leave earlier offsets unchanged.
    /// </summary>
    public int Weight;
  }
}
