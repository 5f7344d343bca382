/*
 * Defines record 102, which pairs an owning ActionCode with an on flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ToggleRecord.TypeCode)]
  public struct ToggleRecord
  {
    public const int TypeCode = 102;
    public Codes.ActionCode Owner;
    /// <summary>
    /// I1 makes IsOn a single byte in the marshaled layout.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsOn;
  }
}
