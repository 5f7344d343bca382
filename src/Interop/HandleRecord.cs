/*
 * Defines record 1102, which pairs a 64-bit handle with an owning ActionCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (HandleRecord.TypeCode)]
  public struct HandleRecord
  {
    public const int TypeCode = 1102;
    public ulong Handle;
    /// <summary>
    /// Starts at offset 8, directly after the eight-byte Handle.
    /// </summary>
    public Codes.ActionCode Owner;
  }
}
