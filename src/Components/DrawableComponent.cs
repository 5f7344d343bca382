/*
 * Defines an abstract render pass whose subclasses supply Render, while attaching to a session,
 * disposing and enumerating default to doing nothing or yielding no objects.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Scripting;
using Presentation;
using Support;

namespace Components
{
	public abstract class DrawableComponent : IRenderLayerPass, ISession, IDisposable
	{
		public abstract void Render(RenderTarget2D target, BlueprintRenderer renderer, GameTime time, GameTime realTime);
		public virtual void Dispose()
		{
		}
		public virtual void Attach(GameSession session)
		{
		}
		public virtual IEnumerable Enumerate()
		{
			return Enumerable.Empty<object>();
		}
	}
}
