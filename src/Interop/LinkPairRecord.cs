/*
 * Defines record 3413 holding an owning ActionCode and two Target values, Source and Target.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (LinkPairRecord.TypeCode)]
  public struct LinkPairRecord
  {
    public const int TypeCode = 3413;
    /// <summary>
    /// Sequential layout makes declaration order the marshaled order, so swapping Source and Target
    /// swaps their offsets.
    /// </summary>
    public Codes.ActionCode Owner;
    public Support.Target Source;
    public Support.Target Target;
  }
}
