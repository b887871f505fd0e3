/*
 * Fills one raid history row with the boss icon, name and level. A press calls a handler on
 * another behaviour with this row, and the owner sets id separately.
 */
using UnityEngine;

namespace game.scene.raid
{
    public class RaidHistoryItem : MonoBehaviour
    {
        [SerializeField] private UI2DSprite bossIcon_;
        [SerializeField] private UILabel bossName_;
        [SerializeField] private UILabel bossLevel_;
        [SerializeField] private UILabel finderName_;
        [SerializeField] private UIButton button_;

        public int id
        {
            get;
            set;
        }
        public void setCallback(MonoBehaviour o, string method)
        {
            // Binds this row as the handler's first argument. Each call appends another handler,
            // so calling it twice makes one press fire twice.
            EventDelegate ev = new EventDelegate(o, method);
            ev.parameters[0].obj = this;
            button_.onClick.Add(ev);
        }

        public void setBossInfo(game.character.Enemy enemy, int level)
        {
            bossIcon_.gameObject.SetActive(true);
            bossName_.text = enemy.data.name_;
            bossLevel_.text = level.ToString();
        }
    }
}
