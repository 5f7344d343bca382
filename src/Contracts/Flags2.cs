/*
 * Defines powers of two from 1 to 16 without [Flags], and Alias1 equals Option1.
 */
namespace Contracts
{
  public enum Flags2
  {
    Option1 = 1,
    Option2 = 2,
    Option4 = 4,
    Option8 = 8,
    Option16 = 16,
    Alias1 = 1
  }
}
