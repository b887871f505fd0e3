using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
	// J23-J30: parties and dolls, from the Coach hub (ui_basha).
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
			Assert.True(press(h, "onConnectDebugButtonPressed"));
			Assert.True(GameRun.reach("connectDebug"));
			foreach (var sid in sids) {
				var count = user.units.Count;
				text("connectDebug/addDollIDLabelParent_", sid.ToString());
				Assert.True(press(h, "onCreateDollIDButtonPressed"));
				Assert.True(GameRun.until(() => game.data.PlayerParam.instance().GetDolls().Count > count));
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
			Assert.True(GameRun.until(() => icon(id) != null && !paused()));
			icon(id).gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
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

		// J23: a member replaced from the list (sorted by HP), one taken off, and the party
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

		// J26: the sort reorders the list, the favourite is saved on the server, and a long press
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

		// J28: two material dolls raise the base doll's experience and level by what the server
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

		// J30: party members and favourites can't be checked; an R doll's sale warns, and the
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
