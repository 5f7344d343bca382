/*
 * Defines record 1103 with a 64-bit id, a ready flag, an inline fixed-length description and two
 * unsigned ints.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (DetailRecord.TypeCode)]
  public struct DetailRecord
  {
    public const int TypeCode = 1103;
    public ulong Id;
    [MarshalAs (UnmanagedType.I1)]
    public bool IsReady;
    /// <summary>
    /// ByValTStr embeds the string inline; SizeConst 128 counts the terminating null, so at most
    /// 127 characters survive marshaling.
    /// </summary>
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 128)]
    public string Description;
    public uint Major;
    public uint Minor;
  }
}
