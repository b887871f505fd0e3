/*
 * Fills one friend row that shows a date instead of an elapsed time. setup stores the friend,
 * writes name and rank, subtracts the time since last login from the current local time to print
 * that date, and adds the first party doll's icon. The general, OK and NO button hooks each pass
 * this row to the caller's handler, so the handler can read friend.
 */
using System;
using UnityEngine;
using game.data.friend;
using game.save;
using game.character;

namespace game
{
  namespace scene
  {
    namespace menu
    {
      public class FriendListItem3 : MonoBehaviour
      {
        [SerializeField] private GameObject nameParent_; // フレンド名
        [SerializeField] private GameObject rankParent_; // ランク値
        [SerializeField] private GameObject loginTimeParent_; // ログイン時間
        [SerializeField] private GameObject dollIconParent_; // ぬいぐるみアイコンロード先
        [SerializeField] private GameObject buttonParent_; // ボタン
        
        [SerializeField] private GameObject okButtonParent_; // OKボタン
        [SerializeField] private GameObject noButtonParent_; // NOボタン
        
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
          // Now minus the elapsed span gives the moment of last login, and setupDay keeps only
          // year, month and day of it.
          setupDay(DateTime.Now.Subtract(friend.passingLoginTsTime()));
          
          // 先頭のぬいぐるみを入れる
          Kajitama doll = friend.party[0];
          // party[0] must exist; a null doll only skips the icon.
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
        
        public void setupDay(DateTime day)
        {
          UILabel label = loginTimeParent_.GetComponent<UILabel>();
          
          // In a custom format '/' is the date-separator placeholder, so the printed separator
          // follows the current culture.
          label.text = day.ToString("yyyy/MM/dd");
        }
        
        public void setupIcon(Kajitama doll, Func<int, string, string, Texture2D> createTexFunc)
        {
          if(doll != null) {
            DollIconSetter dollIconSetter = new DollIconSetter();
            var dollIconTmp = new System.Collections.Generic.List<int>() { doll.data.id_ };
            dollIconSetter.setupIconMap(createTexFunc, dollIconTmp);
            
            // A new DollIconParam is added on each call, with id_ 0 and both flags false;
            // dollIconSetter reads it together with the one-entry icon map.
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
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = buttonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
        
        public void setupOKButtonCallback(MonoBehaviour o, string method)
        {
          // The target method must accept one parameter; parameters[0] is bound to this row so the
          // OK and NO handlers know which row was pressed.
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = okButtonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
        
        public void setupNOButtonCallback(MonoBehaviour o, string method)
        {
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = noButtonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
      }
    }
  }
}
