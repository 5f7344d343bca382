/*
 * Defines three codes with values 0, 1 and 2.
 */
namespace Contracts
{
  public enum Axis
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2
  }
}
