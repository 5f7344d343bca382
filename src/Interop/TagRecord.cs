/*
 * Defines record 3411, which carries only an owning ActionCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (TagRecord.TypeCode)]
  public struct TagRecord
  {
    public const int TypeCode = 3411;
    public Codes.ActionCode Owner;
  }
}
