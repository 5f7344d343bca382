/*
 * Fetches text responses for server paths and keeps them in a process-wide dictionary keyed by
 * path, each entry holding the text and a Stopwatch time in milliseconds. With useLocal the cache
 * is consulted first, and on a miss the text comes from the screen manager's GetPath for the path
 * without its query and is stored with a 24-hour stamp. Otherwise a web request is sent with user
 * id, authentication value and build number appended, and the body is stored under the path,
 * stamped by its Expire-In header in seconds. A missing user id or a null body yields "[]".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Discord;
using Effects;
using Protocols;
using Statistics;
using Support;

namespace Scripting
{
	internal class ResponseCache
	{
		public string FetchResponse(string path, bool useLocal)
		{
			string text = null;
			bool flag = path.Contains("?");
			// With this setting on, a platform parameter is appended to the query, and text
			// becomes the part before the query.
			if (GameContext.GetCurrent().GetSettings().GetBool("PlayStationOnly", false))
			{
				path = path + (flag ? "&" : "?") + "platform=PS4";
				text = path.Substring(0, path.IndexOf("?"));
			}
			else if (flag)
			{
				text = path.Substring(0, path.IndexOf("?"));
			}
			if (useLocal)
			{
				Pair<string, long> entry;
				if (ResponseCache.TryGetCached(path, out entry))
				{
					// An entry is returned whatever its stamp; a stamp already passed only
					// increments CacheHits.
					if (entry.Second < ResponseCache.clock.ElapsedMilliseconds)
					{
						this.CacheHits++;
					}
					return entry.First;
				}
				if (flag)
				{
					this.CacheHits++;
				}
				// On a miss for the full path, the path without its query is tried next.
				if (text != null && ResponseCache.TryGetCached(text, out entry))
				{
					return entry.First;
				}
				// Local results are stored under the query-less path, and an existing entry there
				// is left unchanged.
				text = (text ?? path);
				string text2 = GameContext.GetCurrent().GetScreenManager().GetPath(text);
				Dictionary<string, Pair<string, long>> entries = ResponseCache.cache;
				lock (entries)
				{
					if (!ResponseCache.cache.ContainsKey(text))
					{
						ResponseCache.cache.Add(text, PairFactory.Create<string, long>(text2, ResponseCache.clock.ElapsedMilliseconds + (long)(24 * 60 * 60 * 1000)));
					}
				}
				return text2;
			}
			else
			{
				string text2 = GameApp.Profiler.GetPrefixedPartyId(-1);
				if (string.IsNullOrEmpty(text2))
				{
					Console.Error.WriteLine("Skipping request, GetGlobalUserId returned null/empty string.");
				}
				else
				{
					// Values are escaped with Uri.EscapeDataString, and the separator depends on
					// whether path already has a query.
					string text3 = ((path.Contains("?") ? "&" : "?") + "userid=" + Uri.EscapeDataString(text2) + "&ticket=" + Uri.EscapeDataString(GameApp.Profiler.GetAuthTicket(true)) + "&buildNumber=" + GameVersion.CurrentVersion());
					string requestUri = GameContext.ServerUrl() + "/" + path + text3;
					if (GameContext.GetCurrent().ForceRefresh)
					{
						Console.Error.WriteLine("trying get URL:" + GameContext.ServerUrl() + "/" + path);
					}
					using (WebRequest request = new WebRequest(requestUri))
					{
						string text4 = request.ReadBody();
						if (text4 != null)
						{
							string text5 = request.GetHeader("Expire-In");
							request.Dispose();
							// Without a parsable Expire-In the stamp is the current time; "60" at
							// 5000 ms gives 65000.
							long num = ResponseCache.clock.ElapsedMilliseconds;
							long seconds;
							if (text5 != null && long.TryParse(text5, out seconds))
							{
								num += seconds * 1000L;
							}
							Dictionary<string, Pair<string, long>> entries = ResponseCache.cache;
							lock (entries)
							{
								// Reads, writes and Clear all lock the shared cache.
								ResponseCache.cache[path] = PairFactory.Create<string, long>(text4, num);
							}
							return text4;
						}
					}
				}
				return "[]";
			}
		}

		public void ClearCache()
		{
			lock (ResponseCache.cache)
			{
				ResponseCache.cache.Clear();
			}
		}

		private static bool TryGetCached(string key, out Pair<string, long> entry)
		{
			lock (ResponseCache.cache)
			{
				return ResponseCache.cache.TryGetValue(key, out entry);
			}
		}

		/// <summary>
		/// Static, so every instance shares the entries; only CacheHits is per instance.
		/// </summary>
		private static Dictionary<string, Pair<string, long>> cache = new Dictionary<string, Pair<string, long>>();

		private static Stopwatch clock = Stopwatch.StartNew();

		public int CacheHits;
	}
}
