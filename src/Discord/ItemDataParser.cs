/*
 * Loads item definitions from a JSON file into a dictionary of Resolved items keyed by id.
 * JsonParser produces a flat token list in file order; each token has Start and End offsets and a
 * child count, so a container is followed by its descendants. Load walks the root object's
 * id/value pairs, and ParseGASItem reads each value: first the header fields, to create and
 * register the item, then its properties object. Literal, string, array and nested-object values
 * go to SetValue, with strings starting with '#' or '(' tried first as a colour or a vector. Bad
 * entries are logged and skipped; a bad root or a non-string id stops the load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Protocols;
using Scripting;
using Support;

namespace Discord
{
    class ItemDataParser
    {
        private readonly JsonParser parser = new JsonParser();

        private string filePath;
        /// <summary>
        /// Filled by ParseGASItem via Add, so a repeated id makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, Resolved> items;
        private List<JsonParser.JsonNode> nodes;


        public ItemDataParser(string path, Dictionary<string, Resolved> itemDictionary)
        {
            filePath = path;
            items = itemDictionary;
        }

        public void Load()
        {
            JsonParser.ParseResult error =
                parser.Parse(filePath, out nodes);

            // A negative result means the parse failed, and the token list is not used.
            if (error < 0)
            {
                Log.Write($"Failed parsing json error : {error}", Log.LogLevel.Error);
                return;
            }

            var i = 0;
            // For an object token, ChildCount is its number of key/value pairs; each pass of the
            // loop below takes one pair.
            var amount = nodes[i].ChildCount;

            if (nodes[i].Kind != JsonParser.JsonTokenKind.Object)
            {
                Log.Write($"Root element needs to be an dictionary", Log.LogLevel.Error);
                return;
            }

            ++i;
            for (int j = 0; j < amount; ++j)
            {
                // Each pair starts with a string key token; its text is the item id.
                var idValue = nodes[i];

                if (idValue.Kind != JsonParser.JsonTokenKind.String)
                {
                    Log.Write($"Id needs to be a string {idValue.Start}:{idValue.End}", Log.LogLevel.Error);
                    return;
                }

                ++i;
                var startIndex = i;
                // On success, ParseGASItem leaves i on the token after the item. The item is
                // already registered there, so the return value is only tested for null.
                var item = ParseGASItem(idValue.GetText(filePath), ref i);
                if (item == null)
                {
                    // A failed item may have moved i partway into its value, so i goes back to the
                    // value token before the whole value is skipped.
                    i = startIndex;
                    // SkipItems leaves i on the first token after the item, which is the next id.
                    SkipItems(ref i, nodes);
                    continue;
                }
            }
        }

        /// <summary>
        /// Example: value 0x11223344 with shift 16 gives 0x22.
        /// </summary>
        static Byte SelectByte(uint value, int shift)
        {
            return (Byte)((value >> shift) & 0xFF);
        }

        /// <summary>
        /// Accepts "#RRGGBB" (alpha 255) or "#RRGGBBAA", with the bytes taken from high to low.
        /// Example: "#FF8000" gives R 255, G 128, B 0, A 255. On failure the colour is Transparent.
        /// </summary>
        static bool TryParseColor(string text, out Color color)
        {
            color = Color.Transparent;
            if (!text.StartsWith("#"))
                return false;
            text = text.Substring(1);
            if (text.Length != 6 && text.Length != 8)
                return false;
            uint value;
            if (!uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                return false;
            if (text.Length == 8)
                color = new Color((int)SelectByte(value, 24), (int)SelectByte(value, 16), (int)SelectByte(value, 8), (int)SelectByte(value, 0));
            else
                color = new Color((int)SelectByte(value, 16), (int)SelectByte(value, 8), (int)SelectByte(value, 0), 255);
            return true;
        }

        /// <summary>
        /// A single number fills all three components. Otherwise the parentheses become spaces, the
        /// text is split on commas and exactly three parts must parse. Example: "(1, 2.5, 3)" gives
        /// (1, 2.5, 3) because NumberStyles.Float allows surrounding spaces; "(1,2)" fails with
        /// only two parts.
        /// </summary>
        static private bool TryParseVector3(string text, out Vector3 vector3)
        {
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var f)){
                vector3 = new Vector3(f);
                return true;
            }

            text = text.Replace('(', ' ');
            text = text.Replace(')', ' ');
            var valueCount = 0;
            var success = true;

            vector3 = new Vector3();
            foreach (var tt in text.Split(','))
            {   
                // Once one part fails, success stays false, so later parts are parsed but never
                // stored.
                success &= float.TryParse(tt, NumberStyles.Float, CultureInfo.InvariantCulture, out f);

                if (success) 
                    switch (valueCount)
                    {
                        case 0:
                            vector3.X = f;
                            break;
                        case 1:
                            vector3.Y = f;
                            break;
                        case 2:
                            vector3.Z = f;
                            break;
                    }

                valueCount = valueCount + 1;
            }

            return success && valueCount == 3;
        }

        /// <summary>
        /// Tries each reading of a literal token in turn. Booleans are matched case-insensitively.
        /// Any text with '.' goes to float.Parse, which throws on unreadable text instead of
        /// returning false. An integer tries the int setter first, then the float one; for example
        /// "3" becomes 3f if the property takes no int. Text such as "1e5" has no '.' and is no
        /// int, so it returns false.
        /// </summary>
        private static bool TryHandleValue(string id, Resolved item, string valueString)
        {
            if (valueString.ToLower() == "true")
            {
                return item.SetValue(id, true);
            }

            if (valueString.ToLower() == "false")
            {
                return item.SetValue(id, false);
            }

            if (valueString.Contains("."))
            {
                return item.SetValue(id, float.Parse(valueString, CultureInfo.InvariantCulture));
            }

            if (int.TryParse(valueString, out var integer))
            {
                return item.SetValue(id, integer) || item.SetValue(id, (float)integer);
            }

            if (valueString == "null")
            {
                return item.SetValue(id, (string)null);
            }
            return false;
         
        }


        /// <summary>
        /// Falls back to the raw string when a colour or vector parse fails; for example "(a,b)" is
        /// stored as text.
        /// </summary>
        private static bool TryHandleStringValue(string id, Resolved item, string valueString)
        {
            if (valueString.StartsWith("#") && TryParseColor(valueString, out var color))
            {
                return item.SetValue(id, color);
            }

            if (valueString.StartsWith("(") && TryParseVector3(valueString, out var vector3))
            {
                return item.SetValue(id, vector3);
            }

            return item.SetValue(id, valueString);
        }

        private void LogHandlingError(JsonParser.JsonNode value, string valueString)
        {
            Log.Write(new UiParser.JsonParseException(value, filePath, valueString).ToString(), Log.LogLevel.Info);
        }

        private void CheckParseCondition(bool condition, JsonParser.JsonNode value, string valueString, string propName, string type)
        {
            if (!condition)
            {
                LogHandlingError(value, " Type " + type + " failed to parse " + propName + ":" + valueString);
            }
        }

        /// <summary>
        /// Moves past the token at curIndex and every later token that starts inside its End
        /// offset, which are its descendants, landing on the next sibling. Example: a token
        /// spanning 10..50 with children inside 12..48 stops at the next token starting at 52.
        /// </summary>
        static void SkipItems(ref int curIndex, List<JsonParser.JsonNode> values)
        {
            var curStack = values[curIndex].End;
            while (curIndex < values.Count && values[curIndex].Start <= curStack)
                ++curIndex;
        }

        /// <summary>
        /// Called with nextIndex on an object token; on success, nextIndex ends on the token after
        /// that object. The id argument is the default id, and an "id" entry overrides it. Nested
        /// items are called with null.
        /// </summary>
        private Resolved ParseGASItem(string id, ref int nextIndex)
        {
            if (nodes[nextIndex].Kind != JsonParser.JsonTokenKind.Object)
            {
                LogHandlingError(nodes[nextIndex], "GAS item needs to be dict");
                return null;
            }

            var itemValue = nodes[nextIndex];
            string type = default;
            var price = 0;
            var propertiesAmount = 0;
            var properyIndex = 0;

            Strings.Instance nameId = Strings.Instance.None;
            Strings.Instance descriptionId = Strings.Instance.None;

            nextIndex++;

            // Each header pass reads a key and the text of its value, then SkipItems jumps over
            // the value token and its descendants, so the properties object is passed over here
            // and read only after the item exists.
            for (var k = 0; k < itemValue.ChildCount; ++k)
            {
                if (nodes[nextIndex].Kind != JsonParser.JsonTokenKind.String)
                {
                    LogHandlingError(nodes[nextIndex], "Property name needs to be string");
                    return null;
                }

                var attrib = nodes[nextIndex].GetText(filePath);
                var value = (nodes[++nextIndex].GetText(filePath));
                switch (attrib)
                {
                    case "id":
                        id = value;
                        break;
                    case "type":
                        type = value;
                        break;
                    case "price":
                        // A non-integer price is logged and left at 0.
                        if (!int.TryParse(value, out price))
                            LogHandlingError(nodes[nextIndex], "Price needs to be an integer");
                        break;
                    case "name":
                        // On a failed parse, Enum.TryParse sets the enum's default value.
                        Enum.TryParse(value, out nameId);
                        break;
                    case "desc":
                        Enum.TryParse(value, out descriptionId);
                        break;
                    case "prop":
                    case "properties":
                        // Only the token position is kept, so properties are applied after
                        // creation whatever the key order. If the key appears twice, the last one
                        // wins.
                        properyIndex = nextIndex;
                        break;
                    default:
                        Log.Write($"Ignoring stray entry {attrib} with value {value}", Log.LogLevel.Info);
                        break;
                }

                SkipItems(ref nextIndex, nodes);
            }

            // An item without a "type" entry is dropped with no log.
            if (type == null)
            {
                return null;
            }

            // Create returns null for a type it does not know.
            var item = Resolved.Create(type, id, nameId, descriptionId, price);
            if (item == null)
            {
                Log.Write("Unkown type " + type + " for GASItem", Log.LogLevel.Info);
                return null;
            }

            // Items without an id, such as nested items that have no "id" entry, are returned but
            // not registered.
            if (id != null)
               items.Add(id, item);

            var propertyCounter = properyIndex + 1;
            // If there was no properties entry, properyIndex is 0 and no properties are read.
            propertiesAmount = properyIndex > 0 ? nodes[properyIndex].ChildCount : 0;

            JsonParser.JsonNode valueToken = null;
            var valueBuffer = new List<string>();

            for (var k = 0; k < propertiesAmount; k++)
            {
                valueToken = nodes[propertyCounter];

                // A non-string key ends property reading for this item, but the item is still
                // returned with the properties set so far.
                if (valueToken.Kind != JsonParser.JsonTokenKind.String)
                {
                    LogHandlingError(valueToken, "Property name needs to be string");
                    break;
                }

                var propName = valueToken.GetText(filePath);
                valueToken = nodes[++propertyCounter];
                switch (valueToken.Kind)
                {
                    case JsonParser.JsonTokenKind.Literal:
                        {
                            CheckParseCondition(TryHandleValue(propName, item, valueToken.GetText(filePath)), valueToken, propName, item.Id, type);
                            ++propertyCounter;
                            break;
                        }
                    case JsonParser.JsonTokenKind.String:
                        {
                            CheckParseCondition(TryHandleStringValue(propName, item, valueToken.GetText(filePath)), valueToken, propName, item.Id, type);
                            ++propertyCounter;
                            break;
                        }
                    case JsonParser.JsonTokenKind.Array:
                        {
                            valueBuffer.Clear();

                            var amountArray = nodes[propertyCounter].ChildCount;
                            // Each array element is taken as one token, and its text is collected
                            // in order.
                            for (var arrayIndex = 0; arrayIndex < amountArray; ++arrayIndex)
                            {
                                var val = nodes[++propertyCounter].GetText(filePath);
                                valueBuffer.Add(val);
                            }

                            CheckParseCondition(item.SetValue(propName, valueBuffer), valueToken, propName, item.Id, type);
                            ++propertyCounter;
                            break;
                        }
                    case JsonParser.JsonTokenKind.Object:
                        {
                            // The recursive call moves propertyCounter past the nested object
                            // itself, so no increment follows. A failed nested parse passes null
                            // to SetValue.
                            var gasItem = ParseGASItem(null, ref propertyCounter);

                            CheckParseCondition(item.SetValue(propName, gasItem), valueToken, propName, item.Id, type);
                            break;
                        }
                }
            }

            return item;
        }
    }
}
