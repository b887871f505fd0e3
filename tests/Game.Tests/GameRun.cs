using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// A test's run: the server stand-in in-process and the game booted from "splash" in the host,
	/// frames driven in real time until the game reaches what the test waits for.
	/// </summary>
	static class GameRun
	{
		private static global::server.GameServer server_;

		// Constant.Net reads the server's URL once, so it is fixed before any test runs.
		[ModuleInitializer]
		internal static void init()
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", global::server.GameServer.freeURL());
		}

		public static global::server.GameServer server
		{
			get
			{
				if (server_ == null) {
					server_ = new global::server.GameServer(Environment.GetEnvironmentVariable("GAME_SERVER_URL")).start();
				}
				return server_;
			}
		}

		/// <summary>
		/// Starts the game as the player does; keepSave starts it again on the saves of the last run.
		/// </summary>
		public static host.Host boot(bool keepSave = false)
		{
			GC.KeepAlive(server);
			// A new process: the loader's queue holds nothing that an earlier run left loading.
			var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
			typeof(game.common.AsyncLoader).GetField("onDone_", flags).SetValue(null, null);
			((System.Collections.IList)typeof(game.common.AsyncLoader).GetField("resources_", flags).GetValue(null)).Clear();
			((System.Collections.IList)typeof(game.common.AsyncLoader).GetField("packs_", flags).GetValue(null)).Clear();
			if (keepSave) {
				Engine.reset();
			} else {
				World.fresh();
			}
			var h = new host.Host();
			h.load("splash");
			return h;
		}

		/// <summary>
		/// Runs frames until the condition holds (true) or the time is up (false).
		/// </summary>
		public static bool until(Func<bool> condition, double seconds = 30)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!condition()) {
				if (DateTime.UtcNow > end) {
					return false;
				}
				Engine.frame();
				Thread.Sleep(2);
			}
			return true;
		}

		/// <summary>
		/// Waits until the scene is loaded.
		/// </summary>
		public static bool reach(string scene, double seconds = 30)
		{
			return until(() => SceneLoader.names().Contains(scene), seconds);
		}

		/// <summary>
		/// A new user at the tutorial's start (title, terms, no party yet).
		/// </summary>
		public static host.Host newUser()
		{
			var h = boot();
			Assert.True(reach("title"));
			until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(reach("ui_tuto_name", 60));
			return h;
		}

		/// <summary>
		/// A user with a party, logged in again and at ui_main: the tutorial's end
		/// (User.initializeUser, through the game's own API client), then a second start, which
		/// downloads the resources first.
		/// </summary>
		public static host.Host partyUser()
		{
			newUser();
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			bool done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(until(() => done, 10));
			var h = boot(true);
			Assert.True(reach("title"));
			until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(reach("dialog_one_button", 60));
			h.command("click dialog_one_button/okButton_");
			Assert.True(reach("dialog_one_button_s", 60));
			h.command("click dialog_one_button_s/okButton_");
			Assert.True(reach("ui_main", 60));
			return h;
		}

		/// <summary>
		/// Sends a command a second until one of the scenes is loaded.
		/// </summary>
		public static bool tap(host.Host h, string command, params string[] scenes)
		{
			var next = DateTime.MinValue;
			return until(() => {
				if (DateTime.UtcNow > next) {
					h.command(command);
					next = DateTime.UtcNow.AddSeconds(1);
				}
				return scenes.Any(s => SceneLoader.names().Contains(s));
			});
		}

		/// <summary>
		/// Presses a handler once the scene that has it is loaded and not paused.
		/// </summary>
		public static bool press(host.Host h, string handler)
		{
			return until(() => h.command("press " + handler) == string.Empty, 10);
		}

		/// <summary>
		/// Presses a handler until what it leads to holds (a handler does nothing while its
		/// screen is still talking to the server).
		/// </summary>
		public static bool press(host.Host h, string handler, Func<bool> done)
		{
			return until(() => {
				if (!done()) {
					h.command("press " + handler);
					until(done, 0.5);
				}
				return done();
			}, 15);
		}

		/// <summary>
		/// The first visit of a screen shows a hint (Tutorial.view) over it: closes it.
		/// </summary>
		public static void closeHint(host.Host h, string scene)
		{
			Assert.True(reach(scene));
			Assert.True(reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(until(() => !SceneLoader.names().Contains("dialog_one_button")));
		}
	}
}
