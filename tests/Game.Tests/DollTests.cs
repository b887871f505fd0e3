using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
	// Parties and dolls, from the Coach hub (ui_basha).
	public class DollTests
	{
		/// <summary>
		/// The Coach hub for a user with a party, its first-visit hint closed. ui_main is left
		/// through its footer once it starts; until then the hub is started by name.
		/// </summary>
		static host.Host coach()
		{
			var h = GameRun.partyUser();
			if (!GameRun.until(() => press(h, "onCoachPushed"), 3)) {
				h.load("ui_basha");
			}
			closeHint(h, "ui_basha");
			return h;
		}

		/// <summary>
		/// Dolls of those kinds through the Coach's debug screen (Unit.add), back at the hub.
		/// </summary>
		static void addDolls(host.Host h, params int[] sids)
		{
			debugAdd(h, "addDollIDLabelParent_", "onCreateDollIDButtonPressed", () => game.data.PlayerParam.instance().GetDolls().Count, sids);
		}

		/// <summary>
		/// Weapons of those kinds (Weapon.add), as addDolls.
		/// </summary>
		static void addWeapons(host.Host h, params int[] wids)
		{
			debugAdd(h, "addWeaponIDLabelParent_", "onCreateWeaponIDButtonPressed", () => game.data.PlayerParam.instance().GetWeapons().Count, wids);
		}

		/// <summary>
		/// Summon beasts of those kinds (SummonBeast.add), as addDolls.
		/// </summary>
		static void addBeasts(host.Host h, params int[] bids)
		{
			debugAdd(h, "addSummonBeastIDParent_", "onCreateSummonBeastIDButtonPressed", () => game.data.PlayerParam.instance().GetSummons().Count, bids);
		}

		// Each id typed into the debug field, its button pressed until the game holds one more.
		static void debugAdd(host.Host h, string field, string handler, Func<int> owned, int[] ids)
		{
			Assert.True(press(h, "onConnectDebugButtonPressed"));
			Assert.True(GameRun.reach("connectDebug"));
			foreach (var id in ids) {
				var count = owned();
				text("connectDebug/" + field, id.ToString());
				Assert.True(press(h, handler));
				Assert.True(GameRun.until(() => owned() > count));
			}
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
		}

		static server.UserData user
		{
			get { return GameRun.server.state.users.Values.Last(o => !o.isNpc); }
		}

		static long unitOf(int sid)
		{
			return user.units.Find(o => o.sid == sid).id;
		}

		static string text(string path)
		{
			var go = GameObject.Find(path);
			return go == null ? null : go.GetComponent<UILabel>().text;
		}

		static void text(string path, string value)
		{
			GameObject.Find(path).GetComponent<UILabel>().text = value;
		}

		/// <summary>
		/// The active icon of that doll (the first, when several party frames show it).
		/// </summary>
		static DollIconParam icon(long id)
		{
			return UnityEngine.Object.FindObjectsOfType<DollIconParam>().FirstOrDefault(o => o.gameObject.activeInHierarchy && o.doll_ != null && o.doll_.id == id);
		}

		/// <summary>
		/// Taps the doll's icon once it is shown, as NGUI delivers the tap.
		/// </summary>
		static void tap(long id)
		{
			tapIcon<DollIconParam>(o => o.doll_ != null && o.doll_.id == id);
		}

		// Taps the first active icon of that kind that holds what is asked for.
		static void tapIcon<T>(Func<T, bool> which) where T : Component
		{
			Func<T> find = () => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(o => o.gameObject.activeInHierarchy && which(o));
			Assert.True(GameRun.until(() => find() != null && !paused()));
			find().gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		// SceneBase.isPause of a loaded scene (a transition or a fade): taps are dropped then.
		static bool paused()
		{
			return SceneLoader.scenes().Any(o => {
				var p = o.GetType().GetProperty("isPause", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
				return p != null && (bool)p.GetValue(o);
			});
		}

		/// <summary>
		/// The dolls in the order the grid shows them (the sort numbers the icons).
		/// </summary>
		static long[] grid()
		{
			return UnityEngine.Object.FindObjectsOfType<DollIconParam>().Where(o => o.gameObject.activeInHierarchy && o.doll_ != null)
				.OrderBy(o => o.id_).Select(o => o.doll_.id).ToArray();
		}

		// A beast set on the party's empty slot is saved at once; another one swaps through
		// the change window, which shows both; the party page shows the new one.
		[Fact]
		public void SummonBeastIsSetAndSwappedOnTheParty()
		{
			var h = coach();
			addBeasts(h, 1, 2);
			long fire = user.beasts[0].Key, water = user.beasts[1].Key;
			Assert.True(press(h, "onEditDollPressed"));
			closeHint(h, "ui_doll_party");
			tapIcon<SummonBeastIconParam>(o => o.summonBeast_ == null && o.id_ == 0);
			Assert.True(GameRun.reach("ui_doll_shokan_select"));
			Assert.Equal("2", text("ui_doll_shokan_select/shokanHaveNumParent_"));
			tapIcon<SummonBeastIconParam>(o => o.summonBeast_ != null && o.summonBeast_.id == fire);
			Assert.True(GameRun.until(() => text("ui_doll_shokan_select/shokanNameParent_") == "火の精霊"));
			Assert.Equal("敵全体に火の攻撃。", text("ui_doll_shokan_select/shokanInfoParent_"));
			Assert.Equal("0", text("ui_doll_shokan_select/shokanCostParent_"));
			Assert.True(press(h, "onOKButtonPressed"));
			Assert.True(GameRun.until(() => user.decks[0][5] == fire));
			Assert.True(GameRun.reach("ui_doll_party"));

			tapIcon<SummonBeastIconParam>(o => o.summonBeast_ != null && o.summonBeast_.id == fire && o.id_ == 0);
			Assert.True(GameRun.reach("ui_doll_shokan_select"));
			tapIcon<SummonBeastIconParam>(o => o.summonBeast_ != null && o.summonBeast_.id == water);
			Assert.True(press(h, "onOKButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_shokan_change_win"));
			Assert.Equal("火の精霊", text("ui_doll_shokan_change_win/summonNameBeforeParent_"));
			Assert.Equal("水の精霊", text("ui_doll_shokan_change_win/summonNameAfterParent_"));
			Assert.Equal("5", text("ui_doll_shokan_change_win/summonCostAfterParent_"));
			Assert.True(press(h, "onChangeButtonPressed"));
			Assert.True(GameRun.until(() => user.decks[0][5] == water));
			Assert.True(GameRun.reach("ui_doll_party"));
			Assert.True(GameRun.until(() => UnityEngine.Object.FindObjectsOfType<UILabel>().Any(o => o.gameObject.activeInHierarchy && o.text == "水の精霊")));
		}

		static long weaponOf(int wid)
		{
			return user.weapons.Find(o => o.wid == wid).id;
		}

		static game.character.Kajitama doll(long id)
		{
			return game.data.PlayerParam.instance().GetDolls().Find(o => o.id == id);
		}

		// Taps the active weapon icon of that weapon.
		static void tapWeapon(long id)
		{
			tapIcon<WeaponIconParam>(o => o.weapon_ != null && o.weapon_.id == id);
		}

		// The party's recommended equipment by attack puts each free weapon on the doll of
		// its category, and the dolls' attack rises; remove all takes them off again.
		[Fact]
		public void RecommendedEquipmentPutsTheBestFreeWeaponsOnTheParty()
		{
			var h = coach();
			addWeapons(h, 111, 121, 4);
			long sword = weaponOf(111), spear = weaponOf(121), d1 = unitOf(1), d3 = unitOf(3);
			var attack = doll(d1).attack;
			Assert.True(press(h, "onEditDollPressed"));
			closeHint(h, "ui_doll_party");
			Assert.True(press(h, "onRecommendedEquipButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_recoequip_win"));
			Assert.True(press(h, "onAttackButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(d1).weapon1 == sword));
			Assert.Equal(spear, user.unit(d3).weapon1);
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_doll_recoequip_win")));
			Assert.Equal(sword, doll(d1).weapon.id);
			Assert.True(doll(d1).attack > attack);
			Assert.True(press(h, "onRecommendedEquipButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_recoequip_win"));
			Assert.True(press(h, "onAllTakeOffButtonPressed"));
			Assert.True(GameRun.reach("dialog_two_button"));
			h.command("press onOKPressed");
			Assert.True(GameRun.until(() => user.unit(d1).weapon1 == 0 && user.unit(d3).weapon1 == 0));
		}

		// A weapon of another category can't be picked for the main slot (no request); the
		// sword shows its gain and is equipped; the spear goes on as the sub weapon.
		[Fact]
		public void MainAndSubWeaponsAreEquippedWithAPreview()
		{
			var h = coach();
			addWeapons(h, 111, 121);
			long sword = weaponOf(111), spear = weaponOf(121), d1 = unitOf(1);
			var attack = doll(d1).attack;
			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			tap(d1);
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(press(h, "onMainWeaponButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_main_weapon_select"));
			tapWeapon(spear);
			GameRun.until(() => false, 0.3);
			Assert.False(GameObject.Find("ui_doll_main_weapon_select/okButtonParent_").GetComponent<BoxCollider>().enabled);
			tapWeapon(sword);
			Assert.True(GameRun.until(() => text("ui_doll_main_weapon_select/selectWeaponNameParent_") == "鉄の剣"));
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<UILabel>(), o => o.gameObject.activeInHierarchy && o.text.StartsWith("+"));
			Assert.True(press(h, "onOkButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(d1).weapon1 == sword));
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(GameRun.until(() => doll(d1).attack > attack));

			Assert.True(press(h, "onSubWeaponButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_main_weapon_select"));
			tapWeapon(spear);
			Assert.True(GameRun.until(() => text("ui_doll_main_weapon_select/selectWeaponNameParent_") == "鉄の槍"));
			Assert.True(press(h, "onOkButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(d1).weapon2 == spear));
			Assert.True(GameRun.until(() => doll(d1).weaponSub != null && doll(d1).weaponSub.id == spear));
		}

		// The doll taken to its highest level with a reinforcement doll evolves with its
		// material (taken off the party first) into its evolved form, for the coins shown.
		[Fact]
		public void EvolveTurnsTheMaxLevelDollIntoItsEvolvedForm()
		{
			var h = coach();
			addDolls(h, 200);
			long baseDoll = unitOf(1), material = unitOf(2), fodder = unitOf(200);
			Assert.True(press(h, "onEditDollPressed"));
			closeHint(h, "ui_doll_party");
			tap(material);
			Assert.True(GameRun.reach("ui_doll_list_change"));
			Assert.True(press(h, "onTakeOffButtonPressed"));
			Assert.True(GameRun.until(() => user.decks[0][1] == 0));
			Assert.True(GameRun.reach("ui_doll_party"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));

			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			tap(baseDoll);
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(press(h, "onUpgradButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_upgrad_detail"));
			Assert.True(press(h, "onCostDollIconButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_sozai_select"));
			tap(fodder);
			Assert.True(GameRun.until(() => text("ui_doll_sozai_select/selectSozaiNumParent_") == "1/9"));
			Assert.True(press(h, "onOkButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_upgrad_detail"));
			Assert.True(press(h, "onUpgradButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_mixconf_win"));
			Assert.True(press(h, "onYesButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(fodder) == null));
			Assert.True(GameRun.until(() => doll(baseDoll).level.level == doll(baseDoll).level.max));
			Assert.True(press(h, "onBackButtonPressed", () => SceneLoader.names().Contains("ui_doll_weapon_equip_win")));

			var money = user.money;
			Assert.True(press(h, "onEvolutionButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_evolve_detail"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_doll_evolve_detail/evolutionButtonParent_").GetComponent<BoxCollider>().enabled));
			Assert.Equal("1,000", text("ui_doll_evolve_detail/needCoinParent_"));
			// the two dolls are drawn once their motions are loaded
			Assert.True(GameRun.until(() => GameObject.Find("ui_doll_evolve_detail/spriteStudioParent_").transform.childCount >= 2));
			Assert.True(press(h, "onEvolveButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(baseDoll).sid == 5));
			Assert.Null(user.unit(material));
			Assert.Equal(money - 1000, user.money);
			Assert.True(GameRun.reach("ui_doll_detail_win"));
			Assert.True(GameRun.until(() => doll(baseDoll).data.id_ == 5 && doll(material) == null));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_doll_detail_win")));
			Assert.True(GameRun.until(() => icon(baseDoll) != null && icon(material) == null));
			Assert.Equal("アマネ・改", icon(baseDoll).doll_.getName());
		}

		// A member replaced from the list (sorted by HP), one taken off, and the party
		// switched to is the one selected on leaving.
		[Fact]
		public void EditPartyReplacesAndTakesOffMembersAndSelectsTheParty()
		{
			var h = coach();
			addDolls(h, 6);
			long leader = unitOf(1), second = unitOf(2), third = unitOf(3), added = unitOf(6);
			Assert.True(press(h, "onEditDollPressed"));
			closeHint(h, "ui_doll_party");
			Assert.Equal("パーティー No.1", text("ui_doll_party/partyNameParent_"));

			tap(second);
			Assert.True(GameRun.reach("ui_doll_list_change"));
			Assert.True(press(h, "onSortButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_sort_win"));
			Assert.True(press(h, "onSortHPButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_doll_list_change/sortNameParent_") == "HP順"));
			Assert.Equal(added, grid()[0]);
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_doll_sort_win")));
			tap(added);
			Assert.True(GameRun.reach("ui_doll_change_win"));
			Assert.Equal("カエデ", text("ui_doll_change_win/dollNameBeforeParent_"));
			Assert.Equal("ヒカリ", text("ui_doll_change_win/dollNameAfterParent_"));
			Assert.True(press(h, "onOKButtonPressed"));
			Assert.True(GameRun.until(() => user.decks[0][1] == added));
			Assert.True(GameRun.reach("ui_doll_party"));

			tap(third);
			Assert.True(GameRun.reach("ui_doll_list_change"));
			Assert.True(press(h, "onTakeOffButtonPressed"));
			Assert.True(GameRun.until(() => user.decks[0][2] == 0));
			Assert.Equal(new long[] { leader, added, 0, 0, 0, 0 }, user.decks[0]);
			Assert.True(GameRun.reach("ui_doll_party"));
			Assert.True(GameRun.until(() => icon(added) != null && icon(third) == null));

			Assert.True(press(h, "onChangeRightButtonPressed"));
			Assert.Equal("パーティー No.2", text("ui_doll_party/partyNameParent_"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
			Assert.Equal(1, user.selectedDeck);
		}

		// The sort reorders the list, the favourite is saved on the server, and a long press
		// opens the doll's details.
		[Fact]
		public void BrowseDollsSortsMarksFavouriteAndShowsDetails()
		{
			var h = coach();
			addDolls(h, 4, 6);
			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			Assert.Equal("5", text("ui_doll_list/dollHaveNumParent_"));
			Assert.Equal("50", text("ui_doll_list/dollHaveMaxParent_"));
			Assert.Equal(unitOf(1), grid()[0]);
			Assert.True(press(h, "onSortButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_sort_win"));
			Assert.True(press(h, "onSortAttackButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_doll_list/sortNameParent_") == "攻撃力順"));
			Assert.Equal(new[] { unitOf(6), unitOf(4) }, grid().Take(2).ToArray());
			Assert.Equal(unitOf(1), grid().Last());
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_doll_sort_win")));

			var doll = unitOf(4);
			tap(doll);
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.Equal("ミコト", text("ui_doll_weapon_equip_win/dollNameParent_"));
			Assert.True(press(h, "onFavoriteButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(doll).favorite));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_doll_weapon_equip_win")));
			Assert.True(GameRun.until(() => !paused()));

			icon(doll).gameObject.SendMessage("OnPress", true);
			Assert.True(GameRun.reach("ui_doll_detail_win"));
			Assert.True(GameRun.until(() => text("ui_doll_detail_win/dollNameParent_") == "ミコト"));
			Assert.Equal("1/3", text("ui_doll_detail_win/pageNumParent_"));
			Assert.True(press(h, "onChangeButtonPressed"));
			Assert.Equal("2/3", text("ui_doll_detail_win/pageNumParent_"));
		}

		// The debug jumper's older main menu, with a party of five: a tap on the leader shows
		// the leader's details.
		[Fact]
		public void OlderMainMenuShowsTheTappedDoll()
		{
			var h = ShopTests.partyUser(calls => { }, u => {
				for (int i = 1; i < 5; ++i) {
					if (u.decks[0][i] == 0) {
						var unit = new server.UnitData { id = GameRun.server.state.newId(), sid = 4 };
						u.units.Add(unit);
						u.decks[0][i] = unit.id;
					}
				}
			});
			h.load("main");
			Assert.True(GameRun.until(() => h.command("click main/leaderObj_") == string.Empty && GameRun.reach("ui_doll_detail_win", 1)));
			Assert.True(GameRun.until(() => text("ui_doll_detail_win/dollNameParent_") == "アマネ"));
		}

		// Two material dolls raise the base doll's experience and level by what the server
		// computes, leave the list and cost the coins shown; with none chosen the button is off.
		[Fact]
		public void ReinforceConsumesMaterialsForExperienceAndCoins()
		{
			var h = coach();
			addDolls(h, 4, 6);
			long baseDoll = unitOf(1), m1 = unitOf(4), m2 = unitOf(6);
			var money = user.money;
			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			tap(baseDoll);
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(press(h, "onUpgradButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_upgrad_detail"));
			// nothing chosen: the upgrade button takes no tap
			Assert.True(GameRun.until(() => text("ui_doll_upgrad_detail/dollLevelNowParent_") == "1"));
			Assert.False(GameObject.Find("ui_doll_upgrad_detail/upgradButtonParent_").GetComponent<BoxCollider>().enabled);

			Assert.True(press(h, "onCostDollIconButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_sozai_select"));
			tap(m1);
			Assert.True(GameRun.until(() => text("ui_doll_sozai_select/selectSozaiNumParent_") == "1/9"));
			tap(m2);
			Assert.True(GameRun.until(() => text("ui_doll_sozai_select/selectSozaiNumParent_") == "2/9"));
			var exp = text("ui_doll_sozai_select/expNumParent_");
			var coin = text("ui_doll_sozai_select/needCoinNumParent_");
			Assert.True(press(h, "onOkButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_doll_upgrad_detail/dollExpGetParent_") == exp));
			Assert.Equal(coin, text("ui_doll_upgrad_detail/needCoinParent_"));
			Assert.True(GameObject.Find("ui_doll_upgrad_detail/upgradButtonParent_").GetComponent<BoxCollider>().enabled);
			Assert.True(press(h, "onUpgradButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_mixconf_win"));
			Assert.True(press(h, "onYesButtonPressed"));

			Assert.True(GameRun.until(() => user.unit(m1) == null));
			Assert.Null(user.unit(m2));
			Assert.Equal(long.Parse(exp), user.unit(baseDoll).exp);
			Assert.Equal(money - long.Parse(coin), user.money);
			var doll = game.data.PlayerParam.instance().GetDolls().Find(o => o.id == baseDoll);
			Assert.True(GameRun.until(() => doll.level.totalExperience == long.Parse(exp)));
			Assert.Equal(3, game.data.PlayerParam.instance().GetDolls().Count);
			Assert.True(GameRun.until(() => text("ui_doll_upgrad_detail/dollLevelNowParent_") == doll.level.level.ToString()));
			Assert.True(doll.level.level > 1);
			Assert.Equal(user.money.ToString(), text("ui_resident/moneyNumber_/label_"));
		}

		// Party members and favourites can't be checked; an R doll's sale warns, and the
		// coins shown are what the sale brings.
		[Fact]
		public void SaleWarnsForRareDollsAndPaysTheShownCoins()
		{
			var h = coach();
			addDolls(h, 4, 6);
			long member = unitOf(2), favourite = unitOf(4), sold = unitOf(6);
			var money = user.money;
			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			tap(favourite);
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(press(h, "onFavoriteButtonPressed"));
			Assert.True(GameRun.until(() => user.unit(favourite).favorite));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_doll_weapon_equip_win")));
			Assert.True(press(h, "onSaleButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_sale"));

			tap(member);
			tap(favourite);
			tap(sold);
			Assert.True(GameRun.until(() => text("ui_doll_sale/selectSozaiNumParent_") == "1/10"));
			Assert.False(icon(member).isCheck_);
			Assert.False(icon(favourite).isCheck_);
			var coin = text("ui_doll_sale/saleNumParent_");
			Assert.True(press(h, "onSaleButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_saleconf_win"));
			Assert.Equal("[ff0000]R以上のドールが含まれます！[-]\n本当に売却しますか？", text("ui_doll_saleconf_win/messageLabelParent_"));
			Assert.Equal(coin, text("ui_doll_saleconf_win/coinNumLabelParent_"));
			Assert.True(press(h, "onYesButtonPressed"));

			Assert.True(GameRun.until(() => user.unit(sold) == null));
			Assert.Equal(money + long.Parse(coin), user.money);
			Assert.True(GameRun.until(() => text("ui_doll_sale/dollHaveNumParent_") == "4"));
			Assert.Equal(user.money.ToString(), text("ui_resident/moneyNumber_/label_"));
		}
	}
}
