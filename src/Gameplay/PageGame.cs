/*
 * Runs two lobby buttons that are driven by per-frame Apply calls. SaveGameButton shows when the
 * chosen save was made and opens a save list. DailyChallengeButton opens a dialog that applies a
 * weekly challenge code to the lobby. Both share one input pattern: hide when unavailable, ignore
 * input for ten frames after a renderer transition, highlight while a unit confirms over the box,
 * act on press and click on release. Initialize creates the synced senders that Serialize pushes,
 * so it must run before any Serialize call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Contracts;
using Callbacks;
using Components;
using Contracts;
using Core;
using Layout;
using Profiles;
using Protocols;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Gameplay
{
    public class SaveGameButton : ScoreRow, IMovement, Scripting.IUpdatable
    {
        /// <summary>
        /// The senders are pushed in a fixed order. SlotIndex and SlotChanged are null until
        /// Initialize has run.
        /// </summary>
        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(SlotIndex, SlotChanged, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        /// <summary>
        /// Syncs the row's value as a byte. Initialize's getter narrows the value to a byte, and
        /// the setter turns it back into a Kind.
        /// </summary>
        protected Sender SlotIndex;
        /// <summary>
        /// Syncs SaveSlot as a long through the property below, so a received value also refreshes
        /// the shown text.
        /// </summary>
        private Sender SlotChanged;

        /// <summary>
        /// A positive value is read as a UTC file time and shown as a localized local date plus a
        /// short time. Zero or a negative value restores the choose-save prompt.
        /// </summary>
        private long SaveSlot
        {
            get
            {
                return _saveSlot;
            }
            set
            {
                _saveSlot = value;
                if (_saveSlot > 0)
                {
                    // The > 0 check keeps negative values away from FromFileTimeUtc, which throws
                    // on them.
                    var dt = DateTime.FromFileTimeUtc(_saveSlot).ToLocalTime();
                    var text = DateTimeExtensions.ToLocalizedDate(dt) + " " + DateTimeExtensions.ToShortTime(dt);
                    this.SetValueText(text, Axis.Option1);
                }
                else
                {
                    this.SetValueText(Strings.GetText(Strings.Instance.BtnChooseSaveGame), Axis.Option1);
                }
                SlotChanged.Remove(this);
            }
        }

        private long _saveSlot;

        public override void Initialize()
        {
            base.Initialize();
            // Both senders reach the button through casts of the entity they are given, so they
            // only work on a SaveGameButton or ScoreRow.
            SlotChanged = LqFactory.Create<long>(Priority.Medium, entity => (entity as SaveGameButton).SaveSlot, (entity, value) => (entity as SaveGameButton).SaveSlot = value);
            SlotIndex = LqFactory.Create<byte>(Priority.Medium, entity => (byte)(entity as ScoreRow).GetValue(), (entity, value) => (entity as ScoreRow).SetValue((Kind)value));
        }

        /// <summary>
        /// Counts the frames of input to skip after a transition. While transitioning it is reset
        /// to 10, then Apply returns early on the next ten calls (10 down to 0) and first reads
        /// input on the eleventh.
        /// </summary>
        int initialDelay = 10;

        public bool IsEnabled = true;

        public SaveGameButton() : base(Switch.On)
        {
            // The button is usable only where save files are supported and replays are off.
            // Otherwise Apply hides the value box every frame.
            IsEnabled = SaveFileSystem.IsSupported() && !GameContext.EnableReplays;

            this.SetLabelText(Strings.GetText(Strings.Instance.SaveGameLabel), Axis.Option0);
            this.SetValueText(Strings.GetText(Strings.Instance.BtnChooseSaveGame), Axis.Option1);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        /// <summary>
        /// Only a confirm while the game window has focus counts, so a click made in another
        /// window does not open the save list.
        /// </summary>
        bool Continue(Worker p)
        {
            return p.IsConfirmPressed && Statistics.GameApp.IsWindowActive();
        }

        public void Apply(UpdateContext context)
        {
            if (IsEnabled == false)
            {
                valueBox.SetActive(false);
                return;
            }

            if (GameContext.GetCurrent().GetRenderer().IsTransitioning())
            {
                initialDelay = 10;
                return;
            }

            if (initialDelay > 0)
            {
                initialDelay--;
                return;
            }

            // The box is active only while some unit for which Continue holds is inside it.
            valueBox.SetActive(valueBox.FindInside(context.Input.GetUnits(), Continue) != null);

            var p = valueBox.FindPressed(context.Input.GetUnits(), Continue);
            if (p != null)
            {
                // A press opens the save list for that worker.
                SelectItem(context, p);
            }

            p = valueBox.FindReleased(context.Input.GetUnits(), Continue);
            if (p != null)
            {
                // A release over the box fires the box's own click.
                valueBox.Click();
            }
        }

        public void SelectItem(UpdateContext context, Worker p)
        {
            // _SetLoadSlot is the callback for the list's choice. The worker's controller is
            // passed so the list opens for that player.
            MenuFactory.OpenSaveGameList(_SetLoadSlot, p.GetAssignedController());
        }

        public void OnSaveLoaded(string slot, LoadOptions loadSave)
        {
            // An empty slot name or missing options counts as no save, and the prompt text comes
            // back.
            if (string.IsNullOrEmpty(slot) || loadSave == null)
            {
                SaveSlot = 0;
                return;
            }

            // The load timestamp becomes a file time, and the SaveSlot setter formats it.
            SaveSlot = loadSave.Timestamp.ToFileTimeUtc();
        }

        /// <summary>
        /// The chosen slot is passed on only when the parent is a LobbyScreen. Otherwise the choice
        /// is dropped.
        /// </summary>
        private void _SetLoadSlot(string slot)
        {
            LobbyScreen go;
            if (ObjectLookup.TryCast<LobbyScreen, IMovable>(Parent, out go))
            {
                go.LoadSavegame(slot);
            }
        }
    }

    public class DailyChallengeButton : TextEntity, IMovement, Scripting.IUpdatable
    {
        protected Sender SlotIndex;

        public override void Serialize(ref LqBuffer buffer)
        {
            buffer.PushAll(SlotIndex, xNotifier, yNotifier, zNotifier, worldNotifier, parentNotifier, (Sender)Slot);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Syncs the text box's Kind as a byte. SetKind is called with false on receipt.
            SlotIndex = LqFactory.Create<byte>(Priority.Medium, entity => (byte)(entity as TextEntity).GetTextBox().GetKind(), (entity, value) => (entity as TextEntity).GetTextBox().SetKind((Kind)value, false));
        }

        int initialDelay = 10;

        public bool IsAvailable = true;

        public DailyChallengeButton() : base(Switch.On)
        {
            Attach(Hint.Alignment.Top);
            SetPosition(new Vector3(1.5f, 1.5f, 1f));
            // The button is unavailable in replay mode. The "..." text is shown until something
            // replaces it.
            IsAvailable = !GameContext.EnableReplays;
            SetText(Strings.Instance.None, "...", Axis.Option0, null);
        }

        public Scripting.Layer Layer()
        {
            return Scripting.Layer.Back;
        }

        /// <summary>
        /// Unlike SaveGameButton, this accepts a confirm regardless of window focus.
        /// </summary>
        bool Continue(Worker p)
        {
            return p.IsConfirmPressed;
        }

        public void Apply(UpdateContext context)
        {
            if (IsAvailable == false)
            {
                textBox.SetActive(false);
                return;
            }

            if (GameContext.GetCurrent().GetRenderer().IsTransitioning())
            {
                initialDelay = 10;
                return;
            }

            if (initialDelay > 0)
            {
                initialDelay--;
                return;
            }

            textBox.SetActive(textBox.FindInside(context.Input.GetUnits(), Continue) != null);

            var p = textBox.FindPressed(context.Input.GetUnits(), Continue);
            if (p != null)
            {
                StartChallenge(context, p);
            }

            p = textBox.FindReleased(context.Input.GetUnits(), Continue);
            if (p != null)
            {
                textBox.Click();
            }
        }


        /// <summary>
        /// Shared five-byte buffer. Every call overwrites all five bytes before encoding them.
        /// </summary>
        private static readonly byte[] CurrentWeeklyChallengeArray = new byte[5];
        /// <summary>
        /// Builds a key from the current UTC day and week numbers. The mask 0xFFFFF0 keeps only
        /// bits 4 to 23 of the seed, and those fill bytes 0 to 3 low byte first.
        /// </summary>
        private static string GetCurrentWeeklyChallenge()
        {
            var t = DateTime.UtcNow;
            var y = DateHelper.GetDayNumber(t);
            var w = DateHelper.GetWeekNumber(t);

            var seed = y * 819235193 + w;

            seed &= 0xFFFFF0;

            var id = 5;

            // For a non-negative day number this is 0 to 3.
            var day = y % 4;

            var d = CurrentWeeklyChallengeArray;
            d[0] = (byte)(seed & 0xFF);
            d[1] = (byte)((seed >> 8) & 0xFF);
            d[2] = (byte)((seed >> 16) & 0xFF);
            d[3] = (byte)((seed >> 24) & 0xFF);
            // Packs id 5 into the low five bits and the day into bits 5 and 6. For example, day 3
            // gives 5 | 96 = 101.
            d[4] = (byte)(id | (day << 5));

            // Slashes become dashes, and the last character is dropped. With standard Base64, five
            // bytes give eight characters, and the last one is a single padding '='.
            var key = Base64Codec.Encode(d, 0, -1).Replace('/', '-');
            key = key.Substring(0, key.Length - 1);
            return key;
        }

        public void StartChallenge(UpdateContext context, Worker p)
        {
            if (Parent is LobbyScreen)
            {
                var l = new List<LayoutElement>();
                OptInPanel begin = null;
                l.Add(MenuFactory2.CreateActionItem(Strings.GetText(Strings.Instance.WeeklyChallenge), () =>
                {
                    if (Parent is LobbyScreen)
                    {
                        // Waits for the stored weekly seed at index 0 and falls back to the
                        // locally built key when the fetch yields null.
                        var jsonn = GameApp.FileStorage.FetchWeeklySeed(0).Result ?? GetCurrentWeeklyChallenge();
                        if (jsonn != null)
                        {
                            var n = SaveCode.FromCode(jsonn);
                            // The code is applied only if it parses and the lobby is local. It
                            // then copies the code's seed, game mode and variant into the lobby's
                            // max players, mode and difficulty. The parent is checked again
                            // because the dialog may outlive the lobby.
                            if (n != null && Parent is LobbyScreen && !(Parent as LobbyScreen).IsRemote())
                            {
                                (Parent as LobbyScreen).SetMaxPlayers(n.GetSeed());
                                (Parent as LobbyScreen).SetGameMode(n.GetGameMode());
                                (Parent as LobbyScreen).SetDifficulty(n.GetVariant());
                            }
                        }

                        // The dialog closes whether or not a code was applied.
                        begin?.ExitScreen();
                    }
                }));
                begin = MenuFactory2.CreateListDialog(Strings.GetText(Strings.Instance.Seed), l, null, true, p.GetAssignedController());
            }
        }
    }
}
