/*
 * Defines record 165, which holds one inline, fixed-length name.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (NameRecord.TypeCode)]
  public struct NameRecord
  {
    public const int TypeCode = 165;
    /// <summary>
    /// SizeConst 512 includes the terminating null, so names longer than 511 characters are
    /// truncated.
    /// </summary>
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 512)]
    public string Name;
  }
}
