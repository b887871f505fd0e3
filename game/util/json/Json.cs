/*
 * Document wrapper around a root JsonObject, plus the Type tags every node reports through type().
 * Parsing goes through JsonParser, format reparses text and prints it indented from level 0, and
 * toMap converts the tree into nested dictionaries.
 */
using System.Collections.Generic;

namespace game.util.json
{
    public class Json
    {
        public enum Type
        {
            kString,
            kNumber,
            kBoolean,
            kArray,
            kObject,
            kNull,
        }

        private JsonObject json_;

        /// <summary>
        /// Leaves the root null, so findAtRoot, ToString, toFormattedString and toMap throw
        /// NullReferenceException on an instance built this way.
        /// </summary>
        public Json()
        {
        }

        public Json(JsonObject root)
        {
            json_ = root;
        }

        public JsonObject root()
        {
            return json_;
        }

        /// <summary>
        /// A missing key throws KeyNotFoundException through JsonObject.find.
        /// </summary>
        public JsonObjectBase findAtRoot(string key)
        {
            return json_.find(key);
        }

        public override string ToString()
        {
            return json_.ToString();
        }

        public string toFormattedString()
        {
            return json_.ToString(0);
        }

        public Dictionary<string, object> toMap()
        {
            return (Dictionary<string, object>)(json_.toObject());
        }

        public static Json parse(string json)
        {
            return JsonParser.parse(json);
        }

        public static string format(string json)
        {
            return JsonParser.parse(json).toFormattedString();
        }
    }
}
