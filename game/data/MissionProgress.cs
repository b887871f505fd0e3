/*
 * Reads mission master data and a player's mission progress from parsed dictionaries. MissionData
 * turns two arrays of row dictionaries into MissionSet and MissionItem lookups keyed by id.
 * MissionProgress records which of slots 0 to 8 are cleared and groups the master items by set id,
 * taking them from MasterParam. The master mission data must be loaded before a MissionProgress is
 * built, because its constructor reads it.
 */
using System.Collections.Generic;

namespace game.data
{
    public class MissionProgress
    {
        private Dictionary<int, List<MissionItem>> missionItemList_;

        public MissionProgress(Dictionary<string, object> data)
        {
            UnityEngine.Debug.Log("resultMissionCheck = \n" + game.net.WebAPI.dump(data));

            this.tryMissionSetId_ = (int)data["c"];

            // "cd" must be a boxed int[]; it is copied into a List so that the slot loop below can
            // use Contains.
            this.clearMissionId_ = new List<int>((int[])data["cd"]);

            this.missionProgressList_ = new Dictionary<int, bool>();
            int numError = 0;
            // Slots 0 to 8 are looked up by their string key. An absent slot counts as cleared,
            // while a present slot is cleared only if its number is in clearMissionId_. Example:
            // keys "0" and "3" present with cd = {3} gives slot 0 false, slot 3 true, all other
            // slots true, and numError 1.
            for (int i = 0; i < 9; i++)
            {
                if (data.ContainsKey(i.ToString()))
                {
                    var isClear = this.clearMissionId_.Contains(i);
                    this.missionProgressList_.Add(i, isClear);
                    if (isClear == false)
                    {
                        numError++;
                    }
                }
                else
                {
                    this.missionProgressList_.Add(i, true);
                }
            }

            // True only when every slot present in data is cleared; with no slot keys at all, the
            // set counts as clear.
            this.isMissionSetClear_ = numError == 0;

            // mission item組み立て
            this.missionItemList_ = new Dictionary<int, List<MissionItem>>();
            // Each master item is appended to the list for its setId_, and the list is created the
            // first time that set id is seen.
            var list = MasterParam.instance().GetMasterMissionData().missionItem_;
            foreach (var key in list.Keys)
            {
                if (!this.missionItemList_.ContainsKey(list[key].setId_))
                {
                    this.missionItemList_.Add(list[key].setId_, new List<MissionItem>());
                }

                this.missionItemList_[list[key].setId_].Add(list[key]);
            }
        }

        public int tryMissionSetId_ { get; private set; }

        public List<int> clearMissionId_ { get; private set; }

        public Dictionary<int, bool> missionProgressList_ { get; private set; }

        public bool isMissionSetClear_ { get; private set; }

        /// <summary>
        /// Throws KeyNotFoundException when no master item has this set id.
        /// </summary>
        public List<MissionItem> getTryMissionItemList(int id)
        {
            return this.missionItemList_[id];
        }
    }

    public class MissionData
    {
        public Dictionary<int, MissionSet> missionSet_;
        public Dictionary<int, MissionItem> missionItem_;

        /// <summary>
        /// Both entries must be arrays of dictionaries; a duplicate id in either array makes Add
        /// throw ArgumentException.
        /// </summary>
        public MissionData(Dictionary<string, object> data)
        {
            this.missionSet_ = new Dictionary<int, MissionSet>();
            var setArr = (Dictionary<string, object>[])data["define_missionset"];
            foreach (var m in setArr)
            {
                var missionSet = new MissionSet(m);
                this.missionSet_.Add(missionSet.id_, missionSet);
            }

            this.missionItem_ = new Dictionary<int, MissionItem>();
            var itemArr = (Dictionary<string, object>[])data["define_mission"];
            foreach (var i in itemArr)
            {
                var missionItem = new MissionItem(i);
                this.missionItem_.Add(missionItem.id_, missionItem);
            }
        }
    }

    public class MissionSet
    {
        public MissionSet(Dictionary<string, object> data)
        {
            this.id_ = (int)data["id"];
            this.itemType_ = (int)data["itemtype"];
            this.itemId_ = (int)data["itemid"];
            this.amount_ = (int)data["amount"];
        }

        public int id_ { get; private set; }
        public int itemType_ { get; private set; }
        public int itemId_ { get; private set; }
        public int amount_ { get; private set; }
    }

    public class MissionItem
    {
        public MissionItem(Dictionary<string, object> data)
        {
            this.id_ = (int)data["id"];
            this.setId_ = (int)data["missionsetid"];
            this.text_ = (string)data["text"];
            this.condition_ = (int)data["condition"];
            this.parameter1_ = (int)data["parameter1"];
            this.parameter2_ = (int)data["parameter2"];
            this.parameter3_ = (int)data["parameter3"];
            this.itemType_ = (int)data["itemtype"];
            this.itemId_ = (int)data["itemid"];
            this.amount_ = (int)data["amount"];
            this.nextSceneId_ = (int)data["nextsceneid"];
        }

        public int id_ { get; private set; }
        public int setId_ { get; private set; }
        public string text_ { get; private set; }
        public int condition_ { get; private set; }
        public int parameter1_ { get; private set; }
        public int parameter2_ { get; private set; }
        public int parameter3_ { get; private set; }
        public int itemType_ { get; private set; }
        public int itemId_ { get; private set; }
        public int amount_ { get; private set; }
        public int nextSceneId_ { get; private set; }
    }
}
