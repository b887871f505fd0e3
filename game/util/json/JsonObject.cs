/*
 * JSON object node that maps string keys to child nodes, prints itself compactly or indented, and
 * converts recursively to Dictionary<string, object>. The nested Null variant prints "null",
 * reports kNull and throws NullReferenceException from every accessor and from toObject.
 */
using System.Collections.Generic;
using System.Text;

namespace game.util.json
{
    public class JsonObject : JsonObjectBase
    {
        private readonly Dictionary<string, JsonObjectBase> value_ = new Dictionary<string, JsonObjectBase>();

        public JsonObject()
        {
        }

        public JsonObject(JsonObjectBase value)
        {

        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on an existing key; set overwrites instead.
        /// </summary>
        public virtual void put(string key, JsonObjectBase value)
        {
            value_.Add(key, value);
        }

        public virtual void set(string key, JsonObjectBase value)
        {
            // Inserts a new key or replaces the existing value.
            value_[key] = value;
        }

        public virtual void remove(string key)
        {
            // Removing a missing key does nothing.
            value_.Remove(key);
        }

        public virtual JsonObjectBase find(string key)
        {
            // The dictionary indexer throws KeyNotFoundException for a missing key rather than
            // returning null.
            return value_[key];
        }

        public virtual Dictionary<string, JsonObjectBase>.Enumerator GetEnumerator()
        {
            return value_.GetEnumerator();
        }

        /// <summary>
        /// Each key is written between quotes and each value by its own ToString. The trailing
        /// comma is removed afterwards, and an empty object prints {}.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('{');

            if (value_.Count > 0)
            {
                foreach (var kv in value_)
                {
                    sb.Append('"');
                    sb.Append(kv.Key);
                    sb.Append('"');
                    sb.Append(':');
                    sb.Append(kv.Value.ToString());
                    sb.Append(',');
                }

                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append('}');

            return sb.ToString();
        }

        /// <summary>
        /// Same layout as ArrayObject's indented form: entries one tab past level, with the last
        /// comma and newline replaced by a single newline before the closing brace.
        /// </summary>
        public override string ToString(int level)
        {
            var s = makeTab(level);
            var sb = new StringBuilder();
            sb.Append('{');
            sb.Append('\n');
            if (value_.Count > 0)
            {
                foreach (var kv in value_)
                {
                    sb.Append(s);
                    sb.Append(tab1());
                    sb.Append('"');
                    sb.Append(kv.Key);
                    sb.Append('"');
                    sb.Append(':');
                    sb.Append(kv.Value.ToString(level + 1));
                    sb.Append(',');
                    sb.Append('\n');
                }

                sb.Remove(sb.Length - 2, 2);
                sb.Append('\n');
            }
            sb.Append(s);
            sb.Append('}');

            return sb.ToString();
        }

        /// <summary>
        /// Each child converts through its own toObject, so nested objects and arrays become
        /// dictionaries and typed arrays. A child that is one of the Null variants throws
        /// NullReferenceException here.
        /// </summary>
        public override object toObject()
        {
            var dict = new System.Collections.Generic.Dictionary<string, object>();
            foreach (var kv in value_)
            {
                dict.Add(kv.Key, kv.Value.toObject());
            }
            return dict;
        }

        public override Json.Type type()
        {
            return Json.Type.kObject;
        }

        public class Null : JsonObject
        {
            public Null()
                : base()
            {
            }

            public override void put(string key, JsonObjectBase o)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override void set(string key, JsonObjectBase value)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override void remove(string key)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override JsonObjectBase find(string key)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override Dictionary<string, JsonObjectBase>.Enumerator GetEnumerator()
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override string ToString()
            {
                return "null";
            }

            public override string ToString(int level)
            {
                return makeTab(level) + "null";
            }

            public override object toObject()
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override Json.Type type()
            {
                return Json.Type.kNull;
            }
        }
    }
}
