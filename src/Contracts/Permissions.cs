/*
 * Defines single-bit flags 1 to 512 plus combinations: Combo12 is 4|8, Combo72 is 8|64, Combo76 is
 * 4|8|64, Combo139 is 1|2|8|128 and Combo143 is 1|2|4|8|128.
 */
using System;

namespace Contracts
{
  [Flags]
  public enum Permissions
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
    Combo12 = 12,
    Combo72 = 72,
    Combo139 = 139,
    Combo143 = 143,
    Combo76 = 76
  }
}
