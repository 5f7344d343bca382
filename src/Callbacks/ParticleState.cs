/*
 * Per-particle state used by ParticleEmitter; colour and alpha are stored in Sprite, which the
 * accessors read and write.
 */
using Microsoft.Xna.Framework;
using Contracts;


namespace Callbacks;

public struct ParticleState
{
	/// <summary>
	/// Base transform fixed at spawn; UpdateTransform combines it with position and rotation into
	/// Sprite.World.
	/// </summary>
	public Matrix World;

	public InstancedVertex Sprite;

	public ModelAsset Model;

	public float Age;

	public float Lifetime;

	public Vector3 Rotation;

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

	public float NormalizedAge()
	{
		return 1f - Age / Lifetime;
	}
}
