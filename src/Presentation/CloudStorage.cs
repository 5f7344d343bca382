/*
 * Implements the game's storage contract on XNA storage containers, and also renders text to
 * textures, uploads replays and avatars, gates leaderboard use on a privacy setting and overrides
 * gamepad layouts. The static constructor redirects the storage root before any device is opened.
 * The instance constructor loads two font faces and opens one "GameState" container that both
 * container fields share, and every path-based method reaches it through GetContainer. Replay
 * upload has two stages: WriteResults validates and loads the replay synchronously, then
 * ReplayUploadJob posts it on the thread pool and marks a failed upload with a ".notsubmitted"
 * file. Most network-facing calls return early when GameContext.EnableReplays is set.
 */
using System.Linq;

namespace Presentation
{
	public class CloudStorage:Contracts.IStorage
	{
		/// <summary>
		/// Set once by the static constructor to a folder under the local application data path. On
		/// Windows it also becomes the root for every StorageDevice container.
		/// </summary>
		public static string RootFolder;

		private const int BufferSize=1048576;

		private Interop2.FontRenderer fontRenderer;

		private Microsoft.Xna.Framework.Storage.StorageDevice storageDevice;

		private Microsoft.Xna.Framework.Storage.StorageContainer container;

		private Microsoft.Xna.Framework.Storage.StorageContainer replayContainer;

		/// <summary>
		/// Overwrites StorageDevice's private static storageRoot and drive fields by reflection. If
		/// either field is missing, GetField returns null and SetValue throws, which fails this
		/// type's initializer. RootFolder[0] is the drive letter, e.g. "C" for a path starting with
		/// C:\.
		/// </summary>
		static CloudStorage()
		{
			RootFolder=System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)+"\\Zallelia Entertainment GmbH\\Unrailed\\";
			if(System.Environment.OSVersion.Platform==System.PlatformID.Win32NT)
			{
				System.Type r=typeof(Microsoft.Xna.Framework.Storage.StorageDevice);
				r.GetField("storageRoot",System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.NonPublic).SetValue(null,RootFolder);
				r.GetField("drive",System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.NonPublic).SetValue(null,new System.IO.DriveInfo(RootFolder[0].ToString()));
			}
		}

		/// <summary>
		/// Reads the container's private storagePath by reflection and returns a timestamp of file
		/// q under it as FILETIME ticks in decimal. Windows uses the creation time and other
		/// platforms the last write time. For a missing file .NET reports 1601-01-01 UTC, so the
		/// result is "0".
		/// </summary>
		string Contracts.IStorage.Describe(string q)
		{
			string r=(string)typeof(Microsoft.Xna.Framework.Storage.StorageContainer)
			.GetField("storagePath",System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
			.GetValue(container);
			if(System.Environment.OSVersion.Platform==System.PlatformID.Win32NT)
			{
				System.DateTime s=System.IO.File.GetCreationTimeUtc(r+"/"+q);
				return s.ToFileTimeUtc().ToString();
			}
			return System.IO.File.GetLastWriteTimeUtc(r+"/"+q).ToFileTimeUtc().ToString();
		}

		public static System.Type ProbeType=null;

		/// <summary>
		/// Built once per instance from ServerUrl at construction, so PostReplay does not see a
		/// later change of server URL.
		/// </summary>
		private string replayUploadUrl=Protocols.GameContext.ServerUrl()+"/uploadReplay";

		private string avatarUploadUrl=Protocols.GameContext.ServerUrl()+"/uploadAvatar";

		/// <summary>
		/// Holds lazily created delegates for the constructor's storage calls and the privacy
		/// dialog. The handlers are empty, because the End* calls collect the results
		/// synchronously.
		/// </summary>
		[System.Serializable]
		private sealed class CallbackCache
		{
			public static readonly CloudStorage.CallbackCache Instance=new CloudStorage.CallbackCache();

			public static System.AsyncCallback OnDeviceSelected;

			public static System.AsyncCallback OnContainerOpened;

			public static System.Action OnPrivacyDenied;

			internal void OnSelectorDone(System.IAsyncResult q)
			{
			}

			internal void OnContainerReady(System.IAsyncResult q)
			{
			}

			internal void OnPrivacyNotice()
			{
			}
		}

		/// <summary>
		/// Captures the ticket and user id on the calling thread. Run waits 500 ms and then
		/// uploads.
		/// </summary>
		private sealed class AvatarUploadJob
		{
			public CloudStorage Owner;

			public string Ticket;

			public string UserId;

			internal void Run()
			{
				System.Threading.Thread.Sleep(500);
				Owner.UploadAvatar(Ticket,UserId);
			}
		}

		/// <summary>
		/// Removes the first PrefixLength characters. Split uses it to turn "Replays/a.rep", with
		/// prefix length 8, into "a.rep".
		/// </summary>
		private sealed class PathTrimmer
		{
			public int PrefixLength;

			internal string Trim(string q)
			{
				return q.Substring(PrefixLength);
			}
		}

		private sealed class ReplayUploadJob
		{
			public CloudStorage Owner;

			public string ReplayPath;

			public bool IncludeScores;

			public Profiles.LoadOptions Replay;

			/// <summary>
			/// Returns a Task but does all its work synchronously on the pool thread that
			/// WriteResults started. It waits 10 seconds before reading the replay file.
			/// </summary>
			internal System.Threading.Tasks.Task<bool> RunUpload()
			{
				System.Threading.Thread.Sleep(10000);
				byte[] q=Contracts.StorageExtensions.ReadFileBytes(Owner,ReplayPath);
				bool r=false;
				string s=Statistics.GameApp.Profiler.GetUserId(-1);
				string t=Statistics.GameApp.Profiler.GetAuthTicket(IncludeScores);
				// With no ticket it returns false without writing a ".notsubmitted" marker.
				if(string.IsNullOrEmpty(t))
				{
					return System.Threading.Tasks.Task.FromResult(false);
				}
				// The replay's JSON is encoded as UTF-16, then DES-encrypted and Base64-encoded,
				// and is sent as the "data" form field.
				string u=CloudStorage.Encrypt(System.Text.Encoding.Unicode.GetBytes(Replay.ToJson()));
				string v=null;
				Owner.UploadReplay(s,t,u,q,ref v);
				// Any non-null response body counts as success, even an empty one.
				r=v!=null;
				if(!r)
				{
					if(!Owner.Exists(ReplayPath+".notsubmitted").Result)
					{
						Owner.WriteText(ReplayPath+".notsubmitted","");
					}
				}
				else
				{
					if(Owner.Exists(ReplayPath+".notsubmitted").Result)
					{
						Owner.Delete(ReplayPath+".notsubmitted");
					}
					// A reply of "12 3 Option4 week" becomes QueueRequest(12, 3, Option4). Any
					// other shape is ignored, but the upload still counts as successful.
					string[] w=v.Split(' ');
					if(w.Length==4)
					{
						int x=0;
						int y=0;
						Contracts.Mode z;
						if(int.TryParse(w[0],out x)&&int.TryParse(w[1],out y)&&System.Enum.TryParse<Contracts.Mode>(w[2],out z)&&w[3]=="week")
						{
							Profiles.GameplayScreen.QueueRequest(x,y,z);
						}
					}
				}
				return System.Threading.Tasks.Task.FromResult(r);
			}
		}

		/// <summary>
		/// Routes by case-sensitive prefix. Only forward-slash forms such as "Replays/x" or
		/// "cache/x" reach replayContainer. The constructor points replayContainer at the same
		/// object as container.
		/// </summary>
		private Microsoft.Xna.Framework.Storage.StorageContainer GetContainer(string q)
		{
			if(q.StartsWith("Replays/",System.StringComparison.InvariantCulture)||q.StartsWith("cache/",System.StringComparison.InvariantCulture))
			{
				return replayContainer;
			}
			return container;
		}

		public void SetPriority(System.Threading.Thread q,System.Threading.ThreadPriority r)
		{
			q.Priority=r;
		}

		/// <summary>
		/// Returns the response body on a 2xx status and null otherwise. An empty ticket returns
		/// null before any request is made. The call blocks on .Result for up to the 5-minute
		/// timeout.
		/// </summary>
		private string PostReplay(string q,string r,string s,byte[] t)
		{
			System.Net.Http.HttpContent u=new System.Net.Http.ByteArrayContent(t);
			using(System.Net.Http.HttpClient v=new System.Net.Http.HttpClient())
			{
				v.Timeout=System.TimeSpan.FromMinutes(5.0);
				using(System.Net.Http.MultipartFormDataContent w=new System.Net.Http.MultipartFormDataContent())
				{
					if(string.IsNullOrEmpty(r))
					{
						return null;
					}
					w.Add(new System.Net.Http.StringContent(q),"\"userid\"");
					w.Add(new System.Net.Http.StringContent(r),"\"ticket\"");
					w.Add(new System.Net.Http.StringContent(s),"\"data\"");
					w.Add(u,"replay","replay");
					try
					{
						System.Net.Http.HttpResponseMessage y=v.PostAsync(replayUploadUrl,w).Result;
						Protocols.Log.Write("Upload replay result "+y.StatusCode.ToString(),Protocols.Log.LogLevel.Info);
						string z=y.Content.ReadAsStringAsync().Result;
						Protocols.Log.Write(z,Protocols.Log.LogLevel.Info);
						if(y.IsSuccessStatusCode)
						{
							return z;
						}
						Protocols.Log.Write("Could not upload replay\n"+y.ToString(),Protocols.Log.LogLevel.Error);
					}
					catch(System.Exception ab)
					{
						Protocols.Log.Write("Could not upload replay\n"+ab.ToString(),Protocols.Log.LogLevel.Error);
					}
					return null;
				}
			}
		}

		/// <summary>
		/// Runs q only when the anonymize setting is off. Otherwise it shows the privacy dialog,
		/// because it passes true. It does nothing at all when EnableReplays is set.
		/// </summary>
		public void RunWhenLeaderboardAllowed(System.Action q)
		{
			if(Protocols.GameContext.EnableReplays)
			{
				return;
			}
			bool r=false;
			CheckLeaderboardAllowed(true,ref r);
			if(r)
			{
				q();
			}
		}

		/// <summary>
		/// A positive handle from the first call leads to a buffer sized from the two out values
		/// times 4; for example, 64 and 64 give 16384 bytes. That buffer is posted as the "avatar"
		/// part. HTTP failures return false, while an exception outside the inner try returns true.
		/// </summary>
		private bool TryUploadAvatar(string q,string r)
		{
			try
			{
				int s=global::c.SteamFriends.G(global::D.DisplayInfo.B());
				if(s>0)
				{
					uint t;
					uint u;
					global::D.FrameCapture.A(s,out t,out u);
					byte[] v=new byte[(int)(t*u)*4];
					if(global::D.FrameCapture.A(s,v,v.Length))
					{
						System.Net.Http.HttpContent w=new System.Net.Http.ByteArrayContent(v);
						using(System.Net.Http.HttpClient x=new System.Net.Http.HttpClient())
						{
							using(System.Net.Http.MultipartFormDataContent y=new System.Net.Http.MultipartFormDataContent())
							{
								y.Add(new System.Net.Http.StringContent("0"),"jpeg");
								y.Add(new System.Net.Http.StringContent(q),"\"ticket\"");
								y.Add(new System.Net.Http.StringContent(r),"\"userid\"");
								y.Add(w,"avatar","avatar");
								try
								{
									System.Net.Http.HttpResponseMessage z=x.PostAsync(Protocols.GameContext.ServerUrl()+"/uploadAvatar",y).Result;
									Protocols.Log.Write("Avatar Upload replay result "+z.StatusCode.ToString(),Protocols.Log.LogLevel.Info);
									Protocols.Log.Write(z.Content.ReadAsStringAsync().Result,Protocols.Log.LogLevel.Info);
									if(z.IsSuccessStatusCode)
									{
										return true;
									}
									Protocols.Log.Write("Could not upload avatar\n"+z.ToString(),Protocols.Log.LogLevel.Error);
								}
								catch(System.Exception ac)
								{
									Protocols.Log.Write("Could not upload avatar\n"+ac.ToString(),Protocols.Log.LogLevel.Error);
								}
								return false;
							}
						}
					}
				}
				return false;
			}
			catch(System.Exception)
			{
				return true;
			}
		}

		/// <summary>
		/// Loads both font files fully into memory before the storage setup. EndShowSelector and
		/// EndOpenContainer block, so the object is complete and the container open once the
		/// constructor returns.
		/// </summary>
		public CloudStorage()
		{
			fontRenderer=new Interop2.FontRenderer();
			{
				System.IO.Stream q=null;
				q=Microsoft.Xna.Framework.TitleContainer.OpenStream("Content/fonts/NotoSansCJKjp-Bold.otf");
				byte[] r=new byte[q.Length];
				q.Read(r,0,r.Length);
				q.Dispose();
				fontRenderer.AddFace(r,"Noto");
				q=Microsoft.Xna.Framework.TitleContainer.OpenStream("Content/fonts/m6x11ed.ttf");
				r=new byte[q.Length];
				q.Read(r,0,r.Length);
				q.Dispose();
				fontRenderer.AddFace(r,"m6x11ed");
			}
			storageDevice=Microsoft.Xna.Framework.Storage.StorageDevice.EndShowSelector(Microsoft.Xna.Framework.Storage.StorageDevice.BeginShowSelector(CallbackCache.OnDeviceSelected ?? (CallbackCache.OnDeviceSelected=new System.AsyncCallback(CallbackCache.Instance.OnSelectorDone)),null));
			container=storageDevice.EndOpenContainer(storageDevice.BeginOpenContainer("GameState",CallbackCache.OnContainerOpened ?? (CallbackCache.OnContainerOpened=new System.AsyncCallback(CallbackCache.Instance.OnContainerReady)),null));
			replayContainer=container;
		}

		/// <summary>
		/// Key and IV for Encrypt. DES requires 8 bytes for each.
		/// </summary>
		private static byte[] desKey=new byte[]
		{1,2,3,4,5,6,7,8};

		private static byte[] desIv=new byte[]
		{8,7,6,5,4,3,2,1};

		public void SetEnabled(bool q)
		{
		}

		public void SyncContainers()
		{
		}

		/// <summary>
		/// Prints the operation, then the path; for example, Trace("a.txt","Write") prints
		/// "Write:a.txt".
		/// </summary>
		private static void Trace(string q,string r)
		{
			System.Console.WriteLine(r+":"+q);
		}

		/// <summary>
		/// Appends r as text to file q and creates the file if it is missing (FileMode.Append).
		/// Existing content is kept.
		/// </summary>
		public void Copy(string q,string r)
		{
			Microsoft.Xna.Framework.Storage.StorageContainer u=GetContainer(q);
			Trace(q,"Append");
			using(System.IO.Stream s=u.OpenFile(q,System.IO.FileMode.Append,System.IO.FileAccess.Write))
			{
				using(System.IO.StreamWriter t=new System.IO.StreamWriter(s))
				{
					t.Write(r);
				}
			}
			this.SyncContainers();
		}

		public void Delete(string q)
		{
			Microsoft.Xna.Framework.Storage.StorageContainer r=GetContainer(q);
			Trace(q,"Delete");
			r.DeleteFile(q);
			this.SyncContainers();
		}

		public void Flush()
		{
		}

		/// <summary>
		/// Reads the ticket and user id now, then runs the avatar upload in the background. Its
		/// result is discarded.
		/// </summary>
		public void Refresh()
		{
			if(Protocols.GameContext.EnableReplays)
			{
				return;
			}
			AvatarUploadJob r=new AvatarUploadJob();
			r.Owner=this;
			r.Ticket=Statistics.GameApp.Profiler.GetAuthTicket(false);
			r.UserId=Statistics.GameApp.Profiler.GetUserId(-1);
			System.Threading.Tasks.Task.Run(r.Run);
		}

		private void UploadAvatar(string q,string r)
		{
			this.TryUploadAvatar(q,r);
		}

		/// <summary>
		/// Checks synchronously and wraps the answer in an already-completed task.
		/// </summary>
		public System.Threading.Tasks.Task<bool> Exists(string q)
		{
			Microsoft.Xna.Framework.Storage.StorageContainer r=GetContainer(q);
			Trace(q,"Exists");
			return System.Threading.Tasks.Task.FromResult(r.FileExists(q));
		}

		/// <summary>
		/// The caller owns the returned stream and must dispose it.
		/// </summary>
		public System.Threading.Tasks.Task<System.IO.Stream> OpenStream(string q)
		{
			Trace(q,"Read");
			return System.Threading.Tasks.Task.FromResult(GetContainer(q).OpenFile(q,System.IO.FileMode.Open,System.IO.FileAccess.Read));
		}

		/// <summary>
		/// Normalizes backslashes and creates the parent folder only when a '/' appears after
		/// position 0. For example, "Replays\a.rep" becomes "Replays/a.rep" and creates "Replays".
		/// FileMode.Create truncates any existing file.
		/// </summary>
		public void WriteBytes(string q,byte[] r,int s,int t)
		{
			Trace(q,"Write");
			Microsoft.Xna.Framework.Storage.StorageContainer u=GetContainer(q);
			q=q.Replace('\\','/');
			int v=q.LastIndexOf('/');
			if(v>0)
			{
				u.CreateDirectory(q.Substring(0,v));
			}
			System.IO.Stream w=u.OpenFile(q,System.IO.FileMode.Create,System.IO.FileAccess.Write);
			w.Write(r,s,t);
			w.Flush();
			w.Close();
			this.SyncContainers();
		}

		/// <summary>
		/// Lists files with extension r in folder q, relative to that folder.
		/// Split("Replays","rep") pads q to "Replays/", sets the prefix to 8 and trims
		/// "Replays/a.rep" to "a.rep". A missing folder gives an empty array. An empty q throws
		/// from Last().
		/// </summary>
		public string[] Split(string q,string r)
		{
			PathTrimmer s=new PathTrimmer();
			Trace(q,"ls");
			char t=q.Last();
			if(t!='\\'&&t!='/')
			{
				q+="/";
			}
			Microsoft.Xna.Framework.Storage.StorageContainer u=GetContainer(q);
			s.PrefixLength=q.Count();
			if(u.DirectoryExists(q))
			{
				return u.GetFileNames(q+"*."+r).Select(s.Trim).ToArray();
			}
			return new string[0];
		}

		/// <summary>
		/// Shell execution opens the target with the system's default handler. Failures only reach
		/// the console.
		/// </summary>
		public void OpenUrl(string q)
		{
			try
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(q){UseShellExecute=true});
			}
			catch(System.Exception r)
			{
				System.Console.WriteLine(r.ToString());
			}
		}

		/// <summary>
		/// StreamReader defaults to UTF-8, which matches what WriteText writes.
		/// </summary>
		public System.Threading.Tasks.Task<string> ReadText(string q)
		{
			Trace(q,"ReadS");
			using(System.IO.Stream r=GetContainer(q).OpenFile(q,System.IO.FileMode.Open,System.IO.FileAccess.Read))
			{
				using(System.IO.StreamReader s=new System.IO.StreamReader(r))
				{
					return System.Threading.Tasks.Task.FromResult(s.ReadToEnd());
				}
			}
		}

		/// <summary>
		/// Ignores q and depends only on EnableReplays.
		/// </summary>
		public bool IsNetworkAvailable(string q)
		{
			if(Protocols.GameContext.EnableReplays)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Accepts visible ASCII, space and several Latin-1 ranges, plus 255. 'A' (65) and 'é'
		/// (233) pass. Control characters and any char above 255, such as CJK text, fail.
		/// </summary>
		private static bool IsPrintable(char q)
		{
			if(q>=33&&q<=126)
			{
				return true;
			}
			if(q>=33&&q<=126)
			{
				return true;
			}
			if(q>=161&&q<=172)
			{
				return true;
			}
			if(q==174)
			{
				return true;
			}
			if(q>=190&&q<=182)
			{
				return true;
			}
			if(q>=185&&q<=187)
			{
				return true;
			}
			if(q>=191&&q<=207)
			{
				return true;
			}
			if(q>=209&&q<=221)
			{
				return true;
			}
			if(q>=223&&q<=239)
			{
				return true;
			}
			if(q>=241&&q<=253)
			{
				return true;
			}
			if(q>=32&&q<=126)
			{
				return true;
			}
			if(q>=160&&q<=172)
			{
				return true;
			}
			return q==255;
		}

		private static class DelegateCache
		{
			public static System.Func<char,bool> IsPrintableFilter;
		}

		/// <summary>
		/// Returns null for null or empty text. Asian-script languages, or any char outside
		/// IsPrintable, force r to false and therefore pass mode 0 to the renderer. SetData needs
		/// s.X*s.Y*4 bytes to fill a Color texture. The caller owns the texture.
		/// </summary>
		public Microsoft.Xna.Framework.Graphics.Texture2D LoadTexture(string q,bool r)
		{
			if(string.IsNullOrEmpty(q))
			{
				return null;
			}
			if(Protocols.LanguageExtensions.IsAsianScript(Protocols.Strings.GetCurrentLanguage())||!q.All(DelegateCache.IsPrintableFilter ?? (DelegateCache.IsPrintableFilter=IsPrintable)))
			{
				r=false;
			}
			Discord.GridPoint2 s;
			byte[] t=fontRenderer.RenderString(q,out s,r?1:0);
			Microsoft.Xna.Framework.Graphics.Texture2D z=new Microsoft.Xna.Framework.Graphics.Texture2D(Protocols.GameContext.GetCurrent().GetGraphicsDevice(),s.X,s.Y,false,Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color);
			z.SetData(t);
			return z;
		}

		/// <summary>
		/// Writes UTF-8 bytes through WriteBytes, so it replaces any existing file and creates
		/// missing parent folders.
		/// </summary>
		public System.Threading.Tasks.Task WriteText(string q,string r)
		{
			Trace(q,"WriteS");
			byte[] s=System.Text.Encoding.UTF8.GetBytes(r);
			WriteBytes(q,s,0,s.Length);
			return System.Threading.Tasks.Task.FromResult(0);
		}

		/// <summary>
		/// Allowed unless AnonymizeLeaderboard is true, and a missing setting counts as allowed.
		/// The non-short-circuit &amp; shows the dialog only when access is denied and q is true.
		/// </summary>
		private void CheckLeaderboardAllowed(bool q,ref bool r)
		{
			r=!Protocols.GameContext.GetCurrent().GetSettings().GetBool("AnonymizeLeaderboard",false);
			if(!r&q)
			{
				Statistics.MenuFactory2.CreateInfoDialog(Protocols.Strings.GetText(Protocols.Strings.Instance.Error),Protocols.Strings.GetText(Protocols.Strings.Instance.ActivateHighscoresInPrivacyPolicy),CallbackCache.OnPrivacyDenied ?? (CallbackCache.OnPrivacyDenied=CallbackCache.Instance.OnPrivacyNotice),false);
			}
		}

		/// <summary>
		/// By default q is false, so the check shows no dialog.
		/// </summary>
		public bool IsLeaderboardAllowed(bool q=false)
		{
			if(Protocols.GameContext.EnableReplays)
			{
				return false;
			}
			bool r=false;
			CheckLeaderboardAllowed(q,ref r);
			return r;
		}

		/// <summary>
		/// Checks run in this order: EnableReplays, then the Option4 variant, then a volume above
		/// 8.0. Each failure returns a completed false task. When r is null, the replay header is
		/// read from the file itself. The returned task finishes only after the background upload.
		/// Read errors are logged and give false.
		/// </summary>
		public System.Threading.Tasks.Task<bool> WriteResults(string q,Profiles.LoadOptions r,bool s)
		{
			ReplayUploadJob t=new ReplayUploadJob();
			t.Owner=this;
			t.ReplayPath=q;
			t.IncludeScores=s;
			t.Replay=r;
			if(Protocols.GameContext.EnableReplays)
			{
				return System.Threading.Tasks.Task.FromResult(false);
			}
			if(t.Replay!=null&&t.Replay.Progress.GetVariant()==Contracts.Mode.Option4)
			{
				return System.Threading.Tasks.Task.FromResult(false);
			}
			if(Protocols.GameContext.GetCurrent().GetVolume()>8.0f)
			{
				Protocols.Log.Write("Replay resolution override is too large uploading replays is disabled!",Protocols.Log.LogLevel.Info);
				return System.Threading.Tasks.Task.FromResult(false);
			}
			Trace(t.ReplayPath,"Upload");
			Microsoft.Xna.Framework.Storage.StorageContainer u=GetContainer(t.ReplayPath);
			try
			{
				if(t.Replay==null)
				{
					using(System.IO.Stream v=u.OpenFile(t.ReplayPath,System.IO.FileMode.Open,System.IO.FileAccess.Read))
					{
						t.Replay=new Profiles.LoadOptions();
						t.Replay.ReadFields(new System.IO.BinaryReader(v));
						if(t.Replay.Progress.GetVariant()==Contracts.Mode.Option4)
						{
							return System.Threading.Tasks.Task.FromResult(false);
						}
					}
				}
				return System.Threading.Tasks.Task.Run(t.RunUpload);
			}
			catch(System.Exception x)
			{
				Protocols.Log.Write("Could not upload replay\n"+x.ToString(),Protocols.Log.LogLevel.Error);
				return System.Threading.Tasks.Task.FromResult(false);
			}
		}

		/// <summary>
		/// Returns the PostReplay result through u; null means the upload failed.
		/// </summary>
		private void UploadReplay(string q,string r,string s,byte[] t,ref string u)
		{
			u=this.PostReplay(q,r,s,t);
		}

		/// <summary>
		/// Uses the DES defaults, CBC with PKCS7 padding, so the output rounds up to the next 8
		/// bytes. For example, 20 bytes become 24, which is 32 Base64 characters.
		/// </summary>
		private static string Encrypt(byte[] q)
		{
			System.Security.Cryptography.ICryptoTransform s=System.Security.Cryptography.DES.Create().CreateEncryptor(desKey,desIv);
			byte[] r=q;
			return System.Convert.ToBase64String(s.TransformFinalBlock(r,0,r.Length));
		}

		/// <summary>
		/// Forwards only q and r; s and t are ignored.
		/// </summary>
		public void Batch(int q,bool r,string[] s,uint[] t)
		{
			Statistics.MenuFactory.ReportControllerLayout(q,r);
		}

		/// <summary>
		/// Maps the SDL controller type by index: Switch Pro to Disconnected, PS3, PS4 and PS5 to
		/// Wired, and any other type to Wireless.
		/// </summary>
		private void DetectControllerType(int q,string r,ref Profiles.GamePadController.Delta s)
		{
			SDL2.SDL.SDL_GameControllerType t=SDL2.SDL.SDL_GameControllerTypeForIndex(q);
			switch(t)
			{
			case SDL2.SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_NINTENDO_SWITCH_PRO:
				s=Profiles.GamePadController.Delta.Disconnected;
				return;
			case SDL2.SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS3:
			case SDL2.SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS4:
			case SDL2.SDL.SDL_GameControllerType.SDL_CONTROLLER_TYPE_PS5:
				s=Profiles.GamePadController.Delta.Wired;
				return;
			default:
				s=Profiles.GamePadController.Delta.Wireless;
				return;
			}
		}

		/// <summary>
		/// Overrides r only when SDL reports a name for index q; otherwise r comes back unchanged.
		/// </summary>
		public Profiles.GamePadController.Delta OverrideGamepadLayout(int q,Profiles.GamePadController.Delta r)
		{
			string s=SDL2.SDL.SDL_JoystickNameForIndex(q);
			if(s!=null)
			{
				this.DetectControllerType(q,s,ref r);
			}
			return r;
		}

		public void CreateDirectory(string q)
		{
			Trace(q,"Mkdir");
			GetContainer(q).CreateDirectory(q);
		}
	}
}
