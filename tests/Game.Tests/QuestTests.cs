using System;
using System.Linq;
using game.common;
using game.data;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J12 the quest map, J13 a story quest's start and the battle it loads (J17).
	public class QuestTests
	{
		private const string kPin = "ui_map_area/pinParent_/PinListMain/pinPrefab_(Clone)/map_point_on";

		// Repeats a tap until the scene opens (a button is dead while its scene comes in).
		private static bool tap(host.Host h, string command, string scene)
		{
			var next = DateTime.MinValue;
			return GameRun.until(() => {
				if (DateTime.UtcNow > next) {
					h.command(command);
					next = DateTime.UtcNow.AddSeconds(1);
				}
				return SceneLoader.names().Contains(scene);
			});
		}

		private static void click(GameObject go)
		{
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		private static server.UserData user()
		{
			return GameRun.server.state.users.Values.Last();
		}

		// Map, pin, quest list, helper, party pages: the start of a chosen quest.
		private static host.Host toParty(int questId)
		{
			var h = GameRun.partyUser();
			Assert.True(tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_map_area/areaNameParent_: 始まりの森")));
			Assert.True(tap(h, "click " + kPin, "ui_quest_list"));
			game.scene.quest.QuestListItem row = null;
			Assert.True(GameRun.until(() => (row = UnityEngine.Object.FindObjectsOfType<game.scene.quest.QuestListItem>().FirstOrDefault(i => i.id == questId)) != null));
			click(row.transform.FindChild("button_").gameObject);
			Assert.True(GameRun.reach("ui_quest_friend"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_") != null));
			h.command("click ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_");
			Assert.True(GameRun.reach("ui_quest_party"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_quest_party/partyNameParent_: パーティー No.1")));
			return h;
		}

		[Fact]
		public void StoryQuestStartsFromTheMapAndLoadsItsBattle()
		{
			var h = toParty(1);
			Assert.Contains("ui_quest_party/useAPNumber_/label_: 1", h.command("show"));
			var ap = PlayerParam.instance().nowAP;

			h.command("press onStartButtonPressed");
			Assert.True(GameRun.until(() => user().activeQuest == 1 && PlayerParam.instance().nowAP == ap - 1));
			Assert.NotNull(ISingleton<QuestBattleCache>.instance().datas);
			// Quest 1 opens with its story; skipped, the battle loads the party and the helper.
			Assert.True(tap(h, "press onSkipButtonPressed", "battle2main"));
			// The party's HP with the helper's.
			var hp = PlayerParam.instance().getPartyHP(0);
			var max = "";
			Assert.True(GameRun.until(() => (max = h.command("show").Split('\n').FirstOrDefault(l => l.StartsWith("battle2main/inspector_/playerHPMaxFont_: "))) != null));
			Assert.True(int.Parse(max.Substring(max.LastIndexOf(' ') + 1)) > hp, max);
			// Loaded, the first round begins.
			Assert.True(GameRun.until(() => h.command("show").Contains("battle2main/inspector_/roundText_: round1")));
		}

		[Fact]
		public void QuestOverMaxAPOpensTheAPDialog()
		{
			var h = toParty(6);
			h.command("press onStartButtonPressed");
			Assert.True(GameRun.reach("dialog_one_button"));
			Assert.True(GameRun.until(() => h.command("show").Contains("dialog_one_button/textArea_: " + game.common.language.Language.text(10))));
			Assert.Equal(0, user().activeQuest);
		}
	}
}
