/*
 * Defines two codes, 0 and 1.
 */
namespace Codes
{
  public enum Toggle
  {
    Option0 = 0,
    Option1 = 1
  }
}
