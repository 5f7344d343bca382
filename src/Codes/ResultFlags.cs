/*
 * Defines six single-bit flags; AllFlags is -1 with every bit set, so it contains each of them.
 */
using System;

namespace Codes
{
  [Flags]
  public enum ResultFlags
  {
    None = 0,
    Option1 = 1,
    Option2 = 2,
    Option4 = 4,
    Option8 = 8,
    Option16 = 16,
    Option32 = 32,
    AllFlags = -1
  }
}
