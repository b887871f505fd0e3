using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	// J05, J12-J15, J17-J19: quests and battles.
	public class QuestTests
	{
		static void tree(UnityEngine.Transform t, string pre, TextWriter log)
		{
			var comps = string.Join(",", System.Linq.Enumerable.Select(t.GetComponents<UnityEngine.Component>(), c => c.GetType().Name));
			log.WriteLine(pre + t.name + (t.gameObject.activeSelf ? "" : " (off)") + " [" + comps + "]");
			for (int i = 0; i < t.childCount; ++i) {
				tree(t.GetChild(i), pre + "  ", log);
			}
		}

		[Fact]
		public void Scratch()
		{
			var cmds = Environment.GetEnvironmentVariable("QUEST_CMDS");
			if (cmds == null) {
				return;
			}
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				var h = GameRun.boot();
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				GameRun.reach("dialog_three_button");
				h.command("click dialog_three_button/rightButton_");
				GameRun.reach("ui_tuto_name", 60);
				var api = new game.net.WebAPI();
				var user = new game.net.api.User(api);
				user.initializeUser(1);
				bool done = false;
				api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => { log.WriteLine("FAIL " + c + e); done = true; });
				GameRun.until(() => done, 10);
				log.WriteLine("==== second boot");
				h = GameRun.boot(true);
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				foreach (var line in File.ReadAllLines(cmds)) {
					if (line.StartsWith("#") || line.Trim().Length == 0) {
						continue;
					}
					log.WriteLine("> " + line);
					if (line.StartsWith("until ")) {
						log.WriteLine(GameRun.reach(line.Substring(6), 30) ? "reached" : "NOT reached");
					} else if (line.StartsWith("tree ")) {
						tree(UnityEngine.GameObject.Find(line.Substring(5)).transform, "", log);
					} else if (line.StartsWith("load ")) {
						UnityEngine.Application.LoadLevel(line.Substring(5));
					} else if (line.StartsWith("wait ")) {
						var s = double.Parse(line.Substring(5));
						GameRun.until(() => false, s);
					} else {
						log.WriteLine(h.command(line));
					}
				}
			} finally {
				Console.SetOut(old);
				File.WriteAllText("/tmp/quest/scratch.txt", log.ToString());
			}
		}
	}
}
