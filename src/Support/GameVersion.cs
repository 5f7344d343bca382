/*
 * Provides static version strings and folder names. The static constructor creates the replay and
 * save folders. The minor version is 1 only when telemetry is allowed.
 */
namespace Support
{
public static class GameVersion{
	public const string BuildHash = "399f91ab7";

	public const int MajorVersion = 2;

	static GameVersion(){
		Statistics.GameApp.FileStorage.CreateDirectory(ReplaysFolder());
		Statistics.GameApp.FileStorage.CreateDirectory(SaveGamesFolder());
	}

	public static int MinorVersion{get{
		if(!Protocols.GameContext.AllowTelemetry)return 0;
		return 1;
	}}

	public static string CrossPlatformVersion(){
		return MajorVersion.ToString()+"."+MinorVersion.ToString()+"-Cross";
	}

	public static string SaveGamesFolder(){
		return "SaveGames";
	}
	
	public static string ReplaysFolder(){
		return "Replays";
	}

	public static string GdcReplaysFolder(){
		return "Replays/GDC/";
	}
	
	public static string VersionLabel(){
		return string.Format("version-{0}",MajorVersion);
	}

	public static void Placeholder(){
	}
	
	public static string CurrentVersion(){ return BuildVersionString(); }

	/// <summary>
	/// Expects the form major.minor-suffix, and a part that does not parse counts as 0. With
	/// version 2.1, "2.1-x" and "1.9-x" pass, while "2.2-x" and "3.0-x" fail.
	/// </summary>
	public static bool IsCompatibleVersion(string version)
	{
		if(string.IsNullOrEmpty(version))return false;
		var index = version.IndexOf('-');
		version = version.Substring(0,index);
		if(string.IsNullOrEmpty(version))return false;
		var indexY = version.IndexOf('.');
		int major;
		int.TryParse(version.Substring(0,indexY),out major);
		if(major != MajorVersion) return major < MajorVersion;
		int minor; int.TryParse(version.Substring(indexY+1),out minor); 
		return minor <= MinorVersion; 
	}
	
	public static string BuildVersionString()
	{
		string str = string.Empty;
		if(Protocols.GameContext.EnableReplays) str += "-Demo";
		return MajorVersion.ToString()+"."+MinorVersion.ToString()+"-"+BuildHash+str;
	}
}
}
