/*
 * Defines record 1331, which carries a single ActionCode named Scope.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ScopeRecord.TypeCode)]
  public struct ScopeRecord
  {
    public const int TypeCode = 1331;
    public Codes.ActionCode Scope;
  }
}
