/*
 * Defines six single-bit flags from 1 to 32, with None as zero.
 */
using System;

namespace Codes
{
  [Flags]
  public enum SaveFlags
  {
    None = 0,
    Option1 = 1,
    Option2 = 2,
    Option4 = 4,
    Option8 = 8,
    Option16 = 16,
    Option32 = 32
  }
}
