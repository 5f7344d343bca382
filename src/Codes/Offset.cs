/*
 * Defines codes -1 through 3; the default value 0 is Option0.
 */
namespace Codes
{
  public enum Offset
  {
    MinusOne = -1,
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3
  }
}
