/*
 * Defines record 125, which has no fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  /// <summary>
  /// Size = 1 gives the fieldless struct a fixed one-byte marshaled size.
  /// </summary>
  [StructLayout (LayoutKind.Sequential, Pack = 4, Size = 1)]
  [Records.Interop.RecordId (EmptyRecord.TypeCode)]
  public struct EmptyRecord
  {
    public const int TypeCode = 125;
  }
}
