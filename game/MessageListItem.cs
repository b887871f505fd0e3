/*
 * Shows one present message in a list. setup stores the message, writes its title and expiry date,
 * picks the receive or view-again button by read state, hides the NEW badge and greys the row when
 * it is already read. The two callback methods hook those buttons to a one-parameter method on
 * another component, passing this row so the handler can reach Message_.
 */
using UnityEngine;
using game.data;
using game.data.message;

namespace game
{
  namespace scene
  {
    namespace menu
    {
      public class MessageListItem : MonoBehaviour
      {
        [SerializeField] private GameObject titleParent_; // タイトル
        [SerializeField] private GameObject limitDayParent_; // 受取り期限
        
        [SerializeField] private GameObject receptionButtonParent_; // 受け取るボタン
        [SerializeField] private GameObject rereadButtonParent_; // もう一度見るボタン
        
        [SerializeField] private GameObject newParent_; // 新規受信NEW
        
        private PresentMessageData message_;
        public PresentMessageData Message_
        {
          get { return message_; }
        }
        
        public void setup(PresentMessageData message)
        {          
          message_ = message;

          setupTitle(message.Title_);
          // In this custom format '/' becomes the current culture's date separator.
          setupLimitDay(message.Limit_.ToString("yyyy/MM/dd"));
          setupButton(message.IsAlreadyRead_);
          // The NEW badge is always hidden here; a caller that wants it shown must call
          // setupNew(true) after setup.
          setupNew(false);
          
          // 既読ならば色を変える
          if(message.IsAlreadyRead_) {
            // Only read messages are dimmed. The background, title, expiry label and the label on
            // the expiry label's parent are set to half brightness, so each of those objects must
            // carry the component fetched here. Unread rows keep the prefab's colors.
            UI2DSprite bg = base.gameObject.GetComponent<UI2DSprite>();
            bg.color = new Color(0.5f, 0.5f, 0.5f);
            UILabel title = titleParent_.GetComponent<UILabel>();
            title.color = new Color(0.5f, 0.5f, 0.5f);
            UILabel limit = limitDayParent_.GetComponent<UILabel>();
            limit.color = new Color(0.5f, 0.5f, 0.5f);
            GameObject bar = limitDayParent_.transform.parent.gameObject;
            UILabel txt = bar.GetComponent<UILabel>();
            txt.color = new Color(0.5f, 0.5f, 0.5f);
          }
        }
        
        public void setupTitle(string title)
        {
          UILabel label = titleParent_.GetComponent<UILabel>();
          label.text = title;
        }
        
        public void setupLimitDay(string day)
        {
          UILabel label = limitDayParent_.GetComponent<UILabel>();
          label.text = day;
        }
        
        public void setupButton(bool isAlreadyRead)
        {
          // Exactly one of the two buttons is active, so only one of the two callbacks can fire
          // for a row.
          if(isAlreadyRead) {
            receptionButtonParent_.SetActive(false);
            rereadButtonParent_.SetActive(true);
          } else {
            receptionButtonParent_.SetActive(true);
            rereadButtonParent_.SetActive(false);
          }
        }
        
        public void setupNew(bool isNew)
        {
          newParent_.SetActive(isNew);
        }
        
        public void setupReceptionButtonCallback(MonoBehaviour o, string method)
        {
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = receptionButtonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
        
        public void setupRereadButtonCallback(MonoBehaviour o, string method)
        {
          var eventDelegate = new EventDelegate(o, method);
          eventDelegate.parameters[0].obj = this;
  	      UIButton button = rereadButtonParent_.GetComponent<UIButton>();
  	      button.onClick.Add(eventDelegate);
        }
      }
    }
  }
}
