/*
 * Wraps an int index that converts implicitly back to int.
 */
namespace Callbacks {
  public struct IndexId {
    public int Value;

    public IndexId(int q) {
      Value = q;
    }
    public static implicit operator int(IndexId q) => q.Value;
  }
}
