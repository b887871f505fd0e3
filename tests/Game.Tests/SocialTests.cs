using System.IO;
using System.Linq;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J48-J50, J53, J54: friends, options and gift codes. A user gets its party from
	// User.initializeUser, the call that ends the tutorial; the next start downloads the
	// resources (J04) and reaches ui_main. A second device is a second save folder.
	public class SocialTests
	{
		// The save folder kept aside as a device of that name, or put back.
		private static void keep(string device)
		{
			var dir = Application.persistentDataPath;
			var to = dir.TrimEnd('/') + "-" + device;
			if (Directory.Exists(to)) {
				Directory.Delete(to, true);
			}
			Directory.CreateDirectory(to);
			foreach (var f in Directory.GetFiles(dir)) {
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			}
		}

		private static void restore(string device)
		{
			var dir = Application.persistentDataPath;
			foreach (var f in Directory.GetFiles(dir)) {
				File.Delete(f);
			}
			foreach (var f in Directory.GetFiles(dir.TrimEnd('/') + "-" + device)) {
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			}
		}

		private static host.Host newUser()
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_name", 60));
			return h;
		}

		// The user of the save folder (a new one unless isNew is false) with a party, at ui_main.
		private static host.Host main(bool isNew = true)
		{
			host.Host h;
			if (isNew) {
				newUser();
			} else {
				h = GameRun.boot(true);
				Assert.True(GameRun.reach("title"));
				press(h, "onBeginButtonPressed");
				Assert.True(GameRun.reach("ui_tuto_name", 60));
			}
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			var done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(GameRun.until(() => done, 10));

			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			// A new resource version is downloaded first (J04); the in-process engine keeps the
			// define cache of the last device, so a second device may find it current.
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("dialog_one_button") || SceneLoader.names().Contains("ui_main"), 30));
			if (!SceneLoader.names().Contains("ui_main")) {
				Assert.True(GameRun.until(() => shows(h, "dialog_one_button/titleArea_: 更新データがあります。")));
				h.command("click dialog_one_button/okButton_");
				Assert.True(GameRun.reach("dialog_one_button_s", 30));
				Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: ダウンロードが完了しました。")));
				h.command("click dialog_one_button_s/okButton_");
			}
			Assert.True(GameRun.reach("ui_main", 30));
			Assert.True(GameRun.reach("ui_resident"));
			return h;
		}

		private static server.UserData user(string id)
		{
			return GameRun.server.state.find(id);
		}

		private static bool shows(host.Host h, string line)
		{
			return h.command("show").Split('\n').Contains(line);
		}

		// A press once the scene takes it (not while it fades in or a dialog covers it).
		private static void press(host.Host h, string handler)
		{
			Assert.True(GameRun.until(() => h.command("press " + handler) == string.Empty, 10), handler);
		}

		private static void go(host.Host h, string handler, string scene)
		{
			press(h, handler);
			Assert.True(GameRun.reach(scene));
			// The scene starts (and clears its inputs) once it has faded in.
			GameRun.until(() => false, 1);
		}

		// A dialog's button, then the dialog gone.
		private static void close(host.Host h, string button)
		{
			var dialog = button.Split('/')[0];
			Assert.True(GameRun.until(() => h.command("click " + button) == string.Empty
				&& GameRun.until(() => !SceneLoader.names().Contains(dialog), 0.5)));
		}

		private static bool searchable()
		{
			return GameObject.Find("ui_friend_search_id/searchButtonParent_").GetComponent<BoxCollider>().enabled;
		}

		// J50, J49, J48: B finds A by ID and asks; A accepts on its own device, sees B in the list
		// and removes the friend again, from both sides.
		[Fact]
		public void FriendRequestByIdIsAcceptedAndRemoved()
		{
			newUser();
			var a = SaveData.instance().unique;
			keep("A");

			var h = main();
			var b = SaveData.instance().unique;
			go(h, "onFriendButtonPushed", "ui_friend_top");
			go(h, "onSearchButtonPressed", "ui_friend_search_top");
			go(h, "onSearchIDButtonPressed", "ui_friend_search_id");
			Assert.True(GameRun.until(() => shows(h, "ui_friend_search_id/myUniqueIDParent_: " + b)));
			// The game's own check: the player's own ID, or one not nine long, is not searched.
			h.command("type ui_friend_search_id/inputUniqueIDParent_ " + b);
			Assert.False(GameRun.until(searchable, 0.3));
			h.command("type ui_friend_search_id/inputUniqueIDParent_ 12345");
			Assert.False(GameRun.until(searchable, 0.3));
			Assert.Equal(string.Empty, h.command("type ui_friend_search_id/inputUniqueIDParent_ " + a));
			Assert.True(GameRun.until(searchable));
			press(h, "onSearchButtonPressed");
			Assert.True(GameRun.reach("ui_player_detail_win"));
			Assert.True(GameRun.until(() => shows(h, "ui_player_detail_win/nameParent_: 名も無き冒険者")));
			press(h, "onRequestButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 名も無き冒険者さんに\\nフレンド申請をしました！")));
			Assert.Contains(b, user(a).incoming);
			Assert.Contains(a, user(b).outgoing);

			keep("B");
			restore("A");
			h = main(false);
			go(h, "onFriendButtonPushed", "ui_friend_top");
			Assert.True(GameRun.until(() => shows(h, "ui_friend_top/approvalNumParent_: 1")));
			go(h, "onApprovalButtonPressed", "ui_friend_approval");
			const string request = "ui_friend_approval/scrollViewParent_/friendItemPrefab_(Clone)";
			Assert.True(GameRun.until(() => shows(h, request + "/rankParent_: 1")));
			h.command("click " + request + "/okButtonParent_");
			Assert.True(GameRun.until(() => user(a).friends.Contains(b) && user(b).friends.Contains(a)));
			Assert.Empty(user(a).incoming);

			go(h, "onBackButtonPressed", "ui_friend_top");
			go(h, "onListButtonPressed", "ui_friend_list");
			const string friend = "ui_friend_list/scrollViewParent_/friendItemPrefab_(Clone)";
			Assert.True(GameRun.until(() => shows(h, friend + "/nameParent_: 名も無き冒険者")));
			h.command("click " + friend + "/releaseButtonParent_");
			Assert.True(GameRun.until(() => shows(h, "dialog_two_button/textArea_: フレンドを解除しますか？")));
			h.command("click dialog_two_button/okButton_");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: フレンドを解除しました")));
			Assert.Empty(user(a).friends);
			Assert.Empty(user(b).friends);
		}

		// J53: volume steps, push off and a new name are sent, saved, and still there after a
		// restart.
		[Fact]
		public void OptionsAreSavedAndKeptAfterARestart()
		{
			var h = main();
			var id = SaveData.instance().unique;
			go(h, "onMenuPushed", "ui_menu_top");
			go(h, "onOptionButtonPressed", "ui_option");
			h.command("click ui_option/bgmBarArrow_[2]");
			h.command("click ui_option/seBarArrow_[1]");
			press(h, "onNoticeOnButtonPressed");
			h.command("type ui_option/inputField_ Bob Two");
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 設定を適用しました。")));
			Assert.True(GameRun.until(() => shows(h, "ui_resident/userName_: BobTwo")));
			Assert.Equal("BobTwo", user(id).name);

			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			var save = SaveData.instance();
			Assert.Equal(new object[] { 2, 1, false, "BobTwo" }, new object[] { save.bgm, save.se, save.notice, save.name });
		}

		// J54: a code the server knows puts its gift in the mailbox; an unknown one gets the
		// game's error dialog.
		[Fact]
		public void GiftCodeFillsTheMailboxAndAnUnknownOneIsRefused()
		{
			var h = main();
			var u = user(SaveData.instance().unique);
			var presents = u.presents.Count;
			go(h, "onMenuPushed", "ui_menu_top");
			go(h, "onCodeInputButtonPressed", "ui_code_input");
			h.command("type ui_code_input/textField_ WELCOME");
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button/textArea_: 特典プレゼントを\\n配信しました。\\n\\nメッセージボックスから\\n確認してください。")));
			Assert.Equal(presents + 1, u.presents.Count);
			Assert.Equal(10, u.presents.Last().amount);
			close(h, "dialog_one_button/okButton_");

			h.command("type ui_code_input/textField_ NOPE");
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 入力されたコードは正しくありません。")));
			Assert.Equal(presents + 1, u.presents.Count);
		}
	}
}
