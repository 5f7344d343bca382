/*
 * A session system with no entities of its own: each presentation pass hands updating and drawing
 * to the lobby of the current game context, so only the lobby runs while this system is attached.
 */
using System;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Presentation;
using Protocols;
using Scripting;
using Support;
using GameSession = Scripting.GameSession;

namespace Entities {
	public class EmptyGameSystem : ISession, IDisposable, IPresentationPass, IRenderLayerPass {
		public EmptyGameSystem() {
		}
		public void Attach(GameSession gameContrller) {
		}
		public void Dispose() {
		}
		/// <summary>
		/// Yields nothing, so no entities come from this system; the method is virtual, so a
		/// subclass can supply some.
		/// </summary>
		public virtual IEnumerable Enumerate() {
			return Enumerable.Empty<object>();
		}
		public void Render(RenderTarget2D target, BlueprintRenderer graphics, GameTime gameTime, GameTime updateTime) {
			// Draws with updateTime; the render target and gameTime are not used.
			GameContext.GetCurrent().GetLobby().Draw(graphics, updateTime);
		}

		public void Present(GameTime gameTimeArg, GameTime updateTimeArg) {
			GameContext.GetCurrent().GetLobby().Update(gameTimeArg, true);
		}
	}
}
