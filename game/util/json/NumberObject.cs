using System.Globalization;

namespace game.util.json
{
    /// <summary>
    /// A JSON number, held as double.
    /// </summary>
    public class NumberObject : JsonObjectBase
    {
        private double value_;

        public NumberObject(double value)
        {
            value_ = value;
        }

        public NumberObject()
        {
            value_ = 0;
        }

        public virtual double value()
        {
            return value_;
        }

        public virtual void value(double value)
        {
            value_ = value;
        }

        /// <summary>
        /// Shortest text that reads back the same; whole numbers have no decimal point.
        /// </summary>
        public override string ToString()
        {
            // InvariantCulture keeps the decimal separator a point whatever the thread culture, so
            // 1.5 gives "1.5", never "1,5".
            return value_.ToString("R", CultureInfo.InvariantCulture);
        }

        public override string ToString(int level)
        {
            return ToString();
        }

        public override object toObject()
        {
            // Always a boxed double, even for whole numbers: 3 comes back as 3.0, so casting the
            // result straight to int throws InvalidCastException.
            return value_;
        }

        public override Json.Type type()
        {
            return Json.Type.kNumber;
        }

        /// <summary>
        /// Stands for a JSON null where a number was asked for: it reports kNull and prints "null",
        /// but reading or setting the value throws NullReferenceException.
        /// </summary>
        public class Null : NumberObject
        {
            public Null()
            {
            }

            public override void value(double v)
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override double value()
            {
                throw new System.NullReferenceException("NullObjectType");
            }

            public override string ToString()
            {
                return "null";
            }

            public override string ToString(int level)
            {
                // Indented by level, whereas a real number ignores level.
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
