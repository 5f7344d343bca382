/*
 * Defines record 3403 with an owning ActionCode, a Target and a validity flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ValueRecord.TypeCode)]
  public struct ValueRecord
  {
    public const int TypeCode = 3403;
    public Codes.ActionCode Owner;
    public Support.Target Target;
    /// <summary>
    /// I1 keeps IsValid at one byte rather than a four-byte BOOL.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsValid;
  }
}
