/*
 * Packs an 8-bit Level and a Position above it into one uint.
 */
namespace Callbacks {
  internal struct Counter {
    private uint bits;
    public uint Level => bits & 255;
    public uint Position => bits >> 8;

    public static bool operator !=(Counter q, Counter r) => q.bits != r.bits;
    public static bool operator ==(Counter q, Counter r) => q.bits == r.bits;

    public bool IsAtStart() => Position == 0;

    /// <summary>
    /// Position wraps at 2^(Level+4)-1: at Level 0, Position 15 becomes Level 1, Position 0.
    /// </summary>
    public static Counter operator ++(Counter q) {
      uint num = (1U << ((int)q.Level + 4)) - 1U;
      if (q.Position == num)
        q.bits = q.Level + 1U;
      else
        q.bits += 256U;
      return q;
    }
  }
}
