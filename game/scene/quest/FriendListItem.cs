/*
 * A row view for one friend or guest. set fills the name, rank, friend-or-guest label and point
 * text from a Friend. setIcon builds the row's leader doll icon, and setCallback wires the row's
 * button so that the handler receives this row. The bonus number is only changed through setBonus.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using game.data;
using game.data.friend;
using game.character;
using game.common.ngui;
using game.scene.doll;
using game.util;

namespace game.scene.quest
{
    public class FriendListItem : MonoBehaviour
    {
        [SerializeField]
        private UILabel name_;
        [SerializeField]
        private SystemFontNumber rank_;
        [SerializeField]
        private SystemFontNumber bonus_;
        [SerializeField]
        private UI2DSprite friendLabel_;
        [SerializeField]
        private UI2DSprite guestLabel_;
        [SerializeField]
        private GameObject icon_;
        [SerializeField]
        private UI2DSprite weaponType_;
        [SerializeField]
        private UIButton button_;
        [SerializeField]
        private UILabel friendPoint_;

        /// <summary>
        /// The Friend last passed to set; null until set runs. Click handlers read it back from the
        /// row they receive.
        /// </summary>
        private Friend friend_;
        public Friend friend { get { return friend_; } }
        
        public void set(Friend friend)
        {
            friend_ = friend;
            
            setName(friend.name);
            
            setRank(friend.rank);

            // Exactly one of the friend and guest labels is active after this call.
            setIsFriend(!friend.isGuest);

            // Guests show "+10" and friends show "+50".
            if (friend.isGuest) {
                friendPoint_.text = "+10";
            } else {
                friendPoint_.text = "+50";
            }
        }
        
        public void setName(string name)
        {
            name_.text = name;
        }
        
        public void setRank(int rank)
        {
            rank_.setValueImmidiate(rank);
        }
        
        public void setBonus(int bonus)
        {
            bonus_.setValueImmidiate(bonus);
        }
        
        public void setIsFriend(bool isFriend)
        {
            friendLabel_.gameObject.SetActive(isFriend);
            guestLabel_.gameObject.SetActive(!isFriend);
        }
        
        public void setIcon(Kajitama doll, Action<GameObject> onHoldPressedFunc, Func<int, string, string, Texture2D> createTexFunc)
        {
            // A null doll leaves the icon object untouched.
            if (doll != null) {
                DollIconSetter setter = new DollIconSetter();
                List<int> dollIds = new List<int> { doll.data.id_ };
                // The icon map is built for just this one doll id, using the caller's texture
                // factory.
                setter.setupIconMap(createTexFunc, dollIds);
                // Each call adds a fresh DollIconParam describing an unequipped, unchecked doll;
                // the setter reads it to build the icon.
                DollIconParam param = icon_.AddComponent<DollIconParam>();
                param.id_ = 0;
                param.doll_ = doll;
                param.isEquip_ = false;
                param.isCheck_ = false;
                setter.setup(icon_, param, false, true);
                // Depth 32 matches the depth PartyListItem uses for its doll icons.
                setter.setupDepth(icon_, 32);
                setter.setupHoldButton(icon_, onHoldPressedFunc);
            }
        }

        public void setCallback(MonoBehaviour o, string method)
        {
            EventDelegate onClick = new EventDelegate(o, method);
            // The target method must take one parameter; it is bound to this row, so the handler
            // gets the FriendListItem that was pressed.
            onClick.parameters[0].obj = this;
            // Add appends, so each call registers one more handler on the button.
            button_.onClick.Add(onClick);

        }
    }
}
