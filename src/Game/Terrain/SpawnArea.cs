/*
 * Spawn area whose CanSpawnAt refuses track pieces already in usedPositions. Unless
 * allowDuplicates is set, it also refuses disabled pieces. It then requires entity s to accept
 * this area and to be hidden.
 */
using App.Contracts;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Game.Terrain
{
	public class SpawnArea : Components.SceneObject
	{
		public override void Serialize(ref Callbacks.LqBuffer q) {
			q.PushAll(this.updateQueue, this.xNotifier, this.yNotifier, this.zNotifier, this.worldNotifier, this.parentNotifier, Slot);
		}

		public SpawnArea()
			: base(false, Callbacks.Priority.Medium, Scripting.Switch.On) {
		}

		public bool CanSpawnAt(TrackPiece q, Components.SceneObject r, Entities.WorldObject s) {
			if (q != null) {
				if (this.usedPositions.Contains(q)) {
					return false;
				}
				if (!this.allowDuplicates && q.IsDisabled) {
					return false;
				}
			}
			// When q is null the track checks are skipped and only s decides.
			return s.CanEnter(this) && s.Hidden;
		}

		public bool allowDuplicates;

		/// <summary>
		/// Being a set, each piece is stored at most once and membership follows TrackPiece
		/// equality.
		/// </summary>
		public HashSet<TrackPiece> usedPositions = new HashSet<TrackPiece>();
	}
}
