/*
 * Defines record 3401 with a Session, an owning ActionCode, two uints named Low and High, an open
 * flag and an inline label.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (SessionRecord.TypeCode)]
  public struct SessionRecord
  {
    public const int TypeCode = 3401;
    public Support.Session Session;
    public Codes.ActionCode Owner;
    public uint Low;
    public uint High;
    /// <summary>
    /// Marshaled as a single byte through I1.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsOpen;
    /// <summary>
    /// SizeConst 256 includes the terminating null, so at most 255 characters of Label marshal.
    /// </summary>
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Label;
  }
}
