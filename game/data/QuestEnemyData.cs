/*
 * Builds one quest enemy entry from a string-keyed dictionary, with id, setid, enemyid and level
 * required, exp optional, and each reward dictionary wrapped in a QuestEnemyRewardSetData.
 * QuestEnemyRewardData holds a single defeat reward, read either from a dictionary or from an item
 * id, type and amount passed directly.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace game.data
{
    public class QuestEnemyData
    {
        public QuestEnemyData(Dictionary<string, object> data)
        {
            id = (int)data["id"];
            setId = (int)data["setid"];
            enemyId = (int)data["enemyid"];
            level = (int)data["level"];

            object c = null;

            // A missing exp key gives 0.
            if (data.TryGetValue("exp", out c))
            {
                exp = (int)c;
            }
            else
            {
                exp = 0;
            }

            List<QuestEnemyRewardSetData> rewards = new List<QuestEnemyRewardSetData>();

            // The rewards key must exist or the indexer throws, but a null value or a value that
            // is not a dictionary array becomes null through the as cast and leaves the reward
            // list empty.
            Dictionary<string, object>[] array = data["rewards"] as Dictionary<string, object>[];

            if (array != null)
            {
                foreach (Dictionary<string, object> d in array)
                {
                    rewards.Add(new QuestEnemyRewardSetData(d));
                }
            }
            this.rewards = rewards.AsReadOnly();

        }

        public int id { get; private set; }
        public int setId { get; private set; }

        /// <summary>
        /// 敵ID
        /// </summary>
        public int enemyId { get; private set; }

        /// <summary>
        /// 敵レベル
        /// </summary>
        public int level { get; private set; }

        /// <summary>
        /// 巫女経験値
        /// </summary>
        public int exp { get; private set; }

        /// <summary>
        /// 報酬セット
        /// </summary>
        public ReadOnlyCollection<QuestEnemyRewardSetData> rewards { get; private set; }


    }


    /// <summary>
    /// 撃破報酬データ
    /// </summary>
    public class QuestEnemyRewardData
    {
        /// <summary>
        /// All six keys are required and must hold ints.
        /// </summary>
        public QuestEnemyRewardData(Dictionary<string, object> data)
        {
            id = (int)data["id"];
            setId = (int)data["setid"];
            type = (int)data["type"];
            itemId = (int)data["itemid"];
            amount = (int)data["amount"];
            rate = (int)data["rate"];

            // For type 6 the item id is logged, and an item id of 0 also logs a warning; the
            // object is still built either way.
            if (type == 6)
            {
                UnityEngine.Debug.Log("itemId:" + itemId);
                if (itemId == 0)
                {
                    UnityEngine.Debug.LogWarning("doll error!!");
                }
            }

        }

        /// <summary>
        /// id, setId and rate are not assigned here and stay 0.
        /// </summary>
        public QuestEnemyRewardData(int itemId, int type, int amount)
        {
            this.itemId = itemId;
            this.amount = amount;
            this.type = type;
        }

        public int id { get; private set; }
        public int setId { get; private set; }
        public int type { get; private set; }
        public int itemId { get; private set; }
        public int amount { get; private set; }
        public int rate { get; private set; }

    }



}
