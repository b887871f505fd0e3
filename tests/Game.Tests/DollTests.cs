using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J23-J30: parties and dolls, from the Coach hub (ui_basha).
	public class DollTests
	{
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
			// Until the boot reaches ui_main by itself, the hub is started by name once logged in.
			Assert.True(GameRun.until(() => SceneLoader.names().Contains("ui_main") || SceneLoader.names().Contains("dialog_one_button"), 60));
			if (!SceneLoader.names().Contains("ui_main")) {
				h.load("gameobject_loader");
			}
			Assert.True(GameRun.reach("ui_main", 30), h.command("scenes"));
			return h;
		}

		[Fact]
		public void Scratch()
		{
			var cmds = Environment.GetEnvironmentVariable("DOLLS_CMDS");
			if (cmds == null) {
				return;
			}
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				var h = partyUser();
				foreach (var line in File.ReadAllLines(cmds)) {
					if (line.StartsWith("#") || line.Trim().Length == 0) {
						continue;
					}
					log.WriteLine("> " + line);
					if (line.StartsWith("until ")) {
						log.WriteLine(GameRun.reach(line.Substring(6), 30) ? "reached" : "NOT reached");
					} else if (line.StartsWith("label ")) {
						var parts = line.Split(' ', 3);
						GameObject.Find(parts[1]).GetComponent<UILabel>().text = parts[2];
					} else if (line == "state") {
						var u = GameRun.server.state.users.Values.Last(o => !o.isNpc);
						log.WriteLine("server: money=" + u.money + " units=" + string.Join(",", u.units.Select(o => o.id + ":" + o.sid + "/x" + o.exp + "/e" + o.extend + (o.favorite ? "*" : "") + "/w" + o.weapon1 + "," + o.weapon2))
							+ " decks=" + string.Join(" | ", u.decks.Select(d => string.Join(",", d))) + " sel=" + u.selectedDeck + " weapons=" + string.Join(",", u.weapons.Select(o => o.id + ":" + o.wid)) + " beasts=" + string.Join(",", u.beasts.Select(o => o.Key + ":" + o.Value)));
					} else if (line.StartsWith("clicks ")) {
						// click the n-th active object of that name
						var parts = line.Split(' ');
						var all = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy && t.name == parts[1]).ToList();
						log.WriteLine(all.Count + " found");
						all[int.Parse(parts[2])].gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					} else if (line.StartsWith("clickdoll ")) {
						var parts = line.Split(' ');
						var all = UnityEngine.Object.FindObjectsOfType<DollIconParam>().Where(t => t.gameObject.activeInHierarchy && t.doll_ != null && t.doll_.id == long.Parse(parts[1])).ToList();
						log.WriteLine(all.Count + " found");
						all[parts.Length > 2 ? int.Parse(parts[2]) : 0].gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					} else if (line.StartsWith("dolls")) {
						foreach (var t in UnityEngine.Object.FindObjectsOfType<DollIconParam>().Where(t => t.gameObject.activeInHierarchy)) {
							log.WriteLine(t.id_ + " " + (t.doll_ == null ? "-" : t.doll_.id + ":" + t.doll_.data.id_ + " lv" + t.doll_.level.level) + (t.isEquip_ ? " E" : "") + (t.isCheck_ ? " C" : "") + " pos=" + t.transform.localPosition);
						}
					} else if (line.StartsWith("load ")) {
						h.load(line.Substring(5));
					} else if (line.StartsWith("wait ")) {
						var s = double.Parse(line.Substring(5));
						GameRun.until(() => false, s);
					} else {
						log.WriteLine(h.command(line));
					}
				}
			} catch (Exception e) {
				log.WriteLine("THROWN " + e);
			} finally {
				Console.SetOut(old);
				File.WriteAllText("/tmp/dolls/scratch.txt", log.ToString());
			}
		}
	}
}
