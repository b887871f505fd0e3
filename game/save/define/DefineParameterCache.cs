/*
 * Holds skill and gacha definition tables in the record for "res/1c". Versions sit under "v." keys
 * and table bytes under "d." keys, and the public properties convert through toArray and from.
 * Gacha sets are stored under "d.g2" next to gachas and have no version property of their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace game.save.define
{
    public class DefineParameterCache : Data<DefineParameterCache>
    {
        private const string kFileName = "res/1c";
        public DefineParameterCache() : base(kFileName) { }

        public int activeSkillsVersion
        {
            get { return get<int>("v.a"); }
            set { set("v.a", value); }
        }

        public int passiveSkillsVersion
        {
            get { return get<int>("v.p"); }
            set { set("v.p", value); }
        }

        public int specialBlowsVersion
        {
            get { return get<int>("v.s"); }
            set { set("v.s", value); }
        }

        public int gachasVersion
        {
            get { return get<int>("v.g"); }
            set { set("v.g", value); }
        }

        #region raw
        /// <summary>
        /// Raw active skill bytes under "d.a"; the single-letter suffixes a, p, s and g match the
        /// version keys.
        /// </summary>
        private byte[] rawactiveSkills
        {
            get { return get<byte[]>("d.a"); }
            set { set("d.a", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] activeSkills
        {
            // Each read converts the stored bytes again with toArray.
            get { return toArray(rawactiveSkills); }
            set { rawactiveSkills = from(value); }
        }

        private byte[] rawpassiveSkills
        {
            get { return get<byte[]>("d.p"); }
            set { set("d.p", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] passiveSkills
        {
            get { return toArray(rawpassiveSkills); }
            set { rawpassiveSkills = from(value); }
        }

        private byte[] rawspecialBlows
        {
            get { return get<byte[]>("d.s"); }
            set { set("d.s", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] specialBlows
        {
            get { return toArray(rawspecialBlows); }
            set { rawspecialBlows = from(value); }
        }

        private byte[] rawgachas
        {
            get { return get<byte[]>("d.g"); }
            set { set("d.g", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] gachas
        {
            get { return toArray(rawgachas); }
            set { rawgachas = from(value); }
        }

        /// <summary>
        /// Its key adds "2" to the gacha suffix rather than following the property name, so its
        /// entry is found under "d.g2".
        /// </summary>
        private byte[] rawgachaSets
        {
            get { return get<byte[]>("d.g2"); }
            set { set("d.g2", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] gachaSets
        {
            get { return toArray(rawgachaSets); }
            set { rawgachaSets = from(value); }
        }
        #endregion
    }
}
