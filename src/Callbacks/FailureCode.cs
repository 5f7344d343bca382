/*
 * Defines failure codes 0 through 8 plus one negative Sentinel. Each value is explicit, so Option8
 * being listed before Option7 changes nothing.
 */
namespace Callbacks
{
  public enum FailureCode
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3,
    Option4 = 4,
    Option5 = 5,
    Option6 = 6,
    Option8 = 8,
    Option7 = 7,
    Sentinel = -559038737
  }
}
