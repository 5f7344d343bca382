using System;
using Callbacks;
using Effects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Profiles;
using Protocols;

namespace Contracts
{
	/// <summary>
	/// A list menu drawn on a world-space panel (pause, debug and graphics menus): the entries of
	/// one group at a time, moved through with up and down, chosen with accept, sliders and options
	/// stepped with left and right. Back leaves a group, or at the top calls the menu's back action.
	/// </summary>
	public class Menu
	{
		private const float LineHeight = 60f;

		private readonly string title;

		private readonly string subtitle;

		private readonly Action onBack;

		private readonly MenuGroup root;

		private MenuGroup current;

		private int selected;

		/// <summary>
		/// subtitle, when given, is shown under the title while the chosen entry has no description.
		/// </summary>
		public Menu(string title, Action onBack = null, string subtitle = null)
		{
			this.title = title;
			this.onBack = onBack;
			this.subtitle = subtitle;
			root = new MenuGroup(null, title);
			current = root;
		}

		public MenuEntry AddMenuItem(MenuEntry entry)
		{
			return AddMenuItem(null, entry);
		}

		/// <summary>
		/// Adds entry to group (the top level when null) and returns it.
		/// </summary>
		public MenuEntry AddMenuItem(MenuGroup group, MenuEntry entry)
		{
			(group ?? root).Entries.Add(entry);
			return entry;
		}

		/// <summary>
		/// Adds a group under parent (the top level when null), listed there as an entry that opens it.
		/// </summary>
		public MenuGroup AddMenuItem(MenuGroup parent, string groupTitle)
		{
			MenuGroup group = new MenuGroup(parent ?? root, groupTitle);
			AddMenuItem(parent, new MenuEntry(groupTitle, () => Open(group)));
			return group;
		}

		private void Open(MenuGroup group)
		{
			current = group;
			selected = 0;
		}

		public void Update(GameTime gameTime)
		{
			ControllerManager input = GameContext.GetCurrent().GetWorldState();
			int count = current.Entries.Count;
			if (input.IsPressed(ControllerState.Button.MenuBack))
			{
				if (current != root)
				{
					Open(current.Parent);
				}
				else
				{
					onBack?.Invoke();
				}
				return;
			}
			if (count == 0)
			{
				return;
			}
			if (input.IsPressed(ControllerState.Button.MenuUp))
			{
				selected = (selected + count - 1) % count;
			}
			if (input.IsPressed(ControllerState.Button.MenuDown))
			{
				selected = (selected + 1) % count;
			}
			MenuEntry entry = current.Entries[selected];
			int step = input.IsPressed(ControllerState.Button.MenuRight) ? 1 : (input.IsPressed(ControllerState.Button.MenuLeft) ? -1 : 0);
			if (step != 0)
			{
				if (entry is SliderEntry)
				{
					((SliderEntry)entry).Step(step);
				}
				else if (entry is OptionItem)
				{
					((OptionItem)entry).Step(step);
				}
			}
			if (input.IsPressed(ControllerState.Button.MenuAccept))
			{
				entry.Select();
			}
		}

		/// <summary>
		/// Draws between the overlay's BeginWorldSpace and EndWorldSpace, in its pixel units.
		/// </summary>
		public void Draw(OverlayRenderer overlay, GameTime gameTime, float alpha)
		{
			SpriteFont font = GameContext.GetCurrent().GetScreenManager().Font();
			overlay.DrawStringAlignedColored(current == root ? title : current.Title, Vector2.Zero, Vector2.Zero, font, 1.5f, Color.White * alpha, Axis.Option0);
			for (int i = 0; i < current.Entries.Count; i++)
			{
				MenuEntry entry = current.Entries[i];
				string line = entry.Text;
				if (entry is SliderEntry)
				{
					line += ": " + ((SliderEntry)entry).GetValueText();
				}
				else if (entry is OptionItem)
				{
					line += ": " + ((OptionItem)entry).GetValueText();
				}
				else if (entry is ToggleItem)
				{
					line += ": " + (((ToggleItem)entry).Value ? "on" : "off");
				}
				Color color = i == selected ? Color.Yellow : Color.White;
				overlay.DrawStringAlignedColored((i == selected ? "> " : "  ") + line, new Vector2(0f, (i + 2) * LineHeight), Vector2.Zero, font, 1f, color * alpha, Axis.Option0);
			}
			string description = current.Entries.Count > 0 ? current.Entries[selected].Description : "";
			if (string.IsNullOrEmpty(description) && current == root)
			{
				description = subtitle;
			}
			if (!string.IsNullOrEmpty(description))
			{
				overlay.DrawStringAlignedColored(description, new Vector2(0f, (current.Entries.Count + 3) * LineHeight), Vector2.Zero, font, 0.75f, Color.LightGray * alpha, Axis.Option0);
			}
		}
	}
}
