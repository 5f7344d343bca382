/*
 * Keeps loaded effects by content name and can rebuild them while the game runs. Effects are first
 * loaded through the main content manager. RecompileChanged finds source .fx files written after
 * the last check and passes each one to CompileShader. CompileShader runs the content builder,
 * copies the built .xnb into the Content folder and reloads every known effect through a fresh
 * content manager. The dictionary and the reload manager are then replaced together, so callers
 * should fetch effects again after a reload rather than keep old references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Scripting;
using Discord;
using Profiles;
using Protocols;
using App.Contracts;
using Support;

namespace Contracts
{
    public class ShaderManager
    {
        /// <summary>
        /// Collects the builder's standard output lines, appended with no separators.
        /// </summary>
        private sealed class CompilerOutput
        {
            public StringBuilder Output;

            internal void AppendOutput(object sender, DataReceivedEventArgs e)
            {
                this.Output.Append(e.Data);
            }
        }

        /// <summary>
        /// Relative to the process working directory; both the builder's location and the copied
        /// .xnb path depend on it.
        /// </summary>
        private const string ContentSourceDirectory = "../../../../GameEngine/Content";

        private const string CompilerExecutable = "mgcb.exe";

        private Microsoft.Xna.Framework.Content.ContentManager content;

        private DateTime lastCheck;

        /// <summary>
        /// A content manager caches assets by name, so reloads use this separate manager, which can
        /// be unloaded and replaced without touching the main one.
        /// </summary>
        private Microsoft.Xna.Framework.Content.ContentManager reloadContent;

        private GraphicsDevice device;

        public Dictionary<string, Effect> Effects;

        public ShaderManager(Microsoft.Xna.Framework.Content.ContentManager Content, GraphicsDevice Device)
        {
            this.content = Content;

            // Set up GraphicsDevice
            this.device = Device;

            // Load in effects
            this.Effects = new Dictionary<string, Effect>(DelegateEqualityComparer<string>.Default());
            this.LoadEffect("shaders/shadowShader");

            // Set up reload stuff
            this.reloadContent = new Microsoft.Xna.Framework.Content.ContentManager(this.content.ServiceProvider, this.content.RootDirectory);
            // Starting the clock at construction means only files edited after start-up are
            // rebuilt.
            this.lastCheck = DateTime.Now;
        }

        public void RecompileChanged()
        {
            string[] files = Directory.GetFiles(ShaderManager.ContentSourceDirectory, "*.fx");
            foreach (string path in files)
            {
                DateTime lastWriteTime = File.GetLastWriteTime(path);
                // lastCheck moves to the write time of each file compiled in this pass.
                if (lastWriteTime > this.lastCheck)
                {
                    this.CompileShader(path);
                    this.lastCheck = lastWriteTime;
                }
            }
        }

        public void CompileShader(string path)
        {
            ShaderManager.CompilerOutput output = new ShaderManager.CompilerOutput();
            string text = Path.GetFileNameWithoutExtension(path);
            // Builds only <name>.fx for the DesktopGL platform and Reach profile, with the effect
            // importer and processor, running inside the source directory.
            Process process = new Process
            {
                StartInfo =
                {
                    FileName = ShaderManager.CompilerExecutable,
                    Arguments = string.Concat(new string[]
                    {
                        "/platform:",
                        "DesktopGL",
                        " /config: /profile:",
                        "Reach",
                        " /compress:False /importer:EffectImporter /processor:EffectProcessor /processorParam:DebugMode=Auto \"/build:",
                        text,
                        ".fx\""
                    }),
                    CreateNoWindow = true,
                    WorkingDirectory = ShaderManager.ContentSourceDirectory,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                }
            };
            string value = null;
            output.Output = new StringBuilder();
            process.OutputDataReceived += new DataReceivedEventHandler(output.AppendOutput);
            try
            {
                process.Start();
                // Standard output is read asynchronously into the collector while standard error
                // is read to the end on this thread, so neither pipe can fill up and stall the
                // builder.
                process.BeginOutputReadLine();
                value = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Console.Write(value);
                // The builder is expected to leave the .xnb beside the source. The copy overwrites
                // the one under the running game's Content folder.
                string sourceFileName = "../../../../GameEngine/Content/" + text + ".xnb";
                string destFileName = "Content/" + text + ".xnb";
                File.Copy(sourceFileName, destFileName, true);
                // A fresh manager is needed because the current one would return its cached
                // effects instead of reading the new file.
                Microsoft.Xna.Framework.Content.ContentManager contentManager = new Microsoft.Xna.Framework.Content.ContentManager(this.reloadContent.ServiceProvider, this.reloadContent.RootDirectory);
                Dictionary<string, Effect> dictionary = new Dictionary<string, Effect>(DelegateEqualityComparer<string>.Default());
                // Every registered effect is reloaded, not only the one just built.
                foreach (string key in this.Effects.Keys)
                {
                    Effect value2 = contentManager.Load<Effect>(key);
                    dictionary.Add(key, value2);
                }
                // The old reload manager is unloaded only after all new effects have loaded.
                this.reloadContent.Unload();
                this.reloadContent.Dispose();
                this.reloadContent = contentManager;
                this.Effects = dictionary;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing builder or a failed load, is only written to the
                // console. Effects and the reload manager are then left unchanged.
                Console.Write(ex.ToString());
            }
        }

        /// <summary>
        /// Performs the same reload without building, and also hands the new shadow shader to the
        /// view manager. It throws if that key was never loaded.
        /// </summary>
        public void ReloadEffects()
        {
            Microsoft.Xna.Framework.Content.ContentManager contentManager = new Microsoft.Xna.Framework.Content.ContentManager(this.reloadContent.ServiceProvider, this.reloadContent.RootDirectory);
            Dictionary<string, Effect> dictionary = new Dictionary<string, Effect>(DelegateEqualityComparer<string>.Default());
            foreach (string key in this.Effects.Keys)
            {
                Effect value = contentManager.Load<Effect>(key);
                dictionary.Add(key, value);
            }

            this.reloadContent.Unload();
            this.reloadContent.Dispose();
            this.reloadContent = contentManager;
            this.Effects = dictionary;

            GameContext.GetCurrent().GetViewManager().SetEffect(Effects["shaders/shadowShader"]);
        }

        public Effect GetEffect(string name)
        {
            // Unknown names throw KeyNotFoundException.
            return this.Effects[name];
        }

        public void LoadEffect(string name)
        {
            // Loading a name twice keeps the first effect.
            if (!this.Effects.ContainsKey(name))
            {
                Effect value = this.content.Load<Effect>(name);
                this.Effects.Add(name, value);
            }
        }

    }
}
