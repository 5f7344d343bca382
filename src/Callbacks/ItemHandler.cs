/*
 * Declares a generic callback that receives a Scripting Context and an item of type T.
 */
using Scripting;

namespace Callbacks
{
  public delegate void ItemHandler<T>(Context context, T item);
}
