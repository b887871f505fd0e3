/*
 * Holds quest, event, raid and background definition tables in the record for "res/1d", using the
 * same layout as the other caches. An int version sits under a "v." key and the table bytes under
 * the "d." key with the same letter. Every public table converts through toArray on read and from
 * on write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace game.save.define
{
    public class DefineQuestCache : Data<DefineQuestCache>
    {
        private const string kFileName = "res/1d";
        public DefineQuestCache() : base(kFileName) { }

        public int questsVersion
        {
            get { return get<int>("v.q"); }
            set { set("v.q", value); }
        }

        public int eventsVersion
        {
            get { return get<int>("v.e"); }
            set { set("v.e", value); }
        }

        public int raidsVersion
        {
            get { return get<int>("v.r"); }
            set { set("v.r", value); }
        }

        public int backgroundsVersion
        {
            get { return get<int>("v.b"); }
            set { set("v.b", value); }
        }

        #region raw
        private byte[] rawquests
        {
            get { return get<byte[]>("d.q"); }
            set { set("d.q", value); }
        }
        /// <summary>
        /// Reading converts the whole stored table, and setting replaces it in full.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, System.Object>[] quests
        {
            get { return toArray(rawquests); }
            set { rawquests = from(value); }
        }

        private byte[] rawevents
        {
            get { return get<byte[]>("d.e"); }
            set { set("d.e", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] events
        {
            get { return toArray(rawevents); }
            set { rawevents = from(value); }
        }

        private byte[] rawraids
        {
            get { return get<byte[]>("d.r"); }
            set { set("d.r", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] raids
        {
            get { return toArray(rawraids); }
            set { rawraids = from(value); }
        }

        private byte[] rawbackgrounds
        {
            // Backgrounds follow the same pattern, with the letter "b" in both keys.
            get { return get<byte[]>("d.b"); }
            set { set("d.b", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] backgrounds
        {
            get { return toArray(rawbackgrounds); }
            set { rawbackgrounds = from(value); }
        }
        #endregion
    }
}
