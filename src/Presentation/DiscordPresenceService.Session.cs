using System;
using Protocols;

namespace Presentation
{
	/// <summary>
	/// The platform members the chat service has no counterpart for: it issues no tickets, has no
	/// text keyboard and no profile page, and shows the game's own language.
	/// </summary>
	public partial class DiscordPresenceService
	{
		public DiscordPresenceService()
		{
			StartSession();
		}

		/// <summary>
		/// Starts the client when it is not running (see StartSession).
		/// </summary>
		public void Connect()
		{
			StartSession();
		}

		/// <summary>
		/// The chat service issues no platform tickets: the answer is empty, which makes callers
		/// skip requests that need one.
		/// </summary>
		public string GetAuthTicket(bool useFallback)
		{
			return string.Empty;
		}

		/// <summary>
		/// The chat client has no on-screen text keyboard, so none opens and onDone is not kept.
		/// </summary>
		public bool TryRequestLobby(string title, string text, bool isPassword, int maxLength, Action<bool, string> onDone)
		{
			return false;
		}

		public Strings.LanguageID GetLanguage()
		{
			return Strings.GetCurrentLanguage();
		}

		/// <summary>
		/// The chat service has no profile page for the player.
		/// </summary>
		public string GetStatusText(bool detailed)
		{
			return null;
		}
	}
}
