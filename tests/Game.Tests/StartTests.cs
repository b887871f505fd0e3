using System;
using System.IO;
using System.Linq;
using System.Reflection;
using game;
using game.common;
using game.net;
using game.save;
using game.scene.mainmenu;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The start: the first launch, a saved user's login, the main menu, and a start
	// without the server.
	public class StartTests
	{
		// The first launch creates the user and, with no party yet, goes to the tutorial.
		[Fact]
		public void FirstLaunchCreatesTheUserAndStartsTheTutorial()
		{
			var users = GameRun.server.state.users.Count;
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_nameentry", 60));
			Assert.Equal(users + 1, GameRun.server.state.users.Count);
		}

		// A second start logs the saved user in; with a party it reaches the main menu.
		[Fact]
		public void SavedUserLogsInToTheMainMenu()
		{
			newUserWithParty("リオ");
			var unique = ISingleton<SaveData>.instance().unique;
			var users = GameRun.server.state.users.Count;
			var before = GameRun.server.state.users[unique].lastLogin;

			login();
			Assert.Equal(unique, ISingleton<SaveData>.instance().unique);
			Assert.Equal(users, GameRun.server.state.users.Count);
			Assert.True(GameRun.server.state.users[unique].lastLogin > before);
			Assert.Contains("ui_main", SceneLoader.names());
		}

		// The main menu runs without errors, its header shows the user as the server holds
		// it, and a footer button changes the scene and MyPage comes back.
		[Fact]
		public void MainMenuShowsTheUserAndItsFooterChangesScenes()
		{
			newUserWithParty("リオ");
			var log = new StringWriter();
			var output = Console.Out;
			Console.SetOut(log);
			host.Host h;
			try {
				h = login();
			} finally {
				Console.SetOut(output);
			}
			Assert.DoesNotContain("Error:", log.ToString());

			var user = GameRun.server.state.users[ISingleton<SaveData>.instance().unique];
			var shown = h.command("show");
			Assert.Contains("ui_resident/userName_: リオ", shown);
			Assert.Contains("ui_resident/moneyNumber_/label_: " + user.money, shown);
			Assert.Contains("ui_resident/leftApNumber_/label_: " + user.maxAP, shown);
			Assert.Contains("ui_resident/rightApNumber_/label_: " + user.maxAP, shown);

			Assert.True(GameRun.until(() => h.command("press onQuestPushed") == string.Empty));
			Assert.True(GameRun.reach("ui_map_area"));
			Assert.DoesNotContain("ui_main", SceneLoader.names());
			Assert.True(GameRun.until(() => h.command("press onMyPagePushed") == string.Empty));
			Assert.True(GameRun.until(() => menuUp() && !SceneLoader.names().Contains("ui_map_area")));
		}

		// A start while the server does not answer ends in the game's own error dialog.
		[Fact]
		public void StartWithoutTheServerShowsTheConnectionErrorDialog()
		{
			GameRun.server.stop();
			try {
				var h = GameRun.boot();
				Assert.True(GameRun.reach("title"));
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				Assert.True(GameRun.reach("dialog_three_button"));
				h.command("click dialog_three_button/rightButton_");
				Assert.True(GameRun.until(() => h.command("show").Contains("dialog_one_button_s/titleArea_: 通信エラー")));
				Assert.True(string.IsNullOrEmpty(ISingleton<SaveData>.instance().unique));
			} finally {
				GameRun.server.start();
			}
		}

		/// <summary>
		/// A first launch up to the tutorial, then what the tutorial sends on its way (the name
		/// entered, the partner's party) through the game's API.
		/// </summary>
		private static void newUserWithParty(string name)
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_name", 60));

			var api = new WebAPI();
			var user = new game.net.api.User(api);
			user.changeName(name);
			user.initializeUser(1);
			int code = 0;
			api.connect(Constant.Net.kAPIURL, null, (c, r, b) => code = c, (c, e, r) => code = c);
			Assert.True(GameRun.until(() => code != 0));
			Assert.Equal(WebAPI.kStatusOK, code);
		}

		/// <summary>
		/// A second start on the saves of the last; without the current resources they are
		/// downloaded first, as at the tutorial's end. Ends when the main menu is up.
		/// </summary>
		private static host.Host login()
		{
			var h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			// With the resources current, the menu comes at once.
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("dialog_one_button") || SceneLoader.names().Contains("ui_main")));
			if (!SceneLoader.names().Contains("ui_main")) {
				ok(h, "dialog_one_button");
				ok(h, "dialog_one_button_s");
			}
			Assert.True(GameRun.until(menuUp));
			return h;
		}

		// The main menu is up: its requests and the party's preload are done, its guard is off.
		private static bool menuUp()
		{
			var menu = SceneLoader.scenes().OfType<MainScene2>().FirstOrDefault();
			return menu != null && (bool)typeof(MainScene2).GetField("isLoadEnd_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
		}

		// OK on the dialog once its opener has filled it in.
		private static void ok(host.Host h, string dialog)
		{
			Assert.True(GameRun.until(() => h.command("show").Contains(dialog + "/textArea_:"), 60));
			h.command("click " + dialog + "/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains(dialog)));
		}
	}
}
