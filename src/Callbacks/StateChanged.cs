/*
 * Declares a callback that receives a Profiles Sender and two bool flags.
 */
using Profiles;

namespace Callbacks
{
  public delegate void StateChanged(Sender sender, bool first, bool second);
}
