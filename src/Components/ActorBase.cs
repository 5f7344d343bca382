using Microsoft.Xna.Framework;
using Profiles;
using Scripting;
using Support;

namespace Contracts
{
	/// <summary>
	/// A weather over the level (sun, rain, snow, fog, quake, falling debris); GetLayer says which.
	/// It lasts its duration: Advance moves it on and passes Update its strength, which rises over
	/// the first tenth and falls over the last tenth, where it is ending. The lighting asks it for
	/// the light of each part of the day (StartFlash: day, Pulse: evening, Fade: morning, Hold:
	/// nightfall, Release: night) and reads GetIntensity and GetTint, which the strength blends in
	/// from clear light.
	/// </summary>
	public abstract class ActorBase : Context
	{
		private const float NightIntensity = 0.5f;

		protected float defaultDuration = 120f;

		protected float maxIntensity = 1f;

		protected bool isEnding;

		protected Loader sharedRandom = new Loader();

		private float duration;

		private float elapsed;

		private float strength;

		private float intensity = 1f;

		private Vector3 tint = Vector3.One;

		protected ActorBase() : base(Switch.On)
		{
			duration = defaultDuration;
		}

		public abstract Choice GetLayer();

		public float GetDuration()
		{
			return duration;
		}

		public void SetDuration(float seconds)
		{
			duration = seconds;
		}

		public bool IsOver()
		{
			return elapsed >= duration;
		}

		public void Advance(float seconds)
		{
			elapsed += seconds;
			float fraction = duration > 0f ? MathHelper.Clamp(elapsed / duration, 0f, 1f) : 1f;
			isEnding = fraction > 0.9f;
			Update(MathHelper.Clamp(System.Math.Min(fraction, 1f - fraction) * 10f, 0f, 1f));
		}

		public virtual void Update(float progress)
		{
			strength = progress;
		}

		public float GetIntensity()
		{
			return MathHelper.Lerp(1f, intensity, strength);
		}

		protected void SetIntensity(float value)
		{
			intensity = value;
		}

		public Vector3 GetTint()
		{
			return Vector3.Lerp(Vector3.One, tint, strength);
		}

		protected void SetTint(Vector3 value)
		{
			tint = value;
		}

		public virtual void StartFlash(BlueprintRenderer renderer, float progress)
		{
			SetIntensity(maxIntensity);
			SetTint(Vector3.One);
		}

		public virtual void Pulse(BlueprintRenderer renderer, float progress)
		{
			SetIntensity(MathHelper.Lerp(maxIntensity, NightIntensity, progress));
			SetTint(Vector3.One);
		}

		public virtual void Fade(BlueprintRenderer renderer, float progress)
		{
			SetIntensity(MathHelper.Lerp(NightIntensity, maxIntensity, progress));
			SetTint(Vector3.One);
		}

		public virtual void Hold(BlueprintRenderer renderer, float progress)
		{
			SetIntensity(NightIntensity * progress);
			SetTint(Vector3.One);
		}

		public virtual void Release(BlueprintRenderer renderer, float progress)
		{
			SetIntensity(NightIntensity);
			SetTint(Vector3.One);
		}
	}
}
