/*
 * Keeps event quest fragment data as one dictionary under key "f" with an int version under "v",
 * both stored through the Data base.
 */
using System;
using System.Collections.Generic;

namespace game.save
{
    /// <summary>
    /// Event quest fragment data kept as one dictionary with a version number, as in
    /// DefineQuestFragmentCache.
    /// </summary>
    public sealed class DefineEventQuestFragmentCache : Data<DefineEventQuestFragmentCache>
    {
        private const string kFileName = "res/eqf1";
        public DefineEventQuestFragmentCache() : base(kFileName) { }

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
            // The old dictionary is emptied in place before the new one is stored, so any holder
            // of it then sees it empty.
            if (fragmentQuest != null)
            {
                fragmentQuest.Clear();
            }
            set("f", data);
        }
    }
}
