using System;
using System.Globalization;
using System.Linq;
using game.common;
using game.data;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A battle and its win, the pause menu's retire, the resume of a battle cut off.
	public class BattleTests
	{
		private const string kPin = "ui_map_area/pinParent_/PinListMain/pinPrefab_(Clone)/map_point_on";

		// The quest's start as a user goes (map, pin, the list's row, helper, party, start), up to its
		// battle: quest 1 is the third row, quest 5 the second. With a helper row, the other players
		// count as just used (QuestUserCache), so the list holds the game's own helpers: doll 181 + row - 1.
		private static host.Host toBattle(int row, int helper = 0)
		{
			var h = GameRun.partyUser();
			foreach (var o in helper == 0 ? new string[0] : GameRun.server.state.users.Keys.ToArray()) {
				ISingleton<QuestUserCache>.instance().addUser(o, game.net.ServerTime.current + 3600000L);
			}
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_quest_list"));
			Assert.True(GameRun.tap(h, "click ui_quest_list/scrollViewParent_/itemBase_(Clone)[" + row + "]/button_", "ui_quest_friend"));
			Assert.True(GameRun.tap(h, "click ui_quest_friend/scrollViewParent_/itemBase_(Clone)" + (helper == 0 ? "" : "[" + helper + "]") + "/button_", "ui_quest_party"));
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_quest_party/partyNameParent_: パーティー No.1")));
			h.command("press onStartButtonPressed");
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("adventure") || SceneLoader.names().Contains("battle2main")));
			if (!SceneLoader.names().Contains("battle2main")) {
				Assert.True(GameRun.tap(h, "press onSkipButtonPressed", "battle2main"));
			}
			return h;
		}

		internal static string stateOf(game.scene.battle2.Battle battle)
		{
			var st = typeof(game.scene.battle2.Battle).GetField("status_", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(battle);
			return st == null ? "" : st.GetType().Name;
		}

		// The longest run of linked panels of one kind on the board (a finger's path through them).
		internal static System.Collections.Generic.List<game.scene.battle2.Panel> chain(game.scene.battle2.Battle battle)
		{
			var panels = battle.panels;
			var best = new System.Collections.Generic.List<game.scene.battle2.Panel>();
			var path = new System.Collections.Generic.List<game.scene.battle2.Panel>();
			Action<game.scene.battle2.Panel> walk = null;
			walk = p => {
				path.Add(p);
				if (path.Count > best.Count) {
					best = path.ToList();
				}
				for (int dx = -1; dx <= 1 && best.Count < 12; ++dx) {
					for (int dy = -1; dy <= 1; ++dy) {
						int x = p.x + dx, y = p.y + dy;
						if (x < 0 || y < 0 || x >= panels.GetLength(0) || y >= panels.GetLength(1)) {
							continue;
						}
						var n = panels[x, y];
						if (n != null && !n.isNext() && !path.Contains(n) && n.weaponCategory == path[0].weaponCategory && (!battle.isTutorialQuest || n.tutorialActive)) {
							walk(n);
						}
					}
				}
				path.RemoveAt(path.Count - 1);
			};
			foreach (var p in panels) {
				if (p != null && !p.isNext() && (!battle.isTutorialQuest || p.tutorialActive)) {
					walk(p);
				}
			}
			return best;
		}

		// A finger through the panels at the points show gives them, the board placed as the scene
		// file has it (README: 249 right, 359 down).
		internal static string touch(host.Host h, System.Collections.Generic.IEnumerable<game.scene.battle2.Panel> panels)
		{
			var at = System.Text.RegularExpressions.Regex.Matches(h.command("show"), @"(?m)/(icon\d+) \[sprite .* at (\S+) (\S+)\]$")
				.ToDictionary(m => m.Groups[1].Value, m => (float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) + 249f).ToString(CultureInfo.InvariantCulture) + " "
					+ (float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) - 359f).ToString(CultureInfo.InvariantCulture));
			return h.command("touch " + string.Join(" ", panels.Select(p => p.parameter.obj.name).Where(at.ContainsKey).Select(n => at[n])));
		}

		private static server.UserData user()
		{
			return GameRun.server.state.users.Values.Last();
		}

		// Plays the battle as a user does (the longest chain on the board each turn) until done.
		internal static bool fight(host.Host h, game.scene.battle2.Battle battle, Func<bool> done, double seconds = 90)
		{
			return GameRun.until(() => {
				if (SceneLoader.names().Contains("battle2main") && stateOf(battle) == "BattleMain") {
					touch(h, chain(battle));
					GameRun.until(() => stateOf(battle) != "BattleMain", 3);
				}
				return done();
			}, seconds);
		}

		// The game's own helper with the hit doll 187.
		[Fact]
		public void WonBattleClearsTheQuestAndTheDollsKeepTheirExperience()
		{
			var h = toBattle(3, 7);
			var battle = game.scene.battle2.Battle.instance();
			var u = user();
			var deck = u.decks[u.selectedDeck].Where(id => id != 0).ToArray();
			var exp = deck.Select(id => u.unit(id).exp).ToArray();
			var money = u.money;
			// The game's own speed button; the skill of the doll in front, and the battle goes on.
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			h.command("press isSpeedupPressed");
			h.command("press onNoticeIconPressed");
			Assert.True(GameRun.until(() => stateOf(battle) == "SlillSelect"));
			h.command("press onSkillUsePressed battle2main/inspector_/activeSkillBtns_/0");
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"), stateOf(battle));
			// Wave 1, then the boss, down by the panels; Quest.clear on the result.
			Assert.True(fight(h, battle, () => u.clearedNonce != null, 150), stateOf(battle) + " " + h.command("show").Split((char)10).FirstOrDefault(l => l.Contains("roundText_")));
			Assert.True(u.money > money);
			Assert.True(deck.Select(id => u.unit(id).exp).Zip(exp, (a, b) => a > b).All(x => x));
			// The result: a tap skips its counting, OK (and the rank-up's OK) leads on to the map.
			Assert.True(GameRun.until(() => {
				if (SceneLoader.names().Contains("dialog_rank_up")) {
					h.command("press onOKPressed");
				} else if (SceneLoader.names().Contains("battle2main") && stateOf(battle) == "FriendRequest") {
					h.command("press onFriendRequestNo");
				} else if (SceneLoader.names().Contains("battle2main") && stateOf(battle) == "ClearResult") {
					var ok = GameObject.Find("battle2main/inspector_/battleResultWindow_/LeftTop/btn_back");
					if (ok != null && ok.GetComponent<BoxCollider>().enabled) {
						h.command("press onResultOkPressed");
					} else {
						h.command("touch 300 -300");
					}
				}
				GameRun.until(() => false, 0.3);
				return SceneLoader.names().Contains("ui_map_area");
			}, 40));
			Assert.Null(ISingleton<QuestBattleCache>.instance().datas);
		}

		// The pause menu's retire ends the quest and leads to the main menu, its cache gone.
		[Fact]
		public void PauseRetireLeavesTheQuestForTheMainMenu()
		{
			var h = toBattle(3);
			var battle = game.scene.battle2.Battle.instance();
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			Assert.NotNull(ISingleton<QuestBattleCache>.instance().datas);
			h.command("press pressedPauseMain");
			Assert.True(GameRun.until(() => stateOf(battle) == "PauseMain"));
			// The volume arrows (steps 0..5) set the saved volumes as the menu closes.
			var bars = UnityEngine.Object.FindObjectOfType<game.scene.battle2.PauseMenuParameters>();
			int bgm = (ISingleton<SaveData>.instance().bgm + 1) % 6, se = (ISingleton<SaveData>.instance().se + 2) % 6;
			bars.bgmBarArrow_[bgm].SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			bars.seBarArrow_[se].SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			h.command("press pauseMainRetire");
			Assert.True(GameRun.until(() => stateOf(battle) == "PauseRetire"));
			Assert.Equal(bgm, ISingleton<SaveData>.instance().bgm);
			Assert.Equal(se, ISingleton<SaveData>.instance().se);
			h.command("press pressedRetireOk");
			Assert.True(GameRun.reach("ui_main"));
			Assert.Null(ISingleton<QuestBattleCache>.instance().datas);
		}

		// Quest 5's boss beats the party; a continue with too few crystals offers the shop,
		// with ten it takes the ten the window shows and the battle goes on; retire sends
		// Quest.retire and ends on the map.
		[Fact]
		public void LostBattleOffersTheShopThenRetires()
		{
			var h = toBattle(2);
			var battle = game.scene.battle2.Battle.instance();
			var u = user();
			Assert.True(u.crystal + u.freeCrystal < 10);
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			h.command("press isSpeedupPressed");
			Assert.True(fight(h, battle, () => stateOf(battle) == "PlayerDie", 60));
			Assert.NotNull(u.questNonce);
			h.command("press onContinueOkPressed");
			Assert.True(GameRun.reach("dialog_two_button"));
			h.command("press onNGPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_two_button")));
			u.crystal = ISingleton<SaveData>.instance().crystal = 10 - u.freeCrystal;
			h.command("press onContinueOkPressed");
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			Assert.Equal(0, u.crystal + u.freeCrystal);
			Assert.True(fight(h, battle, () => stateOf(battle) == "PlayerDie", 60));
			h.command("press onContinueCancelPressed");
			Assert.True(GameRun.until(() => stateOf(battle) == "QuestLoseEnd"));
			Assert.True(GameRun.until(() => u.questNonce == null));
			Assert.True(GameRun.reach("ui_map_area"));
			Assert.Null(ISingleton<QuestBattleCache>.instance().datas);
		}

		// A battle cut off, and the game started again: the resume offer.
		private static host.Host cutOff()
		{
			var h = toBattle(3);
			var battle = game.scene.battle2.Battle.instance();
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_two_button", 60));
			return h;
		}

		// Yes returns to the battle (the offer comes once: the cache is spent).
		[Fact]
		public void CutOffBattleResumes()
		{
			var h = cutOff();
			h.command("press onOKPressed");
			// Quest 1 opens with its story again; skipped, the battle.
			Assert.True(GameRun.tap(h, "press onSkipButtonPressed", "battle2main"));
			var battle = game.scene.battle2.Battle.instance();
			Assert.True(GameRun.until(() => stateOf(battle) == "BattleMain"));
			Assert.Null(ISingleton<QuestBattleCache>.instance().datas);
		}

		// No drops the cache and goes to the main menu.
		[Fact]
		public void CutOffBattleDropped()
		{
			var h = cutOff();
			h.command("press onNGPressed");
			Assert.True(GameRun.reach("ui_main", 60));
			Assert.Null(ISingleton<QuestBattleCache>.instance().datas);
		}
	}
}
