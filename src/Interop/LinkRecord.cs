/*
 * Defines record 1327 linking an origin ActionCode to a Target, with a ShopKind code.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop
{
  [StructLayout (LayoutKind.Sequential, Pack = 4)]
  [Records.Interop.RecordId (LinkRecord.TypeCode)]
  public struct LinkRecord
  {
    public const int TypeCode = 1327;
    public Codes.ActionCode Origin;
    public Support.Target Target;
    /// <summary>
    /// ShopKind has no explicit underlying type, so it marshals as a four-byte int.
    /// </summary>
    public Codes.ShopKind Link;
  }
}
