/*
 * Defines record 1329, which pairs a double weight with an active flag.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (WeightRecord.TypeCode)]
  public struct WeightRecord
  {
    public const int TypeCode = 1329;
    public double Weight;
    /// <summary>
    /// Pack = 4 puts IsActive at offset 8 and rounds the size up to 12 rather than 16.
    /// </summary>
    [MarshalAs (UnmanagedType.I1)]
    public bool IsActive;
  }
}
