// Stand-in for the game server: a small master data set, a few rows a table, with exactly the keys
// and value types the game's parsers read (data/*.cs, UnitData.cs, WeaponData.cs).
using System;
using System.Collections.Generic;

namespace server
{
	public static class MasterData
	{
		public const int kVersion = 1;

		// Player and table sizes
		public const int kBaseAP = 20;
		public const int kDollBox = 50;
		public const int kWeaponBox = 50;
		public const int kFriendBox = 20;
		public const int kMaxBP = 5;
		public const long kAPTime = 300000;
		public const long kBPTime = 1800000;

		// Items: BP recovery (small, large) and AP recovery
		public const int kItemBPSmall = 1;
		public const int kItemBPLarge = 2;
		public const int kItemAP = 3;

		// Materials the workbench always takes beside its key material
		public const int kMaterialMineral = 1;
		public const int kMaterialMagic = 2;
		public const int kMaterialCreature = 3;

		// Shop rows bought with crystals (Purchase.buy)
		public const int kShopContinue = 101;
		public const int kShopDollBox = 102;
		public const int kShopWeaponBox = 103;
		public const int kShopFriendBox = 104;
		public const int kShopQuickCraft = 105;
		public const int kShopBench1 = 106;
		public const int kShopBench2 = 107;
		public const int kShopAP = 108;

		public const int kRaidBoss = 47;
		public const int kRaidLevel = 10;

		/// <summary>
		/// The tables of Define.get, by the tag of their "-version" key and their rows' key.
		/// </summary>
		public static readonly string[] kTags = {
			"Weapons", "Units", "ActiveSkills", "PassiveSkills", "SpecialBlows", "Items", "Materials",
			"Summons", "Backgrounds", "Gachas", "Enemies", "EnemyAIs", "EnemysParts", "EnemyAnger",
		};

		public static readonly Dictionary<string, Dictionary<string, object>[]> tables = new Dictionary<string, Dictionary<string, object>[]> {
			{ "Units", units() },
			{ "Weapons", helperWeapons(new[] {
				// Default weapons, one a category (and the staff a second hit one): a doll's weapon
				// type names one of these. Evolution -1: no next rarity (UiWeaponUpgradWindow).
				weapon(1, "木の剣", 1, 1, -1, 0),
				weapon(2, "木の槌", 1, 2, -1, 0),
				weapon(3, "木の槍", 1, 3, -1, 0),
				weapon(4, "木の杖", 1, 2, -1, 0),
				weapon(111, "鉄の剣", 2, 1, 112, 500),
				weapon(112, "鋼の剣", 3, 1, -1, 0),
				// Its quality up costs more than a new user's coins.
				weapon(121, "鉄の槍", 2, 3, 122, 5000),
				weapon(122, "鋼の槍", 3, 3, -1, 0),
				// The tutorial's guest party (UiLoadScene) carries these.
				weapon(3010, "古の槍", 3, 3, -1, 0),
				// A weapon's category is 1 to 3 (slash, hit, pierce: the battle's scales hold three).
				// In the tutorial's fixed turn order each step's front line holds the category of
				// its guided panels (TutorialPanelDefine).
				weapon(4012, "聖なる剣", 4, 1, -1, 0),
				weapon(6016, "天の剣", 5, 1, -1, 0),
				weapon(8011, "雷の槍", 4, 3, -1, 0),
				weapon(10012, "風の槍", 4, 3, -1, 0),
				weapon(11009, "星の槌", 4, 2, -1, 0),
				// The weapon AdventureScene gives each doll of a scenario.
				weapon(11001, "旅の剣", 1, 1, -1, 0),
			}) },
			{ "Enemies", new[] {
				// 1, 2, 151 and 45: the tutorial battle (BattleStart); 45 also the main menu's.
				enemy(1, "スライム", 1),
				enemy(2, "ゴブリン", 1),
				// 1 to 3: the enemy routine bench (EnemyRoutineTest).
				enemy(3, "コボルト", 1),
				enemy(151, "大蝙蝠", 2),
				// The tutorial's boss at level 35 lasts to its anger and skill steps (TutorialTalk 18-21).
				with(enemy(45, "オーガ", 3), "maxhitpoint", 99000),
				enemy(46, "ゴーレム", 2),
				// The raid boss: few HP, so that a raid battle is won in a turn or two.
				character(47, "ドラゴン", 4, 6, 1, 1, 1, 200, 60),
				// Quest 5's boss: strong enough to beat a new party (a lost battle and its continue).
				with(character(48, "森の魔王", 5, 6, 1, 1, 1, 99999, 9999), "aitype", 2, "speed", 100, "maxspeed", 100),
			} },
			// 1: a doll's attack on an enemy (target 2, parameter 46: ActiveSkillResult's direct attack).
			// 2: an enemy's attack on the party (target 6, EnemyAttack).
			{ "ActiveSkills", new[] { with(skill(1, "たいあたり", "敵一体に攻撃する。"), "targetunittype", new[] { 2, 0 }, "targetparameter", new[] { 46, 0 }),
				with(skill(2, "なぎ払い", "味方全体を攻撃する。"), "targetunittype", new[] { 6, 0 }),
				// Attack up (target 4, parameter 2) of the slash element (1) by half.
				with(skill(3, "斬撃強化", "斬属性の攻撃力を上げる。"), "targetunittype", new[] { 4, 0 }, "targetparameter", new[] { 2, 0 },
					"targetelementtype", new[] { 1, 0 }, "addvalue", new[] { 150, 0 }) } },
			{ "PassiveSkills", new[] { skill(1, "がんばり", "攻撃力が少し上がる。") } },
			{ "SpecialBlows", new[] { skill(1, "必殺剣", "敵一体に大ダメージ。"), skill(2, "武器破壊", "部位を破壊する。") } },
			{ "Summons", new[] { skill(1, "火の精霊", "敵全体に火の攻撃。"), withCost(skill(2, "水の精霊", "味方全体のHPを回復する。"), 5) } },
			{ "Items", new[] {
				row("id", kItemBPSmall, "name", "BP回復薬(小)", "effect", 1, "amount", 1),
				row("id", kItemBPLarge, "name", "BP回復薬(大)", "effect", 1, "amount", 5),
				row("id", kItemAP, "name", "AP回復薬", "effect", 2, "amount", 0),
			} },
			{ "Materials", new[] {
				material(kMaterialMineral, "鉱石", 1, 10),
				material(kMaterialMagic, "魔石", 1, 10),
				material(kMaterialCreature, "獣の牙", 1, 10),
				material(11, "鉄鉱石", 2, 50),
				material(12, "古木", 2, 50),
			} },
			// 7: the tutorial battle's (Battle.setBackground).
			{ "Backgrounds", new[] { row("id", 1, "fever", 1, "system", 1), row("id", 7, "fever", 1, "system", 1) } },
			{ "Gachas", new[] {
				// enddate is a span in hours after startdate: open from 1970 on for a century.
				row("id", 1, "time", 0, "startdate", 1L, "enddate", 1000000, "texture", 1),
				row("id", 2, "time", 0, "startdate", 1L, "enddate", 1000000, "texture", 2),
			} },
			{ "GachaSets", new[] {
				row("id", 1, "gatyabaseid", 1, "costid", 1, "ticketcount", 5, "repeat", 1),
				row("id", 2, "gatyabaseid", 1, "costid", 1, "ticketcount", 50, "repeat", 10),
				row("id", 3, "gatyabaseid", 2, "costid", 2, "ticketcount", 200, "repeat", 1),
			} },
			{ "EnemyAIs", new[] {
				row("id", 1, "routine", "always use 1"),
				row("id", 10001, "routine", "always use 1"),
				row("id", 2, "routine", "always use 2"),
			} },
			{ "EnemysParts", new[] {
				// The tutorial boss's horn, broken by the pierce break attack (master category 3) of
				// tutorial step 18; its stats are percentages of the boss's own (100: as they are).
				row("id", 1, "defaultname", "角", "breakname", "折れた角", "partshitpoint", 1, "enemyid", 45, "hitpoint", 100, "attack", 100, "speed", 100,
					"fire", 100, "water", 100, "wind", 100, "light", 100, "dark", 100, "none", 100,
					"resistfire", 100, "resistwater", 100, "resistwind", 100, "resistlight", 100, "resistdark", 100, "resistnone", 100,
					"resistslash", 100, "resisthit", 100, "resistpierce", 100,
					"breakableweaponcategory", new[] { 3 }, "hpbwc", new[] { 100 }, "breakableweapontype", new[] { 0 }, "hpbwt", new[] { 0 },
					"partsnames", new[] { "角" }),
			} },
			{ "EnemysPartsDrop", new Dictionary<string, object>[0] },
			{ "EnemyAnger", new[] {
				row("id", 1, "angersetid", 1, "angerflag", 1, "angerflagpoint", 50, "angerendattackcount", 3, "angerinterval", 2),
				// A broken part angers (flag 6): the tutorial boss after its horn (TutorialTalk 18).
				row("id", 2, "angersetid", 1, "angerflag", 6, "angerflagpoint", 1, "angerendattackcount", 3, "angerinterval", 2),
			} },
			{ "EnemyAngerSet", new[] {
				row("id", 1, "motiontype", 1, "attack", 120, "defense", 100, "heal", 100, "speed", 100,
					"resistfire", 0, "resistwater", 0, "resistwind", 0, "resistlight", 0, "resistdark", 0,
					"resistnone", 0, "resistslash", 0, "resisthit", 0, "resistpierce", 0),
			} },
		};

		/// <summary>
		/// Gacha draws: master unit id and weight; the last row is the rare 5 doll.
		/// </summary>
		public static readonly int[,] kGachaPool = { { 1, 30 }, { 2, 25 }, { 3, 25 }, { 4, 15 }, { 53, 5 }, { 180, 2 } };

		/// <summary>
		/// Workbench: the weapon each key material makes (0: no key material).
		/// </summary>
		public static readonly Dictionary<int, int> kRecipes = new Dictionary<int, int> {
			{ 0, 1 }, { 11, 111 }, { 12, 121 },
		};
		public const long kCraftTime = 30 * 60 * 1000L;
		public const int kCraftCoinPerMaterial = 10;

		// ---- quests ----

		public static readonly Dictionary<string, object>[] questWorlds = {
			row("id", 1, "name", "はじまりの大地", "x", 0, "y", 0),
		};

		public static readonly Dictionary<string, object>[] questAreas = {
			row("id", 1, "worldid", 1, "x", 100, "y", 100, "name", "始まりの森", "text", "静かな森。"),
			row("id", 2, "worldid", 1, "x", 300, "y", 150, "name", "古の遺跡", "text", "崩れた遺跡。"),
		};

		public static readonly Dictionary<string, object>[] quests = {
			quest(1, 1, "森の入口", 1, true, 100, 200, null),
			quest(2, 1, "森の奥", 2, true, 150, 300, new[] { 1 }),
			quest(3, 2, "遺跡の門", 3, true, 200, 400, new[] { 2 }),
			quest(4, 2, "遺跡の探索", 2, false, 120, 500, new[] { 1 }),
			// Its one wave is a boss a new party cannot beat (questBattle).
			quest(5, 1, "魔王の森", 1, false, 100, 200, null),
			// Costs more AP than a new player has at most: the list greys it out.
			quest(6, 1, "森の主", 30, false, 500, 1000, null),
		};

		public static readonly Dictionary<string, object>[] subQuestAreas = {
			row("id", 101, "worldid", 1, "x", 0, "y", 0, "name", "外伝", "text", "もう一つの物語。"),
		};

		public static readonly Dictionary<string, object>[] subQuests = {
			// A side story opens with its miko's level (mikoid, mikolv); its id is
			// 30100 + (miko - 1) * 100 + story (Battle.endFadeOut).
			withMiko(quest(30101, 101, "外伝 第一話", 1, false, 100, 200, null), 1, 1),
			// A second story: the game rebuilds an emptied list of side quests (GetSubMasterQuestList).
			withMiko(quest(30102, 101, "外伝 第二話", 1, false, 100, 200, new[] { 30101 }), 1, 1),
		};

		private static Dictionary<string, object> withMiko(Dictionary<string, object> q, int miko, int level)
		{
			q["mikoid"] = miko;
			q["mikolv"] = level;
			return q;
		}

		// An event open from yesterday for a week (milliseconds since 1970).
		private static readonly long kToday = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		public static readonly Dictionary<string, object>[] eventQuestAreas = {
			row("id", 201, "worldid", 1, "x", 0, "y", 0, "name", "イベント", "text", "期間限定。",
				"startdate", kToday - 86400000L, "enddate", kToday + 7 * 86400000L, "startday", "-"),
		};

		public static readonly Dictionary<string, object>[] eventQuests = {
			quest(2001, 201, "限定クエスト", 3, false, 300, 1000, null),
		};

		// The map's boss mode shows the raid world and area of the player's current story world and
		// area (UiMapArea), so raid ids follow the story ones; each area holds its raid quest.
		public static readonly Dictionary<string, object>[] raidWorlds = {
			row("id", 1, "name", "レイド", "x", 0, "y", 0, "areas", new[] {
				raidArea(1, "オーガ襲来", 3001), raidArea(2, "竜の襲来", 3002),
			}),
		};

		/// <summary>
		/// A new raid's HP: its boss's at the raid level, as the battle grows it (an enemy's level
		/// table has 100 levels), since the battle takes the raid's HP as what is left of that.
		/// </summary>
		public static int raidBossHP()
		{
			foreach (var e in tables["Enemies"]) {
				if ((int)e["id"] == kRaidBoss) {
					int hp = (int)e["hitpoint"], max = (int)e["maxhitpoint"];
					return hp + (max - hp) * (kRaidLevel - 1) / 99;
				}
			}
			return 0;
		}

		private static Dictionary<string, object> raidArea(int id, string name, int questId)
		{
			var q = questBattle(quest(questId, id, name, 5, false, 300, 1000, null));
			q["enemies"] = new[] { enemySet(questId * 10 + 1, 1, true, new[] { kRaidBoss }, kRaidLevel) };
			return row("id", id, "worldid", 1, "x", 0, "y", 0, "name", name, "text", "大きな敵が現れた。",
				"startdate", 0L, "enddate", 4102444800000L, "startday", "-", "quests", new[] { q });
		}

		/// <summary>
		/// Rewards of a quest's first clear (the "rewards" rows of Quest.begin): reward set id to
		/// free crystals.
		/// </summary>
		public static readonly Dictionary<int, int> kFirstClearCrystals = new Dictionary<int, int> { { 1, 5 } };

		/// <summary>
		/// A quest row as Quest.begin sends it: the fragment row and its enemies, rewards,
		/// background and panel rates.
		/// </summary>
		public static Dictionary<string, object> questBattle(Dictionary<string, object> quest)
		{
			var q = new Dictionary<string, object>(quest);
			var id = (int)q["id"];
			var boss = id >= 3 ? 45 : 46;
			q["enemies"] = new[] {
				enemySet(id * 10 + 1, 1, false, new[] { 1, 2 }, 1),
				enemySet(id * 10 + 2, 2, true, new[] { boss }, 3),
			};
			if (id == 5) {
				q["enemies"] = new[] { enemySet(id * 10 + 1, 1, true, new[] { 48 }, 1) };
			}
			q["rewards"] = new[] { row("id", 1, "text", "神晶石×5") };
			q["background"] = new[] { row("id", 1, "fever", 1, "system", 1) };
			q["panelrate"] = row("id", 1, "slash", 25, "hit", 25, "pierce", 25, "heart", 25, "link1", 10, "link2", 5);
			return q;
		}

		public static Dictionary<string, object> findQuest(int id)
		{
			foreach (var list in new[] { quests, subQuests, eventQuests }) {
				foreach (var q in list) {
					if ((int)q["id"] == id) {
						return q;
					}
				}
			}
			return null;
		}

		// ---- shrines, missions, banners, shop ----

		public static readonly Dictionary<string, object> shrines = row(
			"define_shrine", new[] {
				shrine(1, "サクヤ", 1, 1),
				shrine(2, "ツバキ", 2, 2),
				shrine(3, "ユズリハ", 3, 3),
				// The tutorial offers twelve partners (UiTutoMikoListScene); 4 to 12 own dolls 184 to 192.
				shrine(4, "巫女4", 184, 2), shrine(5, "巫女5", 185, 3), shrine(6, "巫女6", 186, 1),
				shrine(7, "巫女7", 187, 2), shrine(8, "巫女8", 188, 3), shrine(9, "巫女9", 189, 1),
				shrine(10, "巫女10", 190, 2), shrine(11, "巫女11", 191, 3), shrine(12, "巫女12", 192, 1),
			},
			"define_shrinetouch", touches(12),
			"define_presentitem", new[] {
				row("id", 1, "name", "花束", "text", "きれいな花束。"),
				row("id", 2, "name", "お菓子", "text", "甘いお菓子。"),
			});

		public static readonly long[] kMikoLevels = { 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600, 4500 };

		// Two sets (初級, 上級) of nine panels, each panel paid in crystals (the board's pearl icon).
		// Conditions (Handlers.missionCount): 1 quests cleared, 2 reinforces, 3 an invite code entered.
		public static readonly Dictionary<string, object> missions = row(
			"define_missionset", new[] {
				row("id", 1, "itemtype", 8, "itemid", 0, "amount", 5),
				row("id", 2, "itemtype", 8, "itemid", 0, "amount", 10),
			},
			"define_mission", new[] {
				mission(1, 1, "クエストを1回クリアする", 1, 1, 1, 1),
				mission(2, 1, "ドールを1回強化する", 2, 1, 1, 11),
				mission(3, 1, "招待コードを入力する", 3, 1, 2, 4),
				mission(4, 1, "クエストを3回クリアする", 1, 3, 2, 10),
				mission(5, 1, "ドールを3回強化する", 2, 3, 2, 11),
				mission(6, 1, "クエストを5回クリアする", 1, 5, 3, 10),
				mission(7, 1, "ドールを5回強化する", 2, 5, 3, 11),
				mission(8, 1, "クエストを10回クリアする", 1, 10, 5, 10),
				mission(9, 1, "ドールを10回強化する", 2, 10, 5, 11),
				mission(10, 2, "クエストを20回クリアする", 1, 20, 5, 10),
				mission(11, 2, "ドールを15回強化する", 2, 15, 5, 11),
				mission(12, 2, "クエストを30回クリアする", 1, 30, 5, 10),
				mission(13, 2, "ドールを20回強化する", 2, 20, 5, 11),
				mission(14, 2, "クエストを40回クリアする", 1, 40, 5, 10),
				mission(15, 2, "ドールを25回強化する", 2, 25, 5, 11),
				mission(16, 2, "クエストを50回クリアする", 1, 50, 10, 10),
				mission(17, 2, "ドールを30回強化する", 2, 30, 10, 11),
				mission(18, 2, "クエストを100回クリアする", 1, 100, 10, 10),
			});

		private static Dictionary<string, object> mission(int id, int set, string text, int condition, int count, int crystals, int nextScene)
		{
			return row("id", id, "missionsetid", set, "text", text, "condition", condition, "parameter1", count,
				"parameter2", 0, "parameter3", 0, "itemtype", 8, "itemid", 0, "amount", crystals, "nextsceneid", nextScene);
		}

		public static readonly Dictionary<string, object>[] banners = {
			row("id", 1, "sceneid", 1, "nextsceneid", 3, "texturename", "banner_001", "time", 0, "startdate", 0L, "enddate", 0),
			// A second banner, the notice (ui_main turns its banners, with copies at both ends).
			row("id", 2, "sceneid", 1, "nextsceneid", 5, "texturename", "banner_002", "time", 0, "startdate", 0L, "enddate", 0),
		};

		public static readonly Dictionary<string, object>[] shop = {
			shopRow(kShopContinue, "コンティニュー", 10),
			shopRow(kShopDollBox, "ドール枠拡大", 10),
			shopRow(kShopWeaponBox, "武器枠拡大", 10),
			shopRow(kShopFriendBox, "フレンド枠拡大", 10),
			shopRow(kShopQuickCraft, "武器高速製作", 5),
			shopRow(kShopBench1, "作業台", 30),
			shopRow(kShopBench2, "作業台", 30),
			shopRow(kShopAP, "AP回復", 5),
			shopRow(1, "BP回復薬(小)", 2, row("id", 1, "itemtype", 3, "itemid", kItemBPSmall, "amount", 1)),
			shopRow(2, "BP回復薬(大)", 5, row("id", 2, "itemtype", 3, "itemid", kItemBPLarge, "amount", 1)),
			shopRow(201, "花束", 3, row("id", 201, "itemtype", 4, "itemid", 1, "amount", 1)),
			shopRow(202, "お菓子", 3, row("id", 202, "itemtype", 4, "itemid", 2, "amount", 1)),
		};

		public static readonly Dictionary<string, object>[] products = {
			row("id", 1, "name", "神晶石10個", "productid", "crystal_010", "buystone", 10, "servicestone", 0, "price", 120),
			row("id", 2, "name", "神晶石50個", "productid", "crystal_050", "buystone", 50, "servicestone", 5, "price", 500),
		};

		/// <summary>
		/// Codes for Present.inputCode: what each puts in the mailbox (type, id, amount).
		/// </summary>
		public static readonly Dictionary<string, int[]> kSerials = new Dictionary<string, int[]> {
			{ "WELCOME", new[] { 8, 0, 10 } },
			{ "COINS", new[] { 2, 0, 5000 } },
		};

		// ---- login bonus ----

		public static readonly Dictionary<string, object>[] loginMilestones = {
			row("t", 8, "i", 0, "a", 10),
			row("t", 3, "i", kItemAP, "a", 2),
			row("t", 8, "i", 0, "a", 20),
			row("t", 1, "i", 11, "a", 10),
			row("t", 8, "i", 0, "a", 30),
			row("t", 8, "i", 0, "a", 50),
		};

		public static readonly Dictionary<string, object>[] loginDaily = {
			row("t", 2, "i", 0, "a", 1000),
			row("t", 1, "i", kMaterialMineral, "a", 5),
			row("t", 1, "i", kMaterialMagic, "a", 5),
			row("t", 1, "i", kMaterialCreature, "a", 5),
			row("t", 3, "i", kItemBPSmall, "a", 1),
		};

		// ---- experience ----

		public static readonly long[] playerLevels = levels(99, 100);

		public static long[] unitLevels(int rare)
		{
			return levels(10 + rare * 10, 20 * rare);
		}

		public static long[] weaponLevels(int rare)
		{
			return levels(10 + rare * 10, 15 * rare);
		}

		public static Dictionary<string, object> experienceTable()
		{
			var et = new Dictionary<string, object>();
			et["playerlv"] = playerLevels;
			for (var i = 1; i <= 7; ++i) {
				et["unitrare" + i] = unitLevels(i);
				et["weaponrare" + i] = weaponLevels(i);
			}
			et["mikolv"] = kMikoLevels;
			return et;
		}

		/// <summary>
		/// The level a total reaches with a table of cumulative totals (as game.common.Level).
		/// </summary>
		public static int levelOf(long[] table, long exp)
		{
			var level = 1;
			while (level < table.Length && table[level] <= exp) {
				++level;
			}
			return level;
		}

		/// <summary>
		/// first at level 1, last at the highest level, linear between (as game.Calculation).
		/// </summary>
		public static long byLevel(int level, int max, long first, long last)
		{
			if (max <= 1) {
				return first;
			}
			return first + (last - first) * (level - 1) / (max - 1);
		}

		public static Dictionary<string, object> unitRow(int sid)
		{
			return find(tables["Units"], sid);
		}

		public static Dictionary<string, object> weaponRow(int wid)
		{
			return find(tables["Weapons"], wid);
		}

		public static Dictionary<string, object> find(Dictionary<string, object>[] rows, int id)
		{
			foreach (var r in rows) {
				if ((int)r["id"] == id) {
					return r;
				}
			}
			return null;
		}

		public static Dictionary<string, object> shopItem(int id)
		{
			return find(shop, id);
		}

		// ---- row builders ----

		public static Dictionary<string, object> row(params object[] pairs)
		{
			var d = new Dictionary<string, object>();
			for (var i = 0; i + 1 < pairs.Length; i += 2) {
				d[(string)pairs[i]] = pairs[i + 1];
			}
			return d;
		}

		private static long[] levels(int count, long step)
		{
			var t = new long[count];
			for (var i = 1; i < count; ++i) {
				t[i] = t[i - 1] + step * i;
			}
			return t;
		}

		/// <summary>
		/// The 52 keys of UnitData; element and weapon category are 1-based.
		/// </summary>
		private static Dictionary<string, object> characterRow(int id, string name, int rare, int element, int category,
			int weaponType, int motion, int hp, int attack)
		{
			var maxLv = 10 + rare * 10;
			return row(
				"id", id, "texture", id, "name", name, "rare", rare, "text", name + "。", "scale", 100,
				"motiontype", motion, "aitype", 1, "unittypeid", 1, "elementid", element,
				"weaponcategoryid", category, "weapontypeid", weaponType, "maxlv", maxLv,
				"passiveskillid", 1, "activeskillid", 1, "specialblowid", 1,
				"hitpoint", hp, "maxhitpoint", hp * 3, "defense", 10 * rare, "attack", attack,
				"maxattack", attack * 3, "maxdefense", 30 * rare, "heal", 10, "maxheal", 30,
				"speed", 10, "maxspeed", 20,
				"fire", 0, "water", 0, "wind", 0, "light", 0, "dark", 0, "none", 0,
				"maxfire", 0, "maxwater", 0, "maxwind", 0, "maxlight", 0, "maxdark", 0, "maxnone", 0,
				"resistfire", 100, "resistwater", 100, "resistwind", 100, "resistlight", 100, "resistdark", 100,
				"resistnone", 100, "resistslash", 100, "resisthit", 100, "resistpierce", 100,
				"evolutionunitid", 0, "evolutionmaterial", new int[0], "evolutioncost", 0,
				"gold", 100 * rare, "maxgold", 1000 * rare, "mixedexp", 50 * rare, "maxmixedexp", 500 * rare);
		}

		// The attack in the column of the element (1 fire ... 6 or 0 none), which the damage sums;
		// resistances 100 (no change).
		private static Dictionary<string, object> character(int id, string name, int rare, int element, int category,
			int weaponType, int motion, int hp, int attack)
		{
			var d = characterRow(id, name, rare, element, category, weaponType, motion, hp, attack);
			var column = new[] { "fire", "water", "wind", "light", "dark", "none" }[(element + 5) % 6];
			d[column] = attack;
			d["max" + column] = attack * 3;
			return d;
		}

		/// <summary>
		/// The dolls: a few to own, the tutorial's guest party (53, 128, 131, 134, 143, 180,
		/// UiLoadScene), the dolls the download screen shows and the game's own helpers lead (181
		/// to 192, UiDownloading, UiQuestFriendWindow2) and the rest of the debug range.
		/// </summary>
		private static Dictionary<string, object>[] units()
		{
			var list = new List<Dictionary<string, object>> {
				unit(1, "アマネ", 1, 1, 1, 1, 5, new[] { 2 }, 1000),
				unit(2, "カエデ", 2, 2, 2, 2, 0, new int[0], 0),
				unit(3, "シオン", 2, 3, 3, 3, 0, new int[0], 0),
				unit(4, "ミコト", 3, 4, 2, 2, 0, new int[0], 0),
				unit(5, "アマネ・改", 2, 1, 1, 1, 0, new int[0], 0),
				unit(6, "ヒカリ", 4, 5, 1, 1, 0, new int[0], 0),
				unit(53, "ツムギ", 3, 3, 3, 3, 0, new int[0], 0),
				// The unit viewer's first unit (UnitCheck, UnitEdit).
				unit(73, "ユイ", 3, 2, 2, 2, 0, new int[0], 0),
				unit(128, "サヤ", 4, 4, 1, 1, 0, new int[0], 0),
				unit(131, "イブキ", 4, 2, 2, 2, 0, new int[0], 0),
				unit(134, "ナギ", 4, 3, 3, 3, 0, new int[0], 0),
				unit(143, "ホタル", 4, 6, 1, 1, 0, new int[0], 0),
				unit(180, "アカリ", 5, 1, 1, 1, 0, new int[0], 0),
			};
			// A reinforcement doll (強化用ドール): worth a rare-1 doll's whole level table as material.
			var fodder = unit(200, "強化用ドール", 1, 6, 1, 1, 0, new int[0], 0);
			fodder["mixedexp"] = fodder["maxmixedexp"] = (int)unitLevels(1)[unitLevels(1).Length - 1];
			list.Add(fodder);
			// Plain dolls for the other ids the debug screen's random dolls draw (1 to 251,
			// ConnectDebugScene), 181 to 192 among them.
			for (var id = 1; id <= 251; ++id) {
				var category = id % 3 + 1;
				if (!list.Exists(o => (int)o["id"] == id)) {
					list.Add(unit(id, "ドール" + id, 3, id % 6 + 1, category, category, 0, new int[0], 0));
				}
			}
			// The tutorial's skill step (TutorialTalk 20) uses a guest's slash attack up.
			foreach (var guest in list.FindAll(o => Array.IndexOf(new[] { 53, 128, 131, 134, 143, 180 }, o["id"]) >= 0)) {
				guest["activeskillid"] = 3;
			}
			return list.ToArray();
		}

		private static Dictionary<string, object> unit(int id, string name, int rare, int element, int category,
			int weaponType, int evolution, int[] materials, int cost)
		{
			var d = character(id, name, rare, element, category, weaponType, id, 100 * rare, 20 * rare);
			d["evolutionunitid"] = evolution;
			d["evolutionmaterial"] = materials;
			d["evolutioncost"] = cost;
			return d;
		}

		// The weapons the debug screen's random weapons draw (type 1 to 12 * 1000 + 1 to 11,
		// ConnectDebugScene), the game's own helpers' among them (UiQuestFriendWindow2, when no
		// neighbour can help: a doll's type * 1000 + 1 to 3, 5 to 7 or 9 to 11 by the player's
		// level). Types 1 to 3 are their category; the others take one in turn.
		private static Dictionary<string, object>[] helperWeapons(Dictionary<string, object>[] list)
		{
			var all = new List<Dictionary<string, object>>(list);
			for (var type = 1; type <= 12; ++type) {
				for (var n = 1; n <= 11; ++n) {
					var id = type * 1000 + n;
					if (!all.Exists(o => (int)o["id"] == id)) {
						all.Add(weapon(id, "助っ人の武器" + n, n / 4 + 2, (type - 1) % 3 + 1, -1, 0));
					}
				}
			}
			return all.ToArray();
		}

		private static Dictionary<string, object> weapon(int id, string name, int rare, int category, int evolution, int cost)
		{
			// A weapon's type is the id of its category's default weapon.
			var d = character(id, name, rare, 1, category, category, 0, 10 * rare, 10 * rare);
			d["evolutionunitid"] = evolution;
			d["evolutioncost"] = cost;
			d["criticalpercentage"] = 5;
			d["criticaldamage"] = 150;
			d["specialblowpercentage"] = 10;
			d["breakblowid"] = 2;
			return d;
		}

		// A row with some values changed.
		private static Dictionary<string, object> with(Dictionary<string, object> d, params object[] pairs)
		{
			for (var i = 0; i < pairs.Length; i += 2) {
				d[(string)pairs[i]] = pairs[i + 1];
			}
			return d;
		}

		private static Dictionary<string, object> enemy(int id, string name, int rare)
		{
			return character(id, name, rare, 6, 1, 1, 1, 200 * rare, 15 * rare);
		}

		private static Dictionary<string, object> skill(int id, string name, string text)
		{
			return row("id", id, "name", name, "text", text,
				// Two effects a skill: the second (a special blow's buff, read at index 1) none.
				"targetunittype", new[] { 1, 0 }, "targetelementtype", new[] { 0, 0 }, "targetparameter", new[] { 1, 0 },
				"originunittype", new[] { 1, 0 }, "originelementtype", new[] { 0, 0 }, "originparameter", new[] { 1, 0 },
				"addtype", new[] { 1, 0 }, "addvalue", new[] { 100, 0 }, "time", new[] { 1, 0 },
				"conditionhp", 0, "conditioncost", 0, "motion", 1);
		}

		// A summon's skill points to call it.
		private static Dictionary<string, object> withCost(Dictionary<string, object> d, int cost)
		{
			d["conditioncost"] = cost;
			return d;
		}

		private static Dictionary<string, object> material(int id, string name, int rare, int sell)
		{
			return row("id", id, "name", name, "rare", rare, "text", name + "。", "buycost", sell * 2, "sellcost", sell);
		}

		private static Dictionary<string, object> quest(int id, int area, string name, int ap, bool story,
			int exp, int money, int[] condition)
		{
			var q = row("id", id, "areaid", area, "name", name, "text", name + "。", "ap", ap, "isstory", story,
				"experience", exp, "money", money, "bgid", 1, "panelid", 1, "panelrateid", 1, "skillcost", 3);
			if (condition != null) {
				q["condition"] = condition;
			}
			return q;
		}

		private static Dictionary<string, object> enemySet(int setId, int round, bool isBoss, int[] enemies, int level)
		{
			var rows = new Dictionary<string, object>[enemies.Length];
			for (var i = 0; i < enemies.Length; ++i) {
				rows[i] = row("id", setId * 10 + i, "setid", setId, "enemyid", enemies[i], "level", level, "exp", 10 * level,
					"rewards", new[] {
						row("rate", 50, "rewards", new[] {
							row("id", 1, "setid", 1, "type", 1, "itemid", kMaterialMineral, "amount", 1, "rate", 100),
						}),
					});
			}
			return row("round", round, "rate", 100, "isboss", isBoss, "enemies", rows);
		}

		private static Dictionary<string, object> shrine(int id, string name, int realId, int weaponType)
		{
			return row("id", id, "mikoname", name, "cv", "-", "birthday", "4月1日", "height", "150cm",
				"countrya", "東の国", "countryb", "社", "favorite", "花", "dislike", "雷",
				"realid", realId, "weapontype", weaponType);
		}

		/// <summary>
		/// Each miko's reactions, her ids (miko - 1) * 22 + n as MikoTopScene reads them: parts 1
		/// and 2 the touches, 3 to 6 the greetings by time of day, 7 the thanks for a present;
		/// n 20 the words that come with her return gift.
		/// </summary>
		private static Dictionary<string, object>[] touches(int mikos)
		{
			var list = new List<Dictionary<string, object>>();
			for (var m = 1; m <= mikos; ++m) {
				var b = (m - 1) * 22;
				list.Add(touch(b + 1, m, 1, 1, "きゃっ、どうしたの？", 2));
				list.Add(touch(b + 2, m, 1, 2, "もう、くすぐったい！", 3));
				list.Add(touch(b + 3, m, 3, 1, "ふふ、あなたなら平気。", 4));
				list.Add(touch(b + 4, m, 1, 3, "おはよう。", 0));
				list.Add(touch(b + 5, m, 1, 4, "こんにちは。", 0));
				list.Add(touch(b + 6, m, 1, 5, "こんばんは。", 0));
				list.Add(touch(b + 7, m, 1, 6, "夜更かしはだめだよ。", 0));
				list.Add(touch(b + 8, m, 1, 7, "わあ、ありがとう！", 2));
				list.Add(touch(b + 9, m, 3, 7, "嬉しい、大事にするね。", 4));
				list.Add(touch(b + 20, m, 1, 7, "お返しにこれをどうぞ。", 2));
			}
			return list.ToArray();
		}

		private static Dictionary<string, object> touch(int id, int miko, int level, int part, string text, int face)
		{
			return row("id", id, "mikoid", miko, "mikolv", level, "partid", part, "text", text, "faceid", face, "voiceid", id);
		}

		private static Dictionary<string, object> shopRow(int id, string name, int stone, params Dictionary<string, object>[] items)
		{
			return row("id", id, "name", name, "stone", stone, "items", items);
		}
	}
}
