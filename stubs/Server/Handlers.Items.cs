// Stand-in for the game server: the calls on what a player owns: Unit, Weapon, Material, Item,
// SummonBeast, Gacha, Purchase and Smithy.
using System;
using System.Collections.Generic;

using D = System.Collections.Generic.Dictionary<string, object>;

namespace server
{
	public partial class Handlers
	{
		private static D unitRow(UnitData o)
		{
			return row("id", o.id, "sid", o.sid, "e", o.extend, "fav", o.favorite, "ew1", o.weapon1, "ew2", o.weapon2, "exp", o.exp);
		}

		private static D weaponRow(WeaponData o)
		{
			return row("id", o.id, "wid", o.wid, "fav", o.favorite, "exp", o.exp);
		}

		private static D amountRow(int id, int amount)
		{
			return row("iid", id, "am", amount);
		}

		private static D[] amounts(Dictionary<int, int> d)
		{
			var list = new List<D>();
			foreach (var pair in d) {
				list.Add(amountRow(pair.Key, pair.Value));
			}
			return list.ToArray();
		}

		private static int unitLevel(UnitData o)
		{
			return MasterData.levelOf(MasterData.unitLevels((int)MasterData.unitRow(o.sid)["rare"]), o.exp);
		}

		private static int weaponLevel(WeaponData o)
		{
			return MasterData.levelOf(MasterData.weaponLevels((int)MasterData.weaponRow(o.wid)["rare"]), o.exp);
		}

		/// <summary>
		/// Coins or experience a doll or weapon is worth at its level (game.Calculation's rule).
		/// </summary>
		private static long worth(Dictionary<string, object> master, int level, long[] table, string first, string last)
		{
			return MasterData.byLevel(level, table.Length, (int)master[first], (int)master[last]);
		}

		private UnitData ownUnit(long id)
		{
			var o = user_.unit(id);
			if (o == null) {
				throw new Refusal(404, "ドールが見つかりません。");
			}
			return o;
		}

		private WeaponData ownWeapon(long id)
		{
			var o = user_.weapon(id);
			if (o == null) {
				throw new Refusal(404, "武器が見つかりません。");
			}
			return o;
		}

		/// <summary>
		/// Ids given once each, all owned and none of them except.
		/// </summary>
		private List<UnitData> ownUnits(long[] ids, long except)
		{
			var list = new List<UnitData>();
			foreach (var id in ids) {
				var o = ownUnit(id);
				if (id == except || list.Contains(o)) {
					throw new Refusal(400, "リクエストが正しくありません。");
				}
				list.Add(o);
			}
			return list;
		}

		private List<WeaponData> ownWeapons(long[] ids, long except)
		{
			var list = new List<WeaponData>();
			foreach (var id in ids) {
				var o = ownWeapon(id);
				if (id == except || list.Contains(o)) {
					throw new Refusal(400, "リクエストが正しくありません。");
				}
				list.Add(o);
			}
			return list;
		}

		private void removeUnit(UnitData o)
		{
			user_.units.Remove(o);
			removeFromDecks(user_, o.id);
		}

		private void removeWeapon(WeaponData o)
		{
			user_.weapons.Remove(o);
			foreach (var unit in user_.units) {
				if (unit.weapon1 == o.id) {
					unit.weapon1 = 0;
				}
				if (unit.weapon2 == o.id) {
					unit.weapon2 = 0;
				}
			}
		}

		private UnitData newUnit(int sid)
		{
			if (MasterData.unitRow(sid) == null) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			var o = new UnitData { id = state_.newId(), sid = sid };
			user_.units.Add(o);
			return o;
		}

		private WeaponData newWeapon(int wid)
		{
			if (MasterData.weaponRow(wid) == null) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			var o = new WeaponData { id = state_.newId(), wid = wid };
			user_.weapons.Add(o);
			return o;
		}

		/// <summary>
		/// A doll drawn or won: a new one, or, when one of that kind is owned, that one one step
		/// stronger (the reply's id is then 0).
		/// </summary>
		private D gainUnit(int sid)
		{
			var owned = user_.units.Find(o => o.sid == sid);
			if (owned != null) {
				owned.extend = Math.Min(99, owned.extend + 1);
				return row("id", 0L, "sid", sid, "e", owned.extend, "exp", 0L);
			}
			var unit = newUnit(sid);
			return row("id", unit.id, "sid", sid, "e", 0, "exp", 0L);
		}

		// ---- unit ----

		private D Unit_getList(D a)
		{
			return row("slist", user_.units.ConvertAll(unitRow).ToArray());
		}

		/// <summary>
		/// A doll given by the debug screens: a new one, or for a kind owned already that one one
		/// step stronger (answered without "id").
		/// </summary>
		private D addUnit(D r)
		{
			var sid = argInt(r, "sid");
			var owned = user_.units.Find(o => o.sid == sid);
			if (owned != null) {
				owned.extend = Math.Min(99, owned.extend + 1);
				return row("sid", sid, "e", owned.extend);
			}
			if (user_.units.Count >= dollLimit(user_)) {
				throw new Refusal(413, "ドールの所持数が限界です");
			}
			var unit = newUnit(sid);
			unit.extend = argInt(r, "e");
			unit.exp = argLong(r, "exp");
			return unitRow(unit);
		}

		private D Unit_add(D a)
		{
			return addUnit(arg(a, "unit") as D ?? new D());
		}

		private D Unit_addAny(D a)
		{
			var list = new List<D>();
			foreach (var r in argDicts(a, "units")) {
				list.Add(addUnit(r));
			}
			return row("ss", list.ToArray());
		}

		private D Unit_remove(D a)
		{
			removeUnit(ownUnit(argLong(a, "id")));
			return new D();
		}

		/// <summary>
		/// Sells dolls for the coins they are worth at their level.
		/// </summary>
		private D Unit_buy(D a)
		{
			long coin = 0;
			foreach (var o in ownUnits(argLongs(a, "ids"), 0)) {
				var master = MasterData.unitRow(o.sid);
				coin += worth(master, unitLevel(o), MasterData.unitLevels((int)master["rare"]), "gold", "maxgold");
				removeUnit(o);
			}
			user_.money += coin;
			return row("m", user_.money);
		}

		private D Unit_changeFavorite(D a)
		{
			ownUnit(argLong(a, "id")).favorite = argBool(a, "favorite");
			return new D();
		}

		/// <summary>
		/// Equips a weapon (0: none), taking it from any doll that had it.
		/// </summary>
		private void equip(UnitData unit, long weaponId, bool isSub)
		{
			if (weaponId != 0) {
				ownWeapon(weaponId);
				foreach (var o in user_.units) {
					if (o.weapon1 == weaponId) {
						o.weapon1 = 0;
					}
					if (o.weapon2 == weaponId) {
						o.weapon2 = 0;
					}
				}
			}
			if (isSub) {
				unit.weapon2 = weaponId;
			} else {
				unit.weapon1 = weaponId;
			}
		}

		private D Unit_equipWeapon(D a)
		{
			equip(ownUnit(argLong(a, "id")), argLong(a, "weaponId"), false);
			return new D();
		}

		private D Unit_equipSubWeapon(D a)
		{
			equip(ownUnit(argLong(a, "id")), argLong(a, "weaponId"), true);
			return new D();
		}

		private D Unit_equipWeaponAny(D a)
		{
			foreach (var e in argDicts(a, "equips")) {
				var unit = ownUnit(argLong(e, "id"));
				equip(unit, argLong(e, "ew1"), false);
				equip(unit, argLong(e, "ew2"), true);
			}
			return new D();
		}

		/// <summary>
		/// The materials' worth goes into the base doll's experience, for 100 coins a level of
		/// the base a material.
		/// </summary>
		private D Unit_reinforce(D a)
		{
			var u = user_;
			var unit = ownUnit(argLong(a, "id"));
			var materials = ownUnits(argLongs(a, "materials"), unit.id);
			if (materials.Count == 0) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendMoney(u, unitLevel(unit) * 100L * materials.Count, 402);
			foreach (var o in materials) {
				var master = MasterData.unitRow(o.sid);
				unit.exp += worth(master, unitLevel(o), MasterData.unitLevels((int)master["rare"]), "mixedexp", "maxmixedexp");
				removeUnit(o);
			}
			++u.reinforces;
			return row("exp", unit.exp, "m", u.money);
		}

		/// <summary>
		/// Turns the doll into its evolved form with the master's materials and coins; when that
		/// form is owned already, the owned one gets stronger instead and this one is used up.
		/// </summary>
		private D Unit_evolve(D a)
		{
			var u = user_;
			var unit = ownUnit(argLong(a, "id"));
			var master = MasterData.unitRow(unit.sid);
			var target = (int)master["evolutionunitid"];
			var materials = ownUnits(argLongs(a, "materials"), unit.id);
			var need = new List<int>((int[])master["evolutionmaterial"]);
			need.RemoveAll(o => o == 0);
			var have = materials.ConvertAll(o => o.sid);
			need.Sort();
			have.Sort();
			if (target == 0 || string.Join(",", need) != string.Join(",", have)) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendMoney(u, (int)master["evolutioncost"], 402);
			foreach (var o in materials) {
				removeUnit(o);
			}
			var owned = u.units.Find(o => o.sid == target && o.id != unit.id);
			if (owned != null) {
				owned.extend = Math.Min(99, owned.extend + 1);
				removeUnit(unit);
				return row("id", owned.id, "sid", owned.sid, "m", u.money, "e", owned.extend);
			}
			unit.sid = target;
			unit.exp = 0;
			return row("id", unit.id, "sid", unit.sid, "m", u.money, "e", unit.extend);
		}

		// ---- weapon ----

		private D Weapon_getList(D a)
		{
			return row("wlist", user_.weapons.ConvertAll(weaponRow).ToArray());
		}

		private D Weapon_add(D a)
		{
			var r = arg(a, "weapon") as D ?? new D();
			if (user_.weapons.Count >= weaponLimit(user_)) {
				throw new Refusal(413, "武器所持数オーバーです");
			}
			var o = newWeapon(argInt(r, "wid"));
			o.exp = argLong(r, "exp");
			return weaponRow(o);
		}

		private D Weapon_addAny(D a)
		{
			var rows = argDicts(a, "weapons");
			if (user_.weapons.Count + rows.Length > weaponLimit(user_)) {
				throw new Refusal(413, "武器所持数オーバーです");
			}
			var list = new List<D>();
			foreach (var r in rows) {
				var o = newWeapon(argInt(r, "wid"));
				o.exp = argLong(r, "exp");
				list.Add(weaponRow(o));
			}
			return row("ww", list.ToArray());
		}

		private D Weapon_remove(D a)
		{
			removeWeapon(ownWeapon(argLong(a, "id")));
			return new D();
		}

		private D Weapon_buy(D a)
		{
			long coin = 0;
			foreach (var o in ownWeapons(argLongs(a, "ids"), 0)) {
				var master = MasterData.weaponRow(o.wid);
				coin += worth(master, weaponLevel(o), MasterData.weaponLevels((int)master["rare"]), "gold", "maxgold");
				removeWeapon(o);
			}
			user_.money += coin;
			return row("m", user_.money);
		}

		private D Weapon_changeFavorite(D a)
		{
			ownWeapon(argLong(a, "id")).favorite = argBool(a, "favorite");
			return new D();
		}

		private D Weapon_reinforce(D a)
		{
			var u = user_;
			var weapon = ownWeapon(argLong(a, "id"));
			var materials = ownWeapons(argLongs(a, "materials"), weapon.id);
			if (materials.Count == 0) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendMoney(u, weaponLevel(weapon) * 100L * materials.Count, 402);
			foreach (var o in materials) {
				var master = MasterData.weaponRow(o.wid);
				weapon.exp += worth(master, weaponLevel(o), MasterData.weaponLevels((int)master["rare"]), "mixedexp", "maxmixedexp");
				removeWeapon(o);
			}
			return row("exp", weapon.exp, "m", u.money);
		}

		/// <summary>
		/// Raises the weapon to the next rarity (the master's evolution) for its coins.
		/// </summary>
		private D Weapon_qualityUp(D a)
		{
			var u = user_;
			var weapon = ownWeapon(argLong(a, "id"));
			var master = MasterData.weaponRow(weapon.wid);
			var target = (int)master["evolutionunitid"];
			if (target == -1) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendMoney(u, (int)master["evolutioncost"], 402);
			weapon.wid = target;
			return row("id", weapon.id, "wid", weapon.wid, "m", u.money);
		}

		// ---- material, item, summon beast ----

		private D Material_getList(D a)
		{
			return row("ilist", amounts(user_.materials));
		}

		/// <summary>
		/// Sells materials at the master's price.
		/// </summary>
		private D Material_buy(D a)
		{
			var u = user_;
			var id = argInt(a, "materialId");
			var amount = argInt(a, "amount");
			var master = MasterData.find(MasterData.tables["Materials"], id);
			if (master == null || amount <= 0 || count(u.materials, id) < amount) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			u.materials[id] -= amount;
			u.money += (long)amount * (int)master["sellcost"];
			return row("m", u.money, "iid", id, "am", u.materials[id]);
		}

		private D Item_getList(D a)
		{
			return row("ilist", amounts(user_.items));
		}

		private D Item_add(D a)
		{
			var id = argInt(a, "itemId");
			if (MasterData.find(MasterData.tables["Items"], id) == null) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			user_.items[id] = count(user_.items, id) + argInt(a, "amount");
			return amountRow(id, user_.items[id]);
		}

		private D Item_use(D a)
		{
			var id = argInt(a, "itemId");
			var amount = argInt(a, "amount");
			if (amount <= 0 || count(user_.items, id) < amount) {
				throw new Refusal(402, "アイテムが不足しています。");
			}
			user_.items[id] -= amount;
			return amountRow(id, user_.items[id]);
		}

		private D PresentItem_getList(D a)
		{
			return row("ilist", amounts(user_.presentItems));
		}

		private D SummonBeast_getList(D a)
		{
			return row("bs", user_.beasts.ConvertAll(o => row("i", o.Key, "bi", o.Value)).ToArray());
		}

		private D SummonBeast_add(D a)
		{
			var id = argInt(a, "beastId");
			if (MasterData.find(MasterData.tables["Summons"], id) == null) {
				throw new Refusal(404, "召喚獣が見つかりません。");
			}
			var beast = new KeyValuePair<long, int>(state_.newId(), id);
			user_.beasts.Add(beast);
			return row("i", beast.Key, "bi", beast.Value);
		}

		// ---- gacha ----

		private D Gacha_getList(D a)
		{
			var list = new List<D>();
			foreach (var pair in user_.gachaCounts) {
				list.Add(row("i", pair.Key, "c", pair.Value));
			}
			return row("us", list.ToArray());
		}

		private D Gacha_begin(D a)
		{
			user_.gachaNonce = state_.newKey(8);
			return row("n", user_.gachaNonce);
		}

		/// <summary>
		/// Draws the set's count of dolls for its cost (1: crystals, 2: friend points), with the
		/// nonce of the last Gacha.begin.
		/// </summary>
		private D Gacha_doNormal(D a)
		{
			var u = user_;
			var set = MasterData.find(MasterData.tables["GachaSets"], argInt(a, "setId"));
			if (set == null) {
				throw new Refusal(404, "このガチャは終了しました。");
			}
			if (u.gachaNonce == null || argString(a, "nonce") != u.gachaNonce) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			var repeat = (int)set["repeat"];
			var cost = (int)set["ticketcount"];
			if (u.units.Count + repeat > dollLimit(u)) {
				throw new Refusal(413, "ドールの所持数が限界です");
			}
			switch ((int)set["costid"]) {
				case 1:
					spendCrystal(u, cost, 402);
					break;
				case 2:
					if (u.friendPoint < cost) {
						throw new Refusal(402, "フレンドポイントが不足しています。");
					}
					u.friendPoint -= cost;
					break;
				default:
					throw new Refusal(400, "リクエストが正しくありません。");
			}
			u.gachaNonce = null;
			var id = (int)set["id"];
			u.gachaCounts[id] = count(u.gachaCounts, id) + 1;

			var pool = MasterData.kGachaPool;
			var total = 0;
			for (var i = 0; i < pool.GetLength(0); ++i) {
				total += pool[i, 1];
			}
			var list = new List<D>();
			for (var n = 0; n < repeat; ++n) {
				var roll = state_.random.Next(total);
				var k = 0;
				while (roll >= pool[k, 1]) {
					roll -= pool[k, 1];
					++k;
				}
				list.Add(gainUnit(pool[k, 0]));
			}
			return row("us", list.ToArray());
		}

		// ---- purchase: the shop for crystals, and store purchases that never complete ----

		/// <summary>
		/// Buys a shop row for its crystals: larger boxes, a workbench, full AP or its items.
		/// "a"/"fa" are the paid and free crystals left.
		/// </summary>
		private D Purchase_buy(D a)
		{
			var u = user_;
			var id = argInt(a, "shopId");
			var shop = MasterData.shopItem(id);
			if (shop == null) {
				throw new Refusal(404, "商品が見つかりません。");
			}
			var r = new D();
			switch (id) {
				case MasterData.kShopDollBox:
					if (dollLimit(u) >= 100) {
						throw new Refusal(413, "拡大上限に達しています。");
					}
					break;
				case MasterData.kShopWeaponBox:
					if (weaponLimit(u) >= 200) {
						throw new Refusal(413, "拡大上限に達しています。");
					}
					break;
				case MasterData.kShopBench1:
				case MasterData.kShopBench2:
					if (u.benches.Exists(o => o.slot == id - MasterData.kShopBench1 + 4)) {
						throw new Refusal(409, "この購入は既に処理されています。");
					}
					break;
				case MasterData.kShopQuickCraft:
					throw new Refusal(400, "リクエストが正しくありません。");
			}
			spendCrystal(u, (int)shop["stone"], 402);
			switch (id) {
				case MasterData.kShopDollBox:
					r["de"] = ++u.unitBoxExt;
					break;
				case MasterData.kShopWeaponBox:
					r["we"] = ++u.weaponBoxExt;
					break;
				case MasterData.kShopFriendBox:
					r["fe"] = ++u.friendBoxExt;
					break;
				case MasterData.kShopBench1:
				case MasterData.kShopBench2:
					u.benches.Add(new BenchData { slot = id - MasterData.kShopBench1 + 4 });
					break;
				case MasterData.kShopAP:
					u.apFullAt = now_;
					break;
			}
			var items = new List<D>();
			foreach (var item in (D[])shop["items"]) {
				var type = (int)item["itemtype"];
				var itemId = (int)item["itemid"];
				var amount = (int)item["amount"];
				var d = type == kMaterial ? u.materials : type == kItem ? u.items : u.presentItems;
				d[itemId] = count(d, itemId) + amount;
				items.Add(row("iid", itemId, "ttt", type, "am", d[itemId]));
			}
			r["is"] = items.ToArray();
			r["a"] = u.crystal;
			r["fa"] = u.freeCrystal;
			r["mm"] = u.money;
			return r;
		}

		/// <summary>
		/// Finishes a working bench at once for crystals and gives its weapon. The game reads the
		/// result as "Purchase#buy", so it is answered under that name too.
		/// </summary>
		private D Purchase_buyWeaponTerminateForce(D a)
		{
			var u = user_;
			var bench = u.benches.Find(o => o.slot == argInt(a, "slot"));
			if (bench == null || bench.status == "e") {
				throw new Refusal(404, "商品が見つかりません。");
			}
			if (u.weapons.Count >= weaponLimit(u)) {
				throw new Refusal(413, "武器所持数オーバーです");
			}
			spendCrystal(u, (int)MasterData.shopItem(MasterData.kShopQuickCraft)["stone"], 402);
			var weapon = newWeapon(bench.weaponId);
			bench.status = "e";
			bench.finishAt = 0;
			var r = row("a", u.crystal, "fa", u.freeCrystal, "mm", u.money, "wi", weapon.wid, "i", weapon.id, "is", new D[0]);
			reply_["Purchase#buy"] = r;
			return r;
		}

		private D Purchase_getReceipts(D a)
		{
			return row("rs", new D[0]);
		}

		private D Purchase_request(D a)
		{
			return row("ri", state_.newId());
		}

		/// <summary>
		/// The billing stand-in never pays, so no receipt validates.
		/// </summary>
		private D Purchase_purchase(D a)
		{
			throw new Refusal(400, "リクエストが正しくありません。");
		}

		private D Purchase_complete(D a)
		{
			throw new Refusal(400, "リクエストが正しくありません。");
		}

		// ---- smithy: workbenches that make weapons from materials ----

		/// <summary>
		/// Benches open: two, one more from rank 10 and 25 each (Smithy.extend), and the bought
		/// ones.
		/// </summary>
		private int benchCount(UserData u)
		{
			var lv = level(u);
			return 2 + (lv >= 10 ? 1 : 0) + (lv >= 25 ? 1 : 0) + u.benches.FindAll(o => o.slot >= 4).Count;
		}

		private D Smithy_getList(D a)
		{
			var u = user_;
			var list = new List<D>();
			u.benches.Sort((l, r) => l.slot.CompareTo(r.slot));
			foreach (var b in u.benches) {
				if (b.status == "d" && b.finishAt <= now_) {
					b.status = "o";
				}
				list.Add(row("s", b.slot, "r", b.status == "d" ? b.finishAt : 0L, "st", b.status));
			}
			return row("ss", list.ToArray(), "a", benchCount(u));
		}

		private BenchData bench(int slot)
		{
			var b = user_.benches.Find(o => o.slot == slot);
			if (b == null) {
				throw new Refusal(404, "作業台が見つかりません。");
			}
			if (b.status == "d" && b.finishAt <= now_) {
				b.status = "o";
			}
			return b;
		}

		/// <summary>
		/// Starts a weapon: the key material picks it, and the bench takes the materials and ten
		/// times the key material's price (the cost UiWeaponMakeScene shows).
		/// </summary>
		private D Smithy_build(D a)
		{
			var u = user_;
			var b = bench(argInt(a, "slot"));
			if (b.status != "e") {
				throw new Refusal(409, "作業中です。");
			}
			var key = argInt(a, "materialId");
			// As UiWeaponMakeScene sends them and takes them off its own stock: "creature" holds
			// the count of material 2 and "magic" that of material 3.
			var use = new Dictionary<int, int> {
				{ MasterData.kMaterialMineral, argInt(a, "mineral") },
				{ MasterData.kMaterialMagic, argInt(a, "creature") },
				{ MasterData.kMaterialCreature, argInt(a, "magic") },
			};
			if (key != 0) {
				use[key] = (use.ContainsKey(key) ? use[key] : 0) + argInt(a, "amount");
			}
			int weaponId;
			if (!MasterData.kRecipes.TryGetValue(key, out weaponId)) {
				throw new Refusal(400, "リクエストが正しくありません。");
			}
			foreach (var pair in use) {
				if (pair.Value < 0 || count(u.materials, pair.Key) < pair.Value) {
					throw new Refusal(402, "素材が足りません。");
				}
			}
			var keyRow = MasterData.find(MasterData.tables["Materials"], key);
			spendMoney(u, keyRow == null ? 0 : (long)(int)keyRow["buycost"] * MasterData.kCraftCoinPerMaterial, 402);
			foreach (var pair in use) {
				u.materials[pair.Key] = count(u.materials, pair.Key) - pair.Value;
			}
			b.status = "d";
			b.weaponId = weaponId;
			b.finishAt = now_ + MasterData.kCraftTime;
			return row("r", b.finishAt, "wi", weaponId, "y", u.money);
		}

		private D Smithy_cancel(D a)
		{
			var b = bench(argInt(a, "slot"));
			b.status = "e";
			b.finishAt = 0;
			b.weaponId = 0;
			return new D();
		}

		/// <summary>
		/// Takes the finished weapon off the bench.
		/// </summary>
		private D Smithy_terminate(D a)
		{
			var u = user_;
			var b = bench(argInt(a, "slot"));
			if (b.status != "o") {
				throw new Refusal(403, "まだ完成していません。");
			}
			if (u.weapons.Count >= weaponLimit(u)) {
				throw new Refusal(413, "武器所持数オーバーです");
			}
			var weapon = newWeapon(b.weaponId);
			b.status = "e";
			b.finishAt = 0;
			return row("i", weapon.id, "wi", weapon.wid);
		}

		private D Smithy_terminateForce(D a)
		{
			var b = bench(argInt(a, "slot"));
			if (b.status == "d") {
				b.status = "o";
				b.finishAt = now_;
			}
			return new D();
		}

		/// <summary>
		/// Opens a rank bench (slot 2 from rank 10, slot 3 from rank 25).
		/// </summary>
		private D Smithy_extend(D a)
		{
			var u = user_;
			var slot = argInt(a, "slot");
			var lv = level(u);
			if ((slot != 2 || lv < 10) && (slot != 3 || lv < 25)) {
				throw new Refusal(403, "まだ開放できません。");
			}
			if (!u.benches.Exists(o => o.slot == slot)) {
				u.benches.Add(new BenchData { slot = slot });
			}
			return new D();
		}
	}
}
