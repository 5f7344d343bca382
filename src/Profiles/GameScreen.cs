/*
 * Answers the IGameHost interface without loading any content: most lookups ignore their arguments
 * and return null, an empty collection or a freshly built empty object, and Stop, Pause, Resume,
 * SetLevel and Reset do nothing. The one stateful piece is the Loader created in the constructor,
 * which PickRandom, NextAngle and Speed all draw from. Font fields change only through private
 * setters. Readonly fields without an initializer, such as tint, clearColor, effect, postEffect
 * and isReady, are not set in the constructor, so they keep their default values and IsReady
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts;
using Discord;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Protocols;
using Statistics;

namespace Profiles
{
    public class GameScreen : IGameHost
    {
        private readonly bool isReady;

        private SpriteFont font;

        private SpriteFont monoFont;

        private SpriteFont titleFont;

        private SpriteFont smallFont;

        private SpriteFont largeFont;

        private readonly Color tint;

        private readonly Color clearColor;

        private Loader random;

        private readonly Microsoft.Xna.Framework.Matrix transform = Matrix.Identity;

        private readonly Effect effect;

        private readonly Effect postEffect;

        private readonly float volume = 0.005f;

        public GameScreen() : base()
        {
            this.random = new Loader();
        }

        /// <summary>
        /// Being an explicit interface implementation, this is reachable only through an IGameHost
        /// reference; it returns null, so callers get no audio manager.
        /// </summary>
        AudioManager IGameHost.Screen()
        {
            return null;
        }

        public SpriteFont Font()
        {
            return this.font;
        }
        
        private void SetFont(SpriteFont value)
        {
            this.font = value;
        }

        public SpriteFont MonoFont()
        {
            return this.monoFont;
        }

        private void SetMonoFont(SpriteFont value)
        {
            this.monoFont = value;
        }

        public SpriteFont TitleFont()
        {
            return this.titleFont;
        }

        private void SetTitleFont(SpriteFont value)
        {
            this.titleFont = value;
        }

        public SpriteFont SmallFont()
        {
            return this.smallFont;
        }

        private void SetSmallFont(SpriteFont value)
        {
            this.smallFont = value;
        }
        
        public SpriteFont LargeFont()
        {
            return this.largeFont;
        }

        private void SetLargeFont(SpriteFont value)
        {
            this.largeFont = value;
        }

        public Color Tint()
        {
            return this.tint;
        }

        public Color ClearColor()
        {
            return this.clearColor;
        }

        public float Scale()
        {
            return 0.1f;
        }

        public Matrix Transform()
        {
            return this.transform;
        }

        /// <summary>
        /// The index comes from NextIntBelow(array.Length), so a four-element array asks for a
        /// value below 4; GetValue returns the element as object, and the caller must cast it.
        /// </summary>
        public object PickRandom(Array array)
        {
            return array.GetValue(this.random.NextIntBelow(array.Length));
        }

        /// <summary>
        /// NextDouble is scaled by 2 times pi, so a draw of 0.25 gives about 1.5708, a quarter turn
        /// in radians.
        /// </summary>
        public float NextAngle()
        {
            return 2f * (float)this.random.NextDouble() * 3.1415927f;
        }
        
        public float Speed()
        {
            // The result is the integer from NextIntInRange(0, 4) times half pi, so a draw of 2
            // gives pi, about 3.1416, and a draw of 0 gives 0.
            return 0.5f * this.random.NextIntInRange(0, 4) * 3.1415927f;
        }
        
        public ModelAsset FindAsset(string name)
        {
            // The name is ignored; each call builds a new model from an empty animation-type
            // dictionary, Color.Black and two fixed strings.
            return new ModelAsset(new Dictionary<AnimationData.Type, List<MeshNode>>(global::Scripting.DelegateEqualityComparer<AnimationData.Type>.Default()), Color.Black, "null model", string.Empty);
        }

        public MeshNode FindSlot(int index)
        {
            // The index is ignored; each call returns a new node built from MeshBuilder(0) and
            // null.
            return new MeshNode(new MeshBuilder(0), null);
        }

        public int ReadyCount()
        {
            return 0;
        }

        public MeshNode CreateAsset(string name, AnimationData.Type type = AnimationData.Type.Idle)
        {
            // Forwards to FindSlot(0), so name and type have no effect.
            return this.FindSlot(0);
        }

        public ModelAsset LoadModel(string name, AnimationData.Type type = AnimationData.Type.Idle, int variant = 0)
        {
            return null;
        }

        /// <summary>
        /// A call with a single string binds to this overload rather than the one with defaults,
        /// since C# prefers a candidate that needs no default arguments; both overloads return
        /// null.
        /// </summary>
        public ModelAsset LoadModel(string name)
        {
            return null;
        }

        public Entry LoadSettings(string name)
        {
            return null;
        }

        public Color ColorAt(int index)
        {
            // The index goes straight to the static palette shared through AssetLibrary, with no
            // range check here.
            return global::Profiles.AssetLibrary.colorPalette[index];
        }

        public Strings.Instance[] Meshes()
        {
            return new Strings.Instance[0];
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void Resume()
        {
        }

        public Loader GetService(Type type)
        {
            // Each call returns a new Loader, separate from the one behind the random helpers, and
            // the type argument is not used.
            return new Loader();
        }

        public Tile LoadEntries(string name)
        {
            return null;
        }

        public void SetLevel(int level)
        {
            
        }

        public AnimationCache GetAnimationCache()
        {
            return new AnimationCache();
        }

        public SpriteAnimation FindNode(string name)
        {
            return null;
        }

        /// <summary>
        /// No sprites are loaded here, so there are no layers.
        /// </summary>
        public List<Entry> Layers()
        {
            return new List<Entry>();
        }

        /// <summary>
        /// No entity definitions are loaded here, so neither the key nor the fallback resolves.
        /// </summary>
        public Support.Resolved LoadOrDefault(string name, string fallback = null)
        {
            return null;
        }

        public void Reset()
        {
            
        }
        
        public string GetDisplayName(int index)
        {
            return "test name";
        }

        public Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>> GetLocalizedText()
        {
            Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>> dictionary = new Dictionary<Strings.LanguageID, Dictionary<Strings.Instance, string>>(global::Scripting.DelegateEqualityComparer<Strings.LanguageID>.Default());
            // Enum.GetValues can list the same value more than once when names alias it; the
            // indexer overwrites instead of throwing, so each language ends up with exactly one
            // empty inner dictionary.
            foreach (Strings.LanguageID key in Enum.GetValues(typeof(Strings.LanguageID)).Cast<Strings.LanguageID>())
            {
                dictionary[key] = new Dictionary<Strings.Instance, string>(global::Scripting.DelegateEqualityComparer<Strings.Instance>.Default());
            }
            return dictionary;
        }

        public Dictionary<Binding, Tile> GetGroups(string name)
        {
            // A new empty dictionary on every call, so changes a caller makes are not kept.
            return new Dictionary<Binding, Tile>(global::Scripting.DelegateEqualityComparer<Binding>.Default());
        }

        public string GetPath(string name)
        {
            return string.Empty;
        }

        public Effect Effect()
        {
            return this.effect;
        }

        public bool IsReady()
        {
            return this.isReady;
        }

        public Effect PostEffect()
        {
            return this.postEffect;
        }

        public float Volume()
        {
            return this.volume;
        }
    }
}
