/*
 * Per-particle state whose colour and alpha are stored in Sprite, which the accessors read and
 * write.
 */
using Microsoft.Xna.Framework;
using Contracts;


namespace Callbacks;

internal struct ParticleData
{
	public InstancedVertex Sprite;

	public ModelAsset Model;

    public float Age;

    public float Lifetime;

    public bool IsAlive;

    internal Vector3 Position;

	internal Vector3 Velocity;

	public Vector4 Color()
	{
		return Sprite.Tint;
	}

	public void SetColor(Vector4 color)
	{
		Sprite.Tint = color;
	}

	public float Alpha()
	{
		return Sprite.Alpha;
	}

	public void SetAlpha(float alpha)
	{
		Sprite.Alpha = alpha;
	}

	/// <summary>
	/// 1 at birth falling to 0 at end of life: Age 0.25 of Lifetime 1 gives 0.75.
	/// </summary>
	public float NormalizedAge()
    {
		return 1f - Age / Lifetime;
	}
}
