using System.Threading.Tasks;
using Entities;
using Scripting;
using Screens;

namespace Game.Terrain
{
	/// <summary>
	/// The in-world scene after a round or a replay. It waits for the round's save task, if there
	/// is one; once that has finished, the back button leads to the main menu.
	/// </summary>
	public class SaveTaskScene : GameModeBase
	{
		private readonly Task<string> saveTask;

		public SaveTaskScene() : this(null)
		{
		}

		public SaveTaskScene(Task<string> saveTask) : base(Switch.Off)
		{
			this.saveTask = saveTask;
		}

		public override void BuildItems()
		{
			SetModName("SaveTask");
			SetStartHandler((context, worker) =>
			{
				if (saveTask == null || saveTask.IsCompleted)
				{
					NavigateTo(context, new MainMenuScreen());
				}
			}, false);
			SetNetworked(false);
		}
	}
}
