using System;
using System.IO;
using System.Linq;
using game.common;
using game.data;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The tutorial, the scenario player and its debug screen.
	public class TutorialTests
	{
		/// <summary>A new user at the name entry (title, terms, no party).</summary>
		static host.Host newUser()
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_nameentry", 60));
			return h;
		}

		/// <summary>A user with a party at ui_main, then at the scenario debug screen (Coach's debug button).</summary>
		static host.Host debugScreen()
		{
			var h = newUser();
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			bool done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(GameRun.until(() => done, 10));
			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			// A first start without resources asks for the download first; the hub is then started by name.
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("ui_main") || SceneLoader.names().Contains("dialog_one_button"), 60));
			if (!SceneLoader.names().Contains("ui_main")) {
				h.load("gameobject_loader");
			}
			Assert.True(GameRun.reach("ui_main", 60), h.command("scenes"));
			press(h, "onCoachPushed");
			Assert.True(GameRun.reach("ui_basha"));
			press(h, "onAdvDebugButtonPressed");
			Assert.True(GameRun.reach("adventureDebug"));
			return h;
		}

		static void press(host.Host h, string command)
		{
			Assert.True(GameRun.until(() => h.command("press " + command) == string.Empty, 10), command);
		}

		static server.UserData serverUser()
		{
			var unique = ISingleton<SaveData>.instance().fullUnique;
			return GameRun.server.state.users.Values.Single(u => u.fullUnique == unique);
		}

		static string show(host.Host h)
		{
			return h.command("show");
		}

		/// <summary>Taps the message box, a tap a second, until the text shows (or the time is up).</summary>
		static bool tapUntil(host.Host h, string text, double seconds = 15)
		{
			return GameRun.until(() => {
				if (show(h).Contains(text)) {
					return true;
				}
				h.command("press onMessageButtonPressed");
				GameRun.until(() => false, 1);
				return false;
			}, seconds);
		}

		/// <summary>Taps the message box, a tap a second, until the scene is loaded.</summary>
		static bool tapUntilScene(host.Host h, string scene, double seconds = 30)
		{
			return GameRun.until(() => {
				h.command("press onMessageButtonPressed");
				return GameRun.reach(scene, 1);
			}, seconds);
		}

		// The name is sent and saved, the prologue plays on taps and leads to the
		// tutorial battle with the guest party, played to its end and the scenario after it.
		[Fact]
		public void NameThenPrologueThenTutorialBattle()
		{
			var h = newUser();
			GameRun.until(() => h.command("type ui_tuto_nameentry/inputField_ Ali ce") == string.Empty, 10);
			Assert.Contains("ui_tuto_nameentry/inputField_ [input]: Alice", show(h));
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("ui_tuto_nameconfirm"));
			Assert.Contains("ui_tuto_nameconfirm/inputEnter_: Alice", show(h));
			// [No] goes back to the entry with the name kept.
			press(h, "onNOButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_tuto_nameconfirm")));
			Assert.True(GameRun.until(() => show(h).Contains("ui_tuto_nameentry/inputField_ [input]: Alice")));
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("ui_tuto_nameconfirm"));
			press(h, "onYESButtonPressed");
			Assert.True(GameRun.reach("adventure"));
			Assert.Equal("Alice", serverUser().name);
			Assert.Equal("Alice", ISingleton<SaveData>.instance().name);

			Assert.True(tapUntil(h, "（プロローグ 1）"));
			Assert.True(tapUntil(h, "（プロローグ 3）"));
			Assert.True(tapUntilScene(h, "battle2main"), h.command("scenes"));
			Assert.Empty(PlayerParam.instance().GetParties());

			// The battle as its guide says: a tap a line, the lit panels, the skill it names
			// (the third button); the pierce break attack breaks the boss's horn and angers it.
			var battle = game.scene.battle2.Battle.instance();
			Assert.True(BattleTests.fight(h, battle, () => {
				var state = BattleTests.stateOf(battle);
				if (state == "TutorialTalk") {
					h.command("touch 300 -300");
				} else if (state == "SlillSelect") {
					h.command("press onSkillUsePressed battle2main/inspector_/activeSkillBtns_/2");
				}
				GameRun.until(() => false, 0.2);
				return SceneLoader.names().Contains("adventure");
			}, 240), BattleTests.stateOf(battle) + " " + battle.tutorialState);
			Assert.True(battle.enemies[0].getParts()[0].breakMark);
			Assert.True(battle.enemies[0].isAnger);
		}

		// The name entry's mistake: an empty name is refused by the server and the error window leads back.
		[Fact]
		public void EmptyNameOpensTheNameError()
		{
			var h = newUser();
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("ui_tuto_nameconfirm"));
			press(h, "onYESButtonPressed");
			Assert.True(GameRun.reach("ui_tuto_nameerror", 10));
			Assert.False(SceneLoader.names().Contains("adventure"));
			Assert.Equal("名も無き冒険者", serverUser().name);
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.reach("ui_tuto_nameentry"));
		}

		// The twelve partners, the detail window, and choosing one initializes the user.
		[Fact]
		public void ChoosingAPartnerInitializesTheUser()
		{
			var h = newUser();
			// The tutorial battle's end brings the player here (Tutorial_02, then ui_tuto_miko_list).
			h.load("ui_tuto_miko_list");
			Assert.True(GameRun.reach("dialog_one_button"));
			GameRun.until(() => h.command("click dialog_one_button/okButton_") == string.Empty, 10);
			const string row = "ui_tuto_miko_list/scrollViewParent_/mikoWakuPrefab_(Clone)";
			Assert.True(GameRun.until(() => show(h).Contains(row + "[12]/leader_w [button]"), 20));
			Assert.Equal(12, serverUser().amity.Count);

			// The third partner, as show names her row.
			Assert.True(GameRun.tap(h, "click " + row + "[3]/leader_w", "ui_tuto_miko_detail_win"));
			Assert.Contains("ui_tuto_miko_detail_win/mikoNameParent_: ユズリハ", show(h));
			press(h, "onOkButtonPressed");

			// A first start has no resources yet: the download, then the main menu.
			Assert.True(GameRun.reach("dialog_one_button", 20));
			GameRun.until(() => h.command("click dialog_one_button/okButton_") == string.Empty, 10);
			Assert.True(GameRun.reach("ui_downloading", 20));
			var user = serverUser();
			Assert.True(user.initialized);
			Assert.Equal(3, user.partner);
			Assert.Equal(5, user.decks.Count);
			Assert.Equal(3, PlayerParam.instance().getPartnerMikoId());
			Assert.Equal(5, PlayerParam.instance().GetParties().Count);
		}

		// A scenario pack plays lines and names, characters, background, BGM and SE, balloon,
		// choice, screen effects and the back log, then returns to the scene it was given.
		[Fact]
		public void ScenarioPlaysToItsEndAndReturns()
		{
			var h = debugScreen();
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				press(h, "onGoScriptButtonPressed");
				Assert.True(GameRun.reach("adventure"));
				Assert.True(tapUntil(h, "（第1章 第1話 1）"));
				Assert.Contains("/name: アマネ", show(h));
				Assert.NotNull(GameObject.Find("アマネ"));
				Assert.True(tapUntil(h, "（第1章 第1話 2）"));
				h.command("press onMessageButtonPressed");
				Assert.True(GameRun.until(() => show(h).Contains("（選択肢 2）"), 10));
				GameObject.Find("adventure/leftTop_/selectButton/selectButtonPrefab_(Clone)/leader_w").SendMessage("OnClick");
				Assert.True(GameRun.until(() => show(h).Contains("（名も無き冒険者 第1章 第1話 3）"), 10));

				press(h, "onBackLogButtonPressed");
				Assert.Contains("backlog/ScrollView/logMessagePrefab_(Clone)[1]/txt: （第1章 第1話 1）", show(h));
				press(h, "onBackLogCloseButtonPressed");
				Assert.DoesNotContain("backlog", show(h));

				Assert.True(tapUntilScene(h, "adventureDebug"));
			} finally {
				Console.SetOut(old);
			}
			Assert.Contains("BGM name = coach", log.ToString());
			Assert.Contains("SE name = sse_0032", log.ToString());
			Assert.DoesNotContain("Error:", log.ToString().Replace("Error: Fail to load:", ""));
		}

		// The debug screen steps main/side, chapter, story and part (wrapping), plays the
		// chosen side story, which a skip ends at once, and comes back; the part Tuto1 plays the
		// prologue.
		[Fact]
		public void DebugPlayerStepsAndPlaysTheChosenScenario()
		{
			var h = debugScreen();
			Assert.Contains("adventureDebug/partLabelObj_: Aパート", show(h));
			press(h, "onChapterSubButtonPressed");
			Assert.Contains("adventureDebug/chapterLabelObj_: 第8章", show(h));
			press(h, "onChapterAddButtonPressed");
			press(h, "onPartSubButtonPressed");
			Assert.Contains("adventureDebug/partLabelObj_: Test2", show(h));
			press(h, "onPartAddButtonPressed");
			press(h, "onChangeMainSubButtonPressed");
			Assert.Contains("adventureDebug/mainsubLabelObj_: サブシナリオ", show(h));
			Assert.Contains("adventureDebug/chapterLabelObj_: 1番", show(h));
			Assert.Contains("adventureDebug/storyLabelObj_: 第1話", show(h));
			Assert.Contains("adventureDebug/partLabelObj_: Aパート", show(h));

			playThenSkip(h, "（外伝 1）");
			Assert.DoesNotContain("（外伝 2）", show(h));

			// Back on main part A: four back is Tuto1.
			for (int i = 0; i < 4; ++i) {
				press(h, "onPartSubButtonPressed");
			}
			Assert.Contains("adventureDebug/partLabelObj_: Tuto1", show(h));
			playThenSkip(h, "（プロローグ 1）");
		}

		// The chosen part plays from its first line; a skip ends it, back at the debug screen.
		static void playThenSkip(host.Host h, string first)
		{
			press(h, "onGoScriptButtonPressed");
			Assert.True(GameRun.reach("adventure"));
			Assert.True(tapUntil(h, first));
			press(h, "onSkipButtonPressed");
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("adventureDebug"), 10));
		}
	}
}
