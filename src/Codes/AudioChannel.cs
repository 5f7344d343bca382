/*
 * Defines four consecutive codes, 0 through 3.
 */
namespace Codes
{
  public enum AudioChannel
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3
  }
}
