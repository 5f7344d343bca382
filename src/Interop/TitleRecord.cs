/*
 * Defines record 164, which holds one inline, fixed-length title.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (TitleRecord.TypeCode)]
  public struct TitleRecord
  {
    public const int TypeCode = 164;
    /// <summary>
    /// SizeConst 256 includes the terminating null, which caps the title at 255 characters.
    /// </summary>
    [MarshalAs (UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Title;
  }
}
