/*
 * Defines codes 0 through 12 plus NoDirection at -1. NoDirection stays distinct from Option0, the
 * zero default.
 */
namespace Codes
{
  public enum MoveDirection
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option7 = 7,
    Option8 = 8,
    Option9 = 9,
    Option10 = 10,
    Option11 = 11,
    Option12 = 12,
    NoDirection = -1
  }
}
