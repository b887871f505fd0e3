/*
 * Mutable record with a parameterless constructor; its five int properties start at zero until
 * callers set them.
 */
namespace game.data
{
    public class PlayerDollData
    {
        public PlayerDollData() { 
        }

        public int id_ { get; set; }

        public int dollID_ { get; set; }

        public int level_ { get; set; }

        public int pWeaponMainID_ { get; set; }

        public int pWeaponSubID_ { get; set; }
    }
}
