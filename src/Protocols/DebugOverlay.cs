/*
 * Developer diagnostics. Static helpers use reflection over each entity type EntityCreator
 * resolves for ids 0 to 999 to print null Sender fields or source text listing them, and compare
 * Scalar sine and cosine with System.Math. An instance draws a frame-time and memory readout and
 * tracks a zoom level changed by controller combos or the V and B keys, both only while
 * GameContext shows the cursor. The nested CheatMenu watches the first enabled controller for a
 * six-button sequence, opens a checkbox dialog, applies toggles through delegates and stores
 * changed labels in cheat.txt for LoadCheats to restore.
 */
using System;

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Protocols;
using Statistics;
using Scripting;
using Discord;
using Profiles;
using Support;
using Callbacks;
using Layout;
using Game.Terrain;

namespace Protocols
{
	public class DebugOverlay
	{
		/// <summary>
		/// A fresh instance is created for each Sender-typed field checked; the type name is
		/// printed once, before its first null field, with field names indented beneath it.
		/// </summary>
		public static void ReportNullFields()
		{
			EntityCreator entityCreator = new EntityCreator();
			for (ushort b = 0; b < 1000; b += 1)
			{
				Type type;
				if (entityCreator.TryGetType(b, out type))
				{
					bool flag = true;
					FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					for (int j = 0; j < fields.Length; j++)
					{
						if (typeof(Sender).IsAssignableFrom(fields[j].FieldType) && fields[j].GetValue(entityCreator.Create(type)) == null)
						{
							if (flag)
							{
								flag = false;
								Console.WriteLine(type.FullName);
							}
							Console.WriteLine("    " + fields[j].Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Prints a GetFieldTimelines skeleton for each type with its Sender field names; the flag
		/// puts a comma line before every name except the first.
		/// </summary>
		public static void PrintFieldTimelines()
		{
			EntityCreator entityCreator = new EntityCreator();
			for (ushort b = 0; b < 1000; b += 1)
			{
				Type type;
				if (entityCreator.TryGetType(b, out type))
				{
					Console.WriteLine(type.FullName);
					Console.WriteLine("\tpublic override void GetFieldTimelines(ref FieldTimelineArray arr)\r\n\t{");
					Console.WriteLine("\t\tnew List<FieldTimeline>()\r\n\t\t{");
					bool flag = true;
					foreach (FieldInfo fieldInfo in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					{
						if (typeof(Sender).IsAssignableFrom(fieldInfo.FieldType))
						{
							if (!flag)
							{
								Console.WriteLine(",");
							}
							Console.Write("\t\t\t" + fieldInfo.Name);
							flag = false;
						}
					}
					Console.WriteLine("\r\n\t\t};\r\n\t};");
				}
			}
		}

		/// <summary>
		/// Same output shape for one given type, selecting fields assignable to
		/// IStatisticsReportSource instead.
		/// </summary>
		public static void PrintInterfaceFields(Type q)
		{
			Console.WriteLine(q.FullName);
			Console.WriteLine("\tpublic override void GetFieldTimelines(ref FieldTimelineArray arr)\r\n\t{");
			Console.WriteLine("\t\treturn new FieldTimeline[]\r\n\t\t{");
			bool flag = true;
			foreach (FieldInfo fieldInfo in q.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (typeof(IStatisticsReportSource).IsAssignableFrom(fieldInfo.FieldType))
				{
					if (!flag)
					{
						Console.WriteLine(",");
					}
					Console.Write("\t\t\t" + fieldInfo.Name);
					flag = false;
				}
			}
			Console.WriteLine("\r\n\t\t};\r\n\t}");
		}

		/// <summary>
		/// Samples 100 angles evenly over [0, 2π), one step being 2π/100, and prints the largest
		/// absolute gap between Scalar.Cos and Math.Cos along with the angle and both values.
		/// </summary>
		public static void CheckCosineError()
		{
			float num = 6.2831855f;
			int num2 = 100;
			float num3 = 0f;
			float num4 = 0f;
			float num5 = 0f;
			float num6 = 0f;
			for (int i = 0; i < num2; i++)
			{
				float num7 = (float)i * num / (float)num2;
				float num8 = (float)global::System.Math.Cos((double)num7);
				float num9 = (float)Scalar.Cos((Scalar)num7);
				float num10 = global::System.Math.Abs(num8 - num9);
				if (num10 > num4)
				{
					num4 = num10;
					num3 = num9;
					num5 = num8;
					num6 = num7;
				}
			}
			Console.WriteLine(string.Format("Max Cos diveregence at {0} with diff {1}  wrong: {2} correct:{3}", new object[]
			{
				num6,
				num4,
				num3,
				num5
			}));
		}

		/// <summary>
		/// Same sampling and message text, comparing Scalar.Sin with Math.Sin.
		/// </summary>
		public static void CheckSineError()
		{
			float num = 6.2831855f;
			int num2 = 100;
			float num3 = 0f;
			float num4 = 0f;
			float num5 = 0f;
			float num6 = 0f;
			for (int i = 0; i < num2; i++)
			{
				float num7 = (float)i * num / (float)num2;
				float num8 = (float)global::System.Math.Sin((double)num7);
				float num9 = (float)Scalar.Sin((Scalar)num7);
				float num10 = global::System.Math.Abs(num8 - num9);
				if (num10 > num4)
				{
					num4 = num10;
					num3 = num9;
					num5 = num8;
					num6 = num7;
				}
			}
			Console.WriteLine(string.Format("Max Cos diveregence at {0} with diff {1}  wrong: {2} correct:{3}", new object[]
			{
				num6,
				num4,
				num3,
				num5
			}));
		}

		/// <summary>
		/// The overlay's enabled state is the shared show-cursor setting in GameContext, not a
		/// field of this instance.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public bool Enabled()
		{
			return GameContext.GetCurrent().GetShowCursor();
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void Enabled(bool q)
		{
			GameContext.GetCurrent().SetShowCursor(q);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public float ZoomLevel()
		{
			return this.zoomLevel;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ZoomLevel(float q)
		{
			this.zoomLevel = q;
		}

		public DebugOverlay()
		{
			this.frameGraph = new FrameTimeGraph();
		}

		/// <summary>
		/// Returns early while disabled or while the HUD is shown. With r true and
		/// SecondaryAction|Help held, MenuLeft and MenuRight step zoom by 0.5; the V and B keys do
		/// the same whatever r is.
		/// </summary>
		public void Update(GameTime q, bool r = true)
		{
			if (!this.Enabled() || GameContext.GetCurrent().GetShowHud())
			{
				return;
			}
			if (r && GameContext.GetCurrent().GetWorldState().IsTriggered(ControllerState.Button.SecondaryAction | ControllerState.Button.Help, true, null))
			{
				if (GameContext.GetCurrent().GetWorldState().IsTriggered(ControllerState.Button.MenuLeft, false, null))
				{
					this.AdjustZoom(-0.5f);
				}
				if (GameContext.GetCurrent().GetWorldState().IsTriggered(ControllerState.Button.MenuRight, false, null))
				{
					this.AdjustZoom(0.5f);
				}
			}
			if (GameContext.GetCurrent().GetWorldState().FrameTimer.WasKeyPressed(Keys.V))
			{
				this.AdjustZoom(-0.5f);
			}
			if (GameContext.GetCurrent().GetWorldState().FrameTimer.WasKeyPressed(Keys.B))
			{
				this.AdjustZoom(0.5f);
			}
		}

		/// <summary>
		/// No clamp is applied, so repeated steps can take the zoom below zero or arbitrarily high.
		/// </summary>
		public void AdjustZoom(float q)
		{
			if (!this.Enabled())
			{
				return;
			}
			this.ZoomLevel(this.ZoomLevel() + q);
		}

		/// <summary>
		/// Pairs with RecordTimer to bracket a measured section.
		/// </summary>
		public void RestartTimer()
		{
			this.stopwatch.Reset();
			this.stopwatch.Start();
		}

		/// <summary>
		/// Stops the stopwatch and adds the elapsed ticks to the named average; the first call for
		/// a name only creates its 120-sample average.
		/// </summary>
		public void RecordTimer(string q)
		{
			this.stopwatch.Stop();
			if (this.timers.ContainsKey(q))
			{
				this.timers[q].Add(this.stopwatch.Elapsed.Ticks);
				return;
			}
			this.timers[q] = new RollingAverage(120);
		}

		/// <summary>
		/// Draws only when enabled and neither debug-mode flag is set. The text is rebuilt each
		/// frame from frame-time and memory readings and the current level, and this frame is
		/// recorded only after the text is built, so the numbers shown lag one frame.
		/// </summary>
		public void Draw(BlueprintRenderer q, GameTime r)
		{
			if (!this.Enabled() || GameContext.GetCurrent().GetDebugModeFlag() || GameContext.GetCurrent().GetDebugMode())
			{
				return;
			}
			this.text.Clear();
			this.text.AppendLine(string.Format("L:{0} A:{1} H:{2} FPS ", (int)this.frameGraph.MinFrameTime, (int)this.frameGraph.AverageFrameTime, (int)this.frameGraph.MaxFrameTime));
			this.text.AppendLine(MemoryGraph.GetStatusText());
			if (this.CurrentLevel != null)
			{
				this.text.Append(this.CurrentLevel.ToString());
				this.text.Append(" ");
			}
			GameContext.GetCurrent().GetUseVsync();
			this.frameGraph.RecordFrame((float)r.ElapsedGameTime.TotalSeconds);
			MemoryGraph.Record(r);
			MemoryGraph.Draw(q.Batcher, new Vector2(0.01f, 0.1f));
			q.Batcher.DrawText(this.text.ToString(), 0.112f, 0f);
		}

		private FrameTimeGraph frameGraph = new FrameTimeGraph();

		private Stopwatch stopwatch = new Stopwatch();

		public int FrameCount;

		public SaveCode CurrentLevel;

		public double TotalTime;

		private float zoomLevel;

		/// <summary>
		/// Keyed by section name; each value is a RollingAverage of stopwatch ticks.
		/// </summary>
		private Dictionary<string, RollingAverage> timers = new Dictionary<string, RollingAverage>(DelegateEqualityComparer<string>.Default());

		private StringBuilder text = new StringBuilder();

		public static class CheatMenu
		{
			/// <summary>
			/// Only the first enabled controller is read; without one nothing changes. The expected
			/// button advances the index, the first button restarts it at 1, and any other pressed
			/// button resets it to 0. After all six the index reaches 6, which passes
			/// lastSequenceIndex and opens the menu; the modulo at the top then wraps it to 0 on
			/// the next call.
			/// </summary>
			public static void HandleInput(ControllerManager q)
			{
				CheatMenu.sequenceIndex %= CheatMenu.sequenceLength;
				Controller controller = q.GetAll().FirstOrDefault((Controller y) => y.IsEnabled());
				if (controller == null)
				{
					return;
				}
				if (controller.ConsumeHeld(CheatMenu.sequence[CheatMenu.sequenceIndex], false))
				{
					CheatMenu.sequenceIndex += 1;
				}
				else if (controller.ConsumeHeld(CheatMenu.sequence[0], false))
				{
					CheatMenu.sequenceIndex = 1;
				}
				else if (controller.GetState().GetPressedButtons() != 0)
				{
					CheatMenu.sequenceIndex = 0;
				}
				if (CheatMenu.sequenceIndex > CheatMenu.lastSequenceIndex)
				{
					CheatMenu.BuildMenu();
				}
			}

			/// <summary>
			/// Each checkbox captures its own copy of the index so its toggle writes to the right
			/// entry. On close, every entry's Apply runs with its current value, and labels
			/// differing from their default are written one per line after a leading newline; with
			/// none differing, cheat.txt is deleted if present.
			/// </summary>
			public static void BuildMenu()
			{
				List<LayoutElement> list = new List<LayoutElement>(CheatMenu.entries.Count<CheatMenu.CheatEntry>());
				for (int i = 0; i < CheatMenu.entries.Length; i++)
				{
					int index = i;
					Checkbox checkbox = new Checkbox(CheatMenu.entries[i].Label, CheatMenu.entries[i].CurrentValue, "✓", "×");
					list.Add(checkbox);
					checkbox.Toggled += delegate(bool value)
					{
						CheatMenu.entries[index].CurrentValue = value;
					};
				}
				MenuFactory2.CreateListDialog("Cheat", list, null, true, null).OnClosed += delegate()
				{
					StringBuilder stringBuilder = new StringBuilder("");
					for (int j = 0; j < CheatMenu.entries.Length; j++)
					{
						if (CheatMenu.entries[j].CurrentValue != CheatMenu.entries[j].DefaultValue)
						{
							stringBuilder.AppendLine(CheatMenu.entries[j].Label);
						}
						CheatMenu.entries[j].Apply(CheatMenu.entries[j].CurrentValue);
					}
					string text = stringBuilder.ToString();
					if (!string.IsNullOrEmpty(text))
					{
						GameApp.FileStorage.WriteText("cheat.txt", "\n" + text);
						return;
					}
					if (GameApp.FileStorage.Exists("cheat.txt").Result)
					{
						GameApp.FileStorage.Delete("cheat.txt");
					}
				};
			}

			/// <summary>
			/// Resets every entry to its default, then for each label found after a newline in
			/// cheat.txt flips the value away from the default and applies it. Example: a file
			/// holding "\nDebugger\n" sets Debugger true and shows the cursor. Entries absent from
			/// the file are reset without calling Apply, and the storage tasks are waited on
			/// synchronously through Result.
			/// </summary>
			public static void LoadCheats()
			{
				for (int i = 0; i < CheatMenu.entries.Length; i++)
				{
					CheatMenu.entries[i].CurrentValue = CheatMenu.entries[i].DefaultValue;
				}
				if (GameApp.FileStorage.Exists("cheat.txt").Result)
				{
					string text = GameApp.FileStorage.ReadText("cheat.txt").Result;
					for (int j = 0; j < CheatMenu.entries.Length; j++)
					{
						if (text.Contains("\n" + CheatMenu.entries[j].Label))
						{
							ref bool currentValue = ref CheatMenu.entries[j].CurrentValue;
							currentValue = !currentValue;
							CheatMenu.entries[j].Apply(CheatMenu.entries[j].CurrentValue);
						}
					}
				}
			}

			/// <summary>
			/// The button order to enter; lastSequenceIndex and sequenceLength derive from its
			/// length.
			/// </summary>
			private static readonly ControllerState.Button[] sequence = new ControllerState.Button[]
			{
				ControllerState.Button.Emoji1,
				ControllerState.Button.Emoji3,
				ControllerState.Button.Cheat,
				ControllerState.Button.Menu,
				ControllerState.Button.MainAction,
				ControllerState.Button.Emoji5
			};

			private static int sequenceIndex;

			private static readonly int lastSequenceIndex = CheatMenu.sequence.Length - 1;

			private static readonly int sequenceLength = CheatMenu.sequence.Length;

			/// <summary>
			/// Defaults read from the current GameContext are taken once, when CheatMenu's static
			/// fields are initialized.
			/// </summary>
			private static CheatMenu.CheatEntry[] entries = new CheatMenu.CheatEntry[]
			{
				new CheatMenu.CheatEntry
				{
					Label = "Debugger",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetShowCursor(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "Cheats",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetEnableChat(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "Music",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetUseVsync(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "Publisher",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetShowHud(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "VideoMode",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetDebugMode(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "UnlockAll",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetIsPaused(value);
						// Resets the auto-save timer only when a menu controller exists.
						if (GameContext.GetCurrent().GetMenuController() != null)
						{
							GameContext.GetCurrent().GetMenuController().ResetAutoSaveTimer();
						}
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "AllowSingle",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetShowLeaderboard(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "SupporterPack",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.SetUseDebugCamera(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "DebugUi",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().ForceRefresh = value;
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "BotTesting",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().AllowReconnect = value;
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "ZoomTestingMode",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().IsActive = value;
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "WaterEntranceFirst",
					DefaultValue = GameContext.GetCurrent().IsDirty,
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().IsDirty = value;
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "IsPresentationMode",
					DefaultValue = GameContext.GetCurrent().GetDebugModeFlag(),
					Apply = delegate(bool value)
					{
						GameContext.SetIsEditorMode(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "EnableUnderWater",
					DefaultValue = GameContext.AllowTelemetry,
					Apply = delegate(bool value)
					{
						GameContext.AllowTelemetry = value;
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "CreditsSecond",
					DefaultValue = GameContext.GetCurrent().GetLogEnabled(),
					Apply = delegate(bool value)
					{
						GameContext.GetCurrent().SetLogEnabled(value);
					}
				},
				new CheatMenu.CheatEntry
				{
					Label = "ForceDemo",
					DefaultValue = false,
					Apply = delegate(bool value)
					{
						// Can only turn replays on; unticking leaves EnableReplays as it was.
						GameContext.EnableReplays = (GameContext.EnableReplays || value);
					}
				}
			};

			/// <summary>
			/// A struct kept in an array, so the code writes through entries[i] or a ref to change
			/// the stored element rather than a copy.
			/// </summary>
			private struct CheatEntry
			{
				public string Label;

				public bool DefaultValue;

				public Action<bool> Apply;

				/// <summary>
				/// The live toggle state; comparing it with DefaultValue decides whether the label
				/// is saved.
				/// </summary>
				public bool CurrentValue;
			}
		}
	}
}
