/*
 * Builds the audio settings menu with two percentage sliders, one for effects volume and one for
 * music volume. Each slider starts at the session's current volume times 100, rounded. On each
 * later pick it applies the volume as a 0 to 1 fraction and stores the whole percent in settings.
 * The start handler returns to SettingsScreen.
 */
using System;
using Entities;
using Gameplay;
using Profiles;
using Protocols;
using Scripting;
namespace Screens
{
    public partial class AudioScreen : GameModeBase
    {
        public override void BuildItems()
        {
            SetModName("Audio");
            var soundManager = GameContext.GetCurrent().GetUserSession();
            var menu = new MenuBuilder();
            // Example: an effective volume of 0.456 starts the slider at 46. Picking 30 applies
            // 0.3 and saves 30.
            var sfxSlider = new VolumeSlider(Strings.Instance.SoundVolume, (int)Math.Round(soundManager.GetEffectiveEffectsVolume() * 100.0f), (a) =>
            {
                soundManager.ApplyEffectsVolume(a / 100.0f);
                GameContext.GetCurrent().GetSettings().SetInt("soundvolume", a);
            });
            var musicSlider = new VolumeSlider(Strings.Instance.MusicVolume, (int)Math.Round(soundManager.GetEffectiveMusicVolume() * 100.0f), (a) =>
            {
				soundManager.ApplyMusicVolume(a / 100.0f);
				GameContext.GetCurrent().GetSettings().SetInt("musicvolume", a);
            });
            menu.Add(sfxSlider);
            menu.Add(musicSlider);

            menu.Attach(this);
            SetStartHandler((q, r) =>
            {
                NavigateTo(q, new SettingsScreen());
            }, false);
            SetNetworked(false);
        }

        public AudioScreen() : base(Switch.Off)
        {

        }

        private partial class VolumeSlider : SelectorControl<int>
        {
            private Action<int> valueChanged;

            /// <summary>
            /// Whole percents from 0 to 100, starting at value. valueChanged gets each later pick.
            /// </summary>
            public VolumeSlider(Strings.Instance label, int value, Action<int> valueChanged) : base(label, Switch.Off)
            {
                for (int percent = 0; percent <= 100; percent++)
                {
                    items.Add(new Callbacks.ItemSlot<int>(percent, percent.ToString()));
                }
                // The value is used as an index, which works because entry i holds percent i.
                SelectIndex(value);
                // If SelectIndex reaches Attach, valueChanged is still null at that point, so the
                // ?. skips the callback.
                this.valueChanged = valueChanged;
            }

            protected override void Attach(int i)
            {
                base.Attach(i);
                valueChanged?.Invoke(SelectedValue());
            }
        }
    }
}
