using System;
using System.IO;
using System.Linq;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The login bonus, panel missions, mail and presents, profile and items, info pages. A user gets
	// its party from User.initializeUser, the call that ends the tutorial; the next start
	// downloads the resources and reaches ui_main.
	public class HomeTests
	{
		private static bool shows(host.Host h, string line)
		{
			return h.command("show").Split('\n').Contains(line);
		}

		// The lines of a list's rows (each row with its place, show's path) that show that field.
		private static int count(host.Host h, string row, string field = "")
		{
			return h.command("show").Split('\n').Count(o => o.StartsWith(row) && o.Contains(field));
		}

		// A press once the scene takes it (not while it fades in or a dialog covers it).
		private static void press(host.Host h, string handler)
		{
			Assert.True(GameRun.until(() => h.command("press " + handler) == string.Empty, 10));
		}

		private static void go(host.Host h, string handler, string scene)
		{
			press(h, handler);
			Assert.True(GameRun.reach(scene));
		}

		private static server.UserData user()
		{
			return GameRun.server.state.find(SaveData.instance().unique);
		}

		// A new user with a party; nextDay makes the next start the first login of a new day.
		private static void newUser(bool nextDay)
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_name", 60));
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			var done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(GameRun.until(() => done, 10));
			if (nextDay) {
				user().lastLoginDay -= 1;
			}
		}

		// The saved user's start, through the resource download of its first start, to ui_main.
		private static host.Host start(bool download)
		{
			var h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			if (download) {
				Assert.True(GameRun.reach("dialog_one_button"));
				Assert.True(GameRun.until(() => shows(h, "dialog_one_button/titleArea_: 更新データがあります。")));
				h.command("click dialog_one_button/okButton_");
				Assert.True(GameRun.reach("dialog_one_button_s", 30));
				Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: ダウンロードが完了しました。")));
				h.command("click dialog_one_button_s/okButton_");
			}
			Assert.True(GameRun.reach("ui_main", 30));
			return h;
		}

		// The main menu is ready once its mail badge is set (after the login bonus and the checks).
		private static bool ready(host.Host h)
		{
			return h.command("show").Contains("ui_main/leaderName_: ");
		}

		// The first login of a day opens the bonus over ui_main; the pick is shown and the
		// bonus is in the mailbox. A second login the same day shows no bonus.
		[Fact]
		public void FirstLoginOfTheDayShowsTheBonusOnce()
		{
			newUser(true);
			var h = start(true);
			Assert.True(GameRun.reach("ui_loginbonus"));
			Assert.True(GameRun.until(() => shows(h, "ui_loginbonus/loginDays_: " + user().loginDays)));
			Assert.True(shows(h, "ui_loginbonus/loginText_: 30日連続ログインで神晶石を50個ゲット！"));
			Assert.True(shows(h, "ui_loginbonus/loginItemWaku_/1/itemNum_: x2"));
			Assert.True(GameRun.until(() => h.command("click ui_loginbonus/loginItemDaily_/2/button_") == string.Empty
				&& GameObject.Find("ui_loginbonus/loginItemDaily_/2/select_") != null, 10));
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("ui_miko_getitem_win"));
			var bonus = user().presents.Last(o => o.title == "ログインボーナス");
			Assert.True(GameRun.until(() => h.command("show").Contains("を獲得しました！\\nメッセージから受け取ってください")));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => game.common.SceneBase<game.scene.login.UiLoginBonus>.instance() == null && ready(h)));
			Assert.Equal(bonus.sent, user().presents.Last(o => o.title == "ログインボーナス").sent);

			// The same day again: ui_main without the bonus, and no new present.
			var presents = user().presents.Count;
			h = start(false);
			Assert.True(GameRun.until(() => ready(h)));
			Assert.False(SceneLoader.names().Contains("ui_loginbonus"));
			Assert.Equal(presents, user().presents.Count);
		}

		// The mailbox lists the server's presents; receiving one adds it to the player and
		// takes it off the server; the read state survives a restart.
		[Fact]
		public void ReceivedPresentsReachThePlayerAndStayRead()
		{
			newUser(false);
			var h = start(true);
			Assert.True(GameRun.until(() => ready(h)));
			var presents = user().presents.Count;
			go(h, "onMessageButtonPushed", "ui_message");
			Assert.True(GameRun.until(() => shows(h, "ui_message/messageNumParent_: " + presents)));
			Assert.True(GameRun.until(() => count(h, "ui_message/scrollViewParent_/messageItemPrefab_(Clone)", "/titleParent_: ") == presents));

			// The first row: the welcome crystals.
			Assert.Equal(8, user().presents[0].type);
			h.command("click ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_");
			Assert.True(GameRun.reach("ui_message_win"));
			Assert.True(shows(h, "ui_message_win/textParent_: 冒険のはじまりに神晶石を贈ります。"));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "ui_miko_getitem_win/messageParent_: 神晶石x50を受け取りました")));
			Assert.True(shows(h, "ui_resident/itemNumber_/label_: 50"));
			Assert.Equal(presents - 1, user().presents.Count);
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_miko_getitem_win")));

			// The next unread row: the welcome money.
			h.command("click ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_");
			Assert.True(GameRun.reach("ui_message_win"));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "ui_miko_getitem_win/messageParent_: コインx5000を受け取りました")));
			Assert.True(shows(h, "ui_resident/moneyNumber_/label_: 8000"));
			Assert.Equal(8000, user().money);
			Assert.True(shows(h, "ui_message/messageNumParent_: " + (presents - 2)));

			// After a restart the two read rows are still there, read, beside the server's.
			h = start(false);
			Assert.True(GameRun.until(() => ready(h)));
			go(h, "onMessageButtonPushed", "ui_message");
			Assert.True(GameRun.until(() => shows(h, "ui_message/messageNumParent_: " + (presents - 2))));
			Assert.True(shows(h, "ui_message/messageMaxParent_: " + presents));
			Assert.Equal(2, MessageSaveData.instance().getAlreadyReadMessage().Length);
		}

		// A doll present claimed with the doll box full is refused; the row stays unread, with its
		// claim button and the unread count.
		[Fact]
		public void RefusedPresentStaysUnread()
		{
			newUser(false);
			var u = user();
			while (u.units.Count < server.MasterData.kDollBox) {
				u.units.Add(new server.UnitData { id = GameRun.server.state.newId(), sid = 1 });
			}
			u.presents.Clear();
			u.presents.Add(new server.PresentData { id = GameRun.server.state.newId(), type = server.Handlers.kUnit, itemId = 1, amount = 1,
				title = "ドール", message = "ドールを贈ります。", limit = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds() });
			var h = start(true);
			Assert.True(GameRun.until(() => ready(h)));
			go(h, "onMessageButtonPushed", "ui_message");
			var row = "ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_";
			Assert.True(GameRun.until(() => shows(h, "ui_message/messageNumParent_: 1") && shows(h, row + " [button]")));
			h.command("click " + row);
			Assert.True(GameRun.reach("ui_message_win"));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 所持数が上限に達しているため\\n受け取ることができませんでした。")));
			Assert.True(shows(h, "ui_message/messageNumParent_: 1"));
			Assert.True(shows(h, row + " [button]"));
		}

		// Claim all: each coin present's popup tells its own coins, and the money holds them all.
		[Fact]
		public void ClaimAllShowsEachPresentsOwnAmount()
		{
			newUser(false);
			var u = user();
			// The welcome coins (the login bonus may be coins too, of another amount).
			u.presents.RemoveAll(o => o.type != server.Handlers.kMoney || o.title != "ようこそ");
			u.presents.Add(new server.PresentData { id = GameRun.server.state.newId(), type = server.Handlers.kMoney, amount = 1000,
				title = "コイン", message = "コインを贈ります。", limit = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds() });
			var h = start(true);
			Assert.True(GameRun.until(() => ready(h)));
			go(h, "onMessageButtonPushed", "ui_message");
			Assert.True(GameRun.until(() => shows(h, "ui_message/messageNumParent_: 2")));
			press(h, "onAllKaifengButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "ui_miko_getitem_win/messageParent_: コインx5000を受け取りました")));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "ui_miko_getitem_win/messageParent_: コインx1000を受け取りました")));
			Assert.True(shows(h, "ui_resident/moneyNumber_/label_: 9000"));
		}

		// The mailbox's mistake: an empty mailbox lists nothing and counts 0 of 0.
		[Fact]
		public void EmptyMailboxListsNothing()
		{
			newUser(false);
			user().presents.Clear();
			var h = start(true);
			Assert.True(GameRun.until(() => ready(h)));
			go(h, "onMessageButtonPushed", "ui_message");
			Assert.True(GameRun.until(() => shows(h, "ui_message/messageNumParent_: 0")));
			Assert.True(shows(h, "ui_message/messageMaxParent_: 0"));
			Assert.Equal(0, count(h, "ui_message/scrollViewParent_/messageItemPrefab_(Clone)"));
			// Claim all sends nothing.
			var scenes = SceneLoader.names().Count();
			press(h, "onAllKaifengButtonPressed");
			Assert.False(GameRun.until(() => SceneLoader.names().Count() != scenes, 0.5));
		}

		// The menu's profile and items.
		[Fact]
		public void MenuShowsProfileAndItems()
		{
			newUser(false);
			var h = start(true);
			Assert.True(GameRun.until(() => ready(h)));
			var u = user();
			go(h, "onMenuPushed", "ui_menu_top");

			go(h, "onProfileButtonPressed", "ui_menu_player_profile");
			Assert.True(GameRun.until(() => shows(h, "ui_menu_player_profile/nameParent_: " + u.name)));
			Assert.True(shows(h, "ui_menu_player_profile/rankParent_: 1"));
			var player = game.data.PlayerParam.instance();
			Assert.True(player.getPartyHP() > 0);
			Assert.True(shows(h, "ui_menu_player_profile/hpParent_: " + player.getPartyHP()));
			Assert.True(shows(h, "ui_menu_player_profile/attackParent_: " + player.getPartyAttack()));
			Assert.True(shows(h, "ui_menu_player_profile/userIDParent_: " + u.id));
			Assert.Equal(3, Enumerable.Range(0, 5).Count(i => GameObject.Find("ui_menu_player_profile/dollIconParentList_/" + i) != null));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_menu_player_profile")));

			go(h, "onItemButtonPressed", "ui_item_a");
			// A row for each owned item, with its count.
			var row = "ui_item_a/scrollView_/scrollItem_(Clone)";
			Assert.True(GameRun.until(() => count(h, row, "/itemName_: ") == u.items.Count(o => o.Value > 0)));
			Assert.True(shows(h, row + "[2]/itemName_: BP回復薬(大)"));
			Assert.True(shows(h, row + "[2]/itemNum_/label_: " + u.items[server.MasterData.kItemBPLarge]));
			go(h, "onBackButtonPressed", "ui_menu_top");
		}

		// Each info entry of the menu opens its page in the web-view dialog, or outside the
		// game (Application.OpenURL, logged by the device stand-in).
		[Fact]
		public void MenuEntriesOpenTheirPages()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.until(() => ready(h)));
			go(h, "onMenuPushed", "ui_menu_top");
			var unique = SaveData.instance().fullUnique;
			var pages = new[] {
				new[] { "onNoticeButtonPressed", "お知らせ", game.Constant.Net.kInformationURL },
				new[] { "onHelpButtonPressed", "ヘルプ", "http://app.example/ingame/help.html" },
				new[] { "onContractButtonPressed", "利用規約", "http://app.example/ingame/kiyaku.html" },
				new[] { "onCreditButtonPressed", "クレジット", "http://app.example/ingame/credit.html" },
				new[] { "onInquiryButtonPressed", null, game.Constant.Net.getSupportURL(unique) },
				new[] { "onTakeOverButtonPressed", null, game.Constant.Net.getRegisterBridgeUrl(unique) },
			};
			var old = Console.Out;
			foreach (var page in pages) {
				var log = new StringWriter();
				Console.SetOut(log);
				try {
					press(h, page[0]);
					if (page[1] != null) {
						Assert.True(GameRun.reach("dialog_one_button_webview"));
						Assert.True(GameRun.until(() => shows(h, "dialog_one_button_webview/titleArea_: " + page[1])));
						Assert.True(shows(h, "dialog_one_button_webview/textArea_: " + page[2]));
						Assert.True(GameRun.until(() => h.command("click dialog_one_button_webview/okButton_") == string.Empty
							&& GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button_webview"), 0.5)));
					}
				} finally {
					Console.SetOut(old);
				}
				Assert.Contains((page[1] != null ? "webview: " : "Application.OpenURL: ") + page[2], log.ToString());
			}
		}

		// The mission banner of ui_main, the first after the two copies that take no tap, tapped
		// while it is the centred one (the banners turn).
		private static void openMissions(host.Host h)
		{
			Assert.True(GameRun.until(() => h.command("click ui_main/bannerParent_/bannerPrefab_(Clone)[3]") == string.Empty
				&& GameRun.until(() => SceneLoader.names().Contains("ui_mission"), 0.2)));
		}

		// ui_mission shows the first set's nine panels from the mission master data; the
		// invite code panel leads to the code input, and the code entered there clears that
		// mission at the next home visit: the game's dialog, then the stamp on the panel.
		[Fact]
		public void PanelMissionMetIsAnnouncedAndStamped()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.until(() => ready(h)));
			openMissions(h);
			var missions = ((System.Collections.Generic.Dictionary<string, object>[])server.MasterData.missions["define_mission"])
				.Where(o => (int)o["missionsetid"] == 1).ToArray();
			Assert.True(GameRun.until(() => shows(h, "ui_mission/panelTextParentList_/8: " + missions[8]["text"])));
			for (var i = 0; i < 9; ++i) {
				Assert.True(shows(h, "ui_mission/panelTextParentList_/" + i + ": " + missions[i]["text"]));
				Assert.True(shows(h, "ui_mission/panelJewelNumParentList_/" + i + ":  x" + missions[i]["amount"]));
				Assert.Null(GameObject.Find("ui_mission/panelStampParentList_/" + i));
			}
			Assert.Equal("招待コードを入力する", missions[2]["text"]);
			h.command("click ui_mission/panelButtonParentList_/2");
			Assert.True(GameRun.reach("ui_shotaicode_input"));
			var code = GameRun.server.state.users.Values.First(o => o.isNpc).id;
			Assert.Equal(string.Empty, h.command("type ui_shotaicode_input/inputField_ " + code));
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button")));
			go(h, "onBackButtonPressed", "ui_menu_top");
			go(h, "onMyPagePushed", "ui_main");

			Assert.True(GameRun.reach("dialog_one_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button/textArea_: パネルミッション\\n『招待コードを入力する』達成！\\n\\n神晶石を2個\\n獲得しました。")));
			Assert.Contains(user().presents, o => o.title == "ミッション達成" && o.message == "招待コードを入力する");
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => ready(h) && !SceneLoader.names().Contains("dialog_one_button")));
			openMissions(h);
			Assert.True(GameRun.until(() => GameObject.Find("ui_mission/panelStampParentList_/2") != null));
			Assert.Null(GameObject.Find("ui_mission/panelStampParentList_/0"));
			Assert.False(GameObject.Find("ui_mission/panelButtonParentList_/2").GetComponent<UIButton>().enabled);
		}

		// The mission sets: the whole first set met at once is one dialog for the nine panels, then the
		// set's own; the next home visit moves the board on to the second set.
		[Fact]
		public void CompletedMissionSetGivesWayToTheNext()
		{
			var h = GameRun.partyUser();
			Assert.True(GameRun.until(() => ready(h)));
			var u = user();
			u.questClears = 10;
			u.reinforces = 10;
			u.invitedBy = GameRun.server.state.users.Values.First(o => o.isNpc).id;
			go(h, "onMenuPushed", "ui_menu_top");
			go(h, "onMyPagePushed", "ui_main");
			Assert.True(GameRun.reach("dialog_one_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button/textArea_: パネルミッションを\\n9つ達成！\\n\\n神晶石を24個\\n獲得しました。")));
			h.command("click dialog_one_button/okButton_");
			// The set's dialog, once the first one has gone.
			Assert.True(GameRun.until(() => SceneLoader.names().Count(o => o == "dialog_one_button") == 1
				&& shows(h, "dialog_one_button/textArea_: 初級パネルミッションコンプリート！\\n\\n神晶石x5を獲得しました！\\nメッセージから受け取ってください")));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => ready(h) && !SceneLoader.names().Contains("dialog_one_button")));

			// The footer takes taps once ui_main's requests after the dialogs are done.
			Assert.True(GameRun.press(h, "onMenuPushed", () => SceneLoader.names().Contains("ui_menu_top")));
			go(h, "onMyPagePushed", "ui_main");
			Assert.True(GameRun.until(() => ready(h)));
			openMissions(h);
			Assert.True(GameRun.until(() => shows(h, "ui_mission/panelTextParentList_/0: クエストを20回クリアする")));
			// A banner for each set reached.
			Assert.True(GameRun.until(() => GameObject.Find("ui_mission/bannerParent_").transform.childCount == 2));
		}
	}
}