using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
	// The weapon workshop, from the Coach hub (ui_basha).
	public class WeaponTests
	{
		/// <summary>
		/// The Coach hub for a user with a party, its first-visit hint closed. ui_main is left
		/// through its footer once it starts; until then the hub is started by name.
		/// </summary>
		static host.Host coach(host.Host h = null)
		{
			h = h ?? GameRun.partyUser();
			// A static of the game that an earlier run in this process may have left set (a new
			// game process starts with no detail window open).
			game.scene.studio.UiWeaponDetailWindow.isOpen = false;
			// The footer takes taps once the main menu has loaded its party.
			if (!GameRun.until(() => h.command("press onCoachPushed") == string.Empty && GameRun.reach("ui_basha", 0.5), 10)) {
				h.load("ui_basha");
			}
			closeHint(h, "ui_basha");
			return h;
		}

		/// <summary>
		/// Weapons of those kinds through the Coach's debug screen (Weapon.add), back at the hub.
		/// </summary>
		static long[] addWeapons(host.Host h, params int[] wids)
		{
			Assert.True(press(h, "onConnectDebugButtonPressed"));
			Assert.True(GameRun.reach("connectDebug"));
			foreach (var wid in wids) {
				var count = user.weapons.Count;
				text("connectDebug/addWeaponIDLabelParent_", wid.ToString());
				Assert.True(press(h, "onCreateWeaponIDButtonPressed"));
				Assert.True(GameRun.until(() => game.data.PlayerParam.instance().GetWeapons().Count > count));
			}
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
			return user.weapons.Skip(user.weapons.Count - wids.Length).Select(o => o.id).ToArray();
		}

		/// <summary>
		/// The weapon list (Coach ▸ Reinforce weapon), its hint closed.
		/// </summary>
		static void weaponList(host.Host h)
		{
			Assert.True(press(h, "onReinforceWeaponPressed"));
			closeHint(h, "ui_studio_weapon_list");
		}

		static server.UserData user
		{
			get { return GameRun.server.state.users.Values.Last(o => !o.isNpc); }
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

		// The active objects of that name, in creation order.
		static GameObject[] all(string name)
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy && t.name == name).Select(t => t.gameObject).ToArray();
		}

		static void tap(GameObject go)
		{
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		// Taps until the window opens (a screen takes no tap while it fades in or talks to the
		// server).
		static void open(Func<GameObject> target, string window)
		{
			Assert.True(GameRun.until(() => {
				var go = target();
				if (go != null) {
					tap(go);
				}
				return GameRun.reach(window, 0.5);
			}, 15), window);
		}

		// Taps a weapon's icon until it shows checked.
		static void check(long id)
		{
			Assert.True(GameRun.until(() => {
				if (icon(id) != null && !icon(id).isCheck_) {
					tap(icon(id).gameObject);
				}
				return GameRun.until(() => icon(id) != null && icon(id).isCheck_, 0.5);
			}, 15));
		}

		// The active icon of that weapon.
		static WeaponIconParam icon(long id)
		{
			return UnityEngine.Object.FindObjectsOfType<WeaponIconParam>().FirstOrDefault(o => o.gameObject.activeInHierarchy && o.weapon_ != null && o.weapon_.id == id);
		}

		static string root(Transform t)
		{
			while (t.parent != null) {
				t = t.parent;
			}
			return t.name;
		}

		// The weapon grid of a screen, in its order.
		static long[] grid(string scene)
		{
			return UnityEngine.Object.FindObjectsOfType<WeaponIconParam>().Where(o => o.gameObject.activeInHierarchy && o.weapon_ != null && root(o.transform) == scene)
				.OrderBy(o => o.id_).Select(o => o.weapon_.id).ToArray();
		}

		/// <summary>
		/// From the work list: the bench's start button, iron ore as key material and one of
		/// each other material, then Make; back at the work list.
		/// </summary>
		static void craft(host.Host h, int row)
		{
			tap(all("startButton_")[row]);
			Assert.True(GameRun.reach("ui_weapon_make"));
			Assert.True(press(h, "onSozaiKeyButtonPressed"));
			Assert.True(GameRun.reach("ui_sozai_list"));
			Assert.True(GameRun.until(() => all("scrollItem_(Clone)").Length == 1));
			tap(GameObject.Find("ui_sozai_list/scrollView_/scrollItem_(Clone)/button_"));
			Assert.True(press(h, "onDecideButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_make"));
			Assert.True(GameRun.until(() => text("ui_weapon_make/needCoinNumParent_") == "1,000"));
			foreach (var slot in new[] { "Key", "Mineral", "Creature", "Magic" }) {
				Assert.True(press(h, "on" + slot + "UpButtonPressed"));
			}
			Assert.True(GameObject.Find("ui_weapon_make/createButtonParent_").GetComponent<UIButton>().isEnabled);
			Assert.True(press(h, "onMakeButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_work_list"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_weapon_make")));
		}

		// The key material comes from the material list (sorted, one sold there), the
		// make screen shows the key's cost, and Make starts the bench until its finish time with
		// the materials and coins taken; the busy bench offers no second start.
		[Fact]
		public void CraftingStartsTheBenchWithTheChosenMaterials()
		{
			var h = coach();
			var money = user.money;
			Assert.True(press(h, "onCreateWeaponPressed"));
			closeHint(h, "ui_weapon_work_list");
			Assert.True(GameRun.until(() => all("startButton_").Length == 2));
			Assert.Equal("2", text("ui_weapon_work_list/workMax_"));
			Assert.Equal("0", text("ui_weapon_work_list/workComplete_"));

			tap(all("startButton_")[0]);
			Assert.True(GameRun.reach("ui_weapon_make"));
			Assert.True(GameRun.until(() => text("ui_weapon_make/workspaceLabel_") == "作業台No.1"));
			Assert.True(press(h, "onSozaiKeyButtonPressed"));
			Assert.True(GameRun.reach("ui_sozai_list"));
			Assert.True(press(h, "onSortButtonPressed"));
			Assert.True(GameRun.reach("ui_sozai_sort_win"));
			Assert.True(press(h, "onSortCategoryTotsuButtonPressed"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_sozai_list/sortLabel_") == "突属性優先"));
			// only the key material (iron ore) is listed; one of the three is sold
			tap(GameObject.Find("ui_sozai_list/scrollView_/scrollItem_(Clone)/button_"));
			Assert.Equal("鉄鉱石", text("ui_sozai_list/selectSozaiName_"));
			Assert.True(press(h, "onSellButtonPressed"));
			Assert.True(GameRun.reach("ui_sozai_disposal_win"));
			Assert.True(GameRun.until(() => text("ui_sozai_disposal_win/sellPrice_") == "50"));
			Assert.True(press(h, "onOKButtonPressed"));
			Assert.True(GameRun.until(() => user.materials[11] == 2));
			Assert.Equal(money + 50, user.money);
			Assert.True(GameRun.until(() => text("ui_sozai_list/scrollView_/scrollItem_(Clone)/num_") == "2"));
			Assert.True(press(h, "onDecideButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_make"));
			Assert.True(GameRun.until(() => text("ui_weapon_make/hasKeyItemLabel_/0") == "2"));
			Assert.Equal("1,000", text("ui_weapon_make/needCoinNumParent_"));
			Assert.True(press(h, "onKeyUpButtonPressed"));
			Assert.True(press(h, "onKeyUp10ButtonPressed"));
			Assert.Equal("2", text("ui_weapon_make/sozaiWakuParentList_/0/ui_form_waku/num"));
			Assert.True(press(h, "onMineralUp10ButtonPressed"));
			Assert.True(press(h, "onCreatureUpButtonPressed"));
			Assert.True(press(h, "onMagicUpButtonPressed"));
			Assert.True(press(h, "onMakeButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_work_list"));

			var bench = user.benches.Find(o => o.slot == 0);
			Assert.True(GameRun.until(() => bench.status == "d"));
			Assert.Equal(111, bench.weaponId);
			Assert.Equal(money + 50 - 1000, user.money);
			Assert.Equal(0, user.materials[11]);
			Assert.Equal(0, user.materials[1]);
			Assert.Equal(9, user.materials[2]);
			Assert.Equal(9, user.materials[3]);
			Assert.Equal(user.money, game.data.PlayerParam.instance().GetMoney());
			Assert.True(GameRun.until(() => (text("ui_weapon_work_list/scrollView_/scrollItem_(Clone)/timeLabel_") ?? "").StartsWith("あと 00:29:")));
			// the busy bench takes no second order: only the free bench has a start button
			Assert.True(GameRun.until(() => all("slotLabel_").Length == 6));
			Assert.Single(all("startButton_"));
			Assert.Equal("2", all("startButton_")[0].transform.parent.Find("slotLabel_").GetComponent<UILabel>().text);
		}

		// A cancelled bench is free again; a finished one gives its weapon, shown in the
		// detail window and then in the weapon list; a rush and a bought bench (crystals) lead
		// back to the list.
		[Fact]
		public void FinishedBenchGivesTheWeaponAndCancelFreesTheBench()
		{
			var h = GameRun.partyUser();
			ShrineTests.receiveCrystals(h);
			coach(h);
			Assert.True(press(h, "onCreateWeaponPressed"));
			closeHint(h, "ui_weapon_work_list");
			Assert.True(GameRun.until(() => all("startButton_").Length == 2));
			craft(h, 0);
			Assert.True(GameRun.until(() => all("startButton_").Length == 1));
			craft(h, 0);
			Assert.True(GameRun.until(() => all("cancelButton_").Length == 2));
			Assert.All(user.benches, o => Assert.Equal("d", o.status));

			tap(all("cancelButton_")[1]);
			Assert.True(GameRun.reach("dialog_two_button"));
			Assert.Equal("キャンセル", text("dialog_two_button/titleArea_"));
			h.command("click dialog_two_button/okButton_");
			Assert.True(GameRun.until(() => user.benches.Find(o => o.slot == 1).status == "e"));
			Assert.True(GameRun.until(() => all("startButton_").Length == 1 && all("cancelButton_").Length == 1));

			// half an hour later
			user.benches.Find(o => o.slot == 0).finishAt = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
			Assert.True(press(h, "onCreateWeaponPressed"));
			Assert.True(GameRun.until(() => all("endButton_").Length == 1));
			Assert.Equal("1", text("ui_weapon_work_list/workComplete_"));
			tap(all("endButton_")[0]);
			Assert.True(GameRun.reach("ui_weapon_detail_win"));
			Assert.True(GameRun.until(() => text("ui_weapon_detail_win/weaponNameParent_") == "鉄の剣"));
			var weapon = Assert.Single(user.weapons);
			Assert.Equal(111, weapon.wid);
			Assert.Equal("e", user.benches.Find(o => o.slot == 0).status);
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_weapon_detail_win") && all("startButton_").Length == 2));

			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
			weaponList(h);
			Assert.True(GameRun.until(() => grid("ui_studio_weapon_list").SequenceEqual(new[] { weapon.id })));
			Assert.Equal("1", text("ui_studio_weapon_list/weaponHaveNumParent_"));

			// the rush finishes a bench at once: its weapon's details, then back at the list
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(press(h, "onCreateWeaponPressed"));
			Assert.True(GameRun.until(() => all("startButton_").Length == 2));
			craft(h, 0);
			open(() => all("boostButton_").FirstOrDefault(), "ui_shop_dollframecharge");
			buy(h);
			Assert.True(GameRun.reach("ui_weapon_detail_win"));
			Assert.Equal(2, user.weapons.Count);
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_shop_dollframecharge") && all("startButton_").Length == 2));
			// a bought bench is the list's third
			open(() => all("extendButton_").FirstOrDefault(), "ui_shop_dollframecharge");
			buy(h);
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_shop_dollframecharge") && all("startButton_").Length == 3));
			Assert.Equal("3", text("ui_weapon_work_list/workMax_"));
			Assert.Equal(15, user.freeCrystal);
		}

		// The crystal purchase's window: OK, then OK on its result.
		static void buy(host.Host h)
		{
			Assert.True(press(h, "onOKButtonPressed"));
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
		}

		// The list shows every weapon, sorts by rarity, saves a favourite on the server and
		// shows a held weapon's two detail pages.
		[Fact]
		public void WeaponListSortsMarksFavouriteAndShowsDetails()
		{
			var h = coach();
			var ids = addWeapons(h, 1, 111);
			weaponList(h);
			Assert.True(GameRun.until(() => grid("ui_studio_weapon_list").Length == 2));
			Assert.Equal("2", text("ui_studio_weapon_list/weaponHaveNumParent_"));
			Assert.Equal("50", text("ui_studio_weapon_list/weaponHaveMaxParent_"));
			Assert.True(press(h, "onSortButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_sort_win"));
			Assert.True(press(h, "onSortRareButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_studio_weapon_list/sortNameParent_") == "レア度"));
			Assert.Equal(new[] { ids[1], ids[0] }, grid("ui_studio_weapon_list"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_weapon_sort_win")));

			open(() => icon(ids[1])?.gameObject, "ui_weapon_upgrad_win");
			Assert.True(GameRun.until(() => text("ui_weapon_upgrad_win/favoriteButtonTextParent_") == "お気に入り登録"));
			Assert.Equal("鉄の剣", text("ui_weapon_upgrad_win/weaponNameParent_"));
			Assert.True(press(h, "onFavoriteButtonPressed"));
			Assert.True(GameRun.until(() => user.weapon(ids[1]).favorite));
			Assert.True(GameRun.until(() => text("ui_weapon_upgrad_win/favoriteButtonTextParent_") == "お気に入り解除"));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_weapon_upgrad_win")));

			icon(ids[1]).gameObject.SendMessage("OnPress", true);
			Assert.True(GameRun.reach("ui_weapon_detail_win"));
			Assert.True(GameRun.until(() => text("ui_weapon_detail_win/pageNumParent_") == "1/2"));
			Assert.NotNull(text("ui_weapon_detail_win/weaponAttackParent_"));
			Assert.True(press(h, "onViewChangeButtonPressed"));
			Assert.Equal("2/2", text("ui_weapon_detail_win/pageNumParent_"));
		}

		// Two material weapons raise the weapon's experience and level by what the server
		// computes, leave the list and cost the coins shown.
		[Fact]
		public void ReinforceUsesMaterialWeaponsForExperienceAndCoins()
		{
			var h = coach();
			var ids = addWeapons(h, 111, 1, 1);
			var money = user.money;
			weaponList(h);
			open(() => icon(ids[0])?.gameObject, "ui_weapon_upgrad_win");
			Assert.True(press(h, "onUpGradButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_upgrad_detail"));
			Assert.True(GameRun.until(() => text("ui_weapon_upgrad_detail/weaponLevelNowParent_") == "1"));
			Assert.True(press(h, "onCostWeaponIconButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_sozai_select"));
			check(ids[1]);
			check(ids[2]);
			Assert.True(GameRun.until(() => text("ui_weapon_sozai_select/selectSozaiNumParent_") == "2/9"));
			var exp = text("ui_weapon_sozai_select/expNumParent_");
			var coin = text("ui_weapon_sozai_select/needCoinNumParent_");
			Assert.True(press(h, "onOkButtonPressed"));
			Assert.True(GameRun.until(() => text("ui_weapon_upgrad_detail/weaponExpGetParent_") == exp));
			Assert.Equal(coin, text("ui_weapon_upgrad_detail/needCoinParent_"));
			Assert.True(press(h, "onUpgradButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_mixconf_win"));
			Assert.True(press(h, "onYesButtonPressed"));

			Assert.True(GameRun.until(() => user.weapon(ids[1]) == null));
			Assert.Null(user.weapon(ids[2]));
			Assert.Equal(long.Parse(exp), user.weapon(ids[0]).exp);
			Assert.Equal(money - long.Parse(coin), user.money);
			var weapon = game.data.PlayerParam.instance().GetWeapons().Find(o => o.id == ids[0]);
			Assert.True(GameRun.until(() => weapon.level.totalExperience == long.Parse(exp)));
			Assert.Single(game.data.PlayerParam.instance().GetWeapons());
			Assert.True(weapon.level.level > 1);
			Assert.True(GameRun.until(() => text("ui_weapon_upgrad_detail/weaponLevelNowParent_") == weapon.level.level.ToString()));
		}

		// The window shows both weapons and the cost; Yes turns the weapon into the next
		// rarity, shown in the detail window. With too few coins Yes takes no tap; a weapon with
		// no next rarity has its button off.
		[Fact]
		public void QualityUpGivesTheNextRarityAndNeedsTheCoins()
		{
			var h = coach();
			var ids = addWeapons(h, 111, 121, 2);
			var money = user.money;
			weaponList(h);
			open(() => icon(ids[2])?.gameObject, "ui_weapon_upgrad_win");
			Assert.False(GameObject.Find("ui_weapon_upgrad_win/qualityUpButtonParent_").GetComponent<BoxCollider>().enabled);
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_weapon_upgrad_win")));
			open(() => icon(ids[1])?.gameObject, "ui_weapon_upgrad_win");
			Assert.True(press(h, "onQualityUpButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_qualityup_win"));
			Assert.True(GameRun.until(() => text("ui_weapon_qualityup_win/needCoinParent_") == "5,000"));
			Assert.True(money < 5000);
			Assert.False(GameObject.Find("ui_weapon_qualityup_win/yesButtonParent_").GetComponent<BoxCollider>().enabled);
			Assert.True(press(h, "onNoButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_weapon_qualityup_win")));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_weapon_upgrad_win")));
			Assert.Equal(121, user.weapon(ids[1]).wid);

			open(() => icon(ids[0])?.gameObject, "ui_weapon_upgrad_win");
			Assert.True(press(h, "onQualityUpButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_qualityup_win"));
			Assert.True(GameRun.until(() => text("ui_weapon_qualityup_win/weapon2NameParent_") == "鋼の剣"));
			Assert.Equal("鉄の剣", text("ui_weapon_qualityup_win/weapon1NameParent_"));
			Assert.Equal("500", text("ui_weapon_qualityup_win/needCoinParent_"));
			Assert.True(GameObject.Find("ui_weapon_qualityup_win/yesButtonParent_").GetComponent<BoxCollider>().enabled);
			Assert.True(press(h, "onYesButtonPressed"));
			Assert.True(GameRun.until(() => user.weapon(ids[0]).wid == 112));
			Assert.Equal(money - 500, user.money);
			Assert.True(GameRun.reach("ui_weapon_detail_win"));
			Assert.True(GameRun.until(() => text("ui_weapon_detail_win/weaponNameParent_") == "鋼の剣"));
			Assert.Equal(112, game.data.PlayerParam.instance().GetWeapons().Find(o => o.id == ids[0]).data.id_);
		}

		// A weapon a doll holds can't be chosen; the coins shown are what the sale brings,
		// and the sold weapons leave the list.
		[Fact]
		public void SaleSkipsEquippedWeaponsAndPaysTheShownCoins()
		{
			var h = coach();
			var ids = addWeapons(h, 1, 111, 2);
			// the first doll takes the first weapon (doll list ▸ doll ▸ main weapon)
			Assert.True(press(h, "onReinforceDollPressed"));
			closeHint(h, "ui_doll_list");
			open(() => all("dollIconPrefab_(Clone)").FirstOrDefault(), "ui_doll_weapon_equip_win");
			Assert.True(press(h, "onMainWeaponButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_main_weapon_select"));
			Assert.True(GameRun.until(() => {
				if (icon(ids[0]) != null) {
					tap(icon(ids[0]).gameObject);
				}
				// the chosen weapon shows a second time, as the doll's new weapon
				return GameRun.until(() => UnityEngine.Object.FindObjectsOfType<WeaponIconParam>().Count(o => o.gameObject.activeInHierarchy && o.weapon_ != null && o.weapon_.id == ids[0]) == 2, 0.5);
			}, 15));
			Assert.True(press(h, "onOkButtonPressed", () => user.units.Exists(o => o.weapon1 == ids[0])));
			Assert.True(GameRun.reach("ui_doll_weapon_equip_win"));
			Assert.True(press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_doll_weapon_equip_win")));
			Assert.True(press(h, "onBackButtonPressed", () => SceneLoader.names().Contains("ui_basha")));

			weaponList(h);
			var money = user.money;
			Assert.True(press(h, "onSaleButtonPressed"));
			Assert.True(GameRun.reach("ui_weapon_sale"));
			check(ids[1]);
			tap(icon(ids[0]).gameObject);
			check(ids[2]);
			Assert.True(GameRun.until(() => text("ui_weapon_sale/selectSozaiNumParent_") == "2/10"));
			Assert.False(icon(ids[0]).isCheck_);
			var coin = text("ui_weapon_sale/saleNumParent_");
			Assert.True(press(h, "onSaleButtonPressed"));
			Assert.True(GameRun.reach("ui_doll_saleconf_win"));
			Assert.Equal(coin, text("ui_doll_saleconf_win/coinNumLabelParent_"));
			Assert.True(press(h, "onYesButtonPressed"));

			Assert.True(GameRun.until(() => user.weapon(ids[1]) == null));
			Assert.Null(user.weapon(ids[2]));
			Assert.NotNull(user.weapon(ids[0]));
			Assert.Equal(money + long.Parse(coin), user.money);
			Assert.True(GameRun.reach("dialog_one_button_s"));
			Assert.True(GameRun.until(() => text("dialog_one_button_s/textArea_") == "武器を売却しました"));
			Assert.Equal("1", text("ui_weapon_sale/weaponHaveNumParent_"));
			Assert.Equal(new[] { ids[0] }, grid("ui_weapon_sale"));
		}
	}
}
