// Stand-in for the game server: the calls between players and of the mailbox and the shrine:
// Friend, Present, Shrine and Fount, and the rewards every call gives (give).
using System;
using System.Collections.Generic;

using D = System.Collections.Generic.Dictionary<string, object>;

namespace server
{
	public partial class Handlers
	{
		private const long kFountTime = 60 * 60 * 1000L;
		private const int kInviteCrystals = 5;

		/// <summary>
		/// Gives a reward and describes the result as Present.receive's entries do: "t", the new
		/// total "_am" and the thing given. A doll of a kind owned already makes that one
		/// stronger when isExtend (quest drops), else it comes as a new doll (the mailbox).
		/// </summary>
		private D give(int type, int id, int amount, bool isExtend)
		{
			var u = user_;
			var r = row("t", type);
			switch (type) {
				case kMaterial:
				case kItem:
				case kPresent:
					var d = type == kMaterial ? u.materials : type == kItem ? u.items : u.presentItems;
					d[id] = count(d, id) + amount;
					r["iid"] = id;
					r["_am"] = (long)d[id];
					break;
				case kMoney:
					u.money += amount;
					r["_am"] = u.money;
					break;
				case kUnit:
					D unit;
					if (isExtend) {
						unit = gainUnit(id);
					} else {
						var o = newUnit(id);
						unit = row("id", o.id, "sid", o.sid, "e", 0);
					}
					r["id"] = unit["id"];
					r["sid"] = unit["sid"];
					r["osid"] = unit["sid"];
					r["e"] = unit["e"];
					r["_am"] = 1L;
					break;
				case kWeapon:
					var w = newWeapon(id);
					r["id"] = w.id;
					r["wid"] = w.wid;
					r["_am"] = 1L;
					break;
				case kSummon:
					var beast = new KeyValuePair<long, int>(state_.newId(), id);
					u.beasts.Add(beast);
					r["i"] = beast.Key;
					r["bi"] = beast.Value;
					r["_am"] = 1L;
					break;
				case kCrystal:
					u.freeCrystal += amount;
					r["_am"] = (long)u.freeCrystal;
					break;
				case kFriendPoint:
					u.friendPoint += amount;
					r["_am"] = (long)u.friendPoint;
					break;
				case kRaidPoint:
					u.raidPoint += amount;
					r["_am"] = (long)u.raidPoint;
					break;
				default:
					throw new Refusal(400, "リクエストが正しくありません。");
			}
			return r;
		}

		// ---- friend ----

		/// <summary>
		/// A player as the others see them: rank, friends, and the party the game reported with
		/// Cache (or the first party before that).
		/// </summary>
		private D friendRow(UserData u)
		{
			var c = u.cache ?? cacheOf(u);
			var leader = u.units.Find(o => o.sid == c.leaderId);
			var r = row("id", u.id, "name", u.name, "rank", level(u), "friend", u.friends.Count,
				"maxFriend", friendBox(u), "lastLogin", u.lastLogin, "totalHP", c.hp, "totalAttack", c.attack,
				"summon", c.summonId,
				"leader", row("id", c.leaderId, "experience", c.leaderExp, "extend", leader == null ? 0 : leader.extend,
					"weapon", row("id", c.weaponId, "experience", c.weaponExp),
					"subweapon", row("id", c.subWeaponId, "experience", c.subWeaponExp)));
			for (var i = 0; i < 4; ++i) {
				r["unit" + (i + 2)] = i < c.memberIds.Length
					? row("id", c.memberIds[i], "experience", i < c.memberExps.Length ? c.memberExps[i] : 0L)
					: row("id", 0, "experience", 0L);
			}
			return r;
		}

		private LeaderCache cacheOf(UserData u)
		{
			var c = new LeaderCache();
			if (u.decks.Count == 0) {
				return c;
			}
			var deck = u.decks[Math.Min(u.selectedDeck, u.decks.Count - 1)];
			var leader = u.unit(deck[0]);
			if (leader != null) {
				c.leaderId = leader.sid;
				c.leaderExp = leader.exp;
				var w = u.weapon(leader.weapon1);
				if (w != null) {
					c.weaponId = w.wid;
					c.weaponExp = w.exp;
				}
				w = u.weapon(leader.weapon2);
				if (w != null) {
					c.subWeaponId = w.wid;
					c.subWeaponExp = w.exp;
				}
			}
			var ids = new List<int>();
			var exps = new List<long>();
			for (var i = 1; i < 5; ++i) {
				var o = u.unit(deck[i]);
				ids.Add(o == null ? 0 : o.sid);
				exps.Add(o == null ? 0 : o.exp);
			}
			c.memberIds = ids.ToArray();
			c.memberExps = exps.ToArray();
			var beast = u.beasts.Find(o => o.Key == deck[5]);
			c.summonId = beast.Value;
			return c;
		}

		private D[] friendRows(IEnumerable<string> ids)
		{
			var list = new List<D>();
			foreach (var id in ids) {
				var u = state_.find(id);
				if (u != null) {
					list.Add(friendRow(u));
				}
			}
			return list.ToArray();
		}

		private UserData other(string id)
		{
			var u = state_.find(id);
			if (u == null || u == user_) {
				throw new Refusal(404, "該当するユーザー情報がありません");
			}
			return u;
		}

		/// <summary>
		/// Friends and the players asked ("us"), the ids asked ("rg"), the players asking
		/// ("qd"), and who refused ("rd") or accepted ("ad") since the last clearStatus.
		/// </summary>
		private D Friend_getList(D a)
		{
			var u = user_;
			var us = new List<string>(u.friends);
			us.AddRange(u.outgoing);
			return row("us", friendRows(us), "rd", u.rejectNotices.ToArray(), "ad", u.acceptNotices.ToArray(),
				"qd", friendRows(u.incoming), "rg", u.outgoing.ToArray());
		}

		/// <summary>
		/// Up to ten other players, the last logged in first.
		/// </summary>
		private D Friend_getNeighbors(D a)
		{
			var list = new List<UserData>();
			foreach (var o in state_.users.Values) {
				if (o != user_ && o.initialized) {
					list.Add(o);
				}
			}
			list.Sort((l, r) => r.lastLogin.CompareTo(l.lastLogin));
			if (list.Count > 10) {
				list.RemoveRange(10, list.Count - 10);
			}
			return row("us", list.ConvertAll(friendRow).ToArray());
		}

		private D Friend_findAtId(D a)
		{
			return row("u", friendRow(other(argString(a, "id"))));
		}

		private void befriend(UserData u, UserData o)
		{
			u.incoming.Remove(o.id);
			o.outgoing.Remove(u.id);
			u.friends.Add(o.id);
			o.friends.Add(u.id);
			o.acceptNotices.Add(u.id);
		}

		private D Friend_request(D a)
		{
			var u = user_;
			var o = other(argString(a, "id"));
			if (u.friends.Contains(o.id) || u.outgoing.Contains(o.id) || u.incoming.Contains(o.id)) {
				throw new Refusal(409, "既に申請済みのユーザーです");
			}
			if (u.friends.Count + u.outgoing.Count >= friendBox(u)) {
				throw new Refusal(412, "フレンド数が上限に達しています");
			}
			if (o.friends.Count + o.outgoing.Count >= friendBox(o)) {
				throw new Refusal(413, "相手のフレンド枠がいっぱいです");
			}
			u.outgoing.Add(o.id);
			o.incoming.Add(u.id);
			if (o.isNpc) {
				befriend(o, u);
			}
			return new D();
		}

		private D Friend_accept(D a)
		{
			var u = user_;
			var o = other(argString(a, "id"));
			if (!u.incoming.Contains(o.id)) {
				throw new Refusal(403, "申請に失敗しました\n最新のフレンド情報を確認してください");
			}
			if (u.friends.Count + u.outgoing.Count >= friendBox(u)) {
				throw new Refusal(412, "フレンド数が上限に達しています");
			}
			befriend(u, o);
			return new D();
		}

		/// <summary>
		/// Refuses a request, takes back one's own, or ends a friendship.
		/// </summary>
		private D Friend_reject(D a)
		{
			var u = user_;
			var o = other(argString(a, "id"));
			if (u.incoming.Remove(o.id)) {
				o.outgoing.Remove(u.id);
				o.rejectNotices.Add(u.id);
			} else if (u.outgoing.Remove(o.id)) {
				o.incoming.Remove(u.id);
			} else if (u.friends.Remove(o.id)) {
				o.friends.Remove(u.id);
			} else {
				throw new Refusal(403, "申請に失敗しました\n最新のフレンド情報を確認してください");
			}
			return new D();
		}

		private D Friend_clearStatus(D a)
		{
			user_.rejectNotices.Clear();
			user_.acceptNotices.Clear();
			return new D();
		}

		/// <summary>
		/// Another player's id as an invite code, once: both get crystals in the mailbox. A second
		/// code answers 409 with the first under "u".
		/// </summary>
		private D Friend_inputInviteCode(D a)
		{
			var u = user_;
			if (u.invitedBy != null) {
				throw new Refusal(409, "既に招待コードは入力済みです。", row("u", u.invitedBy));
			}
			var o = other((argString(a, "code") ?? string.Empty).Trim());
			u.invitedBy = o.id;
			addPresent(u, kCrystal, 0, kInviteCrystals, "招待コード", "招待コードの特典です。");
			addPresent(o, kCrystal, 0, kInviteCrystals, "招待コード", u.name + "さんが招待コードを入力しました。");
			return row("u", o.id);
		}

		// ---- present: the mailbox ----

		private D Present_getList(D a)
		{
			var u = user_;
			u.presents.RemoveAll(o => o.limit < now_);
			return row("l", u.presents.ConvertAll(o => row("i", o.id, "st", o.title, "m", o.message, "lm", o.limit,
				"s", o.sent, "t", o.type, "ii", o.itemId, "a", o.amount)).ToArray());
		}

		/// <summary>
		/// Takes the presents out of the mailbox into the account; a doll or weapon past the
		/// box's limit stays in the mailbox. "my" and "rr" are the money and raid points after.
		/// </summary>
		private D Present_receive(D a)
		{
			var u = user_;
			var ids = new List<long>();
			var list = new List<D>();
			var isFull = false;
			foreach (var id in argLongs(a, "ids")) {
				var p = u.presents.Find(o => o.id == id && o.limit >= now_);
				if (p == null) {
					continue;
				}
				if ((p.type == kUnit && u.units.Count >= dollLimit(u)) || (p.type == kWeapon && u.weapons.Count >= weaponLimit(u))) {
					isFull = true;
					continue;
				}
				list.Add(give(p.type, p.itemId, p.amount, false));
				ids.Add(p.id);
				u.presents.Remove(p);
			}
			if (ids.Count == 0 && isFull) {
				throw new Refusal(413, "所持数が上限に達しているため\n受け取ることができませんでした。");
			}
			if (ids.Count == 0 && argLongs(a, "ids").Length > 0) {
				throw new Refusal(404, "プレゼントが見つかりません。\n受け取り期限が過ぎている可能性があります。");
			}
			return row("i", ids.ToArray(), "l", list.ToArray(), "my", u.money, "rr", (long)u.raidPoint);
		}

		/// <summary>
		/// A serial code (MasterData.kSerials), once per player.
		/// </summary>
		private D Present_inputCode(D a)
		{
			var u = user_;
			var code = (argString(a, "code") ?? string.Empty).Trim().ToUpperInvariant();
			int[] gift;
			if (!MasterData.kSerials.TryGetValue(code, out gift)) {
				throw new Refusal(400, "入力されたコードは正しくありません。");
			}
			if (!u.usedSerials.Add(code)) {
				throw new Refusal(409, "このコードは既に使用されています。");
			}
			addPresent(u, gift[0], gift[1], gift[2], "シリアルコード", "シリアルコードの特典です。");
			return new D();
		}

		// ---- shrine: the mikos, their affection, the partner ----

		private D shrine(int id)
		{
			var miko = MasterData.find((D[])MasterData.shrines["define_shrine"], id);
			if (miko == null) {
				throw new Refusal(404, "巫女が見つかりません。");
			}
			return miko;
		}

		private D Shrine_getShrines(D a)
		{
			var list = new List<D>();
			foreach (var pair in user_.amity) {
				list.Add(row("i", pair.Key, "a", pair.Value));
			}
			return row("i", user_.partner, "ss", list.ToArray());
		}

		private D Shrine_visit(D a)
		{
			return new D();
		}

		private D Shrine_setPartner(D a)
		{
			user_.partner = (int)shrine(argInt(a, "mikoId"))["id"];
			return new D();
		}

		private D Shrine_increaseAmity(D a)
		{
			var id = (int)shrine(argInt(a, "mikoId"))["id"];
			user_.amity[id] = user_.amity[id] + Math.Max(0, argInt(a, "amount"));
			return row("a", user_.amity[id]);
		}

		/// <summary>
		/// A gift raises the miko's affection by 100; "rn" is her reaction (her present thanks of
		/// the highest level reached), "r" what she gives back (ten minerals, as many as
		/// MikoTopScene shows; "am" the new total).
		/// </summary>
		private D Shrine_present(D a)
		{
			var u = user_;
			var id = (int)shrine(argInt(a, "mikoId"))["id"];
			var item = argInt(a, "itemId");
			if (count(u.presentItems, item) < 1) {
				throw new Refusal(402, "アイテムが不足しています。");
			}
			u.presentItems[item] -= 1;
			u.amity[id] = u.amity[id] + 100;
			var lv = MasterData.levelOf(MasterData.kMikoLevels, u.amity[id]);
			var reaction = 0;
			var best = -1;
			foreach (var t in (D[])MasterData.shrines["define_shrinetouch"]) {
				if ((int)t["mikoid"] == id && (int)t["partid"] == 7 && (int)t["id"] != id * 22 - 2 && (int)t["mikolv"] <= lv && (int)t["mikolv"] > best) {
					best = (int)t["mikolv"];
					reaction = (int)t["id"];
				}
			}
			var total = (long)give(kMaterial, MasterData.kMaterialMineral, 10, false)["_am"];
			return row("a", u.amity[id], "rn", reaction, "r", row("ii", new[] { MasterData.kMaterialMineral }, "t", new[] { kMaterial }, "am", new[] { (int)total }));
		}

		// ---- fount: the laboratory's four gathering points ----

		private static D fountYield(int point)
		{
			return point <= 3 ? row("it", kMaterial, "ii", point, "a", 3) : row("it", kMaterial, "ii", 11, "a", 1);
		}

		private D Fount_getFounts(D a)
		{
			var list = new List<D>();
			for (var p = 1; p <= 4; ++p) {
				long at;
				user_.fountAt.TryGetValue(p, out at);
				list.Add(row("p", p, "t", at, "l", new[] { fountYield(p) }));
			}
			return row("ss", list.ToArray());
		}

		/// <summary>
		/// Gathers a point's materials; it refills after an hour.
		/// </summary>
		private D Fount_harvest(D a)
		{
			var u = user_;
			var p = argInt(a, "pointId");
			if (p < 1 || p > 4) {
				throw new Refusal(404, "採取ポイントが見つかりません。");
			}
			long at;
			u.fountAt.TryGetValue(p, out at);
			if (at > now_) {
				throw new Refusal(403, "まだ収穫できません。");
			}
			u.fountAt[p] = now_ + kFountTime;
			var y = fountYield(p);
			var id = (int)y["ii"];
			var isNew = count(u.materials, id) == 0;
			u.materials[id] = count(u.materials, id) + (int)y["a"];
			return row("l", new[] { row("it", kMaterial, "iid", id, "am", u.materials[id], "n", isNew) });
		}
	}
}
