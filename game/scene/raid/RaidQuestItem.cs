/*
 * Shows one raid quest row whose overload pairs switch it between a known state and an unknown
 * state. Each pair toggles matching objects so only one of them is visible, and the press handler
 * receives this row.
 */
using UnityEngine;
using game.character;
using game.data;

namespace game.scene.raid
{
    public class RaidQuestItem : MonoBehaviour
    {
        [SerializeField] private UI2DSprite bossNone_;
        [SerializeField] private UI2DSprite bossIcon_;
        [SerializeField] private UILabel bossName_;
        [SerializeField] private UILabel bossLevel_;
        [SerializeField] private UILabel timeNone_;
        [SerializeField] private UILabel timeLimit_;
        [SerializeField] private UILabel apNone_;
        [SerializeField] private UILabel apNeed_;
        [SerializeField] private UIButton button_;

        public int id
        {
            get;
            set;
        }
        public void setBossInfo(game.character.Enemy enemy, int level)
        {
            bossNone_.gameObject.SetActive(false);
            bossIcon_.gameObject.SetActive(true);
            bossName_.text = enemy.data.name_;
            bossLevel_.text = level.ToString();
        }
        public void setBossInfo()
        {
            // Without an enemy, the placeholder sprite shows and the name and level read ??? and
            // ?.
            bossNone_.gameObject.SetActive(true);
            bossIcon_.gameObject.SetActive(false);
            bossName_.text = "???";
            bossLevel_.text = "?";
        }
        public void setRaidInfo(int ap)
        {
            // Both setRaidInfo overloads keep the no-time label shown and the time limit hidden.
            // Only the AP pair differs: this version shows the required AP, and the parameterless
            // version shows the no-AP label.
            timeNone_.gameObject.SetActive(true);
            timeLimit_.gameObject.SetActive(false);
            apNone_.gameObject.SetActive(false);
            apNeed_.gameObject.SetActive(true);
            apNeed_.text = ap.ToString();
        }
        public void setRaidInfo()
        {
            timeNone_.gameObject.SetActive(true);
            timeLimit_.gameObject.SetActive(false);
            apNone_.gameObject.SetActive(true);
            apNeed_.gameObject.SetActive(false);
        }

        public void setCallback(MonoBehaviour o, string method)
        {
            EventDelegate ev = new EventDelegate(o, method);
            // The handler's first parameter is bound to this row, so the target method must accept
            // it.
            ev.parameters[0].obj = this;
            button_.onClick.Add(ev);
        }
    }
}
