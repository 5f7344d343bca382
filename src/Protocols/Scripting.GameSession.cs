using System;
using System.Collections;
using System.Collections.Generic;
using Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Presentation;

namespace Scripting
{
	/// <summary>
	/// One world: its systems (sessions) in the order they were added, run one after another on
	/// Update and Draw, and the entities they work on, held by the world's own EntityManager and
	/// indexed for queries by its own ColliderManager.
	/// </summary>
	public class GameSession : IDisposable
	{
		private readonly List<ISession> systems = new List<ISession>();

		private readonly HashSet<Type> pausedSystems = new HashSet<Type>();

		private readonly EntityManager entityManager = new EntityManager();

		private readonly ColliderManager colliders = new ColliderManager();

		private GameTime previousUpdateTime;

		private GameTime previousDrawTime;

		private GameTime currentTime;

		public GameSession()
		{
			// The entity manager takes the selector while it attaches, so both exist first.
			Add(entityManager);
			Add(colliders);
			// The game keeps its live worlds, the newest last: that one is the world being played.
			Protocols.GameContext.GetCurrent()?.GetEntities().Add(this);
		}

		public void Add(ISession system)
		{
			systems.Add(system);
			system.Attach(this);
		}

		/// <summary>
		/// Takes the system out without disposing it, so it can be added to another session.
		/// </summary>
		public void Remove(ISession system)
		{
			systems.Remove(system);
		}

		public void Add(Context entity, bool activate = true)
		{
			entityManager.Add(entity, activate);
		}

		public EntityManager GetEntityManager()
		{
			return entityManager;
		}

		public ISelector GetSelector()
		{
			return colliders;
		}

		/// <summary>
		/// The first system of type T, or null.
		/// </summary>
		public T GetSystem<T>() where T : class
		{
			foreach (ISession system in systems)
			{
				if (system is T found)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The first entity of type T, or null.
		/// </summary>
		public T FindEntity<T>() where T : class
		{
			return entityManager.GetFirst<T>();
		}

		/// <summary>
		/// The entity with this id, or null when there is none.
		/// </summary>
		public Context FindEntity(int id)
		{
			return entityManager.TryGetEntity(id);
		}

		public Context GetEntity(int id)
		{
			return entityManager.GetEntity(id);
		}

		/// <summary>
		/// Every system, then every entity, that is a T.
		/// </summary>
		public IEnumerable<T> EnumerateOfType<T>() where T : class
		{
			foreach (ISession system in systems.ToArray())
			{
				if (system is T found)
				{
					yield return found;
				}
			}
			foreach (T entity in entityManager.EnumerateOfType<T>())
			{
				yield return entity;
			}
		}

		/// <summary>
		/// Everything each system holds, system by system.
		/// </summary>
		public IEnumerable Enumerate()
		{
			foreach (ISession system in systems)
			{
				foreach (object item in system.Enumerate())
				{
					yield return item;
				}
			}
		}

		public void MarkForRemoval(int id, bool releaseNow)
		{
			entityManager.MarkForRemoval(id, releaseNow);
		}

		/// <summary>
		/// A paused system is skipped by Update and Draw until it is resumed.
		/// </summary>
		public void SetSystemPaused<T>(bool paused) where T : ISession
		{
			if (paused)
			{
				pausedSystems.Add(typeof(T));
			}
			else
			{
				pausedSystems.Remove(typeof(T));
			}
		}

		private bool IsPaused(ISession system)
		{
			return pausedSystems.Contains(system.GetType());
		}

		/// <summary>
		/// Runs every presentation pass once with this frame's time and the previous frame's.
		/// </summary>
		public void Update(GameTime gameTime, GameTime previousTime = null)
		{
			GameTime previous = previousTime ?? previousUpdateTime ?? gameTime;
			currentTime = gameTime;
			foreach (ISession system in systems.ToArray())
			{
				if (system is IPresentationPass pass && !IsPaused(system))
				{
					pass.Present(currentTime, previous);
				}
			}
			previousUpdateTime = currentTime;
		}

		/// <summary>
		/// A system that keeps its own clock (the network replicator, the replay player) sets the
		/// time the passes after it in this Update or Draw run on.
		/// </summary>
		public void SetTime(GameTime time)
		{
			currentTime = time;
		}

		/// <summary>
		/// Runs every render pass once into the target.
		/// </summary>
		public void Draw(RenderTarget2D target, Support.BlueprintRenderer renderer, GameTime gameTime)
		{
			GameTime previous = previousDrawTime ?? gameTime;
			currentTime = gameTime;
			foreach (ISession system in systems.ToArray())
			{
				if (system is IRenderLayerPass pass && !IsPaused(system))
				{
					pass.Render(target, renderer, currentTime, previous);
				}
			}
			previousDrawTime = currentTime;
		}

		/// <summary>
		/// Disposes the systems last added first.
		/// </summary>
		public void Dispose()
		{
			for (int i = systems.Count - 1; i >= 0; i--)
			{
				systems[i].Dispose();
			}
			systems.Clear();
			Protocols.GameContext.GetCurrent()?.GetEntities().Remove(this);
		}
	}
}
