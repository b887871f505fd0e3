/*
 * Stores raid data: an event version number under "v" and a history array under "h". Each history
 * entry holds a boss id, level and clear flag under the Tags keys. addHistory appends one entry
 * and saves. clearHistory stores an empty array without calling save.
 */
using System;
using System.Collections.Generic;
using game.common;

namespace game.save
{
public sealed class RaidCacheSaveData : Data<RaidCacheSaveData>
{
	private const string kFileName = "res/6";

    public static class Tags
    {
        public const string kId           = "i";
        public const string kLevel        = "L";
        public const string kIsClear      = "c";
        public const string kAp           = "ap";
    }

	public RaidCacheSaveData() : base(kFileName) {
	}

	public Int32 eventVersion {
        get { return this.get<Int32>("v"); }
        set { this.set("v", value); }
    }

	public Dictionary<string, object>[] history {
        get { return this.get<Dictionary<string, object>[]>("h");}
    }

	public void addHistory(int bossId, int level, bool isClear) {
		var raidHistory = this.history;
		if(raidHistory != null) {
			// Copies into an array one slot longer. Example: 3 stored entries give a length-4
			// array with the new entry at index 3.
			var histories = new Dictionary<string, object>[raidHistory.Length + 1];
			for (var i = 0; i < raidHistory.Length; ++i) {
				histories[i] = raidHistory[i];
			}

			histories[raidHistory.Length] = new Dictionary<string, object> {
				{ Tags.kId, bossId},
				{ Tags.kLevel, level},
				{ Tags.kIsClear, isClear},
			};

        	this.set("h", histories);
		}
		else {
			// With no stored history, a one-element array holds the first entry.
			var histories = new Dictionary<string, object>[1];
			histories[0] = new Dictionary<string, object> {
				{ Tags.kId, bossId},
				{ Tags.kLevel, level},
				{ Tags.kIsClear, isClear},
			};

        	this.set("h", histories);
		}
		this.save();
    }

	public void clearHistory() {
        // An empty array rather than null, so history still returns an array after clearing, and
        // addHistory then takes the copy path with length 0.
        this.set("h", new Dictionary<string, object>[0]);
	}
}
}
