/*
 * Holds an ordered list of frame entries and picks one from elapsed time, one frame per time unit,
 * wrapping back to the first. The folder constructor collects every asset-library layer whose name
 * starts with "sprites/" plus the folder, and falls back to a single debug entry when none match.
 * The other constructor takes the entries as given and only logs when the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Discord;
using Profiles;

// Wrapper for a series of images to act as a tickable animation
namespace Contracts
{
    public class SpriteAnimation
    {
        public SpriteAnimation(string folder, int sheetNumber, AssetLibrary game, bool mirrorAnims = true, float time_unit = 0.25f)
        {

            // The mirrorAnims argument is stored as the looping flag.
            this.looping = mirrorAnims;
            this.timeUnit = time_unit;
            this.frameSize = sheetNumber;
            folder = string.Concat("sprites/", folder);
            // This is a prefix match, so a folder name also picks up layers whose names merely
            // begin with it. Frame order is the library's enumeration order.
            this.SetFrames(Enumerable.ToList<Entry>(Enumerable.Where<Entry>(game.Layers(), (Entry entry) => entry.GetName().StartsWith(folder))));
            if (Enumerable.Count<Entry>(this.GetFrames()) == 0)
            {
                Log.Write("SpriteAnimation.SpriteAnimation() images.Count() == 0 for folder: " + folder, Log.LogLevel.Error);
                // Guarantees at least one frame, so time lookups never take a modulo by zero.
                this.GetFrames().Add(GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG"));

            }
        }

        public SpriteAnimation(int array, params Entry[] animation)
        {
            this.frameSize = array;
            this.timeUnit = 0.25f;
            this.SetFrames(Enumerable.ToList<Entry>(animation));
            if (this.GetFrames().Count == 0)
            {
                // Here the empty list is kept, so GetFrameByTime would throw on the modulo and
                // GetLastFrame on the index.
                Log.Write("SpriteAnimation.SpriteAnimation() images.Count() == 0", Log.LogLevel.Error);

            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public List<Entry> GetFrames()
        {
            return this.frames;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetFrames(List<Entry> array)
        {
            this.frames = array;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetFrameSize()
        {
            return this.frameSize;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsLooping()
        {
            return this.looping;
        }

        public Entry GetFrameByTime(double nowTime)
        {
            int num = 0;
            // With the default 0.25 unit and three frames, time 1.1 gives index 4, and 4 % 3
            // selects frame 1. Wrapping happens whatever IsLooping returns, and a negative time
            // gives a negative index.
            int num2 = (int)(nowTime / this.timeUnit) + num;
            return this.GetFrames()[num2 % this.GetFrames().Count<Entry>()];
        }

        public Entry GetLastFrame()
        {
            return this.GetFrames()[this.GetFrames().Count - 1];
        }

        public Entry GetFrame(int i)
        {
            // Indexes past the end return the debug entry instead of throwing; negative indexes
            // are not checked.
            if (this.GetFrames().Count<Entry>() <= i)
            {
                return GameContext.GetCurrent().GetScreenManager().LoadSettings("Buttons/DEBUG");
            }
            return this.GetFrames()[i];
        }

        private Texture2D texture;

        private List<Entry> frames;

        private readonly int frameSize;

        private float timeUnit;

        private readonly bool looping;


    }
}
