/*
 * Text widget that serializes only its slot and otherwise keeps the base behavior.
 */
using Callbacks;
using Layout;

namespace Entities {
  public sealed class PlainLabel : TextWidget {
    public override void Serialize(ref LqBuffer buffer) {
      buffer.Append(Slot);
    }
  }
}
