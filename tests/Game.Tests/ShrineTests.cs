using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	// J37-J41: the shrine room and the maidens, from the Coach hub (ui_basha).
	public class ShrineTests
	{
		readonly ITestOutputHelper out_;

		public ShrineTests(ITestOutputHelper o)
		{
			out_ = o;
		}

		/// <summary>
		/// A user with a party, logged in again and at ui_main: the tutorial's end
		/// (User.initializeUser, through the game's own API client), then a second boot.
		/// </summary>
		static host.Host partyUser()
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_name", 60));
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			bool done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(GameRun.until(() => done, 10));
			h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("ui_main") || SceneLoader.names().Contains("dialog_one_button"), 60));
			if (!SceneLoader.names().Contains("ui_main")) {
				h.load("gameobject_loader");
			}
			Assert.True(GameRun.reach("ui_main", 30), h.command("scenes"));
			return h;
		}

		static host.Host coach()
		{
			var h = partyUser();
			if (!GameRun.until(() => press(h, "onCoachPushed"), 3)) {
				h.load("ui_basha");
			}
			closeHint(h, "ui_basha");
			return h;
		}

		static bool press(host.Host h, string handler)
		{
			return GameRun.until(() => h.command("press " + handler) == string.Empty, 10);
		}

		static void closeHint(host.Host h, string scene)
		{
			Assert.True(GameRun.reach(scene));
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button")));
		}

		static string path(GameObject go)
		{
			var names = new System.Collections.Generic.List<string>();
			for (var t = go.transform; t != null; t = t.parent) {
				names.Add(t.name);
			}
			names.Reverse();
			return string.Join("/", names);
		}

		static string text(string path)
		{
			var go = GameObject.Find(path);
			return go == null ? null : go.GetComponent<UILabel>().text;
		}

		[Fact]
		public void Explore()
		{
			var h = coach();
			Assert.True(press(h, "onShrineRoomPressed"));
			closeHint(h, "mikoTopScene");
			string seen = "";
			GameRun.until(() => { var t = text("mikoTopScene/messageLabel_"); if (t != null && t != "" && !seen.EndsWith(t)) seen += "|" + t; return false; }, 3);
			out_.WriteLine("SEEN " + seen);
			out_.WriteLine(h.command("show"));
			foreach (var ip in UnityEngine.Object.FindObjectsOfType<IconParam>()) {
				out_.WriteLine(path(ip.gameObject) + " " + ip.id_ + " " + ip.gameObject.activeInHierarchy);
			}
			GameRun.until(() => false, 3);
			h.command("click mikoTopScene/mikoParent_[0]/tap_sprite02");
			seen = "";
			GameRun.until(() => { var t = text("mikoTopScene/messageLabel_"); if (t != null && t != "" && !seen.EndsWith(t)) seen += "|" + t; return false; }, 3);
			out_.WriteLine("SEEN " + seen);
			Assert.True(press(h, "onPresentButtonPressed"));
			closeHint(h, "mikoPresentListWindow");
			out_.WriteLine(h.command("show"));
			Assert.True(GameRun.until(() => row(1) != null));
			foreach (var b in new[] {"btn_nopass","btn_pass","btn_buy"}) out_.WriteLine(b + " " + row(1).transform.FindChild(b).gameObject.activeSelf + " " + row(2).transform.FindChild(b).gameObject.activeSelf);
			row(1).transform.FindChild("btn_pass").gameObject.SendMessage("OnClick");
			seen = "";
			var lv = "";
			GameRun.until(() => { var t = text("mikoTopScene/messageLabel_"); if (t != null && t != "" && !seen.EndsWith(t)) seen += "|" + t; var l = text("mikoTopScene/mikoLoveLevelParent_"); if (!lv.EndsWith(l)) lv += "|" + l; return SceneLoader.names().Contains("ui_miko_getitem_win"); }, 15);
			out_.WriteLine("SEEN " + seen + " LV " + lv);
			out_.WriteLine(h.command("scenes"));
			out_.WriteLine(h.command("show"));
			Assert.True(press(h, "onBackButtonPressed"));
			GameRun.until(() => false, 2);
			out_.WriteLine(h.command("scenes"));
			Assert.True(press(h, "onPresentButtonPressed"));
			Assert.True(GameRun.until(() => row(2) != null));
			foreach (var b in new[] {"btn_nopass","btn_pass","btn_buy"}) out_.WriteLine(b + " " + row(1).transform.FindChild(b).gameObject.activeSelf + " " + row(2).transform.FindChild(b).gameObject.activeSelf);
			row(2).transform.FindChild("btn_buy").gameObject.SendMessage("OnClick");
			GameRun.until(() => false, 2);
			out_.WriteLine(h.command("scenes"));
			out_.WriteLine(h.command("show"));
		}

		static PresentIconParam row(int id)
		{
			return UnityEngine.Object.FindObjectsOfType<PresentIconParam>().FirstOrDefault(o => o.id_ == id && o.gameObject.activeInHierarchy);
		}
	}
}
