/*
 * Keeps up to 32 Sender handles inline in a fixed 256-byte block, with no heap array. Each Sender
 * is 8 bytes (an IndexId int and an int slot), so entry i lives at byte offset i*8 and the block
 * holds exactly Capacity entries. Push appends at the position given by count and advances it,
 * dropping handles whose IsAlive is false. Append and every PushAll overload go through Push in
 * argument order, so stored order matches call order minus the dropped handles. The indexer reads
 * and writes any of the 32 slots directly, independent of count.
 */
namespace Callbacks {
  public struct LqBuffer {
    /// <summary>
    /// Equals 256 / 8, the storage size divided by the 8-byte Sender stride; all offset arithmetic
    /// below relies on this pairing.
    /// </summary>
    private const int Capacity = 32;
    /// <summary>
    /// Size = 256 pads the single-byte struct to a full 256 bytes, so the address of Bytes is the
    /// start of the whole block; a default LqBuffer has these bytes zeroed, which reads back as
    /// Senders with slot 0, that is, not alive.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 256)]
    [System.Runtime.CompilerServices.UnsafeValueType]
    public struct Storage2 {
      /// <summary>
      /// Serves as the anchor for fixed; its own value matters only as the first byte of the block.
      /// </summary>
      public byte Bytes;
    }
    private Storage2 storage;
    /// <summary>
    /// Number of stored entries and index of the next free slot; setting it back to 0 makes the
    /// next Push write slot 0 again.
    /// </summary>
    public int count;
    /// <summary>
    /// Index q must be in 0..31; the byte offset is q*8, so q = 3 reads bytes 24..31. It does not
    /// consult count, so slots at or past count return whatever was last written there, or a dead
    /// Sender if never written.
    /// </summary>
    public unsafe Profiles.Sender this[int q] {
      get {
        // Pins the struct so the pointer stays valid while it is used, since an LqBuffer may sit
        // inside a movable heap object.
        fixed (byte* p = &storage.Bytes) {
          return *(Profiles.Sender*)(p + q * 8);
        }
      }
      set {
        fixed (byte* p = &storage.Bytes) {
          *((Profiles.Sender*)(p + q * 8)) = value;
        }
      }
    }

    /// <summary>
    /// Precondition: count &lt; 32 for each alive handle pushed, since the write lands at count*8
    /// within a 256-byte block. With count 5, an alive handle is written at bytes 40..47 and count
    /// becomes 6; a dead one leaves count at 5.
    /// </summary>
    public unsafe void Push(Profiles.Sender q) {
      // Dead handles (slot 0, such as Sender.Invalid or a released copy) are dropped here, so
      // count reflects only live entries.
      if (!q.IsAlive)
        return;
      fixed (byte* p = &storage.Bytes) {
        *((Profiles.Sender*)(p + count * 8)) = q;
        // Incremented only after the write, so the slot written is the old count.
        ++count;
      }
    }

    /// <summary>
    /// Single-handle alias of Push, with the same drop-if-dead rule.
    /// </summary>
    public void Append(Profiles.Sender q) {
      Push(q);
    }

    /// <summary>
    /// Pushes q then r; if q is dead, r lands in the slot q would have taken, so positions shift
    /// left past dropped handles.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r) {
      Push(q);
      Push(r);
    }

    /// <summary>
    /// Three pushes in order; with count 0 and all alive, they occupy slots 0..2 and count ends at
    /// 3.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s) {
      Push(q);
      Push(r);
      Push(s);
    }

    /// <summary>
    /// All four alive requires count at most 28 beforehand; they then fill slots 28..31.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
    }

    /// <summary>
    /// With count 10 and the second argument dead, the four live ones take slots 10..13 and count
    /// ends at 14.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
    }

    /// <summary>
    /// Adds between 0 and 6 entries, one per alive argument; needs count at most 26 beforehand.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
    }

    /// <summary>
    /// Seven in order; all alive from count 0 gives byte offsets 0 through 48 and count 7.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
    }

    /// <summary>
    /// Eight alive handles take 64 bytes, a quarter of the storage; needs count at most 24.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
    }

    /// <summary>
    /// Nine pushes; needs count at most 23, since the last alive one would land at index 31.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
    }

    /// <summary>
    /// Ten pushes in argument order; with count 20 and all alive, the last lands at slot 29, bytes
    /// 232..239.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
    }

    /// <summary>
    /// Eleven pushes; each dead argument lowers the final count by one, so all dead leaves count
    /// unchanged.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
    }

    /// <summary>
    /// Twelve pushes; all alive needs count at most 20 and ends with count 32, a full buffer.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
    }

    /// <summary>
    /// Thirteen pushes; from count 0 with all alive, the final entry sits at slot 12, bytes
    /// 96..103.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
    }

    /// <summary>
    /// Fourteen pushes; needs count at most 18 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
    }

    /// <summary>
    /// Fifteen pushes; with count 17 and all alive, count ends at exactly 32.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
    }

    /// <summary>
    /// Sixteen pushes fill half the buffer, 128 bytes, when all are alive; needs count at most 16.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
    }

    /// <summary>
    /// Seventeen pushes; needs count at most 15 when all are alive, since 15 + 17 = 32.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
    }

    /// <summary>
    /// Eighteen pushes; from count 0, the last alive handle occupies slot 17 at byte offset 136.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
    }

    /// <summary>
    /// Nineteen pushes; needs count at most 13 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
    }

    /// <summary>
    /// Twenty pushes; if the first five are dead, the fifteen others take slots count..count+14.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
    }

    /// <summary>
    /// Twenty-one pushes; needs count at most 11 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
    }

    /// <summary>
    /// Twenty-two pushes; from count 10 with all alive, count ends at 32 with the last at bytes
    /// 248..255.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
    }

    /// <summary>
    /// Twenty-three pushes; needs count at most 9 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
    }

    /// <summary>
    /// Twenty-four pushes fill 192 bytes from count 0 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
    }

    /// <summary>
    /// Twenty-five pushes; needs count at most 7 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
    }

    /// <summary>
    /// Twenty-six pushes; from count 0 the last alive one lands at slot 25, offset 200.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
    }

    /// <summary>
    /// Twenty-seven pushes; needs count at most 5 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
    }

    /// <summary>
    /// Twenty-eight pushes; all alive fits only if the buffer held four or fewer entries
    /// beforehand.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq, Profiles.Sender ar) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
      Push(ar);
    }

    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq, Profiles.Sender ar, Profiles.Sender @as) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
      Push(ar);
      Push(@as);
    }

    /// <summary>
    /// Thirty pushes; needs count at most 2 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq, Profiles.Sender ar, Profiles.Sender @as, Profiles.Sender at) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
      Push(ar);
      Push(@as);
      Push(at);
    }

    /// <summary>
    /// Thirty-one pushes; needs count at most 1 when all are alive.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq, Profiles.Sender ar, Profiles.Sender @as, Profiles.Sender at, Profiles.Sender au) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
      Push(ar);
      Push(@as);
      Push(at);
      Push(au);
    }

    /// <summary>
    /// Thirty-two pushes, equal to Capacity; all alive requires count 0 beforehand and leaves the
    /// buffer exactly full.
    /// </summary>
    public void PushAll(Profiles.Sender q, Profiles.Sender r, Profiles.Sender s, Profiles.Sender t, Profiles.Sender u, Profiles.Sender v, Profiles.Sender w, Profiles.Sender x, Profiles.Sender y, Profiles.Sender z, Profiles.Sender aa, Profiles.Sender ab, Profiles.Sender ac, Profiles.Sender ad, Profiles.Sender ae, Profiles.Sender af, Profiles.Sender ag, Profiles.Sender ah, Profiles.Sender ai, Profiles.Sender aj, Profiles.Sender ak, Profiles.Sender al, Profiles.Sender am, Profiles.Sender an, Profiles.Sender ao, Profiles.Sender ap, Profiles.Sender aq, Profiles.Sender ar, Profiles.Sender @as, Profiles.Sender at, Profiles.Sender au, Profiles.Sender av) {
      Push(q);
      Push(r);
      Push(s);
      Push(t);
      Push(u);
      Push(v);
      Push(w);
      Push(x);
      Push(y);
      Push(z);
      Push(aa);
      Push(ab);
      Push(ac);
      Push(ad);
      Push(ae);
      Push(af);
      Push(ag);
      Push(ah);
      Push(ai);
      Push(aj);
      Push(ak);
      Push(al);
      Push(am);
      Push(an);
      Push(ao);
      Push(ap);
      Push(aq);
      Push(ar);
      Push(@as);
      Push(at);
      Push(au);
      Push(av);
    }
  }
}
