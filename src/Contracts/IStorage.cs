/*
 * Declares a storage and platform contract. Existence checks, stream and text reads, text writes
 * and result writes return Tasks, while copy, delete, byte writes, directory creation and flushing
 * complete synchronously. It also loads textures, opens URLs, overrides gamepad layouts, batches
 * named values and sets thread priority.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using Profiles;

namespace Contracts
{
  public interface IStorage
  {
    void Flush();

    /// <summary>
    /// Returns a Task, so the bool answer is available only after awaiting it.
    /// </summary>
    Task<bool> Exists(string path);

    void CreateDirectory(string path);

    Task<Stream> OpenStream(string path);

    Task<string> ReadText(string path);

    void Copy(string source, string destination);

    Task WriteText(string path, string text);

    string Describe(string path);

    string[] Split(string path, string pattern);

    void WriteBytes(string path, byte[] data, int offset, int count);

    void Delete(string path);

    void OpenUrl(string url);

    Texture2D LoadTexture(string path, bool repair);

    Task<bool> WriteResults(string path, LoadOptions options, bool repair);

    Profiles.GamePadController.Delta OverrideGamepadLayout(int index, Profiles.GamePadController.Delta delta);

    void Batch(int count, bool flag, string[] names, uint[] values);

    void SetEnabled(bool enabled);

    void Refresh();

    void SetPriority(Thread thread, ThreadPriority priority);
  }
}
