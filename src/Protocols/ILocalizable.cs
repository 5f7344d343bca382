using System;
using ms = global::System;

namespace Protocols
{
    /// <summary>
    /// Returns text for a skin kind, which is Default when omitted.
    /// </summary>
    public interface ILocalizable
    {
        ms.String GetText(SkinKind kind = SkinKind.Default);
        Boolean HasText(ms.String key, SkinKind kind = SkinKind.Default);
    }
}
