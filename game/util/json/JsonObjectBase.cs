using System.Text;

namespace game.util.json
{
    /// <summary>
    /// Base of every JSON value. toXxxType gives the value as that type, or null when it is
    /// another type; a JSON null gives the type's Null object, which throws when read.
    /// </summary>
    public abstract class JsonObjectBase
    {
        /// <summary>
        /// Indented text; level is the depth of the value.
        /// </summary>
        public abstract string ToString(int level);

        /// <summary>
        /// The value as plain objects: Dictionary&lt;string, object&gt;, arrays, string, double,
        /// bool or null.
        /// </summary>
        public abstract object toObject();

        public abstract Json.Type type();

        public virtual JsonObject toObjectType()
        {
            return this as JsonObject;
        }

        public virtual ArrayObject toArrayType()
        {
            return this as ArrayObject;
        }

        public virtual StringObject toStringType()
        {
            return this as StringObject;
        }

        public virtual NumberObject toNumberType()
        {
            return this as NumberObject;
        }

        public virtual BooleanObject toBooleanType()
        {
            return this as BooleanObject;
        }

        protected string makeTab(int level)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < level; ++i)
            {
                sb.Append(tab1());
            }
            return sb.ToString();
        }

        protected string tab1()
        {
            return "\t";
        }
    }
}
