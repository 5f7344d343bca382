/*
 * Lays out a fixed number of children in a Rows by Columns grid, filled row by row or column by
 * column according to GridOrder. Measure sizes each cell by the widest child in its column and the
 * tallest in its row, arranges each child to its cell and returns the summed size. Draw walks the
 * children in the same order using those stored sizes, so Measure must run first. Rows, Columns
 * and GridOrder can be set from UI markup through properties registered once in the static
 * constructor.
 */
namespace Presentation {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Protocols;
    using Statistics;
    using Support;
    using Contracts;
    using Callbacks;
    using Profiles;

    public class GridContainer : ContainerBase {
        /// <summary>
        /// Filled by Measure with the widest child per column and the tallest per row; Draw steps
        /// by these values.
        /// </summary>
        private float[] columnWidths;
        private float[] rowHeights;


        public GameEngine.Stacking GridOrder = GameEngine.Stacking.Vertical;
        public int Rows = 1;
        public int Columns = 1;
        private List<LayoutElement> children = new List<LayoutElement>();

        static GridContainer() {
            UiParser.RegisterProperty("Rows",
                (Action<LayoutElement, object>)new Action<LayoutElement, object>(delegate(LayoutElement element, object value) {
                    GridContainer grid;
                    // Elements that are not a GridContainer are ignored; the value must be a boxed
                    // int, or the cast throws.
                    if (ObjectLookup.TryCast<GridContainer, LayoutElement>(element, out grid))
                        grid.Rows = (int) value;
                }), UiParser.PropertyType.Int);

            UiParser.RegisterProperty("Columns",
                (Action<LayoutElement, object>)new Action<LayoutElement, object>(delegate(LayoutElement element, object value) {
                    GridContainer grid;
                    if (ObjectLookup.TryCast<GridContainer, LayoutElement>(element, out grid))
                        grid.Columns = (int) value;
                }), UiParser.PropertyType.Int);

            UiParser.RegisterProperty("GridOrder",
                (Action<LayoutElement, object>)new Action<LayoutElement, object>(delegate(LayoutElement element, object value) {
                    GridContainer grid;
                    if (ObjectLookup.TryCast<GridContainer, LayoutElement>(element, out grid))
                        Enum.TryParse((string) value, out grid.GridOrder);
                }), UiParser.PropertyType.Enum);
        }
        public GridContainer() {
            // elements is a read-only view over children, so children added through AddChild
            // appear in it, but outside code cannot change the list.
            elements = (IList<LayoutElement>)new ReadOnlyCollection<LayoutElement>((IList<LayoutElement>) this.children);
        }
        public override void AddChild(LayoutElement child) {
            child.Parent = this;
            this.children.Add(child);
        }
        public override void Draw(OverlayRenderer renderer, GameTime gameTime, Vector2 position, float alpha) {
            var start = position;
            for (var index = 0; index < children.Count; index++) {
                var child = this.children[index];
                var childPosition = position;
                childPosition.X += child.Margin.X + child.Spacing.X;
                childPosition.Y += child.Margin.Y + child.Spacing.Y;
                // Each child first gets a background rectangle tinted by its Color and alpha,
                // sized to its arranged size plus padding and offset by margin and spacing; its
                // content is then drawn inside the padding.
                var size = child.ArrangedSize + new Vector2(child.Padding.X + child.Padding.Z, child.Padding.Y + child.Padding.W);
                renderer.DrawScaledTexture(childPosition, size, Vector2.Zero, child.Color * alpha);
                childPosition.X += child.Padding.X;
                childPosition.Y += child.Padding.Y;
                child.Draw(renderer, gameTime, childPosition, alpha);
                var horizontal = GridOrder == GameEngine.Stacking.Horizontal;
                // lineEnd marks the last child of a row in horizontal order, or of a column in
                // vertical order.
                var lineEnd = (index + 1) % (horizontal ? Columns : Rows) == 0;
                if (lineEnd)
                    if (horizontal)
                        position.X = start.X;
                    else
                        position.Y = start.Y;

                // Within a line, the position steps along the current cell; at a line end, it
                // returns to the start and steps across. With horizontal order and two columns,
                // index 0 adds columnWidths[0] to X, and index 1 resets X and adds rowHeights[0]
                // to Y.
                if (horizontal != lineEnd) {
                    var column = horizontal ? index % Columns : index / Rows;
                    position.X += this.columnWidths[column];
                }
                else {
                    var row = horizontal ? index / Columns : index % Rows;
                    position.Y += this.rowHeights[row];
                }
            }
        }

        public override bool ReplaceChild(LayoutElement oldChild, LayoutElement newChild) {
            var index = this.children.IndexOf(oldChild);
            // If the instance itself is not a child, the first child with the same FormId is
            // replaced instead.
            if (index < 0 && oldChild.FormId != null)
                for (var i = 0; i < this.children.Count; i++)
                    if (this.children[i].FormId == oldChild.FormId) {
                        index = i;
                        break;
                    }

            // newChild gets this container as Parent even when no match is found and false is
            // returned.
            newChild.Parent = this;
            if (index < 0)
                return false;
            lock (this) {
                this.children[index] = newChild;
                Reset();
                return true;
            }
        }
        public override bool Update(GameTime gameTime, Controller input) {
            base.Update(gameTime, input);
            var handled = false;
            for (var index = 0; index < this.children.Count; index++)
                handled |= children[index].Update(gameTime, input);

            return handled;
        }

        public override Vector2 Measure(LayoutContext context) {
            foreach (var child in children)
                child.OwnerNode = this.OwnerNode;

            // Every cell must be filled: Rows 2 and Columns 3 require exactly six children, or
            // measuring throws.
            if (this.children.Count != this.Columns * this.Rows)
                throw new Exception("Grid Container needs childcount to match");
            this.columnWidths = new float[this.Columns];
            this.rowHeights = new float[this.Rows];
            for (var index = 0; index < this.children.Count; index++) {
                var size = this.children[index].MeasureSize(context);
                var column = 0;
                var row = 0;
                // Horizontal order fills rows first and vertical order fills columns first; with 2
                // rows and 3 columns in vertical order, index 4 is column 2, row 0.
                if (this.GridOrder == GameEngine.Stacking.Horizontal) {
                    column = index % Columns;
                    row = index / Columns;
                }
                else {
                    column = index / Rows;
                    row = index % Rows;
                }

                this.columnWidths[column] = Math.Max(this.columnWidths[column], size.X);
                this.rowHeights[row] = Math.Max(this.rowHeights[row], size.Y);
            }

            // A second pass is needed because a cell's width and height are final only after every
            // child in its column and row has been measured.
            for (var index = 0; index < this.children.Count; index++) {
                var column = 0;
                var row = 0;
                if (this.GridOrder == GameEngine.Stacking.Horizontal) {
                    column = index % Columns;
                    row = index / Columns;
                }
                else {
                    column = index / Rows;
                    row = index % Rows;
                }

                var child = this.children[index];
                child.ArrangeHorizontal(this.columnWidths[column]);
                child.ArrangeVertical(this.rowHeights[row]);
            }

            return new Vector2(this.columnWidths.Sum(), this.rowHeights.Sum());
        }
        public override bool TryNavigate() {
            // The container's own navigation is tried first, then the first child that accepts
            // navigation ends the search.
            if (!base.TryNavigate()) {
                foreach (var child in children)
                    if (child.TryNavigate())
                        return true;

                return false;
            }

            return true;
        }
    }
}
