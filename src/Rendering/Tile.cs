/*
 * Holds a tile's cells, neighbour links and up to three behaviour connectors, plus a saved
 * location that Reset restores into Anchor. SetKind rebuilds the first connector. ToString and
 * Clone read the first two connectors. When a third connector is set, Reset copies it back into
 * the first slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Contracts;
using Contracts;
using Discord;
using Protocols;
using Scripting;

namespace Rendering {
    public class Tile {
        public HashSet<Tile> Neighbours;
        public bool IsComplete;
        public GridBounds Anchor;
        public Microsoft.Xna.Framework.Vector2 Offset;
        /// <summary>
        /// Only SetLocation writes this. Reset copies it into Anchor.
        /// </summary>
        private GridBounds location;
        private TileBehavior firstConnector;
        private TileBehavior secondConnector;
        private TileBehavior thirdConnector;
        public HashSet<GridPoint2> Cells;
        /// <summary>
        /// ContainsCell reads this set, while Size counts Cells instead.
        /// </summary>
        public HashSet<GridPoint2> Marked = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
        public Kind Style;
        public bool IsLocked;
        public Tile Parent;
        public int Size() {
            return Cells.Count;
        }
        public void SetLocation(GridBounds pos) {
            location = pos;
        }
        private GridBounds GetLocation() {
            return location;
        }
        public TileBehavior GetFirstConnector() {
            return firstConnector;
        }
        public void SetFirstConnector(TileBehavior fv) {
            firstConnector = fv;
        }
        public TileBehavior GetSecondConnector() {
            return secondConnector;
        }
        public void SetSecondConnector(TileBehavior fv) {
            secondConnector = fv;
        }
        public TileBehavior GetThirdConnector() {
            return thirdConnector;
        }
        public void SetThirdConnector(TileBehavior fv) {
            thirdConnector = fv;
        }
        public Tile Clone() {
            // The constructor gives the clone its own empty Cells and Neighbours. Those sets,
            // Offset, Parent, IsComplete and the third connector are not carried over.
            Tile clone = new Tile();
            // This assigns the same set instance, so marks added through either tile show in both.
            clone.Marked = Marked;
            // CloneFor receives the clone so each copied connector belongs to the new tile. A null
            // connector stays null.
            clone.SetFirstConnector(GetFirstConnector()?.CloneFor(clone));
            clone.SetSecondConnector(GetSecondConnector()?.CloneFor(clone));
            clone.Anchor = Anchor;
            clone.SetLocation(GetLocation());
            clone.Style = Style;
            clone.IsLocked = IsLocked;
            return clone;
        }

        public Tile() {
            SetFirstConnector(new TileBehavior(this));
            // Tiles are compared by identity, so two tiles equal by value still count as separate
            // neighbours.
            Neighbours = new HashSet<Tile>(IdentityComparer<Tile>.Instance);
            Cells = new HashSet<GridPoint2>(DelegateEqualityComparer<GridPoint2>.Default());
        }
        public void SetKind(CullMode type) {
            // Each call discards the current first connector and builds a new horizontal one
            // before the per-kind switch.
            SetFirstConnector(new TileBehavior(this));
            GetFirstConnector().isHorizontal = true;
            GetFirstConnector().kind = type;
            // Water keeps the horizontal flag and gets radius -0.2. Road gets radius 1 and turns
            // both flags off. Forest, Stone and any other kind keep only the horizontal flag.
            switch (type) {
                case CullMode.Water: {
                        GetFirstConnector().radius = (Scalar)(-0.2f);
                        break;
                    }
                case CullMode.Road: {
                        GetFirstConnector().radius = (Scalar)1f;
                        GetFirstConnector().isHorizontal = false;
                        GetFirstConnector().isVertical = false;
                        break;
                    }
                case CullMode.Forest:
                case CullMode.Stone: {
                        break;
                    }
            }
        }
        public void Reset() {
            Cells.Clear();
            Neighbours.Clear();
            Marked.Clear();
            IsComplete = false;
            Anchor = GetLocation();
            // Without a third connector, the first connector keeps whatever SetKind last put
            // there.
            if (GetThirdConnector() != null) {
                SetFirstConnector(GetThirdConnector());
            }
            Parent = null;
        }
        public override string ToString() {
            // Gives Anchor:Size:IsLocked: then the first connector's kind, then ':' and the
            // second's kind if present. With no connectors the string ends in the colon.
            var str = Anchor.ToString() + ":" + Size().ToString() + ":" + IsLocked.ToString() + ":" ;
            if (GetFirstConnector() != null) {
                str = str + GetFirstConnector().kind.ToString();
            }
            if(GetSecondConnector() != null) {
                str = str + ":" + GetSecondConnector().kind.ToString();
            }
            return str;
        }
        public bool ContainsCell(GridPoint2 pos) {
            return Marked.Contains(pos);
        }
    }
}
