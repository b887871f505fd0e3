// Stand-in for the game server: the API calls. A method named Class_method answers the call
// "Class#method" (the wire name of game.net.api.Class) with its result dictionary; this file
// holds the common helpers and the calls of User, Define, Deck, Cache, Tutorial, Transfer,
// Mission and APITest.
using System;
using System.Collections.Generic;
using System.Reflection;

using D = System.Collections.Generic.Dictionary<string, object>;

namespace server
{
	public partial class Handlers
	{
		// Calls that come before a session exists (SP-UUID empty, body unkeyed).
		private static readonly HashSet<string> kUnkeyed = new HashSet<string> {
			"User#createUser", "Transfer#startTransfer", "Transfer#commit", "APITest#ping",
		};

		// Item types of game.data.types.ItemType
		public const int kMaterial = 1;
		public const int kMoney = 2;
		public const int kItem = 3;
		public const int kPresent = 4;
		public const int kWeapon = 5;
		public const int kUnit = 6;
		public const int kSummon = 7;
		public const int kCrystal = 8;
		public const int kFriendPoint = 9;
		public const int kRaidPoint = 10;

		private const long kDay = 24L * 60 * 60 * 1000;
		private const long kPresentLimit = 30 * kDay;

		private readonly State state_;
		private readonly Dictionary<string, Func<D, D>> table_ = new Dictionary<string, Func<D, D>>();
		private UserData user_;
		private long now_;
		private D reply_;

		public Handlers(State state)
		{
			state_ = state;
			foreach (var m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)) {
				var p = m.GetParameters();
				if (!m.Name.StartsWith("<") && m.Name.Contains("_") && m.ReturnType == typeof(D) && p.Length == 1 && p[0].ParameterType == typeof(D)) {
					var i = m.Name.IndexOf('_');
					table_.Add(m.Name.Substring(0, i) + "#" + m.Name.Substring(i + 1), (Func<D, D>)Delegate.CreateDelegate(typeof(Func<D, D>), this, m));
				}
			}
			state_.add(npc());
		}

		/// <summary>
		/// Runs one call for user (null before the session) and gives the reply entries: its own
		/// "Class#method" and any other the call answers too.
		/// </summary>
		public D run(UserData user, string name, D args)
		{
			Func<D, D> handler;
			if (!table_.TryGetValue(name, out handler)) {
				throw new Refusal(400, "unknown call " + name);
			}
			if (user == null && !kUnkeyed.Contains(name)) {
				throw new Refusal(401, name + " needs a session");
			}
			user_ = user;
			now_ = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			reply_ = new D();
			var result = handler(args);
			reply_[name] = result;
			return reply_;
		}

		// ---- arguments ----

		private static object arg(D a, string key)
		{
			object v;
			return a.TryGetValue(key, out v) ? v : null;
		}

		private static int argInt(D a, string key)
		{
			var v = arg(a, key);
			return v == null ? 0 : v is string ? int.Parse((string)v) : Convert.ToInt32(v);
		}

		private static long argLong(D a, string key)
		{
			var v = arg(a, key);
			return v == null ? 0 : v is string ? long.Parse((string)v) : Convert.ToInt64(v);
		}

		private static string argString(D a, string key)
		{
			var v = arg(a, key);
			return v == null ? null : v.ToString();
		}

		private static bool argBool(D a, string key)
		{
			var v = arg(a, key);
			return v != null && Convert.ToBoolean(v);
		}

		private static long[] argLongs(D a, string key)
		{
			var v = arg(a, key) as Array;
			var result = new long[v == null ? 0 : v.Length];
			for (var i = 0; i < result.Length; ++i) {
				result[i] = Convert.ToInt64(v.GetValue(i));
			}
			return result;
		}

		private static D[] argDicts(D a, string key)
		{
			return arg(a, key) as D[] ?? new D[0];
		}

		private static D row(params object[] pairs)
		{
			return MasterData.row(pairs);
		}

		// ---- users ----

		/// <summary>
		/// A new account: a little money, crystals in the mailbox, a few items and materials,
		/// two workbenches; no party until User.initializeUser.
		/// </summary>
		public UserData createUser(string id, string device, string name, string platform)
		{
			now_ = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			var u = new UserData();
			u.id = id;
			u.fullUnique = device;
			u.name = name;
			u.platform = platform;
			u.money = 3000;
			u.maxAP = MasterData.kBaseAP;
			u.apFullAt = now_;
			u.lastLogin = now_;
			u.items[MasterData.kItemBPSmall] = 3;
			u.items[MasterData.kItemBPLarge] = 1;
			u.items[MasterData.kItemAP] = 2;
			u.materials[MasterData.kMaterialMineral] = 10;
			u.materials[MasterData.kMaterialMagic] = 10;
			u.materials[MasterData.kMaterialCreature] = 10;
			u.materials[11] = 3;
			u.presentItems[1] = 1;
			foreach (var miko in (D[])MasterData.shrines["define_shrine"]) {
				u.amity[(int)miko["id"]] = 0;
			}
			u.partner = 1;
			for (var slot = 0; slot < 2; ++slot) {
				u.benches.Add(new BenchData { slot = slot });
			}
			addPresent(u, kCrystal, 0, 50, "ようこそ", "冒険のはじまりに神晶石を贈ります。");
			addPresent(u, kMoney, 0, 5000, "ようこそ", "冒険のはじまりにコインを贈ります。");
			state_.add(u);
			return u;
		}

		/// <summary>
		/// A guide who is always on the neighbour list and accepts every friend request, so a
		/// lone player still has a helper for quests.
		/// </summary>
		private UserData npc()
		{
			var u = new UserData();
			u.id = "100000001";
			u.name = "案内人ルナ";
			u.isNpc = true;
			u.exp = 5000;
			u.initialized = true;
			u.lastLogin = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			u.weapons.Add(new WeaponData { id = state_.newId(), wid = 111 });
			u.units.Add(new UnitData { id = state_.newId(), sid = 6, weapon1 = u.weapons[0].id, exp = 2000 });
			u.units.Add(new UnitData { id = state_.newId(), sid = 4, exp = 1000 });
			u.decks.Add(new long[] { u.units[0].id, u.units[1].id, 0, 0, 0, 0 });
			return u;
		}

		private int level(UserData u)
		{
			return MasterData.levelOf(MasterData.playerLevels, u.exp);
		}

		private int maxAP(UserData u)
		{
			return MasterData.kBaseAP + level(u) - 1;
		}

		private int nowAP(UserData u)
		{
			var missing = Math.Max(0, u.apFullAt - now_);
			return (int)Math.Max(0, u.maxAP - (missing + MasterData.kAPTime - 1) / MasterData.kAPTime);
		}

		private void useAP(UserData u, int amount)
		{
			if (nowAP(u) < amount) {
				throw new Refusal(402, "APが足りません。");
			}
			u.apFullAt = Math.Max(u.apFullAt, now_) + amount * MasterData.kAPTime;
		}

		private D energy(UserData u)
		{
			return row("mene", u.maxAP, "rdate", u.apFullAt);
		}

		private int nowBP(UserData u)
		{
			var missing = Math.Max(0, u.bpFullAt - now_);
			return (int)Math.Max(0, MasterData.kMaxBP + u.bpExtend - (missing + MasterData.kBPTime - 1) / MasterData.kBPTime);
		}

		private D battlePoint(UserData u)
		{
			return row("bpe", u.bpExtend, "bp", u.bpFullAt);
		}

		/// <summary>
		/// Adds experience; a new level raises the AP maximum and fills AP.
		/// </summary>
		private void addExperience(UserData u, long amount)
		{
			var before = level(u);
			u.exp += amount;
			if (level(u) > before) {
				u.maxAP = maxAP(u);
				u.apFullAt = now_;
			}
		}

		/// <summary>
		/// Free crystals go first, as the game counts them.
		/// </summary>
		private void spendCrystal(UserData u, int amount, int code)
		{
			if (u.totalCrystal < amount) {
				throw new Refusal(code, "神晶石が不足しています。");
			}
			var free = Math.Min(u.freeCrystal, amount);
			u.freeCrystal -= free;
			u.crystal -= amount - free;
		}

		private void spendMoney(UserData u, long amount, int code)
		{
			if (u.money < amount) {
				throw new Refusal(code, "所持金が不足しています。");
			}
			u.money -= amount;
		}

		private int dollBox(UserData u)
		{
			return MasterData.kDollBox;
		}

		private int weaponBox(UserData u)
		{
			return MasterData.kWeaponBox;
		}

		// The game adds 5 for each extension itself, up to 100 dolls and 200 weapons.
		private int dollLimit(UserData u)
		{
			return Math.Min(100, MasterData.kDollBox + u.unitBoxExt * 5);
		}

		private int weaponLimit(UserData u)
		{
			return Math.Min(200, MasterData.kWeaponBox + u.weaponBoxExt * 5);
		}

		private int friendBox(UserData u)
		{
			return MasterData.kFriendBox + u.friendBoxExt * 5;
		}

		private void addPresent(UserData u, int type, int itemId, int amount, string title, string message)
		{
			var p = new PresentData();
			p.id = state_.newId();
			p.type = type;
			p.itemId = itemId;
			p.amount = amount;
			p.title = title;
			p.message = message;
			p.sent = now_;
			p.limit = now_ + kPresentLimit;
			u.presents.Add(p);
		}

		private static int count(Dictionary<int, int> d, int id)
		{
			int n;
			return d.TryGetValue(id, out n) ? n : 0;
		}

		// ---- user ----

		private D User_createUser(D a)
		{
			var id = state_.newUserId();
			var u = createUser(id, id + "-" + state_.newKey(16), argString(a, "name") ?? "名も無き冒険者", argString(a, "platform"));
			return row("nonce", argString(a, "nonce") ?? string.Empty, "userid", u.id, "unique", u.fullUnique);
		}

		/// <summary>
		/// The first login of a server day (UTC+9) counts the login days and, with the login bonus
		/// on, puts the day's bonus in the mailbox and tells the game to show it.
		/// </summary>
		private D User_login(D a)
		{
			var u = user_;
			u.loginNonce = state_.newKey(8);
			var day = (now_ + 9 * 60 * 60 * 1000L) / kDay;
			var isFirst = day != u.lastLoginDay;
			if (isFirst) {
				u.loginDays = day == u.lastLoginDay + 1 ? u.loginDays % 30 + 1 : 1;
				u.lastLoginDay = day;
			}
			u.lastLogin = now_;

			var r = row("nonce", u.loginNonce, "name", u.name, "cc", u.loginDays,
				"lm", row("dollbox", dollBox(u), "weaponbox", weaponBox(u), "friendbox", friendBox(u)));
			var isBonus = isFirst && state_.isLoginBonus;
			r["if"] = isBonus;
			if (isBonus) {
				var got = new List<D>();
				if (u.loginDays % 5 == 0) {
					got.Add(MasterData.loginMilestones[u.loginDays / 5 - 1]);
				}
				var pick = state_.random.Next(MasterData.loginDaily.Length);
				var daily = MasterData.loginDaily[pick];
				var others = new List<D>(MasterData.loginDaily);
				others.RemoveAt(pick);
				foreach (var b in got) {
					addPresent(u, (int)b["t"], (int)b["i"], (int)b["a"], "連続ログインボーナス", u.loginDays + "日連続ログインのボーナスです。");
				}
				addPresent(u, (int)daily["t"], (int)daily["i"], (int)daily["a"], "ログインボーナス", "本日のログインボーナスです。");
				r["llb"] = MasterData.loginMilestones;
				r["lb"] = got.ToArray();
				r["llc"] = others.ToArray();
				r["lc"] = new[] { daily };
			}
			return r;
		}

		/// <summary>
		/// Ends the tutorial: the partner miko's doll leads the first party with two more dolls;
		/// the five parties are made.
		/// </summary>
		private D User_initializeUser(D a)
		{
			var u = user_;
			if (u.initialized) {
				throw new Refusal(409, "既に設定済みです。");
			}
			var miko = MasterData.find((D[])MasterData.shrines["define_shrine"], argInt(a, "mikoId"));
			if (miko == null) {
				throw new Refusal(400, "巫女が見つかりません。");
			}
			u.partner = (int)miko["id"];
			var sids = new List<int> { (int)miko["realid"] };
			foreach (var sid in new[] { 2, 3, 4 }) {
				if (sids.Count < 3 && !sids.Contains(sid)) {
					sids.Add(sid);
				}
			}
			var rows = new D[5];
			var ids = new long[6];
			for (var i = 0; i < 5; ++i) {
				if (i < sids.Count) {
					var unit = new UnitData { id = state_.newId(), sid = sids[i] };
					u.units.Add(unit);
					ids[i] = unit.id;
					rows[i] = row("id", unit.id, "sid", unit.sid, "ew1", 0L, "exp", 0L);
				} else {
					rows[i] = row("id", 0L, "sid", 0, "ew1", 0L, "exp", 0L);
				}
			}
			u.decks.Clear();
			u.decks.Add(ids);
			for (var i = 1; i < 5; ++i) {
				u.decks.Add(new long[] { ids[0], 0, 0, 0, 0, 0 });
			}
			u.selectedDeck = 0;
			u.initialized = true;
			return row("unit", rows);
		}

		private D User_changeName(D a)
		{
			var name = (argString(a, "name") ?? string.Empty).Trim();
			if (name.Length == 0 || name.Length > 16) {
				throw new Refusal(400, "入力内容が正しくありません。");
			}
			user_.name = name;
			return row("name", name);
		}

		private D User_setNotificationId(D a)
		{
			user_.notificationId = argString(a, "notificationId");
			return new D();
		}

		private D User_getAgeLimit(D a)
		{
			var r = new D();
			if (user_.birthYear > 0) {
				r["yy"] = user_.birthYear;
				r["mm"] = user_.birthMonth;
			}
			return r;
		}

		private D User_setAge(D a)
		{
			var year = argInt(a, "year");
			var month = argInt(a, "month");
			if (year < 1900 || year > DateTime.UtcNow.Year || month < 1 || month > 12) {
				throw new Refusal(400, "入力内容が正しくありません。");
			}
			user_.birthYear = year;
			user_.birthMonth = month;
			return row("yy", year, "mm", month);
		}

		private D User_getEnergy(D a)
		{
			return energy(user_);
		}

		private D User_useEnergy(D a)
		{
			useAP(user_, argInt(a, "amount"));
			return energy(user_);
		}

		/// <summary>
		/// Fills AP with an AP recovery item.
		/// </summary>
		private D User_recoverEnergy(D a)
		{
			var u = user_;
			if (count(u.items, MasterData.kItemAP) < 1) {
				throw new Refusal(402, "回復アイテムが足りません。");
			}
			u.items[MasterData.kItemAP] -= 1;
			u.apFullAt = now_;
			return energy(u);
		}

		private D User_getBattlePoint(D a)
		{
			return battlePoint(user_);
		}

		/// <summary>
		/// 1 BP with a small recovery item, 5 (all) with a large one.
		/// </summary>
		private D User_recoverBattlePoint(D a)
		{
			var u = user_;
			var amount = argInt(a, "amount");
			var item = amount >= MasterData.kMaxBP ? MasterData.kItemBPLarge : MasterData.kItemBPSmall;
			if (amount <= 0 || count(u.items, item) < 1) {
				throw new Refusal(402, "回復アイテムが足りません。");
			}
			u.items[item] -= 1;
			u.bpFullAt = Math.Max(now_, u.bpFullAt - amount * MasterData.kBPTime);
			return battlePoint(u);
		}

		private D User_getExperience(D a)
		{
			return row("exp", user_.exp);
		}

		private D User_addExperience(D a)
		{
			addExperience(user_, argInt(a, "amount"));
			return row("exp", user_.exp);
		}

		private D User_getMoney(D a)
		{
			return row("money", user_.money);
		}

		private D User_addMoney(D a)
		{
			user_.money += argInt(a, "amount");
			return row("money", user_.money);
		}

		private D User_useMoney(D a)
		{
			spendMoney(user_, argInt(a, "amount"), 402);
			return row("money", user_.money);
		}

		private D User_getFriendPoint(D a)
		{
			return row("p", user_.friendPoint);
		}

		private D User_getSelectedDeckId(D a)
		{
			return row("deck", (long)user_.selectedDeck);
		}

		private D User_setSelectedDeckId(D a)
		{
			var id = argInt(a, "deckId");
			if (id < 0 || id >= user_.decks.Count) {
				throw new Refusal(400, "入力内容が正しくありません。");
			}
			user_.selectedDeck = id;
			return row("deck", (long)id);
		}

		// ---- define ----

		private D Define_get(D a)
		{
			var r = new D();
			foreach (var tag in MasterData.kTags) {
				r[tag + "-version"] = MasterData.kVersion;
			}
			foreach (var pair in MasterData.tables) {
				r[pair.Key] = pair.Value;
			}
			return r;
		}

		private D Define_getExperienceTable(D a)
		{
			return row("v", MasterData.kVersion, "et", MasterData.experienceTable());
		}

		private D Define_getQuestDataFragment(D a)
		{
			return row("v", MasterData.kVersion, "qd", row("questworlds", MasterData.questWorlds,
				"questareas", MasterData.questAreas, "quests", MasterData.quests));
		}

		private D Define_getSubQuestDataFragment(D a)
		{
			return row("v", MasterData.kVersion, "qd", row("questareas", MasterData.subQuestAreas, "quests", MasterData.subQuests));
		}

		private D Define_getEventQuestDataFragment(D a)
		{
			return row("v", MasterData.kVersion, "qd", row("questareas", MasterData.eventQuestAreas, "quests", MasterData.eventQuests));
		}

		private D Define_getRaidQuestData(D a)
		{
			return row("v", MasterData.kVersion, "qd", MasterData.raidWorlds);
		}

		private D Define_getShrineData(D a)
		{
			return row("v", MasterData.kVersion, "sd", MasterData.shrines);
		}

		private D Define_getMissionData(D a)
		{
			return row("v", MasterData.kVersion, "mmd", MasterData.missions);
		}

		private D Define_getBannerData(D a)
		{
			return row("v", MasterData.kVersion, "bbd", MasterData.banners);
		}

		private D Define_getShopData(D a)
		{
			return row("v", MasterData.kVersion, "shd", MasterData.shop, "psd", MasterData.products);
		}

		// ---- deck ----

		private D Deck_getDecks(D a)
		{
			var ds = new D[user_.decks.Count];
			for (var i = 0; i < ds.Length; ++i) {
				var d = user_.decks[i];
				ds[i] = row("1", d[0], "2", d[1], "3", d[2], "4", d[3], "5", d[4], "s", d[5]);
			}
			return row("ds", ds);
		}

		private long[] deckOf(D a)
		{
			var d = new long[6];
			for (var i = 0; i < 5; ++i) {
				d[i] = argLong(a, (i + 1).ToString());
				if (d[i] != 0 && user_.unit(d[i]) == null) {
					throw new Refusal(400, "編成内容が正しくありません。");
				}
			}
			d[5] = argLong(a, "s");
			if (d[5] != 0 && !user_.beasts.Exists(o => o.Key == d[5])) {
				throw new Refusal(400, "編成内容が正しくありません。");
			}
			if (d[0] == 0) {
				throw new Refusal(400, "編成内容が正しくありません。");
			}
			return d;
		}

		private D Deck_addDeck(D a)
		{
			user_.decks.Add(deckOf(a));
			return row("deckId", user_.decks.Count - 1);
		}

		private D Deck_setDeck(D a)
		{
			var id = argInt(a, "deckId");
			if (id < 0 || id >= user_.decks.Count) {
				throw new Refusal(404, "パーティーが見つかりません。");
			}
			user_.decks[id] = deckOf(a);
			return new D();
		}

		/// <summary>
		/// Takes sold or used dolls out of the parties.
		/// </summary>
		private void removeFromDecks(UserData u, long unitId)
		{
			foreach (var d in u.decks) {
				for (var i = 0; i < 5; ++i) {
					if (d[i] == unitId) {
						d[i] = 0;
					}
				}
			}
		}

		// ---- cache: what friends see of the party ----

		private LeaderCache leaderOf(D a)
		{
			var c = user_.cache ?? new LeaderCache();
			c.leaderId = argInt(a, "leaderId");
			c.leaderExp = argLong(a, "leaderExperience");
			c.weaponId = argInt(a, "weaponId");
			c.weaponExp = argLong(a, "weaponExperience");
			c.subWeaponId = argInt(a, "subWeaponId");
			c.subWeaponExp = argLong(a, "subWeaponExperience");
			c.attack = argInt(a, "attack");
			c.hp = argInt(a, "hp");
			return c;
		}

		private D Cache_setDeck(D a)
		{
			var c = leaderOf(a);
			var ids = argLongs(a, "memberIds");
			c.memberIds = Array.ConvertAll(ids, o => (int)o);
			c.memberExps = argLongs(a, "memberExperiences");
			c.summonId = argInt(a, "summonId");
			user_.cache = c;
			return new D();
		}

		private D Cache_setLeader(D a)
		{
			user_.cache = leaderOf(a);
			return new D();
		}

		private D Cache_setSummon(D a)
		{
			var c = user_.cache ?? new LeaderCache();
			c.summonId = argInt(a, "summonId");
			user_.cache = c;
			return new D();
		}

		// ---- tutorial ----

		private D Tutorial_view(D a)
		{
			user_.tutorials.Add(argInt(a, "tutorialId"));
			return new D();
		}

		private D Tutorial_anchor(D a)
		{
			user_.tutorials.Add(-argInt(a, "anchorId"));
			return new D();
		}

		// ---- transfer (before a session: no user) ----

		private D Transfer_startTransfer(D a)
		{
			var uuid = argString(a, "uuid");
			if (string.IsNullOrEmpty(uuid)) {
				throw new Refusal(400, "bad uuid");
			}
			state_.transfers[uuid] = string.Empty;
			return new D();
		}

		/// <summary>
		/// Moves the account linked to uuid (on the /transfer page, with the code the /bridge
		/// page gave) to this device: a new device id, so the old device answers 301.
		/// </summary>
		private D Transfer_commit(D a)
		{
			string id;
			var uuid = argString(a, "uuid") ?? string.Empty;
			if (!state_.transfers.TryGetValue(uuid, out id) || string.IsNullOrEmpty(id)) {
				throw new Refusal(404, "引継ぎ情報が見つかりません。");
			}
			state_.transfers.Remove(uuid);
			var u = state_.find(id);
			u.fullUnique = u.id + "-" + state_.newKey(16);
			u.transferCode = null;
			state_.devices[u.fullUnique] = u;

			var r = row("i", u.id, "u", u.fullUnique, "ii", u.invitedBy ?? string.Empty,
				"c", u.crystal, "fc", u.freeCrystal, "au", u.unitBoxExt, "wn", u.weaponBoxExt, "ct", 0,
				"ws", u.weapons.ConvertAll(o => o.id).ToArray(),
				"us", u.units.ConvertAll(o => o.id).ToArray(),
				"bs", u.beasts.ConvertAll(o => o.Key).ToArray());
			if (u.birthYear > 0) {
				r["by"] = u.birthYear;
				r["bm"] = u.birthMonth;
			}
			return r;
		}

		// ---- mission ----

		/// <summary>
		/// The set being tried ("c"), the slots cleared by this check ("cd") and a key per slot
		/// not cleared before ("0".."8", its count). Clearing a slot, and then the whole set, puts
		/// the rewards in the mailbox.
		/// </summary>
		private D Mission_check(D a)
		{
			var u = user_;
			var r = new D();
			var cleared = new List<int>();
			var slot = 0;
			var all = true;
			// A set done at an earlier check gives way to the next one.
			if (Array.TrueForAll((D[])MasterData.missions["define_mission"], m => (int)m["missionsetid"] != u.missionSet || u.missionsDone.Contains((int)m["id"]))
				&& MasterData.find((D[])MasterData.missions["define_missionset"], u.missionSet + 1) != null) {
				++u.missionSet;
			}
			foreach (var m in (D[])MasterData.missions["define_mission"]) {
				if ((int)m["missionsetid"] != u.missionSet) {
					continue;
				}
				var id = (int)m["id"];
				if (!u.missionsDone.Contains(id)) {
					var progress = missionCount(u, (int)m["condition"]);
					r[slot.ToString()] = progress;
					if (progress >= (int)m["parameter1"]) {
						u.missionsDone.Add(id);
						cleared.Add(slot);
						addPresent(u, (int)m["itemtype"], (int)m["itemid"], (int)m["amount"], "ミッション達成", (string)m["text"]);
					} else {
						all = false;
					}
				}
				++slot;
			}
			if (all && cleared.Count > 0) {
				var set = MasterData.find((D[])MasterData.missions["define_missionset"], u.missionSet);
				addPresent(u, (int)set["itemtype"], (int)set["itemid"], (int)set["amount"], "ミッションセット達成", "すべてのミッションを達成しました。");
			}
			r["c"] = u.missionSet;
			r["cd"] = cleared.ToArray();
			return r;
		}

		// What the user did towards a mission's condition (MasterData.missions).
		private static int missionCount(UserData u, int condition)
		{
			switch (condition) {
			case 1: return u.questClears;
			case 2: return u.reinforces;
			case 3: return u.invitedBy != null ? 1 : 0;
			}
			return 0;
		}

		// ---- test ----

		private D APITest_ping(D a)
		{
			return row("message", argString(a, "message") ?? string.Empty);
		}
	}
}
