/*
 * A party summary row: total HP and attack, leader and friend skill texts, summon beast details, a
 * doll icon or placeholder per slot, and a frame that shows friend or non-friend state. Each
 * setter stands alone and changes only its own widgets, so callers may fill the row in any order
 * and refresh single parts later.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using game.character;
using game.common.ngui;

namespace game.scene.quest
{
    public class PartyListItem : MonoBehaviour
    {
        [SerializeField]
        private SystemFontNumber totalHp_;
        [SerializeField]
        private SystemFontNumber totalAttack_;
        /// <summary>
        /// Needs at least two entries: index 0 shows when not a friend, index 1 when a friend.
        /// </summary>
        [SerializeField]
        private List<GameObject> friendStateWakuList_;
        [SerializeField]
        private UILabel leaderSkillName_;
        [SerializeField]
        private UILabel leaderSkillText_;
        [SerializeField]
        private UILabel friendSkillName_;
        [SerializeField]
        private UILabel friendSkillText_;
        [SerializeField]
        private UILabel beastName_;
        [SerializeField]
        private UILabel beastText_;
        [SerializeField]
        private UILabel beastCost_;
        /// <summary>
        /// icons_ and iconNones_ are parallel lists indexed by slot number; after setUnit exactly
        /// one of the two is active for that slot.
        /// </summary>
        [SerializeField]
        private List<GameObject> icons_;
        [SerializeField]
        private List<GameObject> iconNones_;
        [SerializeField]
        private GameObject iconSummonBeast_;

        /// <summary>
        /// The two frames are always set to opposite states.
        /// </summary>
        public void setFriendState(bool isFriend)
        {
            friendStateWakuList_[0].SetActive(isFriend == false);
            friendStateWakuList_[1].SetActive(isFriend);
        }

        public void setParameter(int hp, int attack)
        {
            totalHp_.setValueImmidiate(hp);
            totalAttack_.setValueImmidiate(attack);
        }

        public void setLeaderSkill(string name, string text)
        {
            leaderSkillName_.text = name;
            leaderSkillText_.text = text;
        }
        
        public void setFriendSkill(string name, string text)
        {
            friendSkillName_.text = name;
            friendSkillText_.text = text;
        }
        
        public void setBeast(string name, string cost, string text)
        {
            beastName_.text = name;
            beastCost_.text = cost;
            beastText_.text = text;
        }

        /// <summary>
        /// no must be a valid index into both icons_ and iconNones_; a null doll shows the empty
        /// placeholder for that slot.
        /// </summary>
        public void setUnit(int no, Kajitama doll, Action<GameObject> buttonHoldFunc)
        {
            if (doll != null) {
                icons_[no].SetActive(true);
                iconNones_[no].SetActive(false);

                DollIconSetter iconSetter = new DollIconSetter();
                DollIconParam param = icons_[no].GetComponent<DollIconParam>();
                //最初だけ使うので、ここで作る
                if (param == null) {
                    param = icons_[no].AddComponent<DollIconParam>();
                    param.isEquip_ = false;
                    param.isCheck_ = false;
                }
                // The id and doll are reset on every call, so a reused param shows the new doll,
                // while the equip and check flags are only written when the component is first
                // created.
                param.id_ = 0;
                param.doll_ = doll;
                iconSetter.setup(icons_[no], param, false, false);
                iconSetter.setupDepth(icons_[no], 32);
                // The hold handler is optional; with null, no hold behaviour is added by this
                // call.
                if (buttonHoldFunc != null) {
                    iconSetter.setupHoldButton(icons_[no], buttonHoldFunc);
                }
            } else {
                icons_[no].SetActive(false);
                iconNones_[no].SetActive(true);
            }
        }

        public void setSummonBeastIcon(Func<int, string, Rect, Sprite> createSpriteFunc, game.data.SummonBeastData summonBeastData)
        {
            if (summonBeastData != null) {
                iconSummonBeast_.SetActive(true);
                SummonBeastIconSetter iconSetter = new SummonBeastIconSetter();
                // A plain object, built anew on each call and handed to the setter, unlike the
                // doll param kept as a component.
                SummonBeastIconParam param = new SummonBeastIconParam();
                param.id_ = 0;
                param.summonBeast_ = summonBeastData;
                iconSetter.setup(createSpriteFunc, iconSummonBeast_, param, true);
                // Depth 45 puts the beast icon above the doll icons drawn at 32.
                iconSetter.setupDepth(iconSummonBeast_, 45);
            } else {
                // A null beast hides the whole beast icon.
                iconSummonBeast_.SetActive(false);
            }
        }
    }
}
