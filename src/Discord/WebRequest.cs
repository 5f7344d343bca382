using System;
using System.Net.Http;

namespace Discord
{
	/// <summary>
	/// A blocking HTTP GET of one URL, sent on the first read. Reads give null when the request
	/// fails or the server answers with an error status.
	/// </summary>
	public class WebRequest : IDisposable
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		private readonly string url;

		private HttpResponseMessage response;

		private bool sent;

		public WebRequest(string url)
		{
			this.url = url;
		}

		public string ReadBody()
		{
			HttpResponseMessage answer = Send();
			return answer == null ? null : answer.Content.ReadAsStringAsync().Result;
		}

		public byte[] ReadBytes()
		{
			HttpResponseMessage answer = Send();
			return answer == null ? null : answer.Content.ReadAsByteArrayAsync().Result;
		}

		/// <summary>
		/// The first value of the named response or content header, or null.
		/// </summary>
		public string GetHeader(string name)
		{
			HttpResponseMessage answer = Send();
			if (answer == null)
			{
				return null;
			}
			System.Collections.Generic.IEnumerable<string> values;
			if (answer.Headers.TryGetValues(name, out values) || answer.Content.Headers.TryGetValues(name, out values))
			{
				foreach (string value in values)
				{
					return value;
				}
			}
			return null;
		}

		public void Dispose()
		{
			if (response != null)
			{
				response.Dispose();
				response = null;
			}
		}

		private HttpResponseMessage Send()
		{
			if (!sent)
			{
				sent = true;
				try
				{
					response = client.GetAsync(url).Result;
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("request to " + url + " failed: " + e.Message);
					response = null;
				}
			}
			return response != null && response.IsSuccessStatusCode ? response : null;
		}
	}
}
