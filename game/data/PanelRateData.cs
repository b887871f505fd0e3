/*
 * Holds one row of panel rate values: an id plus six int entries, each cast from its same-named
 * key and set only in the constructor.
 */
namespace game.data
{
    public class PanelRateData
    {
        /// <summary>
        /// Every key must be present and boxed as int, or construction throws.
        /// </summary>
        public PanelRateData(System.Collections.Generic.Dictionary<string, object> data)
        {
            this.id = (int)data["id"];
            this.slash = (int)data["slash"];
            this.hit = (int)data["hit"];
            this.pierce = (int)data["pierce"];
            this.heart = (int)data["heart"];
            this.link1 = (int)data["link1"];
            this.link2 = (int)data["link2"];
        }

        public int id { get; private set; }
        public int slash { get; private set; }
        public int hit { get; private set; }
        public int pierce { get; private set; }
        public int heart { get; private set; }
        public int link1 { get; private set; }
        public int link2 { get; private set; }
    }
}
