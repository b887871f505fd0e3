using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class SocialTests
	{
		static StringWriter log_;

		static void say(host.Host h, string line)
		{
			log_.WriteLine("> " + line);
			var a = h.command(line);
			if (a.Length > 0) log_.WriteLine(a);
		}

		static void keep(string name)
		{
			var dir = UnityEngine.Application.persistentDataPath;
			var to = dir.TrimEnd('/') + "-" + name;
			if (Directory.Exists(to)) Directory.Delete(to, true);
			Directory.CreateDirectory(to);
			foreach (var f in Directory.GetFiles(dir)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
		}

		static void restore(string name)
		{
			var dir = UnityEngine.Application.persistentDataPath;
			var from = dir.TrimEnd('/') + "-" + name;
			foreach (var f in Directory.GetFiles(dir)) File.Delete(f);
			foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		}

		static host.Host newUser()
		{
			var h = GameRun.boot();
			GameRun.reach("title");
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			GameRun.reach("dialog_three_button");
			h.command("click dialog_three_button/rightButton_");
			GameRun.reach("ui_tuto_name", 60);
			return h;
		}

		static host.Host main(bool isNew = true)
		{
			host.Host h;
			if (isNew) {
				h = newUser();
			} else {
				h = GameRun.boot(true);
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				GameRun.reach("ui_tuto_name", 60);
			}
			var api = new game.net.WebAPI();
			var user = new game.net.api.User(api);
			user.initializeUser(1);
			bool done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			GameRun.until(() => done, 10);
			h = GameRun.boot(true);
			GameRun.reach("title");
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			GameRun.reach("dialog_one_button");
			h.command("click dialog_one_button/okButton_");
			GameRun.reach("dialog_one_button_s", 30);
			h.command("click dialog_one_button_s/okButton_");
			GameRun.reach("ui_main", 30);
			return h;
		}

		[Fact]
		public void Scratch()
		{
			log_ = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log_);
			try {
				newUser();
				var idA = game.save.SaveData.instance().unique;
				keep("A");
				var h = main();
				var idB = game.save.SaveData.instance().unique;
				GameRun.until(() => false, 2);
				say(h, "press onFriendButtonPushed");
				GameRun.reach("ui_friend_top");
				GameRun.until(() => false, 1);
				say(h, "show");
				say(h, "press onSearchButtonPressed");
				GameRun.reach("ui_friend_search_top");
				GameRun.until(() => false, 1);
				say(h, "press onSearchIDButtonPressed");
				GameRun.reach("ui_friend_search_id");
				GameRun.until(() => false, 1);
				say(h, "type ui_friend_search_id/inputUniqueIDParent_ " + idB);
				GameRun.until(() => false, 0.3);
				log_.WriteLine("own: collider " + UnityEngine.GameObject.Find("ui_friend_search_id/searchButtonParent_").GetComponent<UnityEngine.BoxCollider>().enabled);
				say(h, "type ui_friend_search_id/inputUniqueIDParent_ 12345");
				GameRun.until(() => false, 0.3);
				log_.WriteLine("short: collider " + UnityEngine.GameObject.Find("ui_friend_search_id/searchButtonParent_").GetComponent<UnityEngine.BoxCollider>().enabled);
				say(h, "type ui_friend_search_id/inputUniqueIDParent_ " + idA);
				GameRun.until(() => false, 0.3);
				log_.WriteLine("A: collider " + UnityEngine.GameObject.Find("ui_friend_search_id/searchButtonParent_").GetComponent<UnityEngine.BoxCollider>().enabled);
				say(h, "press onSearchButtonPressed");
				GameRun.reach("ui_player_detail_win");
				GameRun.until(() => false, 1);
				say(h, "scenes");
				say(h, "show");
				say(h, "press onRequestButtonPressed");
				GameRun.until(() => false, 2);
				say(h, "scenes");
				say(h, "show");
				say(h, "click dialog_one_button_s/okButton_");
				GameRun.until(() => false, 1);
				say(h, "press onBackButtonPressed");
				GameRun.until(() => false, 1);
				say(h, "press onBackButtonPressed");
				GameRun.until(() => false, 1);
				say(h, "scenes");
				say(h, "press onPendingButtonPressed");
				GameRun.until(() => false, 2);
				say(h, "scenes");
				say(h, "show");
				keep("B");
				restore("A");
				h = main(false);
				GameRun.until(() => false, 2);
				say(h, "press onFriendButtonPushed");
				GameRun.reach("ui_friend_top");
				GameRun.until(() => false, 1);
				say(h, "show");
				say(h, "press onApprovalButtonPressed");
				GameRun.until(() => false, 2);
				say(h, "scenes");
				say(h, "show");
						} finally {
				Console.SetOut(old);
				File.WriteAllText("/tmp/social/out.txt", log_.ToString());
			}
		}
	}
}
