/*
 * Data record for one raid boss, built from server responses in RaidCheck and passed between raid
 * scenes in parcels.
 */
using UnityEngine;

namespace game.scene.raid
{
    public class RaidBoss
    {
        public bool raidOwn;
        public long raidID;
        public int questID;
        public int bossID;
        public int level;
        public int remainHP;
        public int[] remainPartsHP;
        public long escapeTime;
        public int attackCount;

    }
}
