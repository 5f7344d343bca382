/*
 * Builds a 3×3 grid for a consist: a wagon chosen by WagonKind, a character with its wrapper, and
 * a row of track pieces. The middle track slot depends on whether a wagon exists and on
 * includeHub. The constructor only stores the two kinds, and BuildConsist returns a new grid on
 * each call.
 */
using Contracts;
using Rendering;
using Gameplay;
using Wagons2;
using Game.Terrain;
namespace Protocols {
	public class ConsistBuilder {
		public enum WagonKind {
			Coach,
			Freight,
			Tender,
			Caboose,
		}

		private WagonKind wagonKind;

		private Kind kind;

		public ConsistBuilder(Kind kind, WagonKind wagonKind) {
			this.wagonKind = wagonKind;
			this.kind = kind;
		}

		public ControlBase BuildConsist(bool includeHub = false) {
			WagonBase wagon = null;
			// Caboose has no case here, so for it wagon stays null and the middle slot falls
			// through to the includeHub or track branches.
			switch (wagonKind) {
				case WagonKind.Coach: {
					wagon = new TankWagon();
					break;
				}
				case WagonKind.Freight: {
					wagon = new CraftingWagon();
					break;
				}
				case WagonKind.Tender: {
					wagon = new DynamiteWagon2();
					break;
				}
			}
			ControlBase grid = new ControlBase(3, 3, true, Kind.Option0);
			Character character = new Character(kind);
			PitWallWrapper wrapper = new PitWallWrapper(character);
			grid.PlaceContentAt(0, 2, wrapper);
			grid.PlaceContentAt(1, 2, character);
			grid.TileAt(0, 2).SetActive(false);
			grid.TileAt(1, 2).SetActive(false);
			grid.PlaceContentAt(0, 1, new TrackPiece(true, false));
			// Choice for (1,1): any wagon wins, otherwise includeHub gives an empty selectable
			// hub, otherwise a plain selectable track.
			if (wagon != null) {
				grid.PlaceContentAt(1, 1, new Hub(wagon));
			} else if (includeHub) {
				TrackPiece hub = new Hub(null);
				grid.PlaceContentAt(1, 1, hub);
				hub.Selectable = true;
			} else {
				TrackPiece track = new TrackPiece(true, false);
				grid.PlaceContentAt(1, 1, track);
				track.Selectable = true;
			}
			if (includeHub) {
				grid.PlaceContentAt(2, 1, new TrackEnd());
			} else {
				grid.PlaceContentAt(2, 1, new TrackPiece(true, false));
			}
			grid.ScrollX(1);
			grid.ScrollY(1);
			return grid;
		}
	}
}
