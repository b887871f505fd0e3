/*
 * Builds a quest record from a string-keyed dictionary by casting each required entry directly, so
 * a missing key throws KeyNotFoundException and a value of the wrong type throws
 * InvalidCastException. The one-argument constructor reads only the scalar fields and the
 * conditions. The two-argument constructor, when given true, also builds the enemy sets, reward
 * sets, background and panel rate through the private static create helpers, which otherwise stay
 * null. isShow then checks the conditions list against a progress map keyed by quest id as a
 * string to decide whether the quest is visible.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using game.common;
using game.save;
using game.data.types;

namespace game.data
{
    public class QuestData
    {
        /// <summary>
        /// Light constructor: enemySets, rewardSets, background and panelRate are never assigned
        /// here, so they stay null and isCreate is false.
        /// </summary>
        public QuestData(Dictionary<string, object> data)
        {
            id = (int)data["id"];
            areaId = (int)data["areaid"];
            name = (string)data["name"];
            text = (string)data["text"];
            ap = (int)data["ap"];
            isStory = (bool)data["isstory"];
            experience = (int)data["experience"];
            money = (int)data["money"];
            bgid = (int)data["bgid"];
            panelId = (int)data["panelid"];
            panelRateId = (int)data["panelrateid"];
            skillCost = (int)data["skillcost"];

            object c = null;

            // The condition entry is optional and, when present, must be an int array; when absent
            // the conditions list is empty, which makes isShow return true.
            if (data.TryGetValue("condition", out c))
            {
                conditions = Array.AsReadOnly((int[])c);
            }
            else
            {
                conditions = Array.AsReadOnly(new int[0]);
            }

            isCreate = false;

            // mikoid and mikolv are optional and stay 0 when their keys are absent.
            if (data.ContainsKey("mikoid")) {this.mikoId = (int)data["mikoid"];}
            if (data.ContainsKey("mikolv")) {this.mikoLv = (int)data["mikolv"];}
        }

        /// <summary>
        /// True only when the two-argument constructor was passed true, marking that the nested
        /// collections and objects were built.
        /// </summary>
        public bool isCreate;

        /// <summary>
        /// Reads the same fields as the light constructor; with isCreate false the result matches
        /// it, including the isCreate field staying false.
        /// </summary>
        public QuestData(Dictionary<string, object> data, bool isCreate)
        {
            id = (int)data["id"];
            areaId = (int)data["areaid"];
            name = (string)data["name"];
            text = (string)data["text"];
            ap = (int)data["ap"];
            isStory = (bool)data["isstory"];
            experience = (int)data["experience"];
            money = (int)data["money"];
            bgid = (int)data["bgid"];
            panelId = (int)data["panelid"];
            panelRateId = (int)data["panelrateid"];
            skillCost = (int)data["skillcost"];

            object c = null;

            if (data.TryGetValue("condition", out c))
            {
                conditions = Array.AsReadOnly((int[])c);
            }
            else
            {
                conditions = Array.AsReadOnly(new int[0]);
            }

            if (data.ContainsKey("mikoid")) { this.mikoId = (int)data["mikoid"]; }
            if (data.ContainsKey("mikolv")) { this.mikoLv = (int)data["mikolv"]; }

            if (isCreate)
            {
                this.isCreate = true;
                // Here enemies is a required key because createEnemies indexes it directly, while
                // rewards, background and panelrate may be absent.
                enemySets = createEnemies(data);
                rewardSets = createRewards(data);
                background = createBackgrounds(data);
                panelRate = createPanelRates(data);
            }
        }

        public int id { get; private set; }
        public int areaId { get; private set; }
        public string name { get; private set; }
        public string text { get; private set; }
        public int ap { get; private set; }
        public bool isStory { get; private set; }

        public int experience { get; private set; }
        public int money { get; private set; }
        public int bgid { get; private set; }
        public int panelId { get; private set; }
        public int panelRateId { get; private set; }
        public int skillCost { get; private set; }
        public ReadOnlyCollection<int> conditions { get; private set; }
        public ReadOnlyCollection<QuestEnemySetData> enemySets { get; private set; }
        public ReadOnlyCollection<QuestRewardSetData> rewardSets { get; private set; }
        public QuestBackground background { get; private set; }
        public PanelRateData panelRate { get; private set; }
        public int mikoId { get; private set; }
        public int mikoLv { get; private set; }


        /// <summary>
        /// Only the first dictionary in the background array is used because the loop returns on
        /// its first pass; a missing key or an empty array yields null.
        /// </summary>
        private static QuestBackground createBackgrounds(Dictionary<string, object> data)
        {
            if (data.ContainsKey("background"))
            {
                Dictionary<string, object>[] array = (Dictionary<string, object>[])data["background"];

                foreach (Dictionary<string, object> d in array)
                {
                    return new QuestBackground(d);
                }
            }
            return null;
        }

        /// <summary>
        /// panelrate is read as a single dictionary rather than an array, and a missing key yields
        /// null.
        /// </summary>
        private static PanelRateData createPanelRates(Dictionary<string, object> data)
        {
            if (data.ContainsKey("panelrate"))
            {
                var d = (Dictionary<string, object>)data["panelrate"];
                return new PanelRateData(d);
            }
            return null;
        }
        

        /// <summary>
        /// Produces one QuestEnemySetData per entry, in array order; a missing enemies key throws.
        /// </summary>
        private static ReadOnlyCollection<QuestEnemySetData> createEnemies(Dictionary<string, object> data)
        {
            List<QuestEnemySetData> enemies = new List<QuestEnemySetData>();
            Dictionary<string, object>[] array = (Dictionary<string, object>[])data["enemies"];

            foreach (Dictionary<string, object> d in array)
            {
                enemies.Add(new QuestEnemySetData(d));
            }
            return enemies.AsReadOnly();
        }
        /// <summary>
        /// A missing rewards key gives an empty list rather than null.
        /// </summary>
        private static ReadOnlyCollection<QuestRewardSetData> createRewards(Dictionary<string, object> data)
        {
            List<QuestRewardSetData> rewards = new List<QuestRewardSetData>();
            object o = null;

            if (data.TryGetValue("rewards", out o))
            {
                Dictionary<string, object>[] array = (Dictionary<string, object>[])o;

                foreach (Dictionary<string, object> d in array)
                {
                    rewards.Add(new QuestRewardSetData(d));
                }
            }
            return rewards.AsReadOnly();
        }

        /// <summary>
        /// A null progresses map falls back to the QuestProgress singleton. Each positive condition
        /// id requires that quest to be present and cleared; each other id i requires quest -i to
        /// be not cleared, with an absent entry counting as not cleared. For example, conditions
        /// [3, -5] show the quest only if progresses["3"] is cleared and progresses["5"] is missing
        /// or not cleared. The first failing condition returns false.
        /// </summary>
        public bool isShow(Dictionary<string, object> progresses)
        {
            if (progresses == null)
            {
                progresses = ISingleton<QuestProgress>.instance().getProgresses();
            }

            var cond = conditions;

            foreach (var i in cond)
            {
                object s;

                if (i > 0)
                {
                    //指定のクエストがない場合は、非表示にする
                    if (!progresses.TryGetValue(i.ToString(), out s))
                    {
                        return false;
                    }

                    // Progress values must be boxed ints, compared with the integer form of the
                    // cleared status.
                    if ((int)s != (QuestStatusOperator.toInt(QuestStatus.kCleared)))
                    {
                        return false;
                    }
                }
                else
                {
                    // A condition of 0 also lands in this branch and looks up the key "0".
                    if (progresses.TryGetValue((-(i)).ToString(), out s))
                    {
                        if ((int)s == (QuestStatusOperator.toInt(QuestStatus.kCleared)))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;

        }
    }
}
