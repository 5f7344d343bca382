using Protocols;


namespace Profiles;

/// <summary>
/// Answers every lookup with an empty string and reports every key as absent.
/// </summary>
public class NullEmitterSettings : ILocalizable
{
	public string A(SkinKind kind)
	{
		return "";
	}

	public bool A(string key, SkinKind kind = SkinKind.apw)
	{
		return false;
	}
}
