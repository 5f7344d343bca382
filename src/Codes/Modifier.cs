/*
 * Defines flags 1, 2, 4 and 8; Option14 equals Option2 | Option4 | Option8.
 */
using System;

namespace Codes
{
  [Flags]
  public enum Modifier
  {
    None = 0,
    Option1 = 1,
    Option2 = 2,
    Option4 = 4,
    Option8 = 8,
    Option14 = 14
  }
}
