/*
 * Defines codes 0 to 4 plus 255, the largest value a byte holds.
 */
namespace Codes
{
  public enum Priority
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option255 = 255
  }
}
