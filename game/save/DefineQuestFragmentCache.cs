/*
 * Wraps a Data record stored as "res/qf1" that holds one dictionary under "f" and an int under
 * "v". setFragmentQuest clears any dictionary already stored there before storing the new one in
 * its place.
 */
using System;
using System.Collections.Generic;

namespace game.save
{
    public sealed class DefineQuestFragmentCache : Data<DefineQuestFragmentCache>
    {
        private const string kFileName = "res/qf1";
        public DefineQuestFragmentCache() : base(kFileName) { }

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
            if (fragmentQuest != null)
            {
                fragmentQuest.Clear();
            }
            set("f", data);
        }
    }
}
