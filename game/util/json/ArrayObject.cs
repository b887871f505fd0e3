/*
 * JSON array node: a list of JsonObjectBase children that prints itself compactly or indented and
 * converts to a typed .NET array whose element type is chosen by the first child. The nested Null
 * subclass represents a JSON null where an array was expected. It prints "null", reports kNull and
 * throws NullReferenceException from every accessor.
 */
using System.Collections.Generic;
using System.Text;

namespace game.util.json
{
    public class ArrayObject : JsonObjectBase
    {
        private readonly List<JsonObjectBase> value_ = new List<JsonObjectBase>();

        public ArrayObject(params JsonObjectBase[] values)
        {
            value_.AddRange(values);
        }

        public ArrayObject(List<JsonObjectBase> value)
        {
            value_.AddRange(value);
        }

        public ArrayObject()
        {
        }

        public virtual void add(JsonObjectBase value)
        {
            value_.Add(value);
        }

        public virtual JsonObjectBase at(int index)
        {
            return value_[index];
        }

        /// <summary>
        /// Pads with NullObject entries up to index before assigning: a list of 2 after set(4, o)
        /// holds 5 entries, with NullObject at indices 2 and 3.
        /// </summary>
        public virtual void set(int index, JsonObjectBase o)
        {
            if (value_.Count <= index)
            {
                for (int i = value_.Count; i <= index; ++i)
                {
                    value_.Add(new NullObject());
                }
            }

            value_[index] = o;
        }

        public virtual void remove(int no)
        {
            value_.RemoveAt(no);
        }

        public virtual int length()
        {
            return value_.Count;
        }

        public virtual List<JsonObjectBase>.Enumerator GetEnumerator()
        {
            return value_.GetEnumerator();
        }

        /// <summary>
        /// Each child is followed by a comma, and the last comma is removed afterwards; an empty
        /// array prints [].
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('[');

            if (value_.Count > 0)
            {
                foreach (var o in value_)
                {
                    sb.Append(o.ToString());
                    sb.Append(',');
                }
                sb.Remove(sb.Length - 1, 1);
            }

            sb.Append(']');

            return sb.ToString();
        }

        /// <summary>
        /// Children are indented one tab past level. The final comma and newline are cut and a
        /// newline is restored, so the closing bracket sits at level's indent.
        /// </summary>
        public override string ToString(int level)
        {
            var s = makeTab(level);
            var sb = new StringBuilder();
            sb.Append('[');
            sb.Append('\n');
            if (value_.Count > 0)
            {
                foreach (var o in value_)
                {
                    sb.Append(s);
                    sb.Append(tab1());
                    sb.Append(o.ToString(level + 1));
                    sb.Append(',');
                    sb.Append('\n');
                }
                sb.Remove(sb.Length - 2, 2);
                sb.Append('\n');
            }
            sb.Append(s);
            sb.Append(']');

            return sb.ToString();
        }

        /// <summary>
        /// An empty array becomes string[0]. Otherwise the first child decides the result: objects
        /// give Dictionary&lt;string, object&gt;[], strings give string[], numbers give double[],
        /// booleans give bool[], and anything else gives object[]. A later child of another kind
        /// becomes null in the dictionary and string cases, and fails the unboxing cast in the
        /// number and boolean cases.
        /// </summary>
        public override object toObject()
        {
            if (value_.Count == 0)
            {
                return new string[0];
            }

            if (value_[0].toObjectType() != null)
            {
                var l = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, object>>();
                foreach (var json_object_s in value_)
                {
                    l.Add(json_object_s.toObject() as Dictionary<string, object>);
                }

                return l.ToArray();
            }
            if (value_[0].toStringType() != null)
            {
                var l = new System.Collections.Generic.List<string>();
                foreach (var json_object_s in value_)
                {
                    l.Add(json_object_s.toObject() as string);
                }
                return l.ToArray();
            }
            if (value_[0].toNumberType() != null)
            {
                var l = new System.Collections.Generic.List<double>();
                foreach (var json_object_s in value_)
                {
                    l.Add((double)json_object_s.toObject());
                }
                return l.ToArray();
            }
            if (value_[0].toBooleanType() != null)
            {
                var l = new System.Collections.Generic.List<bool>();
                foreach (var json_object_s in value_)
                {
                    l.Add((bool)json_object_s.toObject());
                }
                return l.ToArray();
            }

            var o = new System.Collections.Generic.List<object>();
            foreach (var json_object_s in value_)
            {
                o.Add(json_object_s.toObject());
            }
            return o.ToArray();
        }

        public override Json.Type type()
        {
            return Json.Type.kArray;
        }

        public class Null : ArrayObject
        {
            public Null()
                : base()
            {

            }

            public override void add(JsonObjectBase o)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override JsonObjectBase at(int index)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override void set(int index, JsonObjectBase o)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override void remove(int no)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override int length()
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override List<JsonObjectBase>.Enumerator GetEnumerator()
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
