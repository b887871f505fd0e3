using System;
using System.IO;
using System.Linq;
using game.save;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
	// The saves, their backups and the storage check.
	public class SaveTests
	{
		// Flips the bytes in the middle of a file, as a torn write or a bad sector would.
		static void garble(string file)
		{
			var bytes = File.ReadAllBytes(file);
			for (int i = bytes.Length / 3; i < bytes.Length * 2 / 3; ++i) {
				bytes[i] ^= 0x5a;
			}
			File.WriteAllBytes(file, bytes);
		}

		[Fact]
		public void DamagedSaveIsRestoredFromItsBackup()
		{
			string dir = World.fresh();
			var data = new SaveData();
			data.name = "kaji";
			data.crystal = 7;
			data.save();
			garble(dir + "0");

			var back = new SaveData();
			back.load();
			Assert.Equal("kaji", back.name);
			Assert.Equal(7, back.crystal);
			Assert.Equal(File.ReadAllBytes(dir + "0b"), File.ReadAllBytes(dir + "0"));

			// Both copies damaged: empty data, and the load says so.
			garble(dir + "0");
			garble(dir + "0b");
			var lost = new SaveData();
			Assert.Throws<DataCorruptedException>(() => lost.load());
			Assert.Null(lost.name);
		}

		[Fact]
		public void LowStorageShowsTheWarningBeforeTheSceneStarts()
		{
			Environment.SetEnvironmentVariable("UNITY_STORAGE_FREE", "1000");
			try {
				var h = GameRun.boot();
				Assert.True(GameRun.reach("dialog_one_button_s"));
				Assert.True(GameRun.until(() => h.command("show").Contains("ストレージ容量が不足しています。")));
				// Title goes on once the warning is read.
				h.command("click dialog_one_button_s/okButton_");
				Assert.True(GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10));
				Assert.True(GameRun.reach("dialog_three_button"));
			} finally {
				Environment.SetEnvironmentVariable("UNITY_STORAGE_FREE", null);
			}
		}
	}
}

namespace Game.Tests
{
	// The debug screens, started as their buttons or the editor start them.
	public class DebugTests
	{
		static server.UserData user
		{
			get { return GameRun.server.state.users.Values.Last(o => !o.isNpc); }
		}

		static game.data.PlayerParam player
		{
			get { return game.data.PlayerParam.instance(); }
		}

		[Fact]
		public void ConnectDebugGrantsThroughTheServer()
		{
			var h = GameRun.partyUser();
			Assert.True(press(h, "onCoachPushed"));
			Assert.True(GameRun.reach("ui_basha"));
			// The first visit's hint over the hub.
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button")));
			Assert.True(press(h, "onConnectDebugButtonPressed"));
			Assert.True(GameRun.reach("connectDebug"));

			var money = user.money;
			Assert.Equal("", h.command("type connectDebug/getMoneyLabelParent_ 5000"));
			Assert.True(press(h, "onGetMoneyButtonPressed"));
			Assert.True(GameRun.until(() => player.GetMoney() == money + 5000));
			Assert.Equal(user.money, player.GetMoney());
			Assert.Contains((money + 5000).ToString(), h.command("show"));

			var dolls = player.GetDolls().Count;
			h.command("type connectDebug/addDollIDLabelParent_ 53");
			Assert.True(press(h, "onCreateDollIDButtonPressed"));
			Assert.True(GameRun.until(() => player.GetDolls().Count == dolls + 1));
			Assert.Contains(user.units, o => o.sid == 53);

			var weapons = player.GetWeapons().Count;
			h.command("type connectDebug/addWeaponIDLabelParent_ 3010");
			Assert.True(press(h, "onCreateWeaponIDButtonPressed"));
			Assert.True(GameRun.until(() => player.GetWeapons().Count == weapons + 1));
			Assert.Contains(user.weapons, o => o.wid == 3010);

			var beasts = player.GetSummons().Count;
			h.command("type connectDebug/addSummonBeastIDParent_ 1");
			Assert.True(press(h, "onCreateSummonBeastIDButtonPressed"));
			Assert.True(GameRun.until(() => player.GetSummons().Count == beasts + 1));

			// Random dolls and weapons, of kinds drawn from the screen's whole ranges.
			dolls = player.GetDolls().Count;
			h.command("type connectDebug/addRandomDollNumParent_ 10");
			Assert.True(press(h, "onCreateDollRandomButtonPressed"));
			Assert.True(GameRun.until(() => player.GetDolls().Count > dolls && player.GetDolls().Count == user.units.Count));
			weapons = player.GetWeapons().Count;
			h.command("type connectDebug/addRandomWeaponNumParent_ 10");
			Assert.True(press(h, "onCreateWeaponRandomButtonPressed"));
			Assert.True(GameRun.until(() => player.GetWeapons().Count == weapons + 10));

			var miko = user.amity.Keys.First();
			var amity = user.amity[miko];
			h.command("type connectDebug/mikoIDParent_ " + miko);
			Assert.True(press(h, "onMikoAmityMaxButtonPressed"));
			Assert.True(GameRun.until(() => user.amity[miko] == amity + 999999));

			// Input that is no positive number sends nothing.
			money = user.money;
			h.command("type connectDebug/getMoneyLabelParent_ -5");
			Assert.True(press(h, "onGetMoneyButtonPressed"));
			GameRun.until(() => false, 0.5);
			Assert.Equal(money, user.money);
			Assert.Equal(money, player.GetMoney());

			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_basha"));
		}

		// Debug.Log lines written while the action runs and the frames until done.
		static string logOf(Action action, Func<string, bool> done)
		{
			var saved = Console.Out;
			var log = new System.IO.StringWriter();
			Console.SetOut(log);
			try {
				action();
				GameRun.until(() => done(log.ToString()), 10);
			} finally {
				Console.SetOut(saved);
			}
			return log.ToString();
		}

		[Fact]
		public void WebAPITestSendsEachCall()
		{
			var h = GameRun.partyUser();
			h.load("webAPITest");
			Assert.True(GameRun.reach("webAPITest"));
			var money = user.money;
			foreach (var handler in new[] { "onPingPressed", "onLoginPressed", "onGetEnergy", "onUseEnergy", "onGetMoney", "onAddMoney", "onUseMoney",
				"onGetExperience", "onAddExperience", "onGetSelectedDeckId", "onSetSelectedDeckId", "onGetWeaponList", "onAddWepon", "onRemoveWeapon",
				"onChangeFavoriteWeapon", "onGetUnitList", "onAddUnit", "onRemoveUnit", "onChangeFavoriteUnit", "onEquipWeapon", "onGetItemList",
				"onAddItem", "onUseItem", "onGetDefine", "onGetExperienceTable", "onDoNormalGacha", "onGetDecks", "onAddDeck", "onSetDeck" }) {
				// Each call answered: its reply dumped, or the server's refusal of the bench's
				// fixed ids logged.
				var reply = new System.Text.RegularExpressions.Regex(@"(^|\n)(200/|Error: \d+:)");
				var log = logOf(() => Assert.True(press(h, handler)), o => reply.IsMatch(o));
				Assert.Matches(reply, log);
			}
			Assert.Equal(money, user.money);

			// basicWebTest: the call its parameter names, by reflection.
			var parameter = new GameObject("parameter").AddComponent<game.scene.debug.WebAPITestParameter>();
			World.field(parameter, "clazz_", "User");
			World.field(parameter, "method_", "addMoney");
			World.field(parameter, "parameter_", "int:50");
			var scene = game.common.SceneBase<game.scene.debug.WebAPITest>.instance();
			Assert.Contains("200/", logOf(() => scene.basicWebTest(parameter), o => o.Contains("200/")));
			Assert.Equal(money + 50, user.money);
		}

		[Fact]
		public void SoundTestAndEnemyRoutineTestRunTheirParts()
		{
			var h = GameRun.partyUser();
			h.load("soundTest");
			Assert.True(GameRun.reach("soundTest"));
			// The scene file's BGM list: a row a clip; a row plays its clip through the sound library.
			Assert.True(press(h, "onBGMButtonPressed"));
			Assert.Contains("clips_[0]", h.command("show"));
			var log = logOf(() => h.command("click soundTest/scrollPanel1_/button1_(Clone)"), o => true);
			Assert.DoesNotContain("Error:", log);

			// The enemy routine bench evaluates its command on a key press, with the loaded enemies.
			h.load("enemyRoutineTest");
			// Its Update runs before its start does (the storage check comes first), as in Unity.
			Assert.True(GameRun.until(() => !logOf(() => h.frame(), o => true).Contains("Error:")));
			log = logOf(() => h.command("key"), o => o.Contains("Target:"));
			Assert.Matches(@"Skill:\d+", log);
			Assert.DoesNotContain("Error:", log);
		}

		[Fact]
		public void DebugSceneJumpsToTheScenesItLists()
		{
			World.fresh();
			var h = new host.Host();
			h.load("DebugScene");
			// A stale name of its list is the engine's load error; "splash" starts the game.
			Assert.Contains("couldn't be loaded", logOf(() => h.command("gui battlemain"), o => o.Contains("couldn't")));
			h.command("gui splash");
			Assert.True(GameRun.reach("title"));
			Assert.Contains("DebugScene", SceneLoader.names());
		}
	}
}
