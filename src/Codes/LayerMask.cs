/*
 * Defines masks: AllLayers (4095) covers bits 0 to 11, and Layer17 to Layer19 are single bits 17
 * to 19.
 */
using System;

namespace Codes
{
  [Flags]
  public enum LayerMask
  {
    AllLayers = 4095,
    Layer19 = 524288,
    Layer18 = 262144,
    Layer17 = 131072
  }
}
