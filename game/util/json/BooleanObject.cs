/*
 * JSON boolean node holding one bool, printed as the literal true or false and converted to a
 * boxed bool. The nested Null variant prints "null", reports kNull and throws
 * NullReferenceException when read or written.
 */
namespace game.util.json
{
    public class BooleanObject : JsonObjectBase
    {
        private bool value_;

        public BooleanObject(bool value)
        {
            value_ = value;
        }

        public BooleanObject()
        {
            value_ = false;
        }

        public virtual bool value()
        {
            return value_;
        }

        public virtual void value(bool value)
        {
            value_ = value;
        }

        public override string ToString()
        {
            return value_ ? "true" : "false";
        }

        public override string ToString(int level)
        {
            // Booleans print without indentation at any level, unlike the Null variant, which
            // prefixes its indent.
            return ToString();
        }

        public override object toObject()
        {
            return value_;
        }

        public override Json.Type type()
        {
            return Json.Type.kBoolean;
        }

        public class Null : BooleanObject
        {
            public Null()
            {
            }

            public override void value(bool v)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override bool value()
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
