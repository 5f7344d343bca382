using Callbacks;
using Gameplay;
using Layout;
using Profiles;
using Scripting;
using Statistics;

namespace Entities
{
	/// <summary>
	/// Carries a slider and a flag through two senders. On Resize it applies the flag to the
	/// slider (a page step), then destroys itself.
	/// </summary>
	public sealed class ToggleBinding : Context, IScalable, IUpdatable
	{
		public override void Serialize(ref LqBuffer r)
		{
			r.PushAll(flagSender, sliderSender, Slot);
		}

		public ToggleBinding(Post slider, bool flag)
			: base(Switch.On)
		{
			this.slider = slider;
			this.flag = flag;
		}

		public int Scale()
		{
			return 0;
		}

		public void Resize(UpdateContext a)
		{
			if (IsMaster && slider != null)
			{
				// Runs only when IsMaster is set and a slider is present.
				slider.SetMatrixValid(flag);
			}
			Destroy(false);
		}

		public override void Initialize()
		{
			base.Initialize();
			// The senders are created after base.Initialize. RegisterBindings then passes them as
			// flag first, then slider.
			sliderSender =
				NetSerializers.CreateSender(Priority.Medium, q => ((ToggleBinding)q).slider, delegate (Context q, Post r)
				{
					((ToggleBinding)q).slider = r;
				}, FindById);

			flagSender =
				LqFactory.Create(Priority.Medium, q => ((ToggleBinding)q).flag, delegate (Context q, bool r)
				{
					((ToggleBinding)q).flag = r;
				});
		}

		private Post slider;
		private bool flag;
		private Sender
			flagSender, sliderSender;
	}
}
