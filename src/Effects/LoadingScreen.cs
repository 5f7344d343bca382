/*
 * Loads the content used by a loading screen on top of AssetLibrary. LoadSpriteAtlas pulls a fixed
 * set of textures through the content manager into the sprites dictionary, and GetPrimaryColor
 * parses the localization table from Content/text.csv. BuildInstanceList registers each model
 * handed to its callback by LoadModelGroups and appends that model's mesh nodes to the shared
 * instances list under a lock.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Effects
{
    public class LoadingScreen : global::Profiles.AssetLibrary
    {
        public LoadingScreen(Microsoft.Xna.Framework.Content.ContentManager content) : base(content)
        {
        }

        public bool LoadedFiles()
        {
            return this.filesLoaded;
        }

        public System.Collections.Generic.Dictionary<global::Protocols.Strings.LanguageID, System.Collections.Generic.Dictionary<global::Protocols.Strings.Instance, string>> GetPrimaryColor()
        {
            return global::Protocols.LocalizationCsvReader.ReadLocalizationTable(TitleContainer.OpenStream("Content/text.csv"));
        }

        public override void LoadSpriteAtlas()
        {
            // Assigning a new dictionary discards any sprites from an earlier call, so afterwards
            // the atlas holds only the three names listed below.
            this.sprites = new System.Collections.Generic.Dictionary<string, global::Discord.Entry>(global::Scripting.DelegateEqualityComparer<string>.Default());
            string[] array = new string[]
            {
                "Buttons/DEBUG",
                "Textures/Blueprint_Skewed_1080p",
                "Textures/Blueprint_Skewed_4K"
            };
            for (int i = 0; i < array.Length; i++)
            {
                string text = array[i];
                Microsoft.Xna.Framework.Graphics.Texture2D texture2D = contentManager.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("sprites/" + text);
                // Keys are the short names, while the stored path keeps the sprites/ prefix; both
                // rectangles cover the whole texture, so a 64 by 32 texture gets (0, 0, 64, 32)
                // twice.
                this.sprites[text] = new global::Discord.Entry(texture2D, new Rectangle(0, 0, texture2D.Width, texture2D.Height), new Rectangle(0, 0, texture2D.Width, texture2D.Height), "sprites/" + text, false, 1f);
            }
        }

        protected override void BuildInstanceList()
        {
            global::Profiles.AssetLibrary.LoadModelGroups(delegate(global::Contracts.ModelAsset model)
            {
                // A later model with the same name replaces the earlier entry in modelGroups, but
                // its nodes are still appended to instances.
                this.modelGroups[model.Name] = model;
                using (var enumerator = model.GetMeshLists().GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        List<global::Contracts.MeshNode> list = enumerator.Current;
                        using (List<global::Contracts.MeshNode>.Enumerator enumerator2 = list.GetEnumerator())
                        {
                            while (enumerator2.MoveNext())
                            {
                                global::Contracts.MeshNode node;
                                lock (this.instances)
                                {
                                    node = enumerator2.Current;
                                    // Reading Count and adding inside one lock makes each node's
                                    // render order equal its index in instances, as long as every
                                    // writer takes the same lock: with three nodes already
                                    // present, the next node gets order 3 and becomes element 3.
                                    node.SetRenderOrder(this.instances.Count);
                                    this.instances.Add(node);
                                }
                            }
                        }
                    }
                }
            });
        }

        private readonly bool filesLoaded;
    }
}
