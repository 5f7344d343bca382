using System;
using System.Runtime.CompilerServices;
using Entities;
using Layout;
using Profiles;

namespace Components
{
	/// <summary>
	/// The first endless mode, kept for save codes that still name it: the endless run, reported
	/// as GameMode.Endless. A progress entity handed in is the one the run goes on from.
	/// </summary>
	public class Mode : EndlessRougeScene
	{
		public Mode(TrackMap map, SaveCode saveCode, PlayerProgress progress) : base(map, saveCode)
		{
			if (progress != null)
			{
				AddChild(progress);
			}
		}

		/// <summary>
		/// Runs the type's static set-up ahead of its first use in the run, then tells the caller
		/// when one is waiting.
		/// </summary>
		public void Preload(Type type, Action loaded)
		{
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			loaded?.Invoke();
		}

		public override GameEngine.GameMode GetGameMode()
		{
			return GameEngine.GameMode.Endless;
		}
	}
}
