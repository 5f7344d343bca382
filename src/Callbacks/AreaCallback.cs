/*
 * Declares a callback that takes two TimedValue<T> values and a double, returns a T and reports
 * completion through the out flag done.
 */
namespace Callbacks
{
  public delegate T AreaCallback<T>(TimedValue<T> first, TimedValue<T> second, double amount, out bool done);
}
