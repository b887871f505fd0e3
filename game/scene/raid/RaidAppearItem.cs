/*
 * Fills one row of the raid boss list. The owning scene writes boss and raid details into it and
 * sets id to the raid ID, and a press calls that scene's handler with this row.
 */
using UnityEngine;

namespace game.scene.raid
{
    public class RaidAppearItem : MonoBehaviour
    {
        [SerializeField] private UI2DSprite bossNone_;
        [SerializeField] private UI2DSprite bossIcon_;
        [SerializeField] private UILabel bossName_;
        [SerializeField] private UILabel bossLevel_;
        [SerializeField] private UILabel timeLimit_;
        [SerializeField] private UILabel finderName_;
        [SerializeField] private UILabel joinNum_;
        [SerializeField] private UIButton button_;

        public long id
        {
            get;
            set;
        }
        /// <summary>
        /// Switches the row from the empty placeholder to the boss icon. It then turns off the
        /// sprite on the child named txt_kishoshu, which must exist or the lookup throws.
        /// </summary>
        public void setBossInfo(game.character.Enemy enemy, int level)
        {
            bossNone_.gameObject.SetActive(false);
            bossIcon_.gameObject.SetActive(true);
            bossName_.text = enemy.data.name_;
            bossLevel_.text = level.ToString();
            UI2DSprite object1 = base.gameObject.transform.FindChild("txt_kishoshu").GetComponent<UI2DSprite>();
            object1.enabled = false;

        }


        public void setRaidInfo(string limit, int joiner, int ap)
        {
            timeLimit_.gameObject.SetActive(true);
            timeLimit_.text = limit;


            joinNum_.text = joiner.ToString();
        }
        public void setCallback(MonoBehaviour o, string method)
        {
            // The handler's first parameter is bound to this row, so the target method must accept
            // it. Each call appends another handler instead of replacing the existing one.
            EventDelegate ev = new EventDelegate(o, method);
            ev.parameters[0].obj = this;
            button_.onClick.Add(ev);
        }
    }
}
