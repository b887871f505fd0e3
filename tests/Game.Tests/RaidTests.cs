using System;
using System.Linq;
using game.common;
using game.data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Raid bosses on the map, a raid begun or joined (BP spent and restored, the battle it
	// loads, back to the raid check), the rescue list, history (and its detail) and ranking.
	public class RaidTests
	{
		private const string kPin = "ui_map_area/pinParent_/PinListMain/pinPrefab_(Clone)/map_point_on";
		private const string kFriend = "ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_";

		// Repeats a tap until the scene opens (a button is dead while its scene comes in).
		private static bool shows(host.Host h, string line)
		{
			return GameRun.until(() => h.command("show").Contains(line));
		}

		private static server.UserData user()
		{
			return GameRun.server.state.users.Values.Last();
		}

		// The guide's raid, which asks every player for help.
		private static server.RaidData guideRaid()
		{
			return GameRun.server.state.raids.Values.Last(r => r.owner == "100000001" && r.hp > 0);
		}

		// Map ▸ [Raid boss]: ui_raid_check loads the raid events and opens the map in boss mode.
		private static host.Host toBossMap()
		{
			var h = GameRun.partyUser();
			// A new process: RaidCheck loads the raid events once again.
			game.scene.raid.RaidCheck.isRaidCheck = true;
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "press onRaidBossButtonPressed", "ui_raid_check"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_raid_check") && SceneLoader.names().Contains("ui_map_area")));
			Assert.True(shows(h, "ui_map_area/worldNameParent_: レイド"));
			return h;
		}

		// The boss map's [Raid boss] again reloads the raids (Raid.get); [Relief] lists them.
		private static host.Host toAppearList()
		{
			var h = toBossMap();
			Assert.True(GameRun.press(h, "onRaidBossButtonPressed"));
			Assert.True(GameRun.press(h, "onReliefButtonPressed", () => SceneLoader.names().Contains("ui_raid_appear_list")));
			return h;
		}

		// A raid row ▸ helper ▸ party (a raid going: no "出発") ▸ start: User.getBattlePoint, the BP page.
		private static void toBPSelect(host.Host h)
		{
			Assert.True(GameRun.tap(h, "click ui_raid_appear_list/scrollView_/itemBase_(Clone)/button_", "ui_quest_friend"));
			Assert.True(GameRun.until(() => GameObject.Find(kFriend) != null));
			Assert.True(GameRun.tap(h, "click " + kFriend, "ui_raid_party"));
			Assert.True(shows(h, "ui_raid_party/partyName_: パーティー No.1"));
			Assert.DoesNotContain("ui_raid_party/startTxt_: 出発", h.command("show"));
			Assert.True(GameRun.tap(h, "press onStartButtonPressed", "ui_raid_bp_select"));
		}

		[Fact]
		public void RaidBossesShowOnTheBossMap()
		{
			var h = toBossMap();
			// The map's list is empty until reloaded: the area's pin opens its raid quest (5 AP).
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_raid_quest_list"));
			Assert.True(shows(h, "ui_raid_quest_list/scrollView_/itemBase_(Clone)/apNeed_: 5"));
			Assert.True(GameRun.press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_raid_quest_list")));
			// Reloaded, the guide's raid is up: the pin tells so.
			Assert.True(GameRun.press(h, "onRaidBossButtonPressed"));
			Assert.True(GameRun.tap(h, "click " + kPin, "dialog_one_button_s"));
			Assert.True(shows(h, "dialog_one_button_s/textArea_: レイドボス出現中！！"));
		}

		[Fact]
		public void RaidBeginsAndItsBattleSendsTheDamage()
		{
			var h = toBossMap();
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_raid_quest_list"));
			Assert.True(GameRun.tap(h, "click ui_raid_quest_list/scrollView_/itemBase_(Clone)/button_", "ui_quest_friend"));
			Assert.True(GameRun.until(() => GameObject.Find(kFriend) != null));
			Assert.True(GameRun.tap(h, "click " + kFriend, "ui_raid_party"));
			Assert.True(shows(h, "ui_raid_party/startTxt_: 出発"));
			var ap = PlayerParam.instance().nowAP;

			// Raid.begin: the server holds the user's own raid, paid with AP.
			h.command("press onStartButtonPressed");
			var u = user();
			Assert.True(GameRun.until(() => GameRun.server.state.raids.Values.Any(r => r.owner == u.id)));
			var raid = GameRun.server.state.raids.Values.First(r => r.owner == u.id);
			Assert.Equal(server.MasterData.raidBossHP(), raid.hp);
			Assert.True(GameRun.until(() => PlayerParam.instance().nowAP == ap - 5));
			// The raid battle: its boss, fought until RaidEnd sends the damage (Raid.exit).
			Assert.True(GameRun.reach("battle2main"));
			Assert.True(shows(h, "battle2main/inspector_/bossHpObject_/enemy_name: ドラゴン"));
			var battle = UnityEngine.Object.FindObjectsOfType<game.scene.battle2.Battle>().First();
			var hp = raid.hp;
			// The battle's own speed button.
			Assert.True(GameRun.until(() => BattleTests.stateOf(battle) == "BattleMain"));
			h.command("press isSpeedupPressed");
			Assert.True(BattleTests.fight(h, battle, () => raid.attackCount == 1));
			Assert.True(battle.raidBossDamage > 0);
			Assert.Equal(Math.Max(0, hp - battle.raidBossDamage), raid.hp);
			// Back to the raid check: the guest helper's friend request, once its window is in, declined.
			Assert.True(GameRun.until(() => {
				if (SceneLoader.names().Contains("battle2main") && BattleTests.stateOf(battle) == "FriendRequest") {
					var no = battle.inspector.friendWindow.transform.FindChild("LeftTop").FindChild("btn_back").gameObject;
					if (battle.inspector.battleFadeTop.alpha == 0.5f && no.GetComponent<BoxCollider>().enabled) {
						h.command("press onFriendRequestNo");
					}
				}
				return SceneLoader.names().Contains("ui_raid_check");
			}, 30));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_raid_check") && SceneLoader.names().Contains("ui_map_area")));
			// The pin lists the boss won, then the area's quest, the only row with an AP cost.
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_raid_quest_list"));
			Assert.True(shows(h, "ui_raid_quest_list/scrollView_/itemBase_(Clone)[2]/apNeed_: 5"));
			Assert.True(shows(h, "ui_raid_quest_list/scrollView_/itemBase_(Clone)[1]/bossName_: ドラゴン"));
			Assert.DoesNotContain("itemBase_(Clone)[1]/apNeed_", h.command("show"));
			Assert.True(GameRun.press(h, "onBackButtonPressed", () => !SceneLoader.names().Contains("ui_raid_quest_list")));
			// The boss beaten is in the history; its row opens the detail window.
			Assert.True(GameRun.press(h, "onRaidBossButtonPressed"));
			Assert.True(GameRun.press(h, "onReliefButtonPressed", () => SceneLoader.names().Contains("ui_raid_appear_list")));
			Assert.True(GameRun.tap(h, "press onHistoryButtonPressed", "ui_raid_history_list"));
			Assert.True(shows(h, "ui_raid_history_list/scrollView_/itemBase_(Clone)/bossName_: ドラゴン"));
			Assert.True(GameRun.tap(h, "click ui_raid_history_list/scrollView_/itemBase_(Clone)/button_", "ui_raid_detail"));
		}

		[Fact]
		public void RescueSpendsBPAndTooLittleBPIsRefused()
		{
			var h = toAppearList();
			toBPSelect(h);
			Assert.Equal(5, PlayerParam.instance().nowBP);
			var raid = guideRaid();

			// A strong attack: 3 BP for Raid.rescue, and the battle starts boosted.
			h.command("press onAttackStrongButtonPressed");
			var u = user();
			Assert.True(GameRun.until(() => raid.members.Contains(u.id)));
			Assert.True(GameRun.reach("battle2main"));
			Assert.True(shows(h, "battle2main/inspector_/statusRoot_/statusUp_(Clone)/status_up/corsol/status_txt: BPブースト"));

			// Back again with 2 BP: the strong attack is refused by the page itself.
			h = GameRun.boot(true);
			game.scene.raid.RaidCheck.isRaidCheck = true;
			Assert.True(GameRun.reach("title"));
			Assert.True(GameRun.until(() => {
				h.command("press onBeginButtonPressed");
				h.command("click dialog_one_button/okButton_");
				h.command("click dialog_one_button_s/okButton_");
				return SceneLoader.names().Contains("ui_main");
			}, 60));
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "press onRaidBossButtonPressed", "ui_raid_check"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_raid_check") && SceneLoader.names().Contains("ui_map_area")));
			Assert.True(GameRun.press(h, "onRaidBossButtonPressed"));
			Assert.True(GameRun.press(h, "onReliefButtonPressed", () => SceneLoader.names().Contains("ui_raid_appear_list")));
			toBPSelect(h);
			Assert.Equal(2, PlayerParam.instance().nowBP);
			var spent = u.bpFullAt;
			h.command("press onAttackStrongButtonPressed");
			GameRun.until(() => false, 1);
			Assert.True(SceneLoader.names().Contains("ui_raid_bp_select"));
			Assert.Equal(spent, u.bpFullAt);

			// A small recovery item restores 1 BP.
			var items = u.items[server.MasterData.kItemBPSmall];
			Assert.True(GameRun.tap(h, "press onRestoreButtonPressed", "ui_raid_bp_charge"));
			Assert.True(GameRun.press(h, "onRestoreOneButtonPressed", () => !SceneLoader.names().Contains("ui_raid_bp_charge")));
			Assert.Equal(3, PlayerParam.instance().nowBP);
			Assert.Equal(items - 1, u.items[server.MasterData.kItemBPSmall]);
		}

		[Fact]
		public void RescueListHistoryAndRanking()
		{
			var h = toAppearList();
			var raid = guideRaid();
			Assert.True(shows(h, "ui_raid_appear_list/scrollView_/itemBase_(Clone)/bossName_: ドラゴン"));
			Assert.True(shows(h, "ui_raid_appear_list/scrollView_/itemBase_(Clone)/bossLevel_: " + raid.level));
			Assert.True(shows(h, "ui_raid_appear_list/scrollView_/itemBase_(Clone)/joinNum_: " + raid.attackCount));
			// History (of raids fought to the end: none yet) and the ranking, a fixed layout.
			Assert.True(GameRun.tap(h, "press onHistoryButtonPressed", "ui_raid_history_list"));
			Assert.True(GameRun.tap(h, "press onRankingButtonPressed", "ui_raid_ranking"));
			Assert.True(shows(h, "ui_raid_ranking/scrollView_/scrollItem1st_(Clone)/rank_/label_: 0"));
			// Back through the history, the rescue list still holds the raids; a row leads to the helpers.
			Assert.True(GameRun.tap(h, "press onBackButtonPressed", "ui_raid_history_list"));
			Assert.True(GameRun.tap(h, "press onAppearButtonPressed", "ui_raid_appear_list"));
			Assert.True(shows(h, "ui_raid_appear_list/scrollView_/itemBase_(Clone)/bossName_: ドラゴン"));
			Assert.True(GameRun.tap(h, "click ui_raid_appear_list/scrollView_/itemBase_(Clone)/button_", "ui_quest_friend"));
		}
	}
}
