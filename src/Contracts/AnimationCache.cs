/*
 * Caches per-frame meshes for animations, keyed by an integer id, an AnimationData.Type and a
 * model name. Filter splits mixed arguments into names, ids and types and returns a CacheBuilder,
 * whose setter chain ends in SetOffsetsZ storing one CacheEntry per combination. GetFrames later
 * finds an entry and has it build, once per model name, one cloned MeshNode per frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Scripting;
using Effects;

namespace Contracts
{
	public class AnimationCache
	{
		public struct CacheKey : IComparer<CacheKey>
		{
			private int id;

			private AnimationData.Type type;

			private string name;

			public CacheKey(int q, AnimationData.Type r, string s)
			{
				id = q;
				type = r;
				name = s;
			}

			public static bool AreEqual(CacheKey q, CacheKey r)
			{
				if (q.id == r.id && q.type == r.type)
				{
					return q.name == r.name;
				}
				return false;
			}

			public override bool Equals(object q)
			{
				if (q is CacheKey)
				{
					return AreEqual(this, (CacheKey)q);
				}
				return false;
			}

			internal static int Combine(int q, int r)
			{
				// Shift and add bind tighter than ^, so this is q * 33 XOR r; for q = 1, r = 2 it
				// gives 33 ^ 2 = 35.
				return (q << 5) + q ^ r;
			}

			public int Compare(CacheKey q, CacheKey r)
			{
				// Orders by id, then type, then name; a null name on the first key throws
				// NullReferenceException.
				int num = q.id.CompareTo(r.id);
				if (num == 0)
				{
					num = q.type.CompareTo(r.type);
				}
				if (num == 0)
				{
					num = q.name.CompareTo(r.name);
				}
				return num;
			}

			public override int GetHashCode()
			{
				return Combine(id.GetHashCode(), Combine(id.GetHashCode(), type.GetHashCode()));
			}
		}

		public class CacheEntry
		{
			private string name;

			private AnimationData.Type animationType;

			private Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> transforms;

			private Dictionary<string, List<MeshNode>> cache = new Dictionary<string, List<MeshNode>>(DelegateEqualityComparer<string>.Default());

			public CacheEntry(Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> q, string r, AnimationData.Type s)
			{
				transforms = q;
				animationType = s;
				name = r;
				ExpandToFrameCount();
			}

			private void ExpandToFrameCount()
			{
				int frameCount = AnimationData.FrameCounts[animationType];
				float[] dx = transforms.Second;
				float[] dy = transforms.Third;
				float[] dz = transforms.Fourth;
				CountdownSnapshot<float, float, float>[] rotations = transforms.First;
				// Each array holding a single value is repeated to the type's frame count, so for
				// Walk (8 frames) dx = {0.5} becomes eight 0.5 values; one-frame types and longer
				// arrays are left as given.
				if (frameCount > 1)
				{
					if (dx.Count() == 1)
					{
						dx = Enumerable.Repeat(dx[0], frameCount).ToArray();
					}
					if (dy.Count() == 1)
					{
						dy = Enumerable.Repeat(dy[0], frameCount).ToArray();
					}
					if (dz.Count() == 1)
					{
						dz = Enumerable.Repeat(dz[0], frameCount).ToArray();
					}
					if (rotations.Count() == 1)
					{
						rotations = Enumerable.Repeat(rotations[0], frameCount).ToArray();
					}
				}
				transforms = PairFactory.Create(rotations, dx, dy, dz);
			}

			public List<MeshNode> Build(ModelAsset q)
			{
				// A built list is returned as the same instance on later calls for this model
				// name.
				if (cache.ContainsKey(q.Name))
				{
					return cache[q.Name];
				}
				int frameCount = AnimationData.FrameCounts[animationType];
				List<MeshNode> frames = new List<MeshNode>(frameCount);
				MeshNode baseNode = q.GetBaseMesh();
				for (int i = 0; i < frameCount; i++)
				{
					Matrix transform = baseNode.BaseTransform;
					// Yaw comes from the rotation's Second value, pitch from First and roll from
					// Third, each negated; the rotation follows the base transform and the
					// translation follows the rotation.
					transform *= Matrix.CreateFromYawPitchRoll(0f - transforms.First[i].Second, 0f - transforms.First[i].First, 0f - transforms.First[i].Third);
					transform *= Matrix.CreateTranslation(new Vector3(transforms.Second[i], transforms.Third[i], transforms.Fourth[i]));
					MeshNode frame = baseNode.CloneWithTransform(baseNode.AlphaOffset, transform);
					frame.SetRenderOrder(baseNode.GetRenderOrder());
					frame.SetParent(baseNode.GetParent());
					frames.Add(frame);
				}
				cache[q.Name] = frames;
				return frames;
			}

			public Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> GetTransforms()
			{
				return transforms;
			}
		}

		public struct CacheBuilder
		{
			private IEnumerable<string> names;

			private IEnumerable<int> ids;

			private IEnumerable<AnimationData.Type> types;

			private Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> transforms;

			private AnimationCache owner;

			public CacheBuilder(IEnumerable<string> q, IEnumerable<int> r, IEnumerable<AnimationData.Type> s, AnimationCache t)
			{
				types = s;
				ids = r;
				names = q;
				owner = t;
				// All four slots start null; each setter must run before SetOffsetsZ, since
				// ExpandToFrameCount reads every array.
				transforms = new Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]>(null, null, null, null);
			}

			public CacheBuilder WithRotation(float q, float r, float s)
			{
				return this.SetRotations(PairFactory.Create(q, r, s));
			}

			public CacheBuilder SetRotations(params CountdownSnapshot<float, float, float>[] rotation)
			{
				transforms.First = rotation;
				// The builder is a struct, so each setter returns a copy carrying the change and
				// calls are chained on that value.
				return this;
			}

			public CacheBuilder SetOffsetsX(params float[] dx)
			{
				transforms.Second = dx;
				return this;
			}

			public CacheBuilder SetOffsetsY(params float[] dy)
			{
				transforms.Third = dy;
				return this;
			}

			public void SetOffsetsZ(params float[] dz)
			{
				transforms.Fourth = dz;
				// Ends the chain: nothing is stored until this call.
				Register();
			}

			private void Register()
			{
				Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> q = transforms;
				// One CacheEntry is built per type and name pair and shared by every id, so those
				// ids see the same built frames; an empty id list stores nothing.
				foreach (AnimationData.Type type in types)
				{
					foreach (string name in names)
					{
						CacheEntry entry = new CacheEntry(q, name, type);
						foreach (int id in ids)
						{
							CacheKey key = new CacheKey(id, type, name);
							owner.Store(key, entry);
						}
					}
				}
			}
		}

		private Dictionary<CacheKey, CacheEntry> entries = new Dictionary<CacheKey, CacheEntry>(DelegateEqualityComparer<CacheKey>.Default());

		public void Store(CacheKey q, CacheEntry r)
		{
			entries[q] = r;
		}

		public List<MeshNode> GetFrames(int q, AnimationData.Type r, ModelAsset s)
		{
			CacheKey key = new CacheKey(q, r, s.Name);
			CacheEntry entry = null;
			if (entries.TryGetValue(key, out entry))
			{
				return entry.Build(s);
			}
			// null when nothing was registered for this id, type and model name.
			return null;
		}

		public bool TryGetEntry(int q, AnimationData.Type r, string s, out Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]> t)
		{
			CacheKey key = new CacheKey(q, r, s);
			if (entries.ContainsKey(key))
			{
				t = entries[key].GetTransforms();
				return true;
			}
			t = default(Quad<CountdownSnapshot<float, float, float>[], float[], float[], float[]>);
			return false;
		}

		public CacheBuilder Filter(params object[] others)
		{
			// Arguments are split by runtime type and any other type is ignored; the lazy queries
			// run only when Register enumerates them.
			IEnumerable<string> names = others.Where((object q) => q is string).Cast<string>();
			IEnumerable<int> ids = others.Where((object q) => q is int).Cast<int>();
			IEnumerable<AnimationData.Type> types = others.Where((object q) => q is AnimationData.Type).Cast<AnimationData.Type>();
			return new CacheBuilder(names, ids, types, this);
		}
	}
}
