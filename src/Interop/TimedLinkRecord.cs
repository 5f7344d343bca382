/*
 * Defines record 3415 with an owning ActionCode, a Target and a Range named Time.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (TimedLinkRecord.TypeCode)]
  public struct TimedLinkRecord
  {
    public const int TypeCode = 3415;
    public Codes.ActionCode Owner;
    public Support.Target Target;
    public Support.Range Time;
  }
}
