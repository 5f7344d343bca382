/*
 * Defines record 163, which pairs a ResourceView with an owning ActionCode.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (ResourceRecord.TypeCode)]
  public struct ResourceRecord
  {
    public const int TypeCode = 163;
    /// <summary>
    /// Resource comes first, so its size decides the offset at which Owner starts.
    /// </summary>
    public Records.Interop.ResourceView Resource;
    public Codes.ActionCode Owner;
  }
}
