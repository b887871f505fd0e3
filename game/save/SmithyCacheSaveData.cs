/*
 * Keeps six forge slots as an array of dictionaries under "s" in the record for "res/kb1".
 * addSmithy builds the array with zeroed entries on first use, replaces one slot and saves.
 * clearHistory resets a slot to zeros and saves only when the array already exists. Each entry's
 * "s" field repeats its own index.
 */
using System;
using System.Collections.Generic;
using game.save;

namespace game.save
{
    public sealed class SmithyCacheSaveData : Data<SmithyCacheSaveData>
    {
        /// <summary>
        /// Key names for a slot entry; the methods below write the same strings as literals, so the
        /// two must stay in step.
        /// </summary>
        public static class Tags
        {
            public const string kSlot = "s";
            public const string kKey = "k";
            public const string kAmount1 = "a1";
            public const string kAmount2 = "a2";
            public const string kAmount3 = "a3";
            public const string kAmount4 = "a4";
            public const string kTime = "t";
            public const string kWeapon = "w";
        }

        private const string kFileName = "res/kb1";
        /// <summary>
        /// Array length; slot arguments must lie in 0..5 or the indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int slotMax = 6;

        public Dictionary<string, System.Object>[] smithies { get { return get<Dictionary<string, System.Object>[]>("s"); } }

        public SmithyCacheSaveData() : base(kFileName) { }

        public void addSmithy(int slot, int key, int amount1, int amount2, int amount3, int amount4, long time, int weaponId)
        {
            UnityEngine.Debug.Log("slot:" + slot);
            
			long time_ = 0;//鍛冶進行中ならその時間、0なら完了と理解させる

            if (smithies == null)
            {
                // On first use every slot gets a zero entry, for example slot 3 holds {"s":3,
                // ...}, so later reads find no null entries.
                Dictionary<string, System.Object>[] data = new Dictionary<string, object>[slotMax];
				for (int i = 0; i < data.Length; ++i)
				{
					data [i] = new Dictionary<string, System.Object> {
						{ "s", i },
						{ "k", 0 },
						{ "a1", 0 },
						{ "a2", 0 },
						{ "a3", 0 },
						{ "a4", 0 },
						{ "t", time_ },
						{ "w", 0 }
					};
				}
                // Here the caller's time is stored, unlike the placeholder entries, which hold
                // time_ of 0.
                data[slot] = new Dictionary<string, System.Object> {
                    { "s", slot },
                    { "k", key },
                    { "a1", amount1 },
                    { "a2", amount2 },
                    { "a3", amount3 },            
                    { "a4", amount4 },
                    { "t", time },
                    { "w", weaponId }
                };
                set("s", data);
            }
            else
            {
                // The existing array is changed in place and set again under "s" so the record is
                // updated.
                var data = smithies;
                data[slot] = new Dictionary<string, System.Object> {
                    { "s", slot },
                    { "k", key },
                    { "a1", amount1 },
                    { "a2", amount2 },
                    { "a3", amount3 },
                    { "a4", amount4 },
                    { "t", time },
                    { "w", weaponId }
                };
                set("s", data);
            }

            // Saved at once on every call, including the first-use path.
            save();
        }

        public void clearHistory(int slot)
        {
            
			long time = 0;//鍛冶進行中ならその時間、0なら完了と理解させる

            var data = smithies;
            // Without the array nothing is reset and nothing is saved.
            if (data != null)
            {
                data[slot] = new Dictionary<string, System.Object> {
                    { "s", slot },
                    { "k", 0 },
                    { "a1", 0 },
                    { "a2", 0 },
                    { "a3", 0 },            
                    { "a4", 0 },
                    { "t", time },
                    { "w", 0 }
                };
                set("s", data);
                save();
            }
        }
    }
}
