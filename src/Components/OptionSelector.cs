/*
 * Shows one option at a time from a list of child elements, with "<" and ">" arrows beside it, and
 * keeps the chosen position in selectedIndex. Children added through AddChild go into the inner
 * SwitchGroup rather than into this panel. Measure clamps the index and hides arrows at the ends
 * of the list. Update steps the index on MenuLeft and MenuRight, then selects the new option,
 * fires Trigger and asks the group to navigate. GetLabel and SetLabel read and write the index as
 * a decimal string.
 */
using ButtonEvent = Callbacks.ControllerState.Button;
using LayoutContext = Statistics.LayoutElement.LayoutContext;
using Vector2 = Microsoft.Xna.Framework.Vector2;
namespace Components
{
    internal class OptionSelector : Effects.StackPanel
    {
        public OptionSelector(int initialIndex = 0)
        {
            // Calls base.AddChild directly because this class's AddChild override sends children
            // into the options group instead of the panel.
            base.AddChild(new Effects.StackPanel());
            Effects.StackPanel row = new Effects.StackPanel();
            options.SwitchEnableSizeMatch = true;
            row.Orientation2 = GameEngine.Stacking.Horizontal;
            base.AddChild(row);
            row.AddChild(previousArrow);
            row.AddChild(options);
            row.AddChild(nextArrow);
            // The index is not checked here; Measure resets any value outside the list to 0.
            selectedIndex = initialIndex;
        }

        public override Vector2 Measure(LayoutContext context)
        {
            // Clamping is needed because options can be added after construction, or an initial
            // index can exceed the count.
            if (selectedIndex < 0 || selectedIndex >= options.Elements.Count)
            {
                selectedIndex = 0;
            }
            Vector2 result = base.Measure(context);
            // Measure only blanks arrows at the ends; Update is where they are shown again.
            if (selectedIndex == 0)
            {
                previousArrow.ReplaceText("");
            }
            if (selectedIndex == options.Elements.Count - 1)
            {
                nextArrow.ReplaceText("");
            }
            options.SelectIndex(selectedIndex);
            return result;
        }

        public override void AddChild(Statistics.LayoutElement child)
        {
            options.AddChild(child);
        }

        public override bool Update(Microsoft.Xna.Framework.GameTime gameTime, Callbacks.Controller controller)
        {
            // Input is handled only when the owner is dirty and its selected element is this
            // control's focus root.
            if (OwnerNode.IsDirty && OwnerNode.SelectedElement == FocusRoot)
            {
                if (theme.IsTriggered(ButtonEvent.MenuLeft, false, controller) && (WrapAround2 || selectedIndex > 0))
                {
                    // Without wrapping, stepping left from index 1 reaches the first option, so
                    // "<" is hidden first; with 3 options, 1 becomes 0 and "<" disappears.
                    if (selectedIndex == 1 && !WrapAround2)
                    {
                        previousArrow.ReplaceText("");
                    }
                    if (selectedIndex == options.Elements.Count - 1)
                    {
                        nextArrow.ReplaceText(">");
                    }
                    selectedIndex--;
                    // Only reachable with WrapAround2; left from 0 wraps to the last option.
                    if (selectedIndex < 0)
                    {
                        selectedIndex = options.Elements.Count - 1;
                    }
                    options.SelectIndex(selectedIndex);
                    Trigger?.Invoke(OwnerNode);
                    options.TryNavigate();
                }
                else if (theme.IsTriggered(ButtonEvent.MenuRight, false, controller) && (WrapAround2 || selectedIndex < options.Elements.Count - 1))
                {
                    if (selectedIndex == 0)
                    {
                        previousArrow.ReplaceText("<");
                    }
                    // Without wrapping, with 3 options, right from 1 reaches index 2, the last
                    // option, so ">" is hidden.
                    if (selectedIndex == options.Elements.Count - 2 && !WrapAround2)
                    {
                        nextArrow.ReplaceText("");
                    }
                    selectedIndex++;
                    if (selectedIndex >= options.Elements.Count)
                    {
                        selectedIndex = 0;
                    }
                    options.SelectIndex(selectedIndex);
                    Trigger?.Invoke(OwnerNode);
                    options.TryNavigate();
                }
            }
            // Always returns false, whatever input was handled.
            return false;
        }

        public int GetHorizontalSpace()
        {
            return selectedIndex;
        }

        public override string GetLabel()
        {
            return selectedIndex.ToString();
        }

        public override void SetLabel(string label)
        {
            int index;
            // Rejected or out-of-range text leaves the current selection unchanged.
            if (int.TryParse(label, out index) && index >= 0 && index < options.Elements.Count)
            {
                selectedIndex = index;
                options.SelectIndex(selectedIndex);
            }
        }

        private Profiles.TextLabel previousArrow = new Profiles.TextLabel("<", false);

        public bool WrapAround2;

        private int selectedIndex;

        private Profiles.TextLabel nextArrow = new Profiles.TextLabel(">", false);

        private Presentation.SwitchGroup options = new Presentation.SwitchGroup();
    }
}
