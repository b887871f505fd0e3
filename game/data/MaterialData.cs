/*
 * Builds a read-only material record from a parsed dictionary by casting six keyed entries to int
 * or string; every value is set only in the constructor.
 */
namespace game.data
{
    public class MaterialData
    {
        public MaterialData(System.Collections.Generic.Dictionary<string, object> data)
        {
            // A missing key throws KeyNotFoundException, and a differently boxed value throws
            // InvalidCastException.
            this.id = (int)data["id"];
            this.name = (string)data["name"];
            this.rare = (int)data["rare"];
            this.text = (string)data["text"];
            this.buyCost = (int)data["buycost"];
            this.sellCost = (int)data["sellcost"];
        }

        public int id { get; private set; }

        public string name { get; private set; }

        public int rare { get; private set; }

        public string text { get; private set; }

        public int buyCost { get; private set; }

        public int sellCost { get; private set; }
    }
}
