/*
 * Defines record 166 with an enabled flag, ContentFlags options, a Target2, and a width and
 * height.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (FlagRecord.TypeCode)]
  public struct FlagRecord
  {
    public const int TypeCode = 166;
    [MarshalAs (UnmanagedType.I1)]
    public bool IsEnabled;
    /// <summary>
    /// ContentFlags is int-backed, so in the marshaled layout it starts at offset 4, after the
    /// one-byte IsEnabled and three padding bytes.
    /// </summary>
    public Codes.ContentFlags Options;
    public Support.Target2 Target;
    public int Width;
    public int Height;
  }
}
