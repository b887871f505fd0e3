using System;
using System.IO;
using System.Linq;
using game.save;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Friends, options, gift and invite codes, account transfer and
	// the cache clear. A user gets its party from User.initializeUser, the call that ends the
	// tutorial; the next start downloads the resources and reaches ui_main. A second device
	// is a second save folder.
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
			enter(h);
			return h;
		}

		// Begin on the title, through the download of a new resource version, to ui_main.
		private static void enter(host.Host h)
		{
			press(h, "onBeginButtonPressed");
			// A new resource version is downloaded first; the in-process engine keeps the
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

		// B finds A by ID and asks; A accepts on its own device, sees B in the list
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

		// Volume steps (up to the top one), push off and a new name are sent, saved, and still there after a
		// restart.
		[Fact]
		public void OptionsAreSavedAndKeptAfterARestart()
		{
			var h = main();
			var id = SaveData.instance().unique;
			go(h, "onMenuPushed", "ui_menu_top");
			go(h, "onOptionButtonPressed", "ui_option");
			h.command("click ui_option/bgmBarArrow_/2");
			// Six steps a bar (0 to 5): the top one is there to press.
			Assert.Equal(string.Empty, h.command("click ui_option/seBarArrow_/5"));
			press(h, "onNoticeOnButtonPressed");
			h.command("type ui_option/inputField_ Bob Two");
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 設定を適用しました。")));
			Assert.True(GameRun.until(() => shows(h, "ui_resident/userName_: BobTwo")));
			Assert.Equal("BobTwo", user(id).name);

			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			var save = SaveData.instance();
			Assert.Equal(new object[] { 2, 5, false, "BobTwo" }, new object[] { save.bgm, save.se, save.notice, save.name });
		}

		// A code the server knows puts its gift in the mailbox; an unknown one gets the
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
			private const string kNeighbour = "ui_friend_search_list/scrollViewParent_/friendItemPrefab_(Clone)";

		private static int rows(host.Host h, string row)
		{
			return h.command("show").Split('\n').Count(o => o.StartsWith(row) && o.Contains("/nameParent_: "));
		}

		// The suggested players are the server's neighbours minus friends; a request takes
		// the player off the list, and an update does not bring them back.
		[Fact]
		public void SuggestedPlayerIsAskedAndLeavesTheList()
		{
			main();
			var h = main();
			var b = user(SaveData.instance().unique);
			go(h, "onFriendButtonPushed", "ui_friend_top");
			go(h, "onSearchButtonPressed", "ui_friend_search_top");
			go(h, "onSearchMatchingButtonPressed", "ui_friend_search_list");
			var others = GameRun.server.state.users.Values.Count(o => o != b && o.initialized);
			var shown = Math.Min(10, others);
			Assert.True(GameRun.until(() => rows(h, kNeighbour) == shown));
			h.command("click " + kNeighbour + "/releaseButtonParent_");
			Assert.True(GameRun.until(() => h.command("show").Contains("さんに\\nフレンド申請をしました！")));
			Assert.Equal(1, b.outgoing.Count + b.friends.Count);
			Assert.Equal(shown - 1, rows(h, kNeighbour));
			close(h, "dialog_one_button_s/okButton_");
			press(h, "onUpdateButtonPressed");
			Assert.True(GameRun.until(() => rows(h, kNeighbour) == Math.Min(10, others) - 1
				&& !SceneLoader.names().Contains("loading_connecting")));
		}

		// The player's own code is shown; a friend's code sends both a gift and is saved;
		// a second entry is refused by the game before it reaches the server.
		[Fact]
		public void InviteCodeIsTakenOnce()
		{
			main();
			var a = user(SaveData.instance().unique);
			var h = main();
			var b = user(SaveData.instance().unique);
			var gifts = a.presents.Count;
			go(h, "onMenuPushed", "ui_menu_top");
			go(h, "onShotaiCodeInputButtonPressed", "ui_shotaicode_input");
			Assert.True(GameRun.until(() => shows(h, "ui_shotaicode_input/copyField_ [input]: " + b.id)));
			h.command("type ui_shotaicode_input/inputField_ " + a.id);
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button/textArea_: 招待プレゼントを\\n配信しました。\\n\\nメッセージボックスから\\n確認してください。")));
			Assert.Equal(a.id, SaveData.instance().inputedInviteCode);
			Assert.Equal(a.id, b.invitedBy);
			Assert.Equal(gifts + 1, a.presents.Count);
			close(h, "dialog_one_button/okButton_");

			var mine = b.presents.Count;
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 既に招待コードは入力済みです。")));
			Assert.Equal(mine, b.presents.Count);
		}

		// The text of the page the game opened in the browser (the last Application.OpenURL while
		// the handler ran), fetched as the player's browser does.
		private static string browse(host.Host h, string handler, string query = "")
		{
			var log = new StringWriter();
			var old = System.Console.Out;
			System.Console.SetOut(log);
			try {
				press(h, handler);
				GameRun.until(() => log.ToString().Contains("Application.OpenURL: "), 10);
			} finally {
				System.Console.SetOut(old);
			}
			var line = log.ToString().Split('\n').Last(o => o.StartsWith("Application.OpenURL: "));
			var url = line.Substring("Application.OpenURL: ".Length).Trim();
			using (var client = new System.Net.Http.HttpClient()) {
				return client.GetStringAsync(url + query).Result;
			}
		}

		// The old device shows its transfer code; a new device registers a transfer, links it
		// with that code on the web page and commits it: its save is the old user's, who logs in.
		// The old device then gets the game's "already transferred" dialog.
		[Fact]
		public void AccountMovesToANewDevice()
		{
			var h = main();
			var old = SaveData.instance().unique;
			keep("old");
			go(h, "onMenuPushed", "ui_menu_top");
			var page = browse(h, "onTakeOverButtonPressed");
			var code = System.Text.RegularExpressions.Regex.Match(page, "id=\"code\">([^<]+)<").Groups[1].Value;
			Assert.NotEqual(string.Empty, code);

			h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			// A transfer not linked with a code on the page is not committed.
			Assert.Contains("<form>", browse(h, "onTransferButtonPressed"));
			press(h, "onTransferButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 引継ぎ処理に失敗しました。")));
			Assert.Equal(string.Empty, SaveData.instance().unique);
			close(h, "dialog_one_button_s/okButton_");
			Assert.Contains("ゲームに戻って", browse(h, "onTransferButtonPressed", "?code=" + code));
			press(h, "onTransferButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: 引継ぎ処理が完了しました。")));
			Assert.Equal(old, SaveData.instance().unique);
			Assert.Equal(user(old).fullUnique, SaveData.instance().fullUnique);
			close(h, "dialog_one_button_s/okButton_");
			enter(h);

			restore("old");
			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: このユーザーデータは既に別の端末で\\n引継ぎ処理が行われています。"), 30));
		}

		// The cache-clear button empties the define cache and the stored pack, and the start
		// it begins downloads the pack again.
		[Fact]
		public void CacheClearDownloadsAgain()
		{
			main();
			var pack = Path.Combine(Application.persistentDataPath, "res/e");
			Assert.NotEqual(0, new FileInfo(pack).Length);
			var h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			press(h, "onCacheClearButtonPressed");
			Assert.Equal(0, DefineCache.instance().versions.resources);
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button/titleArea_: 更新データがあります。"), 60));
			Assert.Equal(0, new FileInfo(pack).Length);
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: ダウンロードが完了しました。"), 30));
			Assert.NotEqual(0, new FileInfo(pack).Length);
			h.command("click dialog_one_button_s/okButton_");
			Assert.True(GameRun.reach("ui_main", 30));
		}
	}
}
