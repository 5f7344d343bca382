/*
 * Defines two codes, 0 and 1; zero is also the default value.
 */
namespace Codes
{
  public enum Difficulty
  {
    Option0 = 0,
    Option1 = 1
  }
}
