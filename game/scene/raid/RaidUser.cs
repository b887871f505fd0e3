/*
 * Holds the widget references for one raid participant row. It has no logic, so callers write to
 * its public sprite and label fields directly.
 */
using UnityEngine;

namespace game.scene.raid
{
    public class RaidUser : MonoBehaviour
    {

        [SerializeField]
        public UI2DSprite icon;
        [SerializeField]
        public UI2DSprite attribute;
        [SerializeField]
        public UILabel level;
        [SerializeField]
        public UILabel userName;
        [SerializeField]
        public UILabel rank;
        [SerializeField]
        public UILabel damage;
    }
}
