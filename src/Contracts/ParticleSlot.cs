/*
 * Pools reusable link records. Each slot holds an offset, a weight and the two entities it joins.
 * The pool hands slots out in array order, doubles its storage when full, and Release clears all
 * slots so they are handed out again from the start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Layout;

namespace Contracts
{
	public class ParticleSlot
	{
		public Vector2	Offset;
		public float	Weight;
		public Vector3 Position() { return new Vector3(Offset, 0); }

		public IEntity		Primary;
		public IEntity		Secondary;

		public ParticleSlot()
		{
		}

		public IEntity OtherLink(IEntity entity)
		{
			// Returns Secondary for Primary and Primary for any other entity, including one that
			// is in neither field.
			if(Primary == entity)
				return Secondary;
			else
				return Primary;
		}

		public void Clear()
		{
			Primary = null;
			Secondary = null;
		}
	}

	public class ParticlePool
	{
		private int capacity;
		private ParticleSlot[] slots;
		private int used = 0;

		public ParticlePool(int size = 100)
		{
			capacity = size;

			slots = new ParticleSlot[capacity];
			for(int i = 0; i < capacity; i++)
				slots[i] = new ParticleSlot();
		}

		private void Grow()
		{
			int old = capacity;
			ParticleSlot[] store = slots;

			// Doubling keeps the existing slot objects, so references already handed out stay
			// valid. A pool of 100 grows to 200.
			capacity *= 2;
			slots = new ParticleSlot[capacity];

			for (int i = 0; i < old; i++)
				slots[i] = store[i];
			for (int i = old; i < capacity; i++)
				slots[i] = new ParticleSlot();
		}

		public ParticleSlot Acquire()
		{
			if (used >= capacity)
				Grow();

			ParticleSlot rod = slots[used];
			used++;

			return rod;
		}

		public void Release()
		{
			// Slots are not freed one by one; this rewinds the whole pool and clears every link,
			// including slots that were never acquired.
			used = 0;

			for(int i = 0; i < capacity; i++)
				slots[i].Clear();
		}
	}
}
