/*
 * Fills one friend row in a menu list. setup stores the friend and writes the name, rank, time
 * since last login and the icon of the first party doll into child NGUI objects. The two callback
 * methods wire buttons to a method on another component, passing this row so the handler can read
 * friend.
 */
using System;
using UnityEngine;
using game.data.friend;
using game.save;
using game.character;
using game.util;

namespace game
{
  namespace scene
  {
    namespace menu
    {
      public class FriendListItem2 : MonoBehaviour
      {
        [SerializeField] private GameObject nameParent_; // フレンド名
        [SerializeField] private GameObject rankParent_; // ランク値
        [SerializeField] private GameObject loginTimeParent_; // ログイン時間
        [SerializeField] private GameObject dollIconParent_; // ぬいぐるみアイコンロード先
        [SerializeField] private GameObject buttonParent_; // 解除するボタン
        [SerializeField] private GameObject releaseButtonParent_; // ボタン
        
        /// <summary>
        /// Set only by setup, so it stays null until setup runs; the friend getter returns it.
        /// </summary>
        private game.data.friend.Friend friend_;
        public game.data.friend.Friend friend
        {
          get { return friend_; }
        }
        
        public void setup(Friend friend, Func<int, string, string, Texture2D> createTexFunc)
        {
          friend_ = friend;
          
          setupName(friend.name);
          setupRank(friend.rank);
          setupLoginTime(friend.passingLoginTsTime());
          
          // 先頭のぬいぐるみを入れる
          Kajitama doll = friend.party[0];
          // Reading party[0] needs the party to have a first entry; a null doll only skips icon
          // setup.
          setupIcon(doll, createTexFunc);
        }
        
        public void setupName(string name)
        {
          UILabel label = nameParent_.GetComponent<UILabel>();
          label.text = name;
        }
        
        public void setupRank(int rank)
        {
          UILabel label = rankParent_.GetComponent<UILabel>();
          label.text = rank.ToString();
        }
        
        public void setupLoginTime(TimeSpan timespan)
        {
          UILabel label = loginTimeParent_.GetComponent<UILabel>();
          // Each value is the whole span converted, not a remainder, and the first nonzero one
          // wins. 2 days 5 hours gives TotalDays 2.2, so "2日前"; 90 minutes gives day 0 and hour 1,
          // so "1時間前". Spans under one second, or negative ones, fall through to the last label.
          int day = (int)timespan.TotalDays;
          int hour = (int)timespan.TotalHours;
          int min = (int)timespan.TotalMinutes;
          int sec = (int)timespan.TotalSeconds;
          
          if(day > 0) {
            label.text = day + "日前";
          } else if(hour > 0) {
            label.text = hour + "時間前";
          } else if(min > 0) {
            label.text = min + "分前";
          } else if(sec > 0) {
            label.text = sec + "秒前";
          } else {
            label.text = "１ヵ月以上";
          }
        }
        
        public void setupIcon(Kajitama doll, Func<int, string, string, Texture2D> createTexFunc)
        {
          if(doll != null) {
            // The icon map is built for one id only, the doll's master id, before the icon is
            // applied.
            DollIconSetter dollIconSetter = new DollIconSetter();
            var dollIconTmp = new System.Collections.Generic.List<int>() { doll.data.id_ };
            dollIconSetter.setupIconMap(createTexFunc, dollIconTmp);
            
            // AddComponent runs on every call, so calling setupIcon again adds another
            // DollIconParam to the same object.
            DollIconParam iconParam = dollIconParent_.AddComponent<DollIconParam>();
            iconParam.id_ = 0;
            iconParam.doll_ = doll;
            iconParam.isEquip_ = false;
            iconParam.isCheck_ = false;
  
            dollIconSetter.setup(dollIconParent_, iconParam);
          }
        }
        
        public void setupButtonCallback(MonoBehaviour o, string method)
        {
          // NGUI sizes parameters from the target method's signature, so the named method must
          // take one parameter; it receives this row.
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = buttonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
        
        public void setupReleaseButtonCallback(MonoBehaviour o, string method)
        {
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = releaseButtonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
      }
    }
  }
}
