using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Support;

namespace Contracts
{
	/// <summary>
	/// An animated model from a mesh group of models.xnb: one list of meshes (frames) per animation
	/// type, and the playback state of one entity showing it. Frames last AnimationData's duration
	/// units times the speed in seconds. A model without the current animation shows its Idle
	/// frames; an item held by a character shows the carried frames the animation cache builds.
	/// </summary>
	public class ModelAsset
	{
		private readonly Dictionary<AnimationData.Type, List<MeshNode>> meshes;

		private readonly Dictionary<AnimationData.Type, List<MeshNode>> carriedFrames = new Dictionary<AnimationData.Type, List<MeshNode>>(DelegateEqualityComparer<AnimationData.Type>.Default());

		/// <summary>
		/// The group name, unique in models.xnb (for example "Axe_1").
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// The group's palette colour, or null when it has none.
		/// </summary>
		public readonly Color? TintOverride;

		private AnimationData.Type animationType = AnimationData.Type.Idle;

		private int frame;

		private float time;

		private float speed = 0.1f;

		private bool looping = true;

		private bool playing = true;

		private bool finished;

		/// <summary>
		/// category is the group's second name in models.xnb; nothing reads it.
		/// </summary>
		public ModelAsset(Dictionary<AnimationData.Type, List<MeshNode>> meshes, Color? tint, string name, string category)
		{
			this.meshes = meshes;
			TintOverride = tint;
			Name = name;
		}

		/// <summary>
		/// Shares the source's meshes, with playback of its own starting at Idle.
		/// </summary>
		public ModelAsset(ModelAsset source) : this(source.meshes, source.TintOverride, source.Name, null)
		{
		}

		public AnimationData.Type GetAnimationType()
		{
			return animationType;
		}

		public int GetFrame()
		{
			return frame;
		}

		public float GetSpeed()
		{
			return speed;
		}

		public int GetAnimationCount()
		{
			return meshes.Count;
		}

		public IEnumerable<List<MeshNode>> GetMeshLists()
		{
			return meshes.Values;
		}

		/// <summary>
		/// The frames shown for type: the model's own, else the carried ones, else the Idle frames.
		/// </summary>
		public List<MeshNode> GetFrames(AnimationData.Type type)
		{
			List<MeshNode> list;
			if (meshes.TryGetValue(type, out list) || carriedFrames.TryGetValue(type, out list) || meshes.TryGetValue(AnimationData.Type.Idle, out list))
			{
				return list;
			}
			foreach (List<MeshNode> any in meshes.Values)
			{
				return any;
			}
			return new List<MeshNode>();
		}

		public List<MeshNode> GetFrames()
		{
			return GetFrames(animationType);
		}

		/// <summary>
		/// The mesh of the frame shown now, or null for a model without meshes.
		/// </summary>
		public MeshNode GetMesh()
		{
			List<MeshNode> frames = GetFrames();
			if (frames.Count == 0)
			{
				return null;
			}
			return frames[System.Math.Min(frame, frames.Count - 1)];
		}

		/// <summary>
		/// The first Idle frame, the pose the carried frames are built from.
		/// </summary>
		public MeshNode GetBaseMesh()
		{
			List<MeshNode> frames = GetFrames(AnimationData.Type.Idle);
			return frames.Count == 0 ? null : frames[0];
		}

		/// <summary>
		/// The upright (Z) extent of the resting pose, used to stack models.
		/// </summary>
		public float GetHeight()
		{
			return GetBaseMesh().GetDepth();
		}

		public float GetWidth()
		{
			return GetBaseMesh().GetWidth();
		}

		/// <summary>
		/// Switches to type from its first frame. The animation already playing goes on where it is,
		/// unless it is a finished one-shot, which starts again.
		/// </summary>
		public void Play(AnimationData.Type type)
		{
			if (type == animationType && !finished)
			{
				return;
			}
			animationType = type;
			frame = 0;
			time = 0f;
			finished = false;
		}

		public void SetLooping(bool loop)
		{
			looping = loop;
		}

		public void SetPlaying(bool value)
		{
			playing = value;
		}

		/// <summary>
		/// Seconds per duration unit of AnimationData.FrameDurations.
		/// </summary>
		public void SetSpeed(float value)
		{
			speed = value;
		}

		public void SetFrame(int index)
		{
			frame = MathHelper.Clamp(index, 0, System.Math.Max(0, GetFrames().Count - 1));
			time = 0f;
		}

		/// <summary>
		/// Shows the point fraction (0 to 1) of the way through the animation; backward counts from
		/// its end.
		/// </summary>
		public void SetProgress(float fraction, bool forward)
		{
			if (!forward)
			{
				fraction = 1f - fraction;
			}
			int count = GetFrames().Count;
			float total = 0f;
			for (int i = 0; i < count; i++)
			{
				total += FrameUnits(i);
			}
			float position = MathHelper.Clamp(fraction, 0f, 1f) * total;
			frame = 0;
			while (frame < count - 1 && position >= FrameUnits(frame))
			{
				position -= FrameUnits(frame);
				frame++;
			}
			time = position * speed;
			finished = fraction >= 1f && !looping;
		}

		/// <summary>
		/// Keeps the animation in step with a countdown: its elapsed part when forward, else its
		/// remaining part.
		/// </summary>
		public void SyncTo(Countdown timer, bool forward)
		{
			SetProgress(timer.GetFraction(true), forward);
		}

		/// <summary>
		/// Frames still to come in a one-shot animation; 0 once it has ended or while looping.
		/// </summary>
		public int QueueCount()
		{
			if (looping || finished)
			{
				return 0;
			}
			return GetFrames().Count - 1 - frame;
		}

		public void Update(GameTime gameTime)
		{
			if (!playing || finished)
			{
				return;
			}
			int count = GetFrames().Count;
			if (count <= 1)
			{
				return;
			}
			time += (float)gameTime.ElapsedGameTime.TotalSeconds;
			while (time >= FrameUnits(frame) * speed && speed > 0f)
			{
				time -= FrameUnits(frame) * speed;
				if (frame + 1 < count)
				{
					frame++;
				}
				else if (looping)
				{
					frame = 0;
				}
				else
				{
					finished = true;
					time = 0f;
					return;
				}
			}
		}

		/// <summary>
		/// Takes over other's animation, frame and playback settings.
		/// </summary>
		public void Match(ModelAsset other)
		{
			animationType = other.animationType;
			frame = other.frame;
			time = other.time;
			speed = other.speed;
			looping = other.looping;
			playing = other.playing;
			finished = other.finished;
		}

		/// <summary>
		/// For an item held by the character characterId: fetches the carried frames the
		/// animation cache has for type and this item, then tells whether this model already shows
		/// holder's animation and frame.
		/// </summary>
		public bool IsSynced(int characterId, AnimationData.Type type, ModelAsset holder)
		{
			if (!carriedFrames.ContainsKey(type))
			{
				List<MeshNode> frames = GameContext.GetCurrent().GetScreenManager().GetAnimationCache().GetFrames(characterId, type, this);
				if (frames != null)
				{
					carriedFrames[type] = frames;
				}
			}
			return animationType == holder.animationType && frame == holder.frame;
		}

		public void Draw(Matrix transform, BlueprintRenderer renderer, Permissions permissions)
		{
			MeshNode mesh = GetMesh();
			if (mesh != null)
			{
				mesh.Draw(transform, renderer, permissions);
			}
		}

		public void DrawTinted(Matrix transform, Vector4 color, BlueprintRenderer renderer, Permissions permissions)
		{
			MeshNode mesh = GetMesh();
			if (mesh != null)
			{
				mesh.DrawTinted(transform, color, renderer, permissions);
			}
		}

		/// <summary>
		/// Queues the shown mesh as one instance (a particle drawn as this model).
		/// </summary>
		public void DrawInstance(BlueprintRenderer renderer, InstancedVertex instance)
		{
			MeshNode mesh = GetMesh();
			if (mesh != null)
			{
				renderer.QueueObjectInstance(mesh, instance);
			}
		}

		/// <summary>
		/// The length of a frame in duration units; 1 for animations without listed durations.
		/// </summary>
		private float FrameUnits(int index)
		{
			float[] durations;
			if (AnimationData.FrameDurations.TryGetValue(animationType, out durations) && index < durations.Length)
			{
				return durations[index];
			}
			return 1f;
		}
	}
}
