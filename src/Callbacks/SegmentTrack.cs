/*
 * Holds a time segment from Start to End and evaluates a value in it, calling interpolate inside
 * the segment and extrapolate past End; the result and its time are cached in current and
 * currentTime.
 */
namespace Callbacks {
  class SegmentTrack<T0> {
    private Statistics.StatisticsMerge<T0> interpolate;
    private TimedValue<T0> start;
    private T0 current;
    private AreaCallback<T0> extrapolate;
    private TimedValue<T0> end;
    private double currentTime;
    public TimedValue<T0> Start {
      get { return start; }
      private set { start = value; }
    }
    public TimedValue<T0> End {
      get { return end; }
      private set { end = value; }
    }

    /// <summary>
    /// Starts the new segment at the last evaluated time and value, so the track continues from
    /// where Evaluate left it.
    /// </summary>
    public void Update(T0 q, double r) {
      Start = new TimedValue<T0>(currentTime, current);
      End = new TimedValue<T0>(r, q);
    }

    public void Assign(T0 q, double r) {
      current = q;
      currentTime = r;
      Start = new TimedValue<T0>(r, q);
      End = new TimedValue<T0>(r, q);
    }

    public bool IsAfter(double q) => q > End.Time;

    public T0 Evaluate(double q) {
      bool r;

      // Before Start neither delegate runs and the cached value is returned, which after
      // Initialize is default(T0).
      if (q >= Start.Time && q <= End.Time) {
        current = interpolate(Start, End, q, out r);
      } else if (q > End.Time) {
        current = extrapolate(End, Start, q, out r);
      }

      currentTime = q;

      return current;
    }

    public SegmentTrack(T0 q, Statistics.StatisticsMerge<T0> r, AreaCallback<T0> s) {
      interpolate = r;
      extrapolate = s;
      Initialize(q);
    }

    public void Initialize(T0 q) {
      Start = new TimedValue<T0>(0.0, q);
      End = new TimedValue<T0>(0.0, q);
      currentTime = 0.0;
      current = default(T0);
    }
  }
}
