/*
 * Adds blocking read helpers to IStorage that copy a file's bytes into a new array or a caller's
 * array. Also adds a helper that fetches a weekly seed string from the game server on a background
 * task.
 */
using System.IO;
using System.Threading.Tasks;
using Discord;
using Protocols;

namespace Contracts
{
  public static class StorageExtensions
  {
    public static byte[] ReadFileBytes(this IStorage storage, string path)
    {
      Stream stream = storage.OpenStream(path).Result;
      int length = (int)stream.Length;
      byte[] data = new byte[length];
      int read = 0;
      // Stream.Read may return fewer bytes than asked for, so the loop keeps reading until the
      // whole length is filled.
      while ((long)read < stream.Length)
      {
        read += stream.Read(data, read, length - read);
      }
      stream.Close();
      stream.Dispose();
      return data;
    }

    public static int ReadFileInto(this IStorage storage, string path, byte[] buffer)
    {
      Stream stream = storage.OpenStream(path).Result;
      int length = (int)stream.Length;
      // When the file is larger than the buffer, only buffer.Length bytes are read and the rest is
      // left unread. The return value is the count actually read.
      if (stream.Length > (long)buffer.Length)
      {
        Log.Write("Array too small for file" + path, Log.LogLevel.Error);
        length = buffer.Length;
      }
      int read = 0;
      while (read < length)
      {
        read += stream.Read(buffer, read, length - read);
      }
      stream.Close();
      stream.Dispose();
      return read;
    }

    public static Task<string> FetchWeeklySeed(this IStorage storage, int weeksAgo)
    {
      return Task.Run<string>(delegate()
      {
        // For example, weeksAgo 2 requests the server URL plus "/weeklySeed?weeksAgo=2", and the
        // task's result is the response body.
        WebRequest request = new WebRequest(GameContext.ServerUrl() + "/weeklySeed?weeksAgo=" + weeksAgo);
        return request.ReadBody();
      });
    }
  }
}
