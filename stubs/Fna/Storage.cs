// Stand-in for FNA's Microsoft.Xna.Framework.Storage (not in MonoGame): a storage device and its
// containers over a real folder on disk. The root is the GAME_STORAGE_ROOT setting (environment)
// or, when unset, $XDG_DATA_HOME (or ~/.local/share) + "/RailGame".
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
	public sealed class StorageDevice
	{
		private static string storageRoot = DefaultRoot();

		private static DriveInfo drive;

		private static string DefaultRoot()
		{
			string root = Environment.GetEnvironmentVariable("GAME_STORAGE_ROOT");
			if (!string.IsNullOrEmpty(root))
				return root;
			string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			if (string.IsNullOrEmpty(data))
				data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
			return Path.Combine(data, "RailGame");
		}

		public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
		{
			return Complete(new StorageDevice(), callback, state);
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return ((Task<StorageDevice>)result).Result;
		}

		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			return Complete(new StorageContainer(Path.Combine(storageRoot, displayName, "AllPlayers")), callback, state);
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return ((Task<StorageContainer>)result).Result;
		}

		private static Task<T> Complete<T>(T value, AsyncCallback callback, object state)
		{
			var source = new TaskCompletionSource<T>(state);
			source.SetResult(value);
			callback?.Invoke(source.Task);
			return source.Task;
		}
	}

	public sealed class StorageContainer : IDisposable
	{
		private readonly string storagePath;

		internal StorageContainer(string path)
		{
			storagePath = path;
			Directory.CreateDirectory(path);
		}

		private string Full(string file) => Path.Combine(storagePath, file.Replace('\\', '/'));

		public Stream OpenFile(string file, FileMode mode, FileAccess access) => File.Open(Full(file), mode, access);

		public bool FileExists(string file) => File.Exists(Full(file));

		public void DeleteFile(string file) => File.Delete(Full(file));

		public void CreateDirectory(string directory) => Directory.CreateDirectory(Full(directory));

		public bool DirectoryExists(string directory) => Directory.Exists(Full(directory));

		public string[] GetFileNames(string searchPattern)
		{
			string full = Full(searchPattern);
			string folder = Path.GetDirectoryName(full);
			if (!Directory.Exists(folder))
				return new string[0];
			string[] files = Directory.GetFiles(folder, Path.GetFileName(full));
			for (int i = 0; i < files.Length; i++)
				files[i] = Path.GetRelativePath(storagePath, files[i]).Replace('\\', '/');
			return files;
		}

		public void Dispose()
		{
		}
	}
}
