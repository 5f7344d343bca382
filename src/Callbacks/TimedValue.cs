/*
 * Pairs a payload with a time, using time -1 as the Empty sentinel that IsEmpty and HasValue test.
 */
namespace Callbacks {
  public struct TimedValue<T0> {
    public double Time;
    public T0 Payload;

    public TimedValue(double q, T0 r) {
      Time = q;
      Payload = r;
    }
    public bool IsEmpty() {
      return Time == -1.0;
    }
    public bool HasValue() {
      return Time != -1.0;
    }
    public static TimedValue<T0> Empty = new TimedValue<T0>(-1.0, default(T0));
  }
}
