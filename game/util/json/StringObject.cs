using System.Text;

namespace game.util.json
{
    public class StringObject : JsonObjectBase
    {
        /// <summary>
        /// Must not be null when ToString runs, since the loop enumerates it; the parameterless
        /// constructor starts it empty.
        /// </summary>
        private string value_;

        public StringObject(string value)
        {
            value_ = value;
        }

        public StringObject()
        {
            value_ = "";
        }

        public virtual string value()
        {
            return value_;
        }

        public virtual void value(string value)
        {
            value_ = value;
        }

        /// <summary>
        /// Quoted, with quote, backslash and control characters escaped.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('"');
            foreach (char c in value_)
            {
                // Quote and backslash must be escaped, or they would end the string or start an
                // escape when read back; the five common control characters get their short forms.
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u");
                            sb.Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }

        public override string ToString(int level)
        {
            return ToString();
        }

        public override object toObject()
        {
            // The raw text, without quotes or escapes.
            return value_;
        }

        public override Json.Type type()
        {
            return Json.Type.kString;
        }

        /// <summary>
        /// Stands for a JSON null where a string was asked for: it reports kNull and prints "null",
        /// but reading or setting the value throws NullReferenceException.
        /// </summary>
        public class Null : StringObject
        {
            public Null()
            {
            }

            public override void value(string v)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override string value()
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
