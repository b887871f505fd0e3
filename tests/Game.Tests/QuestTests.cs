using System;
using System.Linq;
using game.common;
using game.data;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The quest map, a story quest's start and the battle it loads.
	public class QuestTests
	{
		private const string kPin = "ui_map_area/pinParent_/PinListMain/pinPrefab_(Clone)/map_point_on";

		// Repeats a tap until the scene opens (a button is dead while its scene comes in).
		private static void click(GameObject go)
		{
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		private static server.UserData user()
		{
			return GameRun.server.state.users.Values.Last();
		}

		// Map, pin, the quest list's row as show names it, helper, party pages: the start of a
		// chosen quest (quest 1 is the third row, quest 6 the first).
		private static host.Host toParty(int row)
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_map_area/areaNameParent_: 始まりの森")));
			// The boss map's [Story] button brings back the story world's map and its pins.
			game.scene.raid.RaidCheck.isRaidCheck = true;
			Assert.True(GameRun.tap(h, "press onRaidBossButtonPressed", "ui_raid_check"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_map_area/worldNameParent_: レイド")));
			Assert.True(GameRun.press(h, "onScenarioButtonPressed", () => !h.command("show").Contains("ui_map_area/worldNameParent_: レイド")));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_map_area/areaNameParent_: 始まりの森")));
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_quest_list"));
			Assert.True(GameRun.tap(h, "click ui_quest_list/scrollViewParent_/itemBase_(Clone)[" + row + "]/button_", "ui_quest_friend"));
			helper(h);
			return h;
		}

		// A quest list's row.
		private static void pick(host.Host h, int questId)
		{
			game.scene.quest.QuestListItem row = null;
			Assert.True(GameRun.until(() => (row = UnityEngine.Object.FindObjectsOfType<game.scene.quest.QuestListItem>().FirstOrDefault(i => i.id == questId)) != null));
			click(row.transform.FindChild("button_").gameObject);
			helper(h);
		}

		// A helper, the party pages (alike for every quest).
		private static void helper(host.Host h)
		{
			Assert.True(GameRun.reach("ui_quest_friend"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_") != null));
			h.command("click ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_");
			Assert.True(GameRun.reach("ui_quest_party"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_quest_party/partyNameParent_: パーティー No.1")));
		}

		// An area row of the event or side-story list.
		private static void area(int id)
		{
			game.scene.quest.EventListItem row = null;
			Assert.True(GameRun.until(() => (row = UnityEngine.Object.FindObjectsOfType<game.scene.quest.EventListItem>().FirstOrDefault(i => i.id == id)) != null));
			click(row.transform.FindChild("button_").gameObject);
		}

		[Fact]
		public void StoryQuestStartsFromTheMapAndLoadsItsBattle()
		{
			var h = toParty(3);
			Assert.Contains("ui_quest_party/useAPNumber_/label_: 1", h.command("show"));
			// Each page's total holds the helper's HP; the party's own page adds the party's.
			var totals = h.command("show").Split('\n').Where(l => l.Contains("/totalHp_/label_: ")).Select(l => int.Parse(l.Substring(l.LastIndexOf(' ') + 1))).ToArray();
			Assert.NotEmpty(totals);
			Assert.All(totals, total => Assert.True(total > 0));
			Assert.Contains(totals, total => total > PlayerParam.instance().getPartyHP(0));
			var ap = PlayerParam.instance().nowAP;

			h.command("press onStartButtonPressed");
			Assert.True(GameRun.until(() => user().activeQuest == 1 && PlayerParam.instance().nowAP == ap - 1));
			Assert.NotNull(ISingleton<QuestBattleCache>.instance().datas);
			// Quest 1 opens with its story; skipped, the battle loads the party and the helper.
			Assert.True(GameRun.tap(h, "press onSkipButtonPressed", "battle2main"));
			// The party's HP with the helper's.
			var hp = PlayerParam.instance().getPartyHP(0);
			var max = "";
			Assert.True(GameRun.until(() => (max = h.command("show").Split('\n').FirstOrDefault(l => l.Contains("battle2main/inspector_/playerHPMaxFont_: "))) != null));
			Assert.True(int.Parse(max.Substring(max.LastIndexOf(' ') + 1)) > hp, max);
			// Loaded, the first round begins.
			Assert.True(GameRun.until(() => h.command("show").Contains("battle2main/inspector_/roundText_: round1")));
		}

		// With no event open the map shows no banner, and its banner setup ends without a fault.
		[Fact]
		public void MapWithNoEventOpenShowsNoBanner()
		{
			var area = server.MasterData.eventQuestAreas[0];
			var end = area["enddate"];
			area["enddate"] = 0L;
			var log = new System.IO.StringWriter();
			var output = Console.Out;
			try {
				var h = GameRun.partyUser();
				Console.SetOut(log);
				Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
				Assert.True(GameRun.until(() => h.command("show").Contains("ui_map_area/areaNameParent_: 始まりの森")));
				GameRun.until(() => false, 2);
				Assert.DoesNotContain("bannerPrefab_(Clone)", h.command("show"));
			} finally {
				Console.SetOut(output);
				area["enddate"] = end;
			}
			Assert.DoesNotContain("Error:", log.ToString());
		}

		// A quest costing more than the most AP is greyed: its row takes no tap.
		[Fact]
		public void QuestOverMaxAPTakesNoTap()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_quest_list"));
			const string kRow = "ui_quest_list/scrollViewParent_/itemBase_(Clone)[1]/button_";
			Assert.True(GameRun.until(() => h.command("show").Contains(kRow + " [button off]")));
			Assert.Contains("does nothing", h.command("click " + kRow));
			Assert.False(GameRun.reach("ui_quest_friend", 3));
		}

		// The main menu's Event lists the open event with its end; its quest starts as a story quest does.
		[Fact]
		public void EventQuestStartsFromTheEventList()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.tap(h, "press onEventButtonPushed", "ui_event_list"));
			Assert.True(GameRun.until(() => h.command("show").Contains("/title_: イベント")));
			Assert.Contains("まで", h.command("show").Split('\n').First(l => l.Contains("/time_: ")));
			area(201);
			Assert.True(GameRun.reach("ui_event_quest_list"));
			pick(h, 2001);
			h.command("press onStartButtonPressed");
			Assert.True(GameRun.until(() => user().activeQuest == 2001));
		}

		// The map's side-story list, its quest, and the side story before the fight.
		[Fact]
		public void SideStoryQuestPlaysItsStoryFirst()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "press onSubScenarioButtonPressed", "ui_sub_scenario_list"));
			area(101);
			Assert.True(GameRun.reach("ui_sub_quest_list"));
			pick(h, 30101);
			h.command("press onStartButtonPressed");
			Assert.True(GameRun.until(() => user().activeQuest == 30101));
			Assert.True(GameRun.reach("adventure"));
		}
	}
}
