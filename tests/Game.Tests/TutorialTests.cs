using System;
using System.IO;
using System.Linq;
using Xunit;
using UnityEngine;

namespace Game.Tests
{
	public class TutorialTests
	{
		[Fact]
		public void Scratch()
		{
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try {
				var h = GameRun.boot();
				GameRun.reach("title");
				GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
				GameRun.reach("dialog_three_button");
				h.command("click dialog_three_button/rightButton_");
				GameRun.reach("ui_tuto_nameentry", 60);
				GameRun.until(() => h.command("type ui_tuto_nameentry/inputField_ Alice") == string.Empty, 10);
				GameRun.until(() => h.command("press onOKButtonPressed") == string.Empty, 10);
				GameRun.reach("ui_tuto_nameconfirm");
				GameRun.until(() => h.command("press onYESButtonPressed") == string.Empty, 10);
				GameRun.reach("adventure");
				GameRun.until(() => false, 1);
				Application.LoadLevel("ui_tuto_miko_list");
				GameRun.reach("ui_tuto_miko_list");
				GameRun.until(() => false, 2);
				log.WriteLine(h.command("scenes"));
				log.WriteLine(h.command("show"));
				GameRun.until(() => h.command("click dialog_one_button/okButton_") == string.Empty, 10);
				GameRun.until(() => false, 4);
				log.WriteLine(h.command("scenes"));
				log.WriteLine(h.command("show"));
				var parent = GameObject.Find("ui_tuto_miko_list/scrollViewParent_");
				log.WriteLine("children " + parent.transform.childCount);
				var w = parent.transform.GetChild(2).Find("leader_w").gameObject;
				w.SendMessage("OnClick");
				GameRun.reach("ui_tuto_miko_detail_win");
				GameRun.until(() => false, 1);
				log.WriteLine(h.command("show"));
				GameRun.until(() => h.command("press onOkButtonPressed") == string.Empty, 10);
				GameRun.reach("dialog_one_button");
				GameRun.until(() => h.command("click dialog_one_button/okButton_") == string.Empty, 10);
				log.WriteLine("==== ok");
				GameRun.until(() => false, 15);
				log.WriteLine(h.command("scenes"));
				log.WriteLine(h.command("show"));
			} finally {
				Console.SetOut(old);
				File.WriteAllText("/tmp/tuto-scratch/out.txt", log.ToString());
			}
		}
	}
}
