namespace game.util.json
{
    /// <summary>
    /// JSON null.
    /// </summary>
    public class NullObject : JsonObjectBase
    {
        public NullObject()
        {
        }

        /// <summary>
        /// Each toXType gives that type's Null variant, which reports kNull and throws on value
        /// access, rather than a C# null.
        /// </summary>
        public override JsonObject toObjectType()
        {
            return new JsonObject.Null();
        }

        public override ArrayObject toArrayType()
        {
            return new ArrayObject.Null();
        }

        public override StringObject toStringType()
        {
            return new StringObject.Null();
        }

        public override NumberObject toNumberType()
        {
            return new NumberObject.Null();
        }

        public override BooleanObject toBooleanType()
        {
            return new BooleanObject.Null();
        }

        public override string ToString()
        {
            return "null";
        }

        public override string ToString(int level)
        {
            return ToString();
        }

        /// <summary>
        /// The typed Null variants throw here; this one gives a plain null.
        /// </summary>
        public override object toObject()
        {
            return null;
        }

        public override Json.Type type()
        {
            return Json.Type.kNull;
        }
    }
}
