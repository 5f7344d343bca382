/*
 * Aligns the cells of a row with those of its sibling rows. The parent's children are read as
 * rows, each a StackPanel, and each child here is arranged to the widest cell found at its index
 * in any row. ArrangeHorizontal runs a one-time Reset before measuring, and each later Reset
 * re-arms that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEngine;
using Protocols;
using Statistics;
using Profiles;
using Effects;
using Microsoft.Xna.Framework;

namespace Components {
    internal class MaxLayoutNode : StackPanel {
        /// <summary>
        /// Reset sets this flag, and ArrangeHorizontal clears it right after its own Reset call,
        /// because that call sets it again.
        /// </summary>
        private bool needsReset = true;

        public MaxLayoutNode() {
            this.Orientation = AxisMatch.Horizontal;
            this.Alignment = Align.Left | Align.Up;
            this.Orientation2 = Stacking.Horizontal;
        }

        public override bool ArrangeHorizontal(float width) {
            if (this.needsReset) {
                this.Reset();
                this.needsReset = false;
            }
            IEnumerable<IEnumerable<float>> rows = this.Parent.elements.Select(row => ((ContainerBase)(row as StackPanel)).elements.Select(cell => cell.GetHorizontalSpace()));
            float[] columnWidths = new float[((ContainerBase)this).elements.Count];
            // Example: rows whose cells measure [2, 5] and [4, 3] give column widths [4, 5].
            foreach (IEnumerable<float> row in rows) {
                int column = 0;
                foreach (float cellWidth in row) {
                    columnWidths[column] = Math.Max(columnWidths[column], cellWidth);
                    column++;
                }
            }
            for (int index = 0; index < ((ContainerBase)this).elements.Count; index++) {
                ((ContainerBase)this).elements[index].ArrangeHorizontal(columnWidths[index]);
            }
            return true;
        }

        public override void Reset() {
            base.Reset();
            this.needsReset = true;
        }
    }
}
