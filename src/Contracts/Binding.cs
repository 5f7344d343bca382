/*
 * Defines codes 0 to 4, where three names share the value 3 and so compare equal.
 */
namespace Contracts
{
  public enum Binding
  {
    Option0 = 0,
    Option1 = 1,
    Option3 = 3,
    Option2 = 2,
    Option3Alias = 3,
    Option4 = 4,
    Option3Again = 3
  }
}
