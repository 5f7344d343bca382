// Stand-in for the game's web server (the host GameContext.ServerUrl() names): keeps what the game
// sends under a folder and answers from it, on 127.0.0.1 at the port given as the first argument
// or in GAME_SERVER_PORT (default 8089). Files go under GAME_SERVER_DATA (default ./server-data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace GameServer
{
	public static class Program
	{
		static string dataFolder;

		public static void Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8089";
			dataFolder = Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? "server-data";
			Directory.CreateDirectory(Path.Combine(dataFolder, "replays"));
			Directory.CreateDirectory(Path.Combine(dataFolder, "avatars"));
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + ", data in " + Path.GetFullPath(dataFolder));
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(context.Request.Url + ": " + e.Message);
					Reply(context, 500, e.Message, "text/plain");
				}
			}
		}

		static void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.TrimStart('/');
			Console.WriteLine(request.HttpMethod + " /" + path);
			string baseUrl = "http://" + request.Url.Authority;
			switch (path)
			{
				case "uploadReplay":
				{
					// Multipart from CloudStorage.PostReplay: userid, ticket, data and the replay file.
					Dictionary<string, byte[]> parts = Multipart.Read(request);
					if (!parts.ContainsKey("replay") || !parts.ContainsKey("ticket"))
					{
						Reply(context, 400, "missing replay or ticket", "text/plain");
						return;
					}
					string id = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture);
					string folder = Path.Combine(dataFolder, "replays");
					File.WriteAllBytes(Path.Combine(folder, id + ".replay"), parts["replay"]);
					string user = parts.ContainsKey("userid") ? Encoding.UTF8.GetString(parts["userid"]) : "";
					File.WriteAllText(Path.Combine(folder, id + ".user"), user);
					Reply(context, 200, id, "text/plain");
					return;
				}
				case "uploadAvatar":
				{
					// Multipart from CloudStorage.TryUploadAvatar: jpeg, ticket, userid and the RGBA avatar.
					Dictionary<string, byte[]> parts = Multipart.Read(request);
					if (!parts.ContainsKey("avatar") || !parts.ContainsKey("userid"))
					{
						Reply(context, 400, "missing avatar or userid", "text/plain");
						return;
					}
					string user = string.Concat(Encoding.UTF8.GetString(parts["userid"]).Where(char.IsLetterOrDigit));
					File.WriteAllBytes(Path.Combine(dataFolder, "avatars", user + ".rgba"), parts["avatar"]);
					Reply(context, 200, "ok", "text/plain");
					return;
				}
				case "statEvent":
				{
					// StatsReporter posts { "events" : [...] } as JSON; one line per post is kept.
					string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
					File.AppendAllText(Path.Combine(dataFolder, "statEvents.jsonl"), body.Replace("\n", " ") + "\n");
					Reply(context, 200, "ok", "text/plain");
					return;
				}
				case "weeklySeed":
				{
					int weeksAgo;
					if (!int.TryParse(request.QueryString["weeksAgo"] ?? "0", out weeksAgo))
					{
						Reply(context, 400, "weeksAgo is not a number", "text/plain");
						return;
					}
					Reply(context, 200, WeeklySeed.ForWeek(DateTime.UtcNow.AddDays(-7 * weeksAgo)), "text/plain");
					return;
				}
				case "inviteFriend":
					// Gifting needs a copy bought to be gifted; this one was not, so it is refused as such.
					Reply(context, 403, "This copy cannot be gifted.", "text/plain");
					return;
				case "replays":
					// The uploaded replays as a ui list in UiParser's format: one OpenReplay entry each.
					Reply(context, 200, ReplayList(), "application/json");
					return;
			}
			if (path.StartsWith("replay/"))
			{
				// UiParser's OpenReplay reads this body as the address of the replay's bytes.
				string id = ReplayId(path.Substring(7));
				if (id == null)
				{
					Reply(context, 404, "no such replay", "text/plain");
					return;
				}
				Reply(context, 200, baseUrl + "/replayData/" + id, "text/plain");
				return;
			}
			if (path.StartsWith("replayData/"))
			{
				string id = ReplayId(path.Substring(11));
				if (id == null)
				{
					Reply(context, 404, "no such replay", "text/plain");
					return;
				}
				Reply(context, 200, File.ReadAllBytes(Path.Combine(dataFolder, "replays", id + ".replay")), "application/octet-stream");
				return;
			}
			Reply(context, 404, "not found", "text/plain");
		}

		/// <summary>
		/// The id if a replay is kept under it, else null. Ids are digits only.
		/// </summary>
		static string ReplayId(string id)
		{
			if (id.Length == 0 || !id.All(char.IsDigit) || !File.Exists(Path.Combine(dataFolder, "replays", id + ".replay")))
			{
				return null;
			}
			return id;
		}

		static string ReplayList()
		{
			var entries = Directory.GetFiles(Path.Combine(dataFolder, "replays"), "*.replay")
				.Select(Path.GetFileNameWithoutExtension).OrderByDescending(id => id)
				.Select(id => "[\"menuE\", \"OpenReplay:replay/" + id + "\", {}, [[\"text\", \"" + id + "\"]]]");
			return "[[], [], [\"div\", {}, [" + string.Join(", ", entries) + "]]]";
		}

		static void Reply(HttpListenerContext context, int status, string text, string type)
		{
			Reply(context, status, Encoding.UTF8.GetBytes(text), type);
		}

		static void Reply(HttpListenerContext context, int status, byte[] body, string type)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}
}
