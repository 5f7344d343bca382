/*
 * Defines record 1104, which pairs a Source state with a single level byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (StateRecord.TypeCode)]
  public struct StateRecord
  {
    public const int TypeCode = 1104;
    public Support.Source State;
    public byte Level;
  }
}
