using Callbacks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Support;

namespace Statistics
{
	/// <summary>
	/// An overlay screen on the IRenderer stack. The stack initializes it when it is added and
	/// unloads it when it is removed; every frame it is updated (and its fade advanced), the
	/// topmost screen that is not leaving also gets LateUpdate for its input, and it is drawn.
	/// A screen fades in over TransitionOnTime and, after ExitScreen, out over TransitionOffTime,
	/// then the stack removes it. A screen that is not a popup covers the screens beneath it,
	/// which fade out until it is gone.
	/// </summary>
	public abstract class IScreen
	{
		public enum ActionState
		{
			/// <summary>Fading in.</summary>
			Running,
			/// <summary>Fully shown.</summary>
			Active,
			/// <summary>Fading out, because it leaves or is covered.</summary>
			Finished,
			/// <summary>Faded out: covered, or gone from the stack.</summary>
			Closed
		}

		/// <summary>
		/// The stack the screen is on, set when it is added.
		/// </summary>
		public IRenderer ScreenManager;

		/// <summary>
		/// The menu input the screen reads its buttons from, set when it is added.
		/// </summary>
		public ControllerManager Input;

		/// <summary>
		/// Seconds to fade in and to fade out.
		/// </summary>
		public float TransitionOnTime;

		public float TransitionOffTime;

		/// <summary>
		/// A popup leaves the screens beneath it shown.
		/// </summary>
		public bool IsPopup;

		/// <summary>
		/// Where a world-space menu of the screen is drawn, relative to its usual place.
		/// </summary>
		public Vector3 MenuOffset = Vector3.Zero;

		private ActionState state = ActionState.Running;

		/// <summary>
		/// 1 while hidden, 0 while fully shown.
		/// </summary>
		private float transitionPosition = 1f;

		private bool isExiting;

		private bool isActive;

		internal bool isCovered;

		internal bool isBlocking;

		internal bool acceptsInput = true;

		internal bool drawOnTop;

		/// <summary>
		/// A blocking popup still shows the screens beneath it but covers them as a full screen
		/// does.
		/// </summary>
		public void SetBlocking(bool value)
		{
			isBlocking = value;
		}

		/// <summary>
		/// A screen that takes no input leaves it to the screen beneath.
		/// </summary>
		public void SetAcceptsInput(bool value)
		{
			acceptsInput = value;
		}

		/// <summary>
		/// A screen drawn on top (a notification) stays above the screens added after it.
		/// </summary>
		public void SetDrawOnTop(bool value)
		{
			drawOnTop = value;
		}

		public ActionState GetState()
		{
			return state;
		}

		/// <summary>
		/// How much of the screen shows: 0 hidden, 1 fully shown.
		/// </summary>
		public float FadeAlpha => 1f - transitionPosition;

		public bool IsExiting()
		{
			return isExiting;
		}

		/// <summary>
		/// True when the screen got the input in the last update.
		/// </summary>
		public bool IsActive()
		{
			return isActive && !isExiting;
		}

		/// <summary>
		/// Fades the screen out, after which the stack removes it; a screen without a fade-out
		/// time goes at once.
		/// </summary>
		public void ExitScreen()
		{
			if (TransitionOffTime <= 0f)
			{
				ScreenManager?.RemoveScreen(this);
				return;
			}
			isExiting = true;
		}

		/// <summary>
		/// Called when the screen is added to the stack.
		/// </summary>
		public virtual void Initialize()
		{
			state = ActionState.Running;
			transitionPosition = 1f;
			isExiting = false;
			isActive = false;
		}

		/// <summary>
		/// Called when the screen leaves the stack.
		/// </summary>
		public virtual void Unload()
		{
			state = ActionState.Closed;
			isActive = false;
		}

		/// <summary>
		/// Advances the fade: in while shown, out while leaving or covered; a leaving screen
		/// that has faded out is removed.
		/// </summary>
		public virtual void Update(GameTime gameTime)
		{
			isActive = false;
			if (isExiting)
			{
				state = ActionState.Finished;
				if (!UpdateTransition(gameTime, TransitionOffTime, 1))
				{
					ScreenManager?.RemoveScreen(this);
				}
			}
			else if (isCovered)
			{
				state = UpdateTransition(gameTime, TransitionOffTime, 1) ? ActionState.Finished : ActionState.Closed;
			}
			else
			{
				state = UpdateTransition(gameTime, TransitionOnTime, -1) ? ActionState.Running : ActionState.Active;
			}
		}

		/// <summary>
		/// Called after Update for the topmost screen that is not leaving: the one the player
		/// steers.
		/// </summary>
		public virtual void LateUpdate(GameTime gameTime)
		{
			isActive = true;
		}

		public abstract void Draw(RenderTarget2D target, BlueprintRenderer renderer, GameTime gameTime);

		/// <summary>
		/// Draws what the screen shows over its world (menus, labels); nothing by default.
		/// </summary>
		public virtual void DrawUi(GameTime gameTime)
		{
		}

		/// <summary>
		/// The screen and what it holds; a screen without a world holds only itself.
		/// </summary>
		public virtual System.Collections.IEnumerable EnumerateEntities()
		{
			yield return this;
		}

		/// <summary>
		/// Moves the transition position one frame towards its end; false once it is there.
		/// </summary>
		private bool UpdateTransition(GameTime gameTime, float time, int direction)
		{
			float delta = 1f;
			if (time > 0f && gameTime != null)
			{
				delta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / (time * 1000f));
			}
			transitionPosition += delta * direction;
			if ((direction < 0 && transitionPosition <= 0f) || (direction > 0 && transitionPosition >= 1f))
			{
				transitionPosition = MathHelper.Clamp(transitionPosition, 0f, 1f);
				return false;
			}
			return true;
		}
	}
}
