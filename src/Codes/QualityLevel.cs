/*
 * Defines codes 1 through 5; the zero default matches no member.
 */
namespace Codes
{
  public enum QualityLevel
  {
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5
  }
}
