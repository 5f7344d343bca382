/*
 * Defines two codes, 0 and 1.
 */
namespace Codes
{
  public enum ShopKind
  {
    Option0 = 0,
    Option1 = 1
  }
}
