// Stand-in for the game server: the battles: Quest and Raid.
using System;
using System.Collections.Generic;

using D = System.Collections.Generic.Dictionary<string, object>;

namespace server
{
	public partial class Handlers
	{
		private const string kStarted = "started";
		private const string kCleared = "cleared";
		private const int kFriendPointFriend = 10;
		private const int kFriendPointOther = 5;
		private const int kRaidAP = 5;
		private const long kRaidTime = 2 * 60 * 60 * 1000L;
		private const int kRaidRewardPoints = 100;
		private const int kRaidRewardCrystals = 5;

		// ---- quest ----

		private D Quest_getProgresses(D a)
		{
			var list = new List<D>();
			foreach (var pair in user_.progress) {
				list.Add(row("qi", pair.Key, "ss", pair.Value));
			}
			return row("p", list.ToArray());
		}

		/// <summary>
		/// Starts a quest for its AP; the helper brings friend points. "qq" is the quest with its
		/// enemies, "nn" the nonce the clear must bring back.
		/// </summary>
		private D Quest_begin(D a)
		{
			var u = user_;
			var id = argInt(a, "questId");
			var quest = MasterData.findQuest(id);
			if (quest == null) {
				throw new Refusal(404, "クエストが見つかりません。");
			}
			useAP(u, (int)quest["ap"]);
			if (!u.progress.ContainsKey(id)) {
				u.progress[id] = kStarted;
			}
			var helper = state_.find(argString(a, "friendId"));
			if (helper != null && helper != u) {
				u.friendPoint += u.friends.Contains(helper.id) ? kFriendPointFriend : kFriendPointOther;
			}
			u.activeQuest = id;
			u.questNonce = state_.newKey(8);
			var r = energy(u);
			r["nn"] = u.questNonce;
			r["ff"] = u.friendPoint;
			r["vn"] = MasterData.kVersion;
			r["qq"] = MasterData.questBattle(quest);
			return r;
		}

		/// <summary>
		/// Ends a won quest: the experience, coins and drops the battle reports, experience for
		/// the party's dolls, the first clear's reward. The same nonce again gets the same reply.
		/// </summary>
		private D Quest_clear(D a)
		{
			var u = user_;
			var nonce = argString(a, "nonce");
			if (nonce != null && nonce == u.clearedNonce) {
				return u.clearedReply;
			}
			var id = argInt(a, "questId");
			if (u.questNonce == null || nonce != u.questNonce || id != u.activeQuest) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}

			addExperience(u, Math.Max(0, argInt(a, "experience")) + Math.Max(0, argInt(a, "bonusExperience")));
			u.money += Math.Max(0, argInt(a, "money")) + Math.Max(0, argInt(a, "bonusMoney"));

			var unitExp = Math.Max(0, argInt(a, "unitExperience"));
			var us = new List<D>();
			// deckIds: the numbers of the parties played (PlayerParam.GetUsePartyID); their dolls gain.
			foreach (var deckId in argLongs(a, "deckIds")) {
				for (var i = 0; deckId >= 0 && deckId < u.decks.Count && i < 5; ++i) {
					var unit = u.unit(u.decks[(int)deckId][i]);
					if (unit != null) {
						unit.exp += unitExp;
						us.Add(row("id", unit.id, "ue", unit.exp));
					}
				}
			}

			var rsm = new Dictionary<int, D>();
			var rsi = new Dictionary<int, D>();
			var rsp = new Dictionary<int, D>();
			var rsw = new List<D>();
			var rsu = new List<D>();
			var rss = new List<D>();
			var rewards = new List<D>(argDicts(a, "rewards"));
			rewards.AddRange(argDicts(a, "partsRewards"));
			foreach (var reward in rewards) {
				var got = give(argInt(reward, "type"), argInt(reward, "id"), argInt(reward, "amount"), true);
				switch ((int)got["t"]) {
					case kMaterial:
						rsm[(int)got["iid"]] = amountRow((int)got["iid"], (int)(long)got["_am"]);
						break;
					case kItem:
						rsi[(int)got["iid"]] = amountRow((int)got["iid"], (int)(long)got["_am"]);
						break;
					case kPresent:
						rsp[(int)got["iid"]] = amountRow((int)got["iid"], (int)(long)got["_am"]);
						break;
					case kWeapon:
						rsw.Add(row("id", got["id"], "wid", got["wid"]));
						break;
					case kUnit:
						rsu.Add(row("id", got["id"], "sid", got["sid"], "e", got["e"]));
						break;
					case kSummon:
						rss.Add(row("i", got["i"], "bi", got["bi"]));
						break;
				}
			}

			var r = new D();
			string status;
			if (!u.progress.TryGetValue(id, out status) || status != kCleared) {
				var sets = new List<int>();
				foreach (var pair in MasterData.kFirstClearCrystals) {
					sets.Add(pair.Key);
					u.freeCrystal += pair.Value;
				}
				r["rs"] = sets.ToArray();
			}
			u.progress[id] = kCleared;
			++u.questClears;

			r["e"] = u.exp;
			r["m"] = u.money;
			r["fc"] = u.freeCrystal;
			r["ap"] = u.maxAP;
			r["mmu"] = dollBox(u);
			r["mmw"] = weaponBox(u);
			r["mmf"] = friendBox(u);
			r["rsm"] = new List<D>(rsm.Values).ToArray();
			r["rsi"] = new List<D>(rsi.Values).ToArray();
			r["rsp"] = new List<D>(rsp.Values).ToArray();
			r["rsw"] = rsw.ToArray();
			r["rsu"] = rsu.ToArray();
			r["rss"] = rss.ToArray();
			r["us"] = us.ToArray();

			u.questNonce = null;
			u.clearedNonce = nonce;
			u.clearedReply = r;
			return r;
		}

		/// <summary>
		/// Goes on after a lost battle for the continue's crystals.
		/// </summary>
		private D Quest_continueQuest(D a)
		{
			var u = user_;
			if (u.questNonce == null || argInt(a, "questId") != u.activeQuest) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendCrystal(u, (int)MasterData.shopItem(MasterData.kShopContinue)["stone"], 402);
			return row("c", u.crystal, "fc", u.freeCrystal);
		}

		private D Quest_retire(D a)
		{
			user_.questNonce = null;
			return new D();
		}

		// ---- raid: a strong enemy that players fight together ----

		private bool isAlive(RaidData raid)
		{
			return raid != null && raid.hp > 0 && raid.escapeAt > now_;
		}

		private D raidRow(RaidData raid)
		{
			if (raid == null) {
				return row("ri", 0L, "qi", 0, "bi", 0, "lv", 0, "rh", 0, "rph", new int[0], "et", 0L, "ac", 0);
			}
			return row("ri", raid.id, "qi", raid.questId, "bi", raid.bossId, "lv", raid.level, "rh", raid.hp,
				"rph", new int[0], "et", raid.escapeAt, "ac", raid.attackCount);
		}

		private RaidData ownRaid(UserData u)
		{
			foreach (var raid in state_.raids.Values) {
				if (raid.owner == u.id && isAlive(raid)) {
					return raid;
				}
			}
			return null;
		}

		/// <summary>
		/// The guide always has a raid going and asks every player for help with it.
		/// </summary>
		private void guideRaid()
		{
			foreach (var guide in state_.users.Values) {
				if (guide.isNpc && ownRaid(guide) == null) {
					var raid = new RaidData();
					raid.id = state_.newId();
					raid.owner = guide.id;
					raid.questId = 3002;
					raid.bossId = MasterData.kRaidBoss;
					raid.level = MasterData.kRaidLevel;
					raid.hp = MasterData.raidBossHP();
					raid.escapeAt = now_ + kRaidTime;
					raid.members.Add(guide.id);
					state_.raids[raid.id] = raid;
				}
			}
		}

		/// <summary>
		/// One's own raid, the friends' raids still going and the guide's.
		/// </summary>
		private D Raid_get(D a)
		{
			var u = user_;
			var r = raidRow(ownRaid(u));
			var hs = new List<D>();
			guideRaid();
			foreach (var raid in state_.raids.Values) {
				var owner = state_.find(raid.owner);
				if (raid.owner != u.id && isAlive(raid) && (u.friends.Contains(raid.owner) || owner != null && owner.isNpc)) {
					hs.Add(raidRow(raid));
				}
			}
			r["hs"] = hs.ToArray();
			return r;
		}

		/// <summary>
		/// Calls up one's raid for AP (or goes back to the one still going).
		/// </summary>
		private D Raid_begin(D a)
		{
			var u = user_;
			var raid = ownRaid(u);
			if (raid == null) {
				useAP(u, kRaidAP);
				raid = new RaidData();
				raid.id = state_.newId();
				raid.owner = u.id;
				raid.questId = argInt(a, "questId");
				raid.bossId = MasterData.kRaidBoss;
				raid.level = MasterData.kRaidLevel;
				raid.hp = MasterData.raidBossHP();
				raid.escapeAt = now_ + kRaidTime;
				state_.raids[raid.id] = raid;
			}
			raid.members.Add(u.id);
			var r = raidRow(raid);
			r["nn"] = state_.newKey(8);
			r["mene"] = u.maxAP;
			r["rdate"] = u.apFullAt;
			return r;
		}

		/// <summary>
		/// Joins a raid still going for BP.
		/// </summary>
		private D Raid_rescue(D a)
		{
			var u = user_;
			RaidData raid;
			state_.raids.TryGetValue(argLong(a, "raidId"), out raid);
			if (!isAlive(raid)) {
				throw new Refusal(404, "レイドが見つかりません。");
			}
			var bp = Math.Max(1, argInt(a, "battlePoint"));
			if (nowBP(u) < bp) {
				throw new Refusal(402, "BPが足りません。");
			}
			u.bpFullAt = Math.Max(u.bpFullAt, now_) + bp * MasterData.kBPTime;
			raid.members.Add(u.id);
			var r = raidRow(raid);
			r["nn"] = state_.newKey(8);
			return r;
		}

		/// <summary>
		/// A raid battle's end: its damage, experience for the player and the dolls; the last
		/// blow sends every member raid points and crystals.
		/// </summary>
		private D Raid_exit(D a)
		{
			var u = user_;
			RaidData raid;
			if (!state_.raids.TryGetValue(argLong(a, "raidId"), out raid)) {
				throw new Refusal(404, "レイドが見つかりません。");
			}
			addExperience(u, Math.Max(0, argInt(a, "experience")));
			var unitExp = Math.Max(0, argInt(a, "unitExperience"));
			foreach (var id in argLongs(a, "unitIds")) {
				var unit = u.unit(id);
				if (unit != null) {
					unit.exp += unitExp;
				}
			}
			if (isAlive(raid)) {
				raid.members.Add(u.id);
				++raid.attackCount;
				raid.hp = Math.Max(0, raid.hp - Math.Max(0, argInt(a, "damage")));
				if (raid.hp == 0) {
					foreach (var id in raid.members) {
						var member = state_.find(id);
						if (member != null) {
							addPresent(member, kRaidPoint, 0, kRaidRewardPoints, "レイド討伐", "レイドボスを討伐しました。");
							addPresent(member, kCrystal, 0, kRaidRewardCrystals, "レイド討伐", "レイドボスを討伐しました。");
						}
					}
				}
			}
			return row("rh", raid.hp);
		}
	}
}
