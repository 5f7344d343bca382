/*
 * Defines two codes, 0 and 1.
 */
namespace Contracts
{
  public enum Outcome
  {
    Option0 = 0,
    Option1 = 1
  }
}
