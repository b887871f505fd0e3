/*
 * Holds the parameters of one quest battle start as a single dictionary under store key "n". The
 * dictionary's entries use the short Tags keys for quest id and type, friend rank, doll and weapon
 * data, nonce, guest and NPC flags, quest data and party id. updateData replaces the whole record
 * and clearData stores null; both call save() right after set. Readers get the record through
 * datas and look up fields by the Tags constants.
 */
using System.Collections.Generic;
using game.common;

namespace game.save
{
public sealed class QuestBattleCache : Data<QuestBattleCache>
{
    private const string kFileName = "qbs";

    public static class Tags
    {
        public const string kId = "i";

        public const string kQuestType = "q";

        public const string kFriendId = "fi";
        public const string kFriendName = "fn";
        public const string kFriendRank = "r";
        public const string kFriendDollId = "di";
        public const string kFriendDollExperience = "de";
        public const string kFriendWeaponId = "wi";
        public const string kFriendWeaponExperience = "we";
        public const string kFriendSubWeaponId = "wsi";
        public const string kFriendSubWeaponExperience = "wse";
        public const string kFriendDollExtend = "e";

        /// <summary>
        /// kNonce is "n" only inside the record dictionary; the store key of the whole record is
        /// also "n", but the two live at different levels and do not clash.
        /// </summary>
        public const string kNonce = "n";

        public const string kisGuest = "g";

        public const string kisNpc = "np";

        public const string kQuestData = "qd";

        public const string kPartyId = "pid";
    }

    public QuestBattleCache() : base(kFileName)
    {
    }

    //QuestBattleStartApiのパラメータ群ofきろく

    public Dictionary<string, object> datas
    {
        // Returns the record written by updateData, or whatever get yields after clearData stored
        // null.
        get { return this.get<Dictionary<string, object>>("n"); }
    }

    /// <summary>
    /// Every field is written on each call, so there is no partial update; callers must pass the
    /// full set again. Experience values are stored as long and ids and rank as int, so readers
    /// must unbox with those exact types.
    /// </summary>
    public void updateData(int id, int questType, string friendId, string friendName, int rank, int dollId, long dollEx, int weaponId, long weaponEx, int subWeaponId, long subWeaponEx,
                           int extend, string nonce, bool isGuest, bool isNpc, Dictionary<string, object> questData, int pId)
    {
        Dictionary<string, object> data = new Dictionary<string, object>
        {
            { Tags.kId, id },
            { Tags.kQuestType, questType },
            { Tags.kFriendId, friendId },
            { Tags.kFriendName, friendName },
            { Tags.kFriendRank, rank },
            { Tags.kFriendDollId, dollId },
            { Tags.kFriendDollExperience, dollEx },
            { Tags.kFriendWeaponId, weaponId },
            { Tags.kFriendWeaponExperience, weaponEx },
            { Tags.kFriendSubWeaponId, subWeaponId },
            { Tags.kFriendSubWeaponExperience, subWeaponEx },
            { Tags.kFriendDollExtend, extend },
            { Tags.kNonce, nonce },
            { Tags.kisGuest, isGuest },
            { Tags.kisNpc, isNpc },
            { Tags.kQuestData, questData },
            { Tags.kPartyId, pId },
        };

        set("n", data);
        save();
    }

    /// <summary>
    /// Stores null under "n" instead of removing the key, then saves, so the cleared state is
    /// written at once.
    /// </summary>
    public void clearData()
    {
        set("n", null);
        save();
    }
}
}
