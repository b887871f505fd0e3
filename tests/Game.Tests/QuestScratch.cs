using System;
using System.IO;
using Xunit;

namespace Game.Tests
{
	// Temporary exploration harness (to be removed).
	public class QuestScratch
	{
		[Fact]
		public void Scratch()
		{
			if (Environment.GetEnvironmentVariable("QUEST_CMDS") == null) {
				return;
			}
			new QuestTests().StoryQuestStartsFromTheMapAndLoadsItsBattle();
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				var h = GameRun.boot();
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				GameRun.reach("dialog_three_button");
				h.command("click dialog_three_button/rightButton_");
				log.WriteLine(GameRun.reach("ui_tuto_name", 60));
				log.WriteLine(h.command("scenes"));
				var api = new game.net.WebAPI();
				new game.net.api.User(api).initializeUser(1);
				bool done = false;
				api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => { done = true; });
				GameRun.until(() => done, 10);
				log.WriteLine("==== second boot");
				h = GameRun.boot(true);
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				GameRun.until(() => false, 15);
				log.WriteLine(h.command("scenes"));
				log.WriteLine(h.command("show"));
			} finally {
				Console.SetOut(old);
				File.WriteAllText("/tmp/quest/scratch.txt", log.ToString());
			}
		}
	}
}
