/*
 * Defines record 2301, which pairs a Span named Time with an owning ActionCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (TimedRecord.TypeCode)]
  public struct TimedRecord
  {
    public const int TypeCode = 2301;
    public Support.Span Time;
    public Codes.ActionCode Owner;
  }
}
