/*
 * Defines bit flags on bits 0 to 18, one member per bit from 1 to 262144, with None as zero.
 * Values combine with bitwise OR and are tested with masks.
 */
using System;

namespace Codes
{
  [Flags]
  public enum UnitFlags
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
    Option65536 = 65536,
    Option131072 = 131072,
    Option262144 = 262144
  }
}
