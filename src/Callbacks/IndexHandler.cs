/*
 * Declares a callback that receives a single int index and returns nothing.
 */
namespace Callbacks
{
  public delegate void IndexHandler(int index);
}
