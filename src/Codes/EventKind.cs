/*
 * Defines event codes 0 through 14, with gaps at 5, 12 and 13.
 */
namespace Codes
{
  public enum EventKind
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option6 = 6,
    Option7 = 7,
    Option8 = 8,
    Option9 = 9,
    Option10 = 10,
    Option11 = 11,
    Option14 = 14
  }
}
