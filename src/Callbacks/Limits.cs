/*
 * A 10-bit width and its mask, 2^10 - 1.
 */
namespace Callbacks {
  internal class Limits {
    public const int BitWidth = 10;
    public const int Mask = 1023;
  }
}
