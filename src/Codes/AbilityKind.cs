/*
 * Defines ability codes 1 through 11 and 15. No member is 0, so default(AbilityKind) has no name.
 */
namespace Codes
{
  public enum AbilityKind
  {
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
    Option15 = 15
  }
}
