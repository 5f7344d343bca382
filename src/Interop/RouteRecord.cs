/*
 * Defines record 1325 with an origin ActionCode, a destination Target and a PlayState code.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (RouteRecord.TypeCode)]
  public struct RouteRecord
  {
    public const int TypeCode = 1325;
    public Codes.ActionCode Origin;
    public Support.Target Destination;
    /// <summary>
    /// PlayState is int-backed, so it marshals as four bytes.
    /// </summary>
    public Codes.PlayState Path;
  }
}
