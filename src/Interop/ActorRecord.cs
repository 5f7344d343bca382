/*
 * Defines a sequentially laid-out record tagged 3409 through RecordId, holding a Target, an owning
 * ActionCode and three flags; the field order fixes the marshaled layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ActorRecord.TypeCode)]
  public struct ActorRecord
  {
    public const int TypeCode = 3409;
    public Support.Target Target;
    public Codes.ActionCode Owner;
    /// <summary>
    /// I1 marshals each bool as one byte rather than the default four-byte Win32 BOOL.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsVisible;
    [MarshalAs (UnmanagedType.I1)]
    public bool IsSolid;
    [MarshalAs (UnmanagedType.I1)]
    public bool IsAlive;
  }
}
