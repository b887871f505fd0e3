using System;
using System.Collections.Generic;

namespace game.save
{
    /// <summary>
    /// Guerilla event quests begun: per area, the day (server clock + 9 h) and the end time.
    /// </summary>
    public sealed class DoGuerillaEventQuestCache : Data<DoGuerillaEventQuestCache>
    {
        public static class Tags
        {
            public const string kId = "i";
            public const string kDay = "d";
            public const string kTime = "t";
        }

        private const string kFileName = "res/dge";
        public DoGuerillaEventQuestCache() : base(kFileName) { }

        public Dictionary<string, object>[] history
        {
            get { return get<Dictionary<string, object>[]>("h"); }
        }

        /// <summary>
        /// Replaces the entry of the same area, or appends one. The caller saves.
        /// </summary>
        public void addHistory(int areaId, int day, long endTime)
        {
            var list = new List<Dictionary<string, object>>();
            if (history != null)
            {
                foreach (var one in history)
                {
                    if ((int)one[Tags.kId] != areaId)
                    {
                        list.Add(one);
                    }
                }
            }

            list.Add(new Dictionary<string, object> {
                { Tags.kId, areaId },
                { Tags.kDay, day },
                { Tags.kTime, endTime },
            });
            set("h", list.ToArray());
        }
    }
}
