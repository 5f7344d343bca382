/*
 * Defines bit flags with one member per bit from 1 to 32768, plus HighBit (bit 30) and SignedMask;
 * None is zero.
 */
using System;

namespace Codes
{
  [Flags]
  public enum ActorFlags
  {
    None = 0,
    Option1 = 1,
    Option2 = 2,
    Option4 = 4,
    Option8 = 8,
    Option16 = 16,
    Option32 = 32,
    Option64 = 64,
    Option128 = 128,
    Option256 = 256,
    Option512 = 512,
    Option1024 = 1024,
    Option2048 = 2048,
    Option4096 = 4096,
    Option8192 = 8192,
    Option16384 = 16384,
    Option32768 = 32768,
    HighBit = 1073741824,
    /// <summary>
    /// Equals int.MinValue + 1, so it sets bit 0 as well as the sign bit, and HasFlag(SignedMask)
    /// also requires Option1.
    /// </summary>
    SignedMask = -2147483647
  }
}
