/*
 * Defines record 3407 with a Target, an owning ActionCode and a locked flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (SlotRecord.TypeCode)]
  public struct SlotRecord
  {
    public const int TypeCode = 3407;
    public Support.Target Target;
    public Codes.ActionCode Owner;
    /// <summary>
    /// I1 keeps the flag at one byte instead of the default four-byte BOOL.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsLocked;
  }
}
