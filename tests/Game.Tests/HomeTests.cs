using System;
using System.IO;
using System.Linq;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J10 login bonus, J47 mail and presents, J52 profile and items, J56 info pages. A user gets
	// its party from User.initializeUser, the call that ends the tutorial; the next start
	// downloads the resources (J04) and reaches ui_main.
	public class HomeTests
	{
		private static bool shows(host.Host h, string line)
		{
			return h.command("show").Split('\n').Contains(line);
		}

		private static int count(host.Host h, string start)
		{
			return h.command("show").Split('\n').Count(o => o.StartsWith(start));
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

		// J10: the first login of a day opens the bonus over ui_main; the pick is shown and the
		// bonus is in the mailbox. A second login the same day shows no bonus.
		[Fact]
		public void FirstLoginOfTheDayShowsTheBonusOnce()
		{
			newUser(true);
			var h = start(true);
			Assert.True(GameRun.reach("ui_loginbonus"));
			Assert.True(GameRun.until(() => shows(h, "ui_loginbonus/loginDays_: " + user().loginDays)));
			Assert.True(shows(h, "ui_loginbonus/loginText_: 30日連続ログインで神晶石を50個ゲット！"));
			Assert.True(shows(h, "ui_loginbonus/loginItemWaku_[1]/itemNum_: x2"));
			Assert.True(GameRun.until(() => h.command("click ui_loginbonus/loginItemDaily_[2]/button_") == string.Empty
				&& GameObject.Find("ui_loginbonus/loginItemDaily_[2]/select_") != null, 10));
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

		// J47: the mailbox lists the server's presents; receiving one adds it to the player and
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
			Assert.True(GameRun.until(() => count(h, "ui_message/scrollViewParent_/messageItemPrefab_(Clone)/titleParent_: ") == presents));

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

		// J47's mistake: an empty mailbox lists nothing and counts 0 of 0.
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

		// J52 and J56: the menu's profile, items and info pages.
		[Fact]
		public void MenuShowsProfileItemsAndInfoPages()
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
			Assert.Equal(3, Enumerable.Range(0, 5).Count(i => GameObject.Find("ui_menu_player_profile/dollIconParentList_[" + i + "]") != null));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_menu_player_profile")));

			go(h, "onItemButtonPressed", "ui_item_a");
			// A row for each owned item, with its count.
			var row = "ui_item_a/scrollView_/scrollItem_(Clone)/";
			Assert.True(GameRun.until(() => count(h, row + "itemName_: ") == u.items.Count(o => o.Value > 0)));
			Assert.True(shows(h, row + "itemName_: BP回復薬(大)"));
			Assert.True(shows(h, row + "itemNum_/label_: " + u.items[server.MasterData.kItemAP]));
			go(h, "onBackButtonPressed", "ui_menu_top");

			go(h, "onNoticeButtonPressed", "dialog_one_button_webview");
			Assert.True(GameRun.until(() => h.command("show").Contains(game.Constant.Net.kInformationURL)));
			Assert.True(GameRun.until(() => h.command("click dialog_one_button_webview/okButton_") == string.Empty
				&& GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button_webview"), 0.5)));

			// Support opens outside the game, with the device id in its address.
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				press(h, "onInquiryButtonPressed");
			} finally {
				Console.SetOut(old);
			}
			Assert.Contains("Application.OpenURL: " + game.Constant.Net.getSupportURL(SaveData.instance().fullUnique), log.ToString());
		}
	}
}
