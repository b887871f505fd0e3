/*
 * Holds enemy definition tables in the record for "res/1b", using the version-plus-bytes layout.
 * An int sits under a "v." key and the table bytes under the "d." key with a matching suffix, for
 * enemies, enemy AIs, enemy parts, part drops, angers and anger sets. Every public table goes
 * through toArray on read and from on write, so each access converts the whole table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace game.save.define
{
    public class DefineEnemyCache : Data<DefineEnemyCache>
    {
        private const string kFileName = "res/1b";
        public DefineEnemyCache() : base(kFileName) { }

        public int enemiesVersion
        {
            get { return get<int>("v.e"); }
            set { set("v.e", value); }
        }

        public int enemyAIsVersion
        {
            get { return get<int>("v.ea"); }
            set { set("v.ea", value); }
        }

        public int enemysPartsVersion
        {
            get { return get<int>("v.ep"); }
            set { set("v.ep", value); }
        }

        /// <summary>
        /// Part drops use "ed" and parts "ep", so both stay apart from the enemies key "e".
        /// </summary>
        public int enemysPartsDropVersion
        {
            get { return get<int>("v.ed"); }
            set { set("v.ed", value); }
        }

        public int angersVersion
        {
            get { return get<int>("v.ang"); }
            set { set("v.ang", value); }
        }

        /// <summary>
        /// Anger sets extend the anger suffix, "ang" becoming "angs"; keys are matched whole, so
        /// the two do not collide.
        /// </summary>
        public int angersetsVersion
        {
            get { return get<int>("v.angs"); }
            set { set("v.angs", value); }
        }

        #region raw
        /// <summary>
        /// Raw bytes for enemies; only the public enemies property reads or writes them.
        /// </summary>
        private byte[] rawenemies
        {
            get { return get<byte[]>("d.e"); }
            set { set("d.e", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] enemies
        {
            get { return toArray(rawenemies); }
            // The setter stores the whole array; there is no way here to write a single entry.
            set { rawenemies = from(value); }
        }

        private byte[] rawenemyAIs
        {
            get { return get<byte[]>("d.ea"); }
            set { set("d.ea", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] enemyAIs
        {
            get { return toArray(rawenemyAIs); }
            set { rawenemyAIs = from(value); }
        }

        private byte[] rawenemysParts
        {
            get { return get<byte[]>("d.ep"); }
            set { set("d.ep", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] enemysParts
        {
            get { return toArray(rawenemysParts); }
            set { rawenemysParts = from(value); }
        }

        private byte[] rawenemysPartsDrop
        {
            get { return get<byte[]>("d.ed"); }
            set { set("d.ed", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] enemysPartsDrop
        {
            get { return toArray(rawenemysPartsDrop); }
            set { rawenemysPartsDrop = from(value); }
        }

        private byte[] rawangers
        {
            get { return get<byte[]>("d.ang"); }
            set { set("d.ang", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] angers
        {
            get { return toArray(rawangers); }
            set { rawangers = from(value); }
        }

        private byte[] rawangersets
        {
            get { return get<byte[]>("d.angs"); }
            set { set("d.angs", value); }
        }
        public System.Collections.Generic.Dictionary<string, System.Object>[] angersets
        {
            get { return toArray(rawangersets); }
            set { rawangersets = from(value); }
        }
        #endregion
    }
}
