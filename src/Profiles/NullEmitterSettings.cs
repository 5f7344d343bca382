using Protocols;


namespace Profiles;

/// <summary>
/// A clipboard that holds nothing: reading gives an empty string and writing fails.
/// </summary>
public class NullEmitterSettings : ILocalizable
{
	public string GetClipboardText(SkinKind kind)
	{
		return "";
	}

	public bool SetClipboardText(string text, SkinKind kind = SkinKind.Default)
	{
		return false;
	}
}
