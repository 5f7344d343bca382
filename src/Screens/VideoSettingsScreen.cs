/*
 * Builds the graphics settings menu with three buttons, for render quality, window mode and
 * resolution. Each button opens a list dialog whose entries close the dialog, apply the choice,
 * store it in settings and rewrite the button's label. Changing the window mode also stores the
 * current fullscreen resolution and refreshes the resolution label. The resolution dialog rebuilds
 * its entries from the adapter's supported display modes each time it opens.
 */
using System;
using System.Collections.Generic;
using Callbacks;
using Contracts;
using Discord;
using Effects;
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
using Statistics;
using Support;
using RenderQuality = Support.BlueprintRenderer.RenderQuality;

namespace Screens
{
	public class VideoSettingsScreen : GameModeBase
	{
		public VideoSettingsScreen() : base(Switch.Off)
		{
			// Only writes the current display width and height to the console; nothing is kept.
			var currentDisplayMode = Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
			Console.WriteLine(currentDisplayMode.Width);
			Console.WriteLine(currentDisplayMode.Height);
		}

		public override void BuildItems()
		{
			SetModName("Graphics");
			var menu = new MenuBuilder();
			// Declared as null first so the lambdas below can capture qualityButton, which holds
			// the button by the time an entry is picked.
			BackActionButton qualityButton = null;
			qualityButton = new BackActionButton(Strings.Instance.Quality, "\n" + QualityLabels.QualityName(GameContext.GetCurrent().GetViewManager().GetMode()), (q, r) =>
			{
				// Assigned at the end of this handler. The entry actions read it only when picked,
				// and by then it holds the dialog.
				OptInPanel qualityPopup = null;
				var list = new List<LayoutElement>();
				// The six entries run from Disabled through Ultra.
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.Disabled), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.Disabled, qualityButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.Minimal), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.Minimal, qualityButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.Low), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.Low, qualityButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.Medium), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.Medium, qualityButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.High), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.High, qualityButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(QualityLabels.QualityName(RenderQuality.Ultra), () =>
				{
					qualityPopup.ExitScreen();
					ApplyQuality(RenderQuality.Ultra, qualityButton);
				}));

				qualityPopup = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Fullscreen), list, null, true, null);
			}, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
			qualityButton.SetWidth(2.5f);
			menu.Add(qualityButton);
			BackActionButton windowButton = null;
			// The initial detail text is ":\n" plus the current mode name. Later updates use the
			// "{0}:\n" format in ApplyWindowMode.
			windowButton = new BackActionButton(Strings.Instance.Window, ":\n" + WindowModeExtensions.GetDisplayName(GameApp.GetWindowMode()), (q, r) =>
			{
				OptInPanel windowModePopup = null;
				var list = new List<LayoutElement>();
				list.Add(MenuFactory2.CreateActionItem(Strings.GetText(Strings.Instance.Fullscreen), () =>
				{
					windowModePopup.ExitScreen();
					ApplyWindowMode(StatisticsScope.Fullscreen, windowButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(Strings.GetText(Strings.Instance.Windowed), () =>
				{
					windowModePopup.ExitScreen();
					ApplyWindowMode(StatisticsScope.Windowed, windowButton);
				}));
				list.Add(MenuFactory2.CreateActionItem(Strings.GetText(Strings.Instance.BorderlessWindowed), () =>
				{
					windowModePopup.ExitScreen();
					ApplyWindowMode(StatisticsScope.BorderlessWindowed, windowButton);
				}));
				windowModePopup = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Fullscreen), list, null, true, null);
			}, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
			windowButton.SetWidth(2.5f);
			menu.Add(windowButton);

			// Starts labelled None with empty detail text. RefreshResolutionLabel sets the real
			// text before the button is added.
			resolutionButton = new BackActionButton(Strings.Instance.None, "", (q, r) =>
			{
				OptInPanel resolutionPopup = null;
				var list = new List<LayoutElement>();
				// The field is replaced each time the dialog opens, so the initial list is dropped
				// on the first opening.
				supportedResolutions = new List<GridPoint2>();
				foreach (var displayMode in Microsoft.Xna.Framework.Graphics.GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
				{
					var resolution = (GridPoint2)PairFactory.Create(displayMode.Width, displayMode.Height);
					// Contains drops repeated sizes, since the adapter can list the same width and
					// height more than once with different formats.
					if (!supportedResolutions.Contains(resolution))
					{
						supportedResolutions.Add(resolution);
					}
				}
				// Iterates backward, so entries appear in reverse of the adapter's order.
				for (int i = supportedResolutions.Count - 1; i >= 0; i--)
				{
					// A new local is made on each iteration, so each entry's lambda captures its
					// own resolution.
					var resolution = supportedResolutions[i];
					list.Add(MenuFactory2.CreateActionItem(resolution.X.ToString() + "x" + resolution.Y.ToString(), () =>
					{
						resolutionPopup.ExitScreen();
						// Applies the size, stores width and height, then refreshes the label from
						// GameApp.FullscreenResolution.
						GameApp.ApplyResolution(resolution.X, resolution.Y);
						GameContext.GetCurrent().GetSettings().SetInt("resolutionwidth", resolution.X);
						GameContext.GetCurrent().GetSettings().SetInt("resolutionheight", resolution.Y);
						RefreshResolutionLabel();
					}));
				}
				resolutionPopup = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Resolution), list, null, true, null);
			}, Hint.Alignment.BrT, Axis.Option0, Switch.Off, null, true, false);
			resolutionButton.SetWidth(2.5f);
			RefreshResolutionLabel();
			menu.Add(resolutionButton);

			menu.Attach(this);
			SetStartHandler((q, r) =>
			{
				NavigateTo(q, new SettingsScreen());
			}, false);
			SetNetworked(false);
		}

		private void RefreshResolutionLabel()
		{
			// Re-enables the button and shows FullscreenResolution, e.g. "1920x1080", after the
			// Resolution label through the {0} format.
			resolutionButton.IsEnabled(true);
			resolutionButton.SetText(Strings.Instance.Resolution, "{0}:\n" + GameApp.FullscreenResolution.X.ToString() + "x" + GameApp.FullscreenResolution.Y.ToString(), Axis.Option0, null);
		}

		private void ApplyWindowMode(StatisticsScope mode, BackActionButton windowButton)
		{
			GameApp.SetWindowMode(mode);
			GameContext.GetCurrent().GetSettings().SetInt("windowmode", (int)mode);
			// These are saved after SetWindowMode, so they hold whatever FullscreenResolution that
			// call leaves.
			GameContext.GetCurrent().GetSettings().SetInt("resolutionwidth", GameApp.FullscreenResolution.X);
			GameContext.GetCurrent().GetSettings().SetInt("resolutionheight", GameApp.FullscreenResolution.Y);
			windowButton.SetText(Strings.Instance.Window, "{0}:\n" + WindowModeExtensions.GetDisplayName(mode), Axis.Option0, null);

			RefreshResolutionLabel();
		}

		private void ApplyQuality(RenderQuality quality, BackActionButton qualityButton)
		{
			// Same order as the Quality selector: set the view mode, store "quality" as an int,
			// then relabel the button.
			GameContext.GetCurrent().GetViewManager().SetMode(quality, false);
			GameContext.GetCurrent().GetSettings().SetInt("quality", (int)quality);
			qualityButton.SetText(Strings.Instance.Quality, "{0}:\n" + QualityLabels.QualityName(quality), Axis.Option0, null);
		}

		private List<GridPoint2> supportedResolutions = new List<GridPoint2>
		{
			(GridPoint2)PairFactory.Create(3840, 2160),
			(GridPoint2)PairFactory.Create(2048, 1080),
			(GridPoint2)PairFactory.Create(1920, 1080),
			(GridPoint2)PairFactory.Create(1920, 1200),
			(GridPoint2)PairFactory.Create(1600, 1200),
			(GridPoint2)PairFactory.Create(1024, 768),
			(GridPoint2)PairFactory.Create(1440, 960),
			(GridPoint2)PairFactory.Create(1440, 900),
			(GridPoint2)PairFactory.Create(1280, 720)
		};

		private BackActionButton resolutionButton;
	}
}
