/*
 * Defines codes 1 through 9; the zero default matches no member.
 */
namespace Codes
{
  public enum StatKind
  {
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option7 = 7,
    Option8 = 8,
    Option9 = 9
  }
}
