/*
 * Holds side-story quest fragments as one dictionary at "f" and an int version at "v", kept
 * through the Data base.
 */
using System;
using System.Collections.Generic;

namespace game.save
{
    /// <summary>
    /// Side-story quest fragment data kept as one dictionary with a version number, as in
    /// DefineQuestFragmentCache.
    /// </summary>
    public sealed class DefineSubQuestFragmentCache : Data<DefineSubQuestFragmentCache>
    {
        private const string kFileName = "res/sqf1";
        public DefineSubQuestFragmentCache() : base(kFileName) { }

        public Dictionary<string, System.Object> fragmentQuest
        {
            get { return get<Dictionary<string, System.Object>>("f"); }
        }
        public int version
        {
            get { return get<int>("v"); }
            set { set("v", value); }
        }

        public void setFragmentQuest(Dictionary<string, System.Object> data)
        {
            // Clearing the previous dictionary in place first means any reference still held to it
            // sees no entries.
            if (fragmentQuest != null)
            {
                fragmentQuest.Clear();
            }
            set("f", data);
        }
    }
}
