/*
 * Defines five consecutive codes, 0 through 4.
 */
namespace Codes
{
  public enum TileKind
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4
  }
}
