/*
 * Declares a contract that exposes the key bindings and looks up a binding string for a pair of
 * keys.
 */
using Microsoft.Xna.Framework.Input;
using Callbacks;

namespace Contracts
{
  public interface IKeyBindings
  {
    KeyRemapper.Action2 Bindings();

    string FindBinding(Keys first, Keys second);
  }
}
