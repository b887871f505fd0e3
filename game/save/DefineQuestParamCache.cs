using System;
using System.Collections.Generic;

namespace game.save
{
    /// <summary>
    /// The parameters of one quest from its begin reply, with their version, in a file per quest.
    /// </summary>
    public sealed class DefineQuestParamCache : Data<DefineQuestParamCache>
    {
        private const string kFileName = "res/qp";
        public DefineQuestParamCache() : base(kFileName) { }

        /// <summary>
        /// Points the cache at the file of the given quest; load reads it.
        /// </summary>
        public static void update(int questId)
        {
            instance().setFile(kFileName + questId);
        }

        public Dictionary<string, System.Object> quest
        {
            get { return get<Dictionary<string, System.Object>>("q"); }
        }
        public int version
        {
            get { return get<int>("v"); }
            set { set("v", value); }
        }

        public void setQuest(Dictionary<string, System.Object> data)
        {
            set("q", data);
        }
    }
}
