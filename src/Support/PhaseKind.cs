/*
 * Defines three codes with values 0, 1 and 2.
 */
namespace Support
{
  public enum PhaseKind
  {
    Option0 = 0,
    Option1 = 1,
    Option2 = 2
  }
}
