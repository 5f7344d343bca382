using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Reads and writes the clipboard text; the kind picks the clipboard and is Default when omitted.
    /// </summary>
    public interface ILocalizable
    {
        ms.String GetClipboardText(SkinKind kind = SkinKind.Default);
        Boolean SetClipboardText(ms.String text, SkinKind kind = SkinKind.Default);
    }
}
