// Part of the stand-in for the game's web server: reads the multipart/form-data bodies the game
// posts (CloudStorage's replay and avatar uploads) into field name -> bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace GameServer
{
	public static class Multipart
	{
		public static Dictionary<string, byte[]> Read(HttpListenerRequest request)
		{
			var parts = new Dictionary<string, byte[]>();
			string type = request.ContentType ?? "";
			int at = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (at < 0)
			{
				return parts;
			}
			string boundary = type.Substring(at + 9).Split(';')[0].Trim().Trim('"');
			var buffer = new MemoryStream();
			request.InputStream.CopyTo(buffer);
			byte[] body = buffer.ToArray();
			byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
			int start = IndexOf(body, marker, 0);
			while (start >= 0)
			{
				int headersStart = start + marker.Length + 2;
				int next = IndexOf(body, marker, headersStart);
				if (next < 0 || headersStart > body.Length)
				{
					break;
				}
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
				if (headersEnd < 0 || headersEnd > next)
				{
					break;
				}
				string headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
				string name = FieldName(headers);
				int dataStart = headersEnd + 4;
				// The part's data ends with the CRLF that comes before the next boundary.
				int dataLength = next - 2 - dataStart;
				if (name != null && dataLength >= 0)
				{
					byte[] data = new byte[dataLength];
					Array.Copy(body, dataStart, data, 0, dataLength);
					parts[name] = data;
				}
				start = next;
			}
			return parts;
		}

		static string FieldName(string headers)
		{
			foreach (string line in headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!line.StartsWith("Content-Disposition", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				foreach (string field in line.Split(';'))
				{
					string f = field.Trim();
					if (f.StartsWith("name=", StringComparison.OrdinalIgnoreCase))
					{
						return f.Substring(5).Trim('"');
					}
				}
			}
			return null;
		}

		static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
