/*
 * Defines record 3417, which pairs an owning ActionCode with a Target.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (PairRecord.TypeCode)]
  public struct PairRecord
  {
    /// <summary>
    /// The constant feeds the RecordId attribute, so the tag is declared in one place.
    /// </summary>
    public const int TypeCode = 3417;
    public Codes.ActionCode Owner;
    public Support.Target Target;
  }
}
