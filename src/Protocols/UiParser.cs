/*
 * Builds a tree of layout elements from a JSON ui description and keeps parts of that tree
 * refreshable. LoadUi fetches the source, strips whole-line // comments and tokenizes it into a
 * flat token list. It then reads style classes, templates and the root element in that order.
 * ParseElement walks the tokens recursively: it creates elements through a name-to-factory table,
 * applies attributes through registered property binders and expands "if", "for" and "macro"
 * forms. Elements given a FormId are kept in namedElements, which event handlers, form-data
 * requests and Reparse read and write. When a parse used cached responses, a reparse is chained
 * onto the timer task; it runs on a pool thread, where request sources skip the cache, and its
 * result replaces the old element in its parent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using GameEngine;
using Callbacks;
using Components;
using Contracts;
using Discord;
using Effects;
using Game.Terrain;
using Interop2;
using Presentation;
using Profiles;
using Screens;
using Scripting;
using Statistics;
using Support;

namespace Protocols
{
    /// <summary>
    /// Class that parses a ui json definition.
    /// </summary>
    class UiParser
    {
        /// <summary>
        /// Managed thread id of the constructing thread; ThreadIsMainThread compares against it to
        /// decide whether responses may come from the cache and whether a failed reparse rethrows.
        /// </summary>
        int mainThreadId;
        /// <summary>
        /// Tail of a chain of background work. Each scheduler replaces it with
        /// timer.ContinueWith(...), so reparses, replay loading and reports run one after another.
        /// IsLoading and the loading indicator read its status.
        /// </summary>
        Task timer;
        /// <summary>
        /// Generation counter raised by every Reparse call; a delayed reparse compares its captured
        /// value with it and gives up if another Reparse started in the meantime.
        /// </summary>
        int id = 0;

        /// <summary>
        /// Selects how ApplyAttribute converts an attribute's string value before handing it to a
        /// binder. Bool compares case-insensitively with "true", Color reads hex, Float and Vector4
        /// use the invariant culture and Int uses int.Parse. Event builds a callback from an event
        /// handler, Element looks up a named element, and String and Enum pass the text unchanged.
        /// </summary>
        public enum PropertyType
        {
            Bool,
            String,
            Float,
            Color,
            Vector4,
            Enum,
            Event,
            Int,
            Element
        }

        /// <summary>
        /// A dictionary containing handler functions to create a ui element based on its type.
        /// </summary>
        static Dictionary<string, Func<List<string>, LayoutElement>> typeParser = new Dictionary<string, Func<List<string>, LayoutElement>>();

        /// <summary>
        /// Static table from attribute key to binder, filled through RegisterProperty and shared by
        /// every instance. Keys without a binder have no effect, except class, OnButtonPress and
        /// FormId, which ApplyAttribute handles itself.
        /// </summary>
        static Dictionary<string, PropertyBinder> attributeParser = new Dictionary<string, PropertyBinder>();

        /// <summary>
        /// Returns the live static dictionary, not a copy. Each instance copies it when
        /// constructed, so factories added to it later reach only instances created afterwards.
        /// </summary>
        public static Dictionary<string, Func<List<string>, LayoutElement>> GetStaticElementFactories()
        {
            return typeParser;
        }

        /// <summary>
        /// Initializes the typeParser with the built in element types.
        /// </summary>
        static UiParser()
        {
            // Each factory receives the arguments that follow the type name in the element array,
            // as token text. The factories index that list directly, so each type needs at least
            // as many arguments as it reads.
            typeParser.Add("div", (List<string> attributes) => { return new StackPanel(); });
            typeParser.Add("CrtPlayer", (List<string> attributes) => { return new WorkerPortrait(); });
            typeParser.Add("gridDiv", (List<string> attributes) => { return new GridContainer(); });
            // Spacer size comes from one invariant-culture float; minWidth sets only x and
            // minHeight only y.
            typeParser.Add("minWidth", (List<string> attributes) => { return new Profiles.Spacer(new Vector2(ParseFloat(attributes[0]), 0f)); });
            typeParser.Add("minHeight", (List<string> attributes) => { return new Profiles.Spacer(new Vector2(0f, ParseFloat(attributes[0]))); });
            // Argument order in the file is width, height, then the encoded image data, which
            // LoadSizedImage takes in a different order.
            typeParser.Add("image", (List<string> attributes) => { return LoadSizedImage(attributes[2], attributes[0], attributes[1]); });
            typeParser.Add("avatar", (List<string> attributes) => { return new AvatarNode(Base64Codec.Decode(attributes[0])); });
            typeParser.Add("lr", (List<string> attributes) => { return new ToggleChildrenNode(); });
            typeParser.Add("radial", (List<string> attributes) => { return new RadialLayoutNode(); });
            typeParser.Add("radialElement", (List<string> attributes) => { return new TextLabelNode(attributes[0], attributes[1], null); });
            typeParser.Add("textI", (List<string> attributes) => { return CreatePromptText(attributes); });
            typeParser.Add("textB", (List<string> attributes) => { return CreateButtonPrompt(attributes, false); });
            typeParser.Add("textBB", (List<string> attributes) => { return CreateButtonPrompt(attributes, true); });
            typeParser.Add("text", (List<string> attributes) => { return new TextLabel(attributes[0], false); });
            typeParser.Add("textU", (List<string> attributes) => { return new TextLabel(attributes[0], true); });
            typeParser.Add("textL", (List<string> attributes) => { return new TextLabel(TranslateLabel(attributes[0]), false); });
            typeParser.Add("textlong", (List<string> attributes) => { return MenuFactory2.CreateLineList(attributes[0], ParseFloat(attributes[1])); });
            typeParser.Add("textsystem", (List<string> attributes) => { return new ImageElement(attributes[0], ParseFloat(attributes[1])); });
            typeParser.Add("playername", (List<string> attributes) => { return new TextureLabel(attributes[0], attributes[1], ParseFloat(attributes[2]), ParseBool(attributes[3])); });
            typeParser.Add("playernameWithBlocking", (List<string> attributes) => { return new TextureLabel(attributes[0], attributes[1], ParseFloat(attributes[2]), ParseBool(attributes[3])); });
            typeParser.Add("tr", (List<string> attributes) => { return new MaxLayoutNode(); });
            typeParser.Add("sWidth", (List<string> attributes) => { return new StackPanel() { SameWidthId = attributes[0] }; });
            // aText and aTextL wrap one label in a StackPanel and align it by the Align member
            // named in the second argument; Enum.Parse throws on an unknown name. aTextL resolves
            // its first argument as a Strings.Instance id and throws if the id is unknown, unlike
            // textL, which falls back to the raw text.
            typeParser.Add("aText", (List<string> attributes) => { StackPanel m = new StackPanel(); var e = new TextLabel(attributes[0], false); ((ContainerBase)m).AddChild(e); e.Orientation = AxisMatch.None; e.Alignment = (Align)Enum.Parse(typeof(Align), attributes[1]); return m; });
            typeParser.Add("aTextL", (List<string> attributes) => { StackPanel m = new StackPanel(); var e = new TextLabel(Strings.GetText((Strings.Instance)Enum.Parse(typeof(Strings.Instance), attributes[0])), false); ((ContainerBase)m).AddChild(e); e.Orientation = AxisMatch.None; e.Alignment = (Align)Enum.Parse(typeof(Align), attributes[1]); return m; });
            // Loads the settings named "Characters/Worker_" followed by the first argument through
            // the current screen manager.
            typeParser.Add("modelIcon", (List<string> attributes) => { return new ScalableNode(GameContext.GetCurrent().GetScreenManager().LoadSettings("Characters/Worker_" + attributes[0]), 1f); });
            typeParser.Add("switch", (List<string> attributes) => { return new SwitchGroup(); });
            typeParser.Add("YesBack", (List<string> attributes) => { return MenuFactory2.BuildSelectBackMenu(); });
            typeParser.Add("Back", (List<string> attributes) => { return MenuFactory2.BuildSelectBackMenu(); });
            typeParser.Add("toggleB", (List<string> attributes) => { return new ToggleIndicator(); });
            typeParser.Add("select", (List<string> attributes) => { return new OptionSelector(0); });
            typeParser.Add("HoverSwitch", (List<string> attributes) => { return new SelectableGroup(); });
            typeParser.Add("UiProgress", (List<string> attributes) => { return new AxisBlendControl(ParseFloat(attributes[0])); });
            // The second argument must be "true" or "false" in any letter case, as bool.Parse
            // requires.
            typeParser.Add("UiToggleBlock", (List<string> attributes) => { return new Checkbox(attributes[0], bool.Parse(attributes[1]), "✓", "×"); });
            // Starts checked according to GameApp.Profiler.CanJoin for the name in the first
            // argument, and reports each toggle back through NotifyLobbyChange with the same name.
            typeParser.Add("UiUGCPlayerBlockToggleBlock", (List<string> attributes) => {
                bool active = GameApp.Profiler.CanJoin(attributes[0], false);
                var tbb = new Checkbox("", active, "(" + Strings.GetText(Strings.Instance.Blocked) + ")", "-");
                tbb.Toggled += (bool s) => { GameApp.Profiler.NotifyLobbyChange(attributes[0], s); };
                return tbb;
            });

            // Registered as null only so that ParseElement's known-type check accepts "macro".
            // ParseElement expands macros itself and never calls this entry.
            typeParser.Add("macro", null);
        }

        /// <summary>
        /// Receives the name of a translation id and returns the current translation.
        /// </summary>
        /// <param name="s">the name of the translation id</param>
        /// <returns>the translation, or s if s is no known id</returns>
        static string TranslateLabel(string s)
        {
            // Unknown ids are logged as errors and the text is returned as given, so a mistyped
            // label id shows up as raw text instead of failing the parse.
            Strings.Instance id;
            if (Enum.TryParse<Strings.Instance>(s, out id))
            {
                return Strings.GetText(id);
            } else
            {
                Log.Write("Translation Label declaration not found: " + s, Log.LogLevel.Error);
            }
            return s;
        }

        /// <summary>
        /// Arguments are: text, {binding names}.
        /// </summary>
        private static RichText CreatePromptText(List<string> arg)
        {
            // Each argument after the text is looked up by name as a node in the current screen
            // manager, and the resulting list is handed with the text to
            // Strings.BuildPromptFromBindings.
            var host = GameContext.GetCurrent().GetScreenManager();
            var l = arg[0];
            var bindings = arg.Skip(1).Select((a) => host.FindNode(a)).ToList();
            return new RichText(Strings.BuildPromptFromBindings(l, bindings), false);
        }

        /// <summary>
        /// Creates a button prompt with the text arg[0] and the buttons named by arg[1-n].
        /// </summary>
        /// <param name="arg">arg[0] : the text of the prompt; arg[1-n]: names of the buttons</param>
        /// <param name="translation">if true, arg[0] is treated as a translation id</param>
        private static Profiles.ButtonPrompt CreateButtonPrompt(List<string> arg, bool translation = false)
        {
            var id = arg[0];
            if (translation)
            {
                // With translation on, the text must name a Strings.Instance member; Enum.Parse
                // throws otherwise.
                id = Strings.GetText((Strings.Instance)Enum.Parse(typeof(Strings.Instance), id));
            }
            GameContext.GetCurrent().GetScreenManager();
            // Every further argument must be a ControllerState.Button member name.
            var buttons = arg.Skip(1).Select((a) => { return (ControllerState.Button)Enum.Parse(typeof(ControllerState.Button), a); }).ToArray();
            return new Profiles.ButtonPrompt(id, buttons);
        }

        /// <param name="path">path of the image</param>
        /// <param name="arg1">pixels width</param>
        /// <param name="arg2">pixels height</param>
        private static ScaledBytesNode LoadSizedImage(string path, string arg1, string arg2)
        {
            // int.Parse uses the current culture, unlike ParseFloat.
            var width = int.Parse(arg1);
            var height = int.Parse(arg2);
            return new ScaledBytesNode(Base64Codec.Decode(path), width, height);
        }

        /// <summary>
        /// Accepts one value or four, separated by ';' and optionally wrapped in parentheses, which
        /// become spaces that float.Parse tolerates. Example: "(1;0.5;0;1)" gives (1, 0.5, 0, 1),
        /// and "2" gives (2, 2, 2, 2).
        /// </summary>
        public static Vector4 ParseVector4(string s)
        {
            s = s.Replace('(', ' ');
            s = s.Replace(')', ' ');
            var values = s.Split(new char[] { ';' }).Select((f) => { return ParseFloat(f); }).ToArray();
            if (values.Length == 1) return new Vector4(values[0]);
            return new Vector4(values[0], values[1], values[2], values[3]);
        }

        /// <summary>
        /// Pairs the setter that writes a converted value onto an element with the PropertyType
        /// that picks the conversion.
        /// </summary>
        private struct PropertyBinder
        {
            public Action<LayoutElement, object> Apply;
            public PropertyType Type;

            public static PropertyBinder Create(Action<LayoutElement, object> apply, PropertyType type)
            {
                return new PropertyBinder() { Apply = apply, Type = type };
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a key that is already registered, so each
        /// attribute key can be bound only once for the whole process.
        /// </summary>
        public static void RegisterProperty(string key, Action<LayoutElement, object> func, PropertyType pt)
        {
            attributeParser.Add(key, PropertyBinder.Create(func, pt));
        }

        /// <summary>
        /// Moves index past the token at index and every token nested in it. Tokens are in document
        /// order, and nested ones start before their container's End, so every token whose Start is
        /// at most that End belongs to it. Example: for ["a",["b","c"]] with index on the inner
        /// array, the inner array, "b" and "c" are all skipped.
        /// </summary>
        static private void SkipToken(ref int index, List<JsonParser.JsonNode> tokens)
        {
            var end = tokens[index].End;
            while (index < tokens.Count && (tokens[index].Start <= end))
            {
                index++;
            }
        }

        /// <summary>
        /// Fetches and caches source text for LoadSource. Its CacheHits counter is reset before a
        /// reparse and checked afterwards to decide whether a fresh background reparse is needed.
        /// </summary>
        private ResponseCache responseCache = new ResponseCache();
        /// <summary>
        /// Named JSON data for "for" loops; each entry keeps the token list together with the text
        /// its offsets refer to.
        /// </summary>
        private Dictionary<string, Pair<List<JsonParser.JsonNode>, string>> dataSources = new Dictionary<string, Pair<List<JsonParser.JsonNode>, string>>();
        /// <summary>
        /// Maps an event name to a builder that turns the ':'-separated arguments into a panel
        /// callback. Used by Event attributes, OnButtonPress and menu entries, and shared with
        /// child parsers.
        /// </summary>
        private Dictionary<string, Func<string[], StackPanel.ContainerCallback>> eventHandlers = new Dictionary<string, Func<string[], StackPanel.ContainerCallback>>();
        /// <summary>
        /// Concurrent, as a delayed reparse fills it on a pool thread while the ui callbacks read and
        /// set it on the main thread.
        /// </summary>
        private ConcurrentDictionary<string, LayoutElement> namedElements = new ConcurrentDictionary<string, LayoutElement>();
        /// <summary>
        /// Entries by numeric id, set through SetImage and read by textureT elements.
        /// </summary>
        private Dictionary<int, Entry> entries = new Dictionary<int, Entry>(DelegateEqualityComparer<int>.Default());
        /// <summary>
        /// Starts as a copy of the static factories; the constructor adds the instance-bound ones,
        /// and child parsers share this dictionary by reference.
        /// </summary>
        private readonly Dictionary<string, Func<List<string>, LayoutElement>> elementFactories = new Dictionary<string, Func<List<string>, LayoutElement>>(GetStaticElementFactories());
        /// <summary>
        /// Style classes of the loaded ui: class name to its attributes.
        /// </summary>
        private Dictionary<string, Pair<string, string>[]> styleClasses;
        /// <summary>
        /// Templates of the loaded ui: macro name to its definition and variable name.
        /// </summary>
        private Dictionary<string, Pair<string, string>> templates;

        public UiParser()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // A no-op task gives the first ContinueWith in Reparse, LoadUi or the handlers
            // something to chain on.
            timer = Task.Run(() => { });
            // These factories need instance state (the timer, entries, localized sources, event
            // handlers or a child parser), so they are added per instance and not to the static
            // table.
            elementFactories.Add("Loading", CreateLoadingIndicator);
            elementFactories.Add("textureT", CreateEntryIcon);
            elementFactories.Add("textMultiline", CreateMultilineText);
            elementFactories.Add("menuE", CreateMenuEntry);
            elementFactories.Add("external", CreateExternal);
            // Handlers are keyed by the name written before the first ':' in an event value; for
            // example, "SetValue:field:text" calls CreateSetValueHandler with ["field","text"].
            eventHandlers["SetSwitch"] = CreateSetSwitchHandler;
            // Alert shows an info dialog titled by the first argument, with the second as its
            // text.
            eventHandlers["Alert"] = (string[] args) => (StackPanel panel) => { MenuFactory2.CreateInfoDialog(args[0], args[1], () => { }, false); };
            eventHandlers["SetValue"] = CreateSetValueHandler;
            eventHandlers["Reload"] = CreateReloadHandler;
            eventHandlers["SetProp"] = CreateSetPropHandler;
            eventHandlers["Report"] = CreateReportHandler;
            eventHandlers["JoinSession"] = CreateJoinSessionHandler;
            eventHandlers["OpenReplay"] = CreateOpenReplayHandler;
            // Exit only marks the root of the calling panel dirty.
            eventHandlers["Exit"] = (string[] args) => (StackPanel panel) => { panel.MarkRootDirty(); };
            eventHandlers["SetFocus"] = CreateFocusHandler;
        }

        /// <summary>
        /// Loads a source and returns the part between the markers of the current language, or of English.
        /// </summary>
        private string GetLocalizedText(string name)
        {
            // The source is split by language markers. The text between the first and second
            // occurrence of "~" plus the current language's name is used; otherwise the "~English"
            // markers are tried, and then the whole text. Example: "~English Hi~English~Spanish
            // Hola~Spanish", with a current language whose ToString is Spanish, yields " Hola".
            var text = LoadSource(name);
            var lp = "~" + Strings.GetCurrentLanguage().ToString();
            int startIndex = text.IndexOf(lp);
            if (startIndex == -1)
            {
                lp = "~English";
                startIndex = text.IndexOf(lp);
                if (startIndex == -1) return text;
            }
            // Steps past the opening marker so the result starts after it; the closing marker is
            // searched from there.
            startIndex += lp.Length;
            int endIndex = text.IndexOf(lp, startIndex);
            return text.Substring(startIndex, endIndex - startIndex);
        }

        public static float ParseFloat(string s)
        {
            // Invariant culture, so "0.5" parses the same under every system locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        public static bool ParseBool(string s)
        {
            // Accepts "true" or "false" in any letter case and throws on anything else.
            return bool.Parse(s);
        }

        /// <summary>
        /// Produces a new instance that shares the definitions of its parent.
        /// </summary>
        /// <param name="f">the parent instance</param>
        private UiParser(UiParser f)
        {
            // A child starts with its own responseCache, a null timer and id 0. mainThreadId is
            // copied, so both treat the same thread as the main one.
            mainThreadId = f.mainThreadId;
            // templates and styleClasses are shared until the child's LoadUi replaces its own
            // fields with merged copies.
            templates = f.templates;
            styleClasses = f.styleClasses;
            // Data sources are copied so the child's arg0..argN don't reach the parent. Handlers,
            // entries, factories and named elements are the same objects, so names registered in
            // the child are visible to the parent.
            dataSources = new Dictionary<string, Pair<List<JsonParser.JsonNode>, string>>(f.dataSources);
            eventHandlers = f.eventHandlers;
            entries = f.entries;
            elementFactories = f.elementFactories;
            namedElements = f.namedElements;
        }

        public void SetImage(int f, Entry spawner)
        {
            // Stores or replaces the entry used by textureT elements whose argument is f.
            entries[f] = spawner;
        }

        public static string ToJsonArray(IEnumerable<string> eee)
        {
            // Each item is escaped and quoted, so {"a", ""} becomes ["a",""]; a null item also
            // becomes "" because EscapeJson maps it to two quotes.
            return "[" + string.Join(",", eee.Select((e) => { return EscapeJson(e); })) + "]";
        }

        public void SetJsonArray(string key, List<string[]> ggg)
        {
            // Each inner array becomes one JSON array, giving for example [["a","b"],["c"]] for
            // two rows. It is registered under key as a data source, so a "for" loop over key gets
            // one iteration per row, with the row's strings as its values.
            this.ParseData(key, "[" + string.Join(",", ggg.Select((g) => { return "[" + string.Join(",", g.Select((s) => { return EscapeJson(s); })) + "]"; })) + "]");
        }

        public void ParseData(string key, string arg1)
        {
            List<JsonParser.JsonNode> tokens;
            var tokenizer = new JsonParser();
            // A negative result means a tokenizer error; the exception locates it at the end of
            // the last token produced.
            var result = tokenizer.Parse(arg1, out tokens);
            if ((int)result < 0) throw new JsonParseException(tokens.Last(), arg1, string.Format("Trying to parse data for name '{0}' failed! result is {1}", key, result));
            // Replaces any earlier data under the same key.
            dataSources[key] = PairFactory.Create(tokens, arg1);
        }

        public void RegisterElementFactory(string key, Func<string[], StackPanel.ContainerCallback> funcB)
        {
            // Registers or replaces the event handler for key; the table is shared with child
            // parsers.
            eventHandlers[key] = funcB;
        }

        public void RegisterElementFactory(string key, Func<List<string>, LayoutElement> createElement)
        {
            // Registers or replaces an element factory in this instance's table, which child
            // parsers share; the static table is untouched.
            elementFactories[key] = createElement;
        }

        /// <summary>
        /// Expands the template named by args[0] with the values args[1-n].
        /// </summary>
        private LayoutElement ExpandTemplate(string[] args)
        {
            var name = args[0];
            var values = args.Skip(1).ToArray();
            // The template must have been declared in the loaded file or a parent's; a missing
            // name throws KeyNotFoundException from the indexer.
            var template = templates[name];
            return InstantiateTemplate(template.First, template.Second, values);
        }

        private LayoutElement InstantiateTemplate(string template, string variable, string[] values)
        {
            string text = template;
            List<JsonParser.JsonNode> tokens;
            // Counts down so longer placeholders are replaced before their prefixes. With eleven
            // values for variable v, "%v10" is substituted before "%v1" could consume its first
            // three characters.
            for (int i = values.Length - 1; i >= 0; i--)
            {
                string escaped = EscapeJson(values[i]);
                // Strips the surrounding quotes, leaving escaped content that can be spliced into
                // a string literal.
                escaped = escaped.Substring(1, escaped.Length - 2);
                // The quoted form "%%v0" inserts the raw value as JSON, such as a number or an
                // array. It is handled before the bare form because "%v0" also occurs inside
                // "%%v0".
                text = text.Replace("\"%%" + variable + i.ToString() + "\"", values[i]);
                text = text.Replace("%" + variable + i.ToString(), escaped);
                // The first value also answers to the variable name with no index.
                if (i == 0)
                {
                    text = text.Replace("\"%%" + variable + "\"", values[i]);
                    text = text.Replace("%" + variable, escaped);
                }
            }
            // The substituted text is tokenized as its own document, and the element is parsed
            // from its first token; the tokenizer's result is not checked here.
            new JsonParser().Parse(text, out tokens);
            int index = 0;
            return ParseElement(ref index, tokens, ref text);
        }

        /// <summary>
        /// Reads a loop child of the form ["for", variable, source, template]. The source is an
        /// inline array, a data source name, or "external" followed by a source for LoadSource.
        /// Each item of the source array is one iteration: a scalar gives one value, an array gives
        /// its items' texts as values. Every iteration instantiates the template with the variable
        /// bound to those values. The caller's index is not moved; ParseElement skips the loop
        /// itself.
        /// </summary>
        private LayoutElement[] ExpandLoop(int index, List<JsonParser.JsonNode> tokens, ref string raw)
        {
            // Steps over the loop's array token and the "for" string to the variable name.
            index += 2;
            List<string[]> iterator;
            string toIterate = tokens[index].GetText(raw);
            index++;
            List<JsonParser.JsonNode> innerTokens = tokens;
            string innerRaw = raw;
            var innerIndex = index;

            // A string here names the source; otherwise the inline array is iterated in place, and
            // SkipToken moves index on to the template.
            if (tokens[index].Kind == JsonParser.JsonTokenKind.String)
            {
                innerIndex = 0;
                var isFor = tokens[index].GetText(raw);
                if (isFor == "external")
                {
                    index++;
                    innerRaw = LoadSource(tokens[index].GetText(raw));
                    // An external source that fails to tokenize yields no elements instead of
                    // throwing.
                    if ((int)new JsonParser().Parse(innerRaw, out innerTokens) < 0) return new LayoutElement[0];
                } else
                {
                    // An unknown data name throws KeyNotFoundException.
                    var fmm = dataSources[isFor];
                    innerTokens = fmm.First;
                    innerRaw = fmm.Second;
                }
                index++;
            } else
            {
                SkipToken(ref index, tokens);
            }
            // Only an array can be iterated; anything else raises a JsonParseException located at
            // that token.
            if (innerTokens[innerIndex].Kind == JsonParser.JsonTokenKind.Array)
            {
                var count = innerTokens[innerIndex].ChildCount;
                iterator = new List<string[]>();
                innerIndex++;

                while (count > 0)
                {
                    count--;
                    if (innerTokens[innerIndex].Kind != JsonParser.JsonTokenKind.Array)
                    {
                        // Example: the source ["a",["b","c"]] gives the iterations ["a"] and
                        // ["b","c"]. Within an array item, nested arrays or objects count as one
                        // value each, as SkipToken passes over their contents.
                        iterator.Add(new string[] { innerTokens[innerIndex].GetText(innerRaw) });
                        SkipToken(ref innerIndex, innerTokens);
                    } else
                    {
                        var arr = new string[innerTokens[innerIndex].ChildCount];
                        innerIndex++;
                        for (int i = 0; i < arr.Length; i++)
                        {
                            arr[i] = innerTokens[innerIndex].GetText(innerRaw);
                            SkipToken(ref innerIndex, innerTokens);
                        }
                        iterator.Add(arr);
                    }
                }
            } else
            {
                throw new JsonParseException(innerTokens[innerIndex], innerRaw, string.Format("Excpected named or explicit loop array but got {0} instead", innerTokens[innerIndex].Kind));
            }

            // The template is taken as raw text so it can be substituted and reparsed for each
            // iteration.
            var oldValue = tokens[index].GetText(raw);

            var iterateOver = new LayoutElement[iterator.Count];
            int iOver = 0;
            foreach (var it in iterator)
            {
                iterateOver[iOver] = this.InstantiateTemplate(oldValue, toIterate, it);
                iOver++;
            }
            return iterateOver;
        }


        /// <summary>
        /// Parses one element array ["type:classes", args..., {attributes}, [children]] starting at
        /// index, and leaves index on the first token after it. Scalar and array arguments come
        /// first and end at the first object. The object holds attributes, and a following array
        /// holds the children. The forms "if" and "macro" are expanded, and children may include
        /// "for" loops.
        /// </summary>
        private LayoutElement ParseElement(ref int index, List<JsonParser.JsonNode> tokens, ref string raw)
        {
            // Kept so that a change handler can reparse this same element later.
            int startIndex = index;

            if (tokens[index].Kind != JsonParser.JsonTokenKind.Array) throw new ArgumentException("Index is not pointing towards an element");
            List<string> args;
            // Counts the items after the type name; it is adjusted below to tell whether
            // attributes and children follow.
            var paramNum = tokens[index].ChildCount - 1;
            index++;
            if (tokens[index].Kind != JsonParser.JsonTokenKind.String) throw new ArgumentException("First element is not a string but " + tokens[index].GetText(raw));
            var name = tokens[index].GetText(raw);

            if (name == "for") throw new ArgumentException("For loop detected");

            // Handles ["if", a, b, then, else]. The two texts are compared as strings; the chosen
            // branch is parsed and the other skipped, so index ends after both. Example:
            // ["if","x","x",A,B] yields A.
            if (name == "if")
            {
                var l1 = tokens[++index].GetText(raw);
                var l2 = tokens[++index].GetText(raw);
                index++;
                if (l1 == l2)
                {
                    var e = ParseElement(ref index, tokens, ref raw);
                    SkipToken(ref index, tokens);
                    return e;
                } else
                {
                    SkipToken(ref index, tokens);
                    return ParseElement(ref index, tokens, ref raw);
                }
            }

            args = new List<string>(paramNum);
            string attributeStr = null;
            // "div:big;red" yields the type "div" and the classes "big;red". The classes are
            // applied before the explicit attributes, so those can override them.
            if (name.Contains(":"))
            {
                var v = name.IndexOf(":");
                attributeStr = name.Substring(v + 1);
                name = name.Substring(0, v);
            }
            if (elementFactories.ContainsKey(name))
            {
                // Collects arguments until the attribute object. paramNum is restored for the
                // object, so it then counts the object plus any child array. Example:
                // ["div",{…},[…]] leaves paramNum at 2, while ["text","hi"] leaves it at 0.
                while (paramNum > 0)
                {
                    paramNum--;
                    index++;
                    if (tokens[index].Kind == JsonParser.JsonTokenKind.Object)
                    {
                        paramNum++;
                        break;
                    }

                    args.Add(tokens[index].GetText(raw));

                    // An array argument is passed as its full text; index is moved to its last
                    // token so that the next step lands after it.
                    if (tokens[index].Kind == JsonParser.JsonTokenKind.Array)
                    {
                        SkipToken(ref index, tokens);
                        index--;
                    }
                }

            } else
            {
                throw new ArgumentException("Unkown element Type " + name);
            }

            // Macro arguments are the template name and its values; index is advanced past the
            // last argument.
            if (name == "macro")
            {
                index++;
                return ExpandTemplate(args.ToArray());
            } else
            {
                var element = elementFactories[name](args);
                if (attributeStr != null) ApplyAttribute(element, "class", attributeStr);

                // With no attributes or children, index steps past the last argument and the
                // element is returned.
                if (paramNum < 1)
                {
                    index++;
                    return element;
                }

                // After the arguments, only an attribute object is accepted; anything else yields
                // null.
                if (tokens[index].Kind != JsonParser.JsonTokenKind.Object)
                {
                    return null;
                }
                var numAttributes = tokens[index].ChildCount;
                // Attribute keys and values are read as single tokens, so values must be scalars.
                // Each is applied in order, so a later key overrides an earlier one.
                for (int i = 0; i < numAttributes; i++)
                {
                    index++;
                    string key = tokens[index].GetText(raw);
                    index++;
                    string arg1 = tokens[index].GetText(raw);
                    ApplyAttribute(element, key, arg1);
                }

                index++;

                // An element that ends up with a FormId gets a change handler that reparses it
                // from startIndex; the Reload event calls it to rebuild this part of the tree.
                if (element.FormId != null)
                {
                    var elementRaw = raw;
                    element.SetChangeHandler(() => { Reparse(startIndex, tokens, elementRaw, element.FormId); });
                }

                if (paramNum > 1)
                {
                    if (tokens[index].Kind != JsonParser.JsonTokenKind.Array)
                    {
                        return null;
                    }
                    var numChildren = tokens[index].ChildCount;
                    var listContainer = element as ContainerBase;
                    // When the child array itself starts with "for", index stays on it so the loop
                    // below treats it as a loop child; otherwise index moves to the first child.
                    if (tokens[index + 1].GetText(raw) != "for")
                    {
                        index++;
                    }
                    for (int i = 0; i < numChildren; i++)
                    {

                        // At each step index is on the next child. A child whose first item is
                        // "for" is expanded into several children and then skipped as a whole.
                        if ((tokens[index + 1].GetText(raw)) == "for")
                        {
                            var loopElements = ExpandLoop(index, tokens, ref raw);
                            for (int j = 0; j < loopElements.Length; j++)
                            {
                                var c = loopElements[j];
                                listContainer.AddChild(c);
                            }
                            SkipToken(ref index, tokens);
                        } else
                            listContainer.AddChild(ParseElement(ref index, tokens, ref raw));
                    }
                }

                return element;
            }
        }

        public LayoutElement GetNamedElement(string name)
        {
            LayoutElement e;
            // Leaves e null when no element has that FormId.
            namedElements.TryGetValue(name, out e);
            return e;
        }

        /// <summary>
        /// Reparses a section of the ui and replaces the element with the given form id.
        /// </summary>
        private void Reparse(int index, List<JsonParser.JsonNode> tokens, string raw, string formId)
        {
            // Runs the parse again from the element's start token and swaps the result into the
            // old element's parent. The name dictionary is snapshotted first, so that a failed or
            // discarded parse leaves it as it was. When the parse drew on cached responses and
            // this is the main thread, the same reparse is queued on timer. It runs after 100 ms
            // on a pool thread, where request sources bypass the cache.
            int startIndex = index;
            var oldItem = namedElements[formId];
            LayoutElement newItem;
            // Generation of this call, compared by the delayed task below.
            var wui = ++this.id;
            // Serializes reparses of this instance between the main thread and the pool thread.
            lock (this)
            {
                responseCache.CacheHits = 0;
                var ggg = new ConcurrentDictionary<string, LayoutElement>(namedElements);
                try
                {
                    newItem = ParseElement(ref index, tokens, ref raw);
                } catch (Exception e)
                {
                    // On failure, the names registered by the partial parse are dropped. Off the
                    // main thread, the exception is rethrown so the timer task faults and the
                    // loading indicator reports an error.
                    Log.Write("UiParser.reparseElement", Log.LogLevel.Error);
                    Log.Write(e.ToString(), Log.LogLevel.Error);
                    this.namedElements = ggg;
                    if (!ThreadIsMainThread()) throw e;
                    return;
                }

                // The new element is kept only if responseCache counted no hits and the parent
                // accepted the replacement; otherwise the snapshot is restored and the old element
                // stays in place.
                if (responseCache.CacheHits == 0 && (oldItem.Parent?.ReplaceChild(oldItem, newItem) ?? false) && newItem.FormId != null)
                {
                    this.namedElements[newItem.FormId] = newItem;
                } else
                {
                    this.namedElements[newItem.FormId] = oldItem;
                    namedElements = ggg;
                }
                if (responseCache.CacheHits == 0)
                {
                    return;
                }
            }
            var lr = GameContext.GetCurrent();
            if (this.ThreadIsMainThread())
            {
                this.timer = timer.ContinueWith(
                    (t) =>
                    {
                        Thread.Sleep(100);
                        // A newer Reparse call has raised id in the meantime, so this run is
                        // stale. For example, calls numbered 5 and 6 within 100 ms leave only call
                        // 6's delayed run doing work.
                        if (wui != this.id) return;
                        // The context captured on the calling thread is installed on the pool
                        // thread before parsing.
                        GameContext.SetCurrent(lr);
                        try
                        {
                            this.Reparse(startIndex, tokens, raw, formId);
                        }
                        catch (Exception e)
                        {
                            Log.Write("UiParser.reparseElement", Log.LogLevel.Error);
                            Log.Write(e.ToString(), Log.LogLevel.Error);
                            // With ForceRefresh set, the error is also shown in a dialog; the
                            // rethrow faults the timer task.
                            if (GameContext.GetCurrent().ForceRefresh)
                                MenuFactory2.CreateInfoDialog("UiError", e.ToString(), () => { }, false);
                            throw e;
                        }
                    }
                    );
            }

        }

        /// <summary>
        /// Applies the attribute key with the given value to the element.
        /// </summary>
        private void ApplyAttribute(LayoutElement e, string key, string value)
        {
            // A class value may list several classes separated by ';'. Each known class's
            // attributes are applied recursively in order, and unknown names are ignored.
            if (key == "class")
            {
                string[] classelements = value.Split(new char[] { ';' });
                foreach (var classname in classelements)
                {
                    Pair<string, string>[] properties;
                    if (this.styleClasses.TryGetValue(classname, out properties))
                    {
                        foreach (var v in properties)
                        {
                            ApplyAttribute(e, v.First, v.Second);
                        }
                    }
                }
                return;
            }

            // Value format is "Button:handler:args...", for example "A:SetValue:field:on". It acts
            // only on StackPanel elements with a valid button name. The handler's callback is
            // built once here, then runs on each update in which the panel is dirty and the button
            // is pressed.
            if (key == "OnButtonPress")
            {
                var options = value.Split(new char[] { ':' });

                StackPanel panel;
                ControllerState.Button button;
                if (ObjectLookup.TryCast<StackPanel, LayoutElement>(e, out panel) && Enum.TryParse(options[0], out button))
                {
                    var func = this.eventHandlers[options[1]]?.Invoke(((options).Skip(2)).ToArray());

                    e.UpdateCallback += (GameTime gameTime, Controller input, bool flag) =>
                    {
                        if (panel.IsDirty && GameContext.GetCurrent().GetWorldState().IsPressed(button, false, true, input))
                        {
                            func?.Invoke(panel);
                        }
                    };
                }

                return;
            }
            // FormId registers the element under its value, replacing any earlier element with
            // that name, and then falls through to any binder for "FormId".
            if (key == "FormId")
            {
                this.namedElements[value] = e;
            }
            PropertyBinder pd;
            if (attributeParser.TryGetValue(key, out pd))
            {
                object val = null;
                switch (pd.Type)
                {
                    case PropertyType.Bool:
                        // Anything other than "true", in any letter case, gives false.
                        val = value.ToLower() == "true" ? true : false;
                        break;
                    case PropertyType.Color:
                        // The hex value holds red in its lowest byte, then green, blue and alpha:
                        // "#FF0000FF" gives red 255, green 0, blue 0 and alpha 255. The '#'
                        // becomes a space, which the hex parse tolerates at either end.
                        var values = uint.Parse(value.Replace('#', ' '), NumberStyles.HexNumber);
                        uint r, g, b, a;
                        r = values & 0xff;
                        g = (values >> 8) & 0xff;
                        b = (values >> 16) & 0xff;
                        a = (values >> 24);
                        val = new Color((int)r, (int)g, (int)b, (int)a);
                        break;
                    case PropertyType.Element:
                        // "null" clears the property. An unknown name leaves the attribute
                        // unapplied, so the referenced element must have been named earlier in
                        // parse order.
                        if (value == "null")
                        {
                            val = null;
                            break;
                        } else if (namedElements.TryGetValue(value, out LayoutElement ele))
                        {
                            val = ele;
                        } else
                        {
                            return;
                        }
                        break;

                    case PropertyType.String:
                    case PropertyType.Enum:
                        val = value;
                        break;
                    case PropertyType.Float:
                        val = ParseFloat(value);
                        break;
                    case PropertyType.Event:
                        // "name:arg1:arg2" builds the callback from the named handler with the
                        // remaining parts; an unregistered name throws KeyNotFoundException.
                        var functionArguments = value.Split(new char[] { ':' });
                        val = this.eventHandlers[functionArguments[0]]?.Invoke(((functionArguments).Skip(1)).ToArray());
                        break;
                    case PropertyType.Int:
                        val = int.Parse(value);
                        break;
                    case PropertyType.Vector4:
                        val = ParseVector4(value);
                        break;
                }

                // The binder receives the converted value, which can be null for Element or Event.
                pd.Apply.Invoke(e, val);
            }
        }

        /// <summary>
        /// Parses the style classes at the start of a ui file: an array of class names, each followed by an object of attributes.
        /// The style classes of the parent parser are included.
        /// </summary>
        private Dictionary<string, Pair<string, string>[]> ParseStyleClasses(ref int index, List<JsonParser.JsonNode> tokens, string raw)
        {
            // Expects the whole file to be an array whose first item is the class list. It steps
            // into the outer array, reads the list's name/object pairs and ends on the item after
            // the list. Example: ["big",{"k":"v"}] gives the class big with one attribute. When
            // the first token is not an array, it returns null and does not move index.
            if (tokens[index].Kind != JsonParser.JsonTokenKind.Array) return null;
            index++;
            var parts = new Dictionary<string, Pair<string, string>[]>();
            // Items alternate between a name and an object, so the number of pairs is half the
            // child count.
            int count = tokens[index].ChildCount / (2);
            index++;
            while (count > 0)
            {

                var name = tokens[index].GetText(raw);
                index++;
                int num = tokens[index].ChildCount;
                var properties = new Pair<string, string>[num];
                for (int i = 0; i < num; i++)
                {
                    // Keys and values are read as single tokens, so values must be scalars.
                    var a = tokens[++index].GetText(raw);
                    var b = tokens[++index].GetText(raw);
                    properties[i] = PairFactory.Create(a, b);
                }
                parts[name] = properties;
                index++;
                count--;
            }

            // Entries already held by this instance (the parent's, for a child) are copied last
            // and overwrite same-named classes from the file.
            styleClasses?.ToList()?.ForEach((f) => parts[f.Key] = f.Value);

            return parts;
        }

        /// <summary>
        /// Parses the templates of a ui file: an array of triples of macro name, variable name and definition.
        /// The templates of the parent parser are included.
        /// </summary>
        private Dictionary<string, Pair<string, string>> ParseTemplates(ref int index, List<JsonParser.JsonNode> tokens, string raw)
        {
            // Reads [name, variable, body] triples. The name and variable are single tokens, while
            // the body may be a whole element array whose contents are skipped.
            if (tokens[index].Kind != JsonParser.JsonTokenKind.Array) return null;
            var result = new Dictionary<string, Pair<string, string>>();
            // Example: ["row","v",["text","%v"]] has three children and so holds one template.
            var count = tokens[index].ChildCount / 3;

            index++;

            while (count > 0)
            {
                count--;
                var value = tokens[index].GetText(raw);
                index++;
                var definition = tokens[index].GetText(raw);
                index++;
                var name = tokens[index].GetText(raw);
                // Stored as (body text, variable name), the order that InstantiateTemplate takes.
                result[value] = PairFactory.Create(name, definition);

                var iOld = tokens[index].End;
                while (tokens[index].Start <= iOld) index++;
            }

            // As with style classes, inherited templates overwrite same-named ones from the file.
            templates?.ToList()?.ForEach((f) => result[f.Key] = f.Value);

            return result;
        }

        private string LoadSource(string arg1)
        {
            // The prefix picks the source. "content:" names a local file, with ".json" appended,
            // and may use the cache. "request:" and "requestWithFormData:" take the rest as a
            // request address and use the cache only on the main thread. Anything else yields an
            // empty JSON array. Example: "content:ui/menu" fetches "ui/menu.json".
            bool useCache = true;
            if (arg1.StartsWith("content:"))
            {
                arg1 = arg1.Substring(8) + ".json";
            } else if (arg1.StartsWith("request:"))
            {
                arg1 = arg1.Substring(8);
                useCache = this.ThreadIsMainThread();
            } else if (arg1.StartsWith("requestWithFormData:"))
            {
                arg1 = arg1.Substring(20);


                // Builds a query string from the named elements with non-empty labels, such as
                // "?name=bob&team=red". The order follows the dictionary's enumeration, and values
                // are appended as they are.
                var formData = new StringBuilder();
                bool a = true;
                foreach (var item in this.namedElements)
                {
                    if (!string.IsNullOrEmpty(item.Value.GetLabel()))
                    {
                        formData.Append((a ? "?" : "&") + item.Key + "=" + item.Value.GetLabel());
                        a = false;
                    }
                }

                arg1 += formData.ToString();
                useCache = this.ThreadIsMainThread();
            } else
            {
                return "[]";
            }

            return responseCache.FetchResponse(arg1, useCache);
        }

        /// <summary>
        /// Loads and parses a ui file into a ui element.
        /// The name has to start with "content:" for a local file, or with "request:" or "requestWithFormData:" for a remote resource.
        /// </summary>
        /// <param name="name">file path or remote url</param>
        /// <returns>the root element of the parsed ui json</returns>
        public LayoutElement LoadUi(string name)
        {
            // The result must be a JSON array holding the style classes, the templates and the
            // root element, in that order; a source that fails to tokenize gives null.
            var raw = LoadSource(name);

            // Removes lines whose first non-blank characters are "//", since JSON has no comments;
            // a comment after code on the same line stays.
            raw = Regex.Replace(raw, "^\\s*//.*$", "", RegexOptions.Multiline);

            List<JsonParser.JsonNode> tokens;
            var tokenizer = new JsonParser();
            if ((int)tokenizer.Parse(raw, out tokens) < 0) return null;
            var index = 0;
            styleClasses = ParseStyleClasses(ref index, tokens, raw);
            templates = ParseTemplates(ref index, tokens, raw);
            // The root starts at the token right after the templates; this is remembered so a
            // reparse can start there again.
            var responseTokenCount = index;
            var root = ParseElement(ref index, tokens, ref raw);
            var lr = GameContext.GetCurrent();

            // When cached responses were used, the root is reparsed on the timer chain with fresh
            // ones. A child parser has no timer yet, so one is created here. Reparse looks the
            // root up by its FormId, so a root without one, or a null root, only produces a logged
            // error.
            if (responseCache.CacheHits > 0)
            {
                if (timer == null) timer = Task.FromResult<int>(0);
                this.timer = timer.ContinueWith(
                        (t) =>
    {
        GameContext.SetCurrent(lr);
        try
        {
            if (root == null) throw new Exception();
            this.Reparse(responseTokenCount, tokens, raw, root.FormId);
        } catch (Exception e)
        {
            Log.Write("UiParser.LoadUI", Log.LogLevel.Error);
            Log.Write(e.ToString(), Log.LogLevel.Error);
        }
    }
                    );
            }
            return root;
        }

        private bool ThreadIsMainThread()
        {
            // True on the thread that constructed this instance, or its parent for a child.
            return Thread.CurrentThread.ManagedThreadId == this.mainThreadId;
        }

        public static bool IsSupported()
        {
            return true;
        }

        /// <summary>
        /// Escapes a string for use in a json struct.
        /// </summary>
        /// <param name="s">the string to escape</param>
        /// <returns>an escaped string</returns>        
        public static string EscapeJson(string s)
        {
            // Null and empty input both give two quotes.
            if (string.IsNullOrEmpty(s))
                return "\"\"";

            char c;
            int i;
            int len = s.Length;
            StringBuilder sb = new StringBuilder(len + 4);
            string t;


            sb.Append('"');

            for (i = 0; i < len; i += 1)
            {
                c = s[i];
                switch (c)
                {
                    // Backslash, quote and slash get a backslash in front; the common control
                    // characters get their short escapes.
                    case '\\':
                    case '"':
                        sb.Append('\\');
                        sb.Append(c);
                        break;
                    case '/':
                        sb.Append('\\');
                        sb.Append(c);
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    default:
                        if (c < ' ')
                        {
                            t = "000" + Convert.ToInt32(c).ToString("X");
                            sb.Append("\\u" + t.Substring(t.Length - 4));
                        } else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            sb.Append('"');
            return sb.ToString();
        }

        public bool IsLoading()
        {
            // True while a chained background step is executing.
            return timer.Status == TaskStatus.Running && !timer.IsCompleted;
        }

        /// <summary>
        /// Creates an element that shows whether background work of this parser is running or has failed.
        /// </summary>
        private LayoutElement CreateLoadingIndicator(List<string> args)
        {
            // The first delegate reports work in progress and the second a faulted last step. Both
            // read the current timer field, which each new ContinueWith replaces.
            return new StateWatcher(
                () => { return timer.Status == TaskStatus.Running && !timer.IsCompleted; },
                () => { return timer.IsFaulted; }
                );
        }

        /// <summary>
        /// Creates an icon from the entry with the id args[0].
        /// </summary>
        private LayoutElement CreateEntryIcon(List<string> args)
        {
            // The argument is parsed with int.Parse and must match an id given to SetImage, or the
            // lookup throws.
            return new ScalableNode(entries[int.Parse(args[0])], 1f);
        }

        /// <summary>
        /// Creates a text block from a localized source.
        /// </summary>
        /// <param name="args">[0] : the source, [1], [2] : sizes, [3], [4] : flags</param>
        private LayoutElement CreateMultilineText(List<string> args)
        {
            // args[3] and args[4] must be "true" or "false".
            return MenuFactory2.CreateTextBlock(GetLocalizedText(args[0]), ParseFloat(args[1]), ParseFloat(args[2]), bool.Parse(args[3]), bool.Parse(args[4]));
        }

        /// <summary>
        /// Creates a menu entry that runs the event handler given in args[0] as name:arguments.
        /// </summary>
        private LayoutElement CreateMenuEntry(List<string> args)
        {
            if (args.Count >= 1)
            {
                // The handler is built once from "name:args". The dialog variable is declared
                // before construction so that the dialog's own action can pass it to the handler.
                // Without arguments, the entry does nothing.
                var parts = args[0].Split(new char[] { ':' });
                var handler = eventHandlers[parts[0]]?.Invoke(parts.Skip(1).ToArray());
                ConfirmDialog nwi = null;
                nwi = new ConfirmDialog(() => { handler.Invoke(nwi); }, (string)null, (string)null, false);
                return nwi;
            }

            return new ConfirmDialog(() => { }, (string)null, (string)null, false);
        }

        /// <summary>
        /// Creates a child parser sharing the definitions of this one and loads the ui args[0] with it.
        /// args[1-n] are passed to it as data arg0-argN.
        /// </summary>
        private LayoutElement CreateExternal(List<string> args)
        {
            // Each further argument must be JSON text, since ParseData tokenizes it and throws on
            // errors. For example, the arguments [src, A, B] register A as arg0 and B as arg1 for
            // "for" loops in src.
            UiParser parser = new UiParser(this);

            int i = 0;
            foreach (var arg in args.Skip(1))
            {
                parser.ParseData("arg" + i.ToString(), arg);
                i++;
            }

            return parser.LoadUi(args[0]);
        }

        /// <summary>
        /// Selects an index of the switch with id args[0]: args[1], or the index of the calling element's owner.
        /// </summary>
        private StackPanel.ContainerCallback CreateSetSwitchHandler(string[] args)
        {
            // With only the switch id, the index comes from the calling panel's owner at click
            // time; with two arguments, the second is parsed once when the handler is built.
            if (args.Length == 1)
            {
                return (StackPanel et) => { (namedElements[args[0]] as SwitchGroup).SelectIndex(et.OwnerNode.SelectedIndex); };
            } else
            {
                var cw = int.Parse(args[1]);
                return (StackPanel et) => { (namedElements[args[0]] as SwitchGroup).SelectIndex(cw); };
            }
        }

        /// <summary>
        /// Sets the label of the element with id args[0] to args[1].
        /// </summary>
        private StackPanel.ContainerCallback CreateSetValueHandler(string[] args)
        {
            // A wrong argument count gives a callback that does nothing. The target is looked up
            // at call time, so a reparsed element registered under the same FormId is found.
            if (args.Length != 2) return (StackPanel z) => { };
            return (StackPanel wf) =>
                {
                    LayoutElement e;
                    if (namedElements.TryGetValue(args[0], out e))
                    {
                        e.SetLabel(args[1]);
                    }
                };
        }

        /// <summary>
        /// Invokes the change handler of the element with id args[0].
        /// </summary>
        private StackPanel.ContainerCallback CreateReloadHandler(string[] args)
        {
            // Invoking the change handler reparses the element that ParseElement set up for that
            // FormId.
            if (args.Length != 1) return (StackPanel z) => { };
            return (StackPanel ge) =>
            {
                LayoutElement e;
                if (namedElements.TryGetValue(args[0], out e))
                {
                    e.GetChangeHandler()?.Invoke();
                }
            };
        }

        /// <summary>
        /// Sets a property of the element with id args[0].
        /// </summary>
        /// <param name="args">[0] : the id of the target, [1] : the property, [2] : the value of the property</param>        
        private StackPanel.ContainerCallback CreateSetPropHandler(string[] args)
        {
            // Uses the same conversions and binders as attributes in the file, so the value text
            // follows the same formats.
            if (args.Length != 3)
            {
                return (StackPanel f) => { };
            }


            return (StackPanel ff) =>
            {
                if (namedElements.TryGetValue(args[0], out LayoutElement e))
                {
                    ApplyAttribute(e, args[1], args[2]);
                }
            };

        }

        /// <summary>
        /// Marks the calling element as not ready when the element with id args[0] can navigate.
        /// </summary>
        private StackPanel.ContainerCallback CreateFocusHandler(string[] args)
        {
            if (args.Length != 1) return (StackPanel z) => { };
            return (StackPanel q) =>
            {
                LayoutElement e;
                if (!namedElements.TryGetValue(args[0], out e))
                {
                    return;
                }
                // The calling panel and its owner are marked not dirty only when the target takes
                // navigation.
                if (e.TryNavigate())
                {
                    q.IsDirty = false;
                    q.OwnerNode.IsDirty = false;
                }
            };
        }

        /// <summary>
        /// Opens a replay downloaded from the server.
        /// </summary>
        /// <param name="args">[0] : name of the replay on the server, [1] : optional json of the replay's players, checked against blocked users</param>
        private StackPanel.ContainerCallback CreateOpenReplayHandler(string[] args)
        {
            // Makes two requests. The server address plus "/" and the name returns a body that is
            // itself used as the address of the replay bytes, which are buffered in memory.
            Func<Stream> createLambda = () =>
            {
                var fgfg = new Discord.WebRequest(GameContext.ServerUrl() + "/" + args[0]);
                var a = fgfg.ReadBody();
                fgfg.Dispose();
                var bbg = new Discord.WebRequest(a);
                var ff = new MemoryStream(bbg.ReadBytes());
                bbg.Dispose();
                return ff;
            };

            return (StackPanel zis) =>
            {
                if (args.Length > 1)
                {
                    try
                    {
                        var rs = args[1];
                        var tokens = new List<JsonParser.JsonNode>();
                        new JsonParser().Parse(rs, out tokens);
                        var blocked = false;
                        // The player list is scanned at every fourth token from the fourth onward,
                        // each read as the raw text between the token's offsets. Any name for
                        // which CanJoin(name, true) is true makes the replay count as blocked.
                        // Errors during the check are ignored, and opening continues.
                        for (int i = 3; i < tokens.Count; i += 4)
                        {
                            var name = rs.Substring(tokens[i].Start, tokens[i].End - tokens[i].Start);
                            if (GameApp.Profiler.CanJoin(name, true))
                            {
                                blocked = true;
                                break;
                            }
                            Console.WriteLine(name);
                        }

                        if (blocked)
                        {
                            MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.ReplayUGCBlocked), () => { }, false);
                            return;
                        }
                    } catch (Exception)
                    {
                    }
                }
                var screens = GameContext.GetCurrent().GetRenderer();
                screens.GetScreen();
                // The owner is marked not dirty before the work is queued on the timer chain.
                zis.OwnerNode.IsDirty = false;
                var am = GameContext.GetCurrent();

                this.timer = this.timer.ContinueWith(
                    (t) =>
                    {
                        GameContext.SetCurrent(am);
                        ReplayScreen replay = null;
                        // Runs on a pool thread after 50 ms. The replay screen is built from a
                        // stream that calls createLambda, and it is shown on a later update of the
                        // calling panel once the replay reports no blocked content.
                        Thread.Sleep(50);
                        zis.OwnerNode.IsDirty = false;
                        try
                        {
                            Stream sp = new DeferredStream(createLambda, args[0]);
                            replay = new ReplayScreen(sp, 1f, null, null);
                            zis.UpdateCallback += (GameTime gameTime, Controller input, bool flag) =>
                            {
                                if (!replay.HasBlockedContent())
                                {
                                    replay.SetPaused(true);
                                    screens.ClearScreens();
                                    screens.AddScreen(replay);
                                }
                            };
                        }
                        catch (Exception e)
                        {
                            // On failure, the owner is marked dirty again and an error dialog is
                            // shown; closing the dialog returns to a new gameplay screen only if
                            // the replay screen had been constructed.
                            Log.Write("UiParser.OpenReplay", Log.LogLevel.Error);
                            Log.Write(e.ToString(), Log.LogLevel.Error);
                            zis.OwnerNode.IsDirty = true;
                            MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.replayReadingError), () =>
                            {
                                if (replay != null)
                                {
                                    screens.ClearScreens();
                                    screens.AddScreen(new GameplayScreen(null, true));
                                }
                            }, false);
                        }
                    });
            };
        }

        /// <summary>
        /// Asks for confirmation and then reports the user.
        /// </summary>
        /// <param name="args">[0] : the report request</param>
        private StackPanel.ContainerCallback CreateReportHandler(string[] args)
        {
            return (StackPanel panel) =>
            {
                // The report request is sent only after confirmation. It goes on the timer chain
                // without the cache, so it runs after any queued background work.
                MenuFactory2.CreateConfirmDialog(Strings.GetText(Strings.Instance.Report), Strings.GetText(Strings.Instance.AreYouSureToReport),
                    () =>
                    {
                        timer = timer.ContinueWith((task) => { responseCache.FetchResponse(args[0], false); });
                    }, () => { }, false, Strings.Instance.BtnAccept, Strings.Instance.BtnReject);
            };
        }

        /// <summary>
        /// Joins a lobby unless it is full.
        /// </summary>
        /// <param name="args">[0] : the lobby to join, [1] : a string in form of : currentPlayers/maxPlayers</param>
        private static StackPanel.ContainerCallback CreateJoinSessionHandler(string[] args)
        {
            return (StackPanel panel) =>
            {
                // The second argument is compared as text, so only exactly "4/4" counts as full;
                // any other count, such as "3/4", joins.
                if (args[1] == "4/4")
                {
                    MenuFactory2.CreateInfoDialog(Strings.GetText(Strings.Instance.Error), Strings.GetText(Strings.Instance.LobbyFull), null, false);
                    return;
                }

                // The lobby id is left for OnlineLobbyScreen, and the root is marked dirty.
                OnlineLobbyScreen.pendingJoinTarget = args[0];
                panel.MarkRootDirty();
            };
        }

        public class JsonParseException : Exception
        {
            private static CountdownSnapshot<int, int, string> Locate(string text, int position)
            {
                string before = text.Substring(0, position);
                int line = before.Count((c) => c == '\n');
                int lineStart = before.LastIndexOf('\n');
                int lineEnd = text.IndexOf('\n', lineStart + 1);
                if (lineEnd < 0) lineEnd = text.Length;
                if (lineStart > 0)
                {
                    position -= lineStart;
                }
                return PairFactory.Create(line, position, text.Substring(lineStart + 1, lineEnd - lineStart - 1));
            }

            private static string Format(string message, CountdownSnapshot<int, int, string> location)
            {
                return string.Format("JSONError! in line {0}:{1} \r\n  line is {2} \r\n {3}", location.First, location.Second, location.Third, message);
            }

            public JsonParseException(int position, string text, string message) : base(Format(message, Locate(text, position)))
            {
            }

            /// <summary>
            /// The error is located at the token's end offset, and the message carries the token's
            /// text between bars.
            /// </summary>
            public JsonParseException(JsonParser.JsonNode token, string text, string message) : base(Format(string.Format("{0} token:|{1}|\r\n", message, token.GetText(text)), Locate(text, token.End)))
            {
            }
        }
    }

}
