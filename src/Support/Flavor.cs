/*
 * Defines byte-backed codes 0 to 3, with Reward as the zero default.
 */
namespace Support
{
  public enum Flavor : byte
  {
    Reward = 0,
    Option1 = 1,
    Option2 = 2,
    Option3 = 3
  }
}
