/*
 * Defines three codes with values 0, 1 and 2.
 */
namespace Codes
{
  public enum Visibility
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2
  }
}
