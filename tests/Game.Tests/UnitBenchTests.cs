using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The battle unit viewer and editor, started by name as the editor plays an open scene.
	public class UnitBenchTests
	{
		private const string kPin = "ui_map_area/pinParent_/PinListMain/pinPrefab_(Clone)/map_point_on";

		// A tap repeated each second until one of the scenes is loaded.
		private static string motion(game.scene.battle2.CharacterObject o)
		{
			return o.sprite.Animation == null ? "" : o.sprite.Animation.name;
		}

		// The typed text submitted to the handler that the scene file wires to its input.
		private static void submit(host.Host h, string handler, string input, string text)
		{
			Assert.Equal(string.Empty, h.command("type " + input + " " + text));
			Assert.True(GameRun.press(h, handler + " " + input));
		}

		[Fact]
		public void UnitCheckShowsTheChosenUnitWeaponAndEnemyInTheirMotions()
		{
			var h = GameRun.partyUser();
			h.command("load unitCheck");
			Assert.True(GameRun.reach("unitCheck"));
			var scene = game.common.SceneBase<game.scene.battle2.UnitCheck>.instance();
			Assert.True(GameRun.until(() => scene.debugParam.uis.activeSelf));
			// Unit 73 with its own weapon (type 2), waiting; enemy 1.
			Assert.Contains("uis_/player/uid/text: 73", h.command("show"));
			Assert.Contains("uis_/player/wid/text: 2", h.command("show"));
			Assert.Equal("b73_w02_wait_ssa", motion(scene.getPlayerCharactersAll[0]));
			Assert.Equal(1, scene.enemyCharacters[0].character.toEnemy().data.id_);

			// The background: the boss strip and back (the label names the next state), then the
			// fever's fade to the fever art.
			Assert.True(GameRun.press(h, "bgChangeBtnPressed"));
			Assert.Contains("uis_/bg/text: bg:loop", h.command("show"));
			Assert.True(GameRun.press(h, "bgChangeBtnPressed"));
			Assert.Contains("uis_/bg/text: bg:boss", h.command("show"));
			Assert.True(GameRun.press(h, "feverBtnPressed"));
			Assert.True(GameRun.until(() => !h.command("show").Contains("battle_bg_loop [sprite mainTexture]")));
			Assert.Contains("battle_bg_loop/fever [sprite feverTexture]", h.command("show"));

			// Another unit and weapon (text that is no number is ignored), on the enemy side
			// another enemy.
			const string ui = "unitCheck/debugParam_/uis_/";
			submit(h, "submitpIdButton", ui + "player/uid", "1");
			submit(h, "submitpIdButton", ui + "player/uid", "abc");
			submit(h, "submitwIdButton", ui + "player/wid", "111");
			Assert.Equal(1, scene.debugParam.unitId);
			Assert.True(GameRun.press(h, "changeBtnPressed"));
			submit(h, "submiteIdButton", ui + "enemy/enemyid", "47");
			Assert.True(GameRun.press(h, "resetBtnPressed"));
			Assert.True(GameRun.until(() => scene.debugParam.uis.activeSelf));
			Assert.Contains("uis_/enemy/enemyid/text: 47", h.command("show"));
			Assert.Equal(47, scene.enemyCharacters[0].character.toEnemy().data.id_);
			Assert.Equal("b01_w01_wait_ssa", motion(scene.getPlayerCharactersAll[0]));

			// The motion buttons: the enemy's damage, then on the unit's side its attack.
			Assert.True(GameRun.press(h, "unitMotionBtnPressed " + ui + "enemy/3"));
			Assert.Equal(scene.enemyCharacters[0].character.toEnemy().getDamageMotion(), motion(scene.enemyCharacters[0]));
			Assert.True(GameRun.press(h, "changeBtnPressed"));
			Assert.Contains("uis_/player/uid/text: 1", h.command("show"));
			Assert.Contains("uis_/player/wid/text: 111", h.command("show"));
			Assert.True(GameRun.press(h, "unitMotionBtnPressed " + ui + "player/0"));
			Assert.Equal("b01_w01_attack_normal_ssa", motion(scene.getPlayerCharactersAll[0]));
		}

		[Fact]
		public void UnitEditAddsAndEquipsTheTypedWeapon()
		{
			var h = GameRun.partyUser();
			// The quest last started gives the editor its background (Quest.begin's row).
			Assert.True(GameRun.tap(h, "press onQuestPushed", "ui_map_area"));
			Assert.True(GameRun.tap(h, "click " + kPin, "ui_quest_list"));
			// Quest 1, the third row.
			Assert.True(GameRun.tap(h, "click ui_quest_list/scrollViewParent_/itemBase_(Clone)[3]/button_", "ui_quest_friend"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_") != null));
			h.command("click ui_quest_friend/scrollViewParent_/itemBase_(Clone)/button_");
			Assert.True(GameRun.until(() => h.command("show").Contains("ui_quest_party/partyNameParent_: パーティー No.1")));
			Assert.True(GameRun.tap(h, "press onStartButtonPressed", "adventure", "battle2main"));
			// The story's loads done, the editor opens the unit editor.
			var loading = typeof(game.common.AsyncLoader).GetField("onDone_", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
			Assert.True(GameRun.until(() => loading.GetValue(null) == null));
			h.load("unitEdit");
			Assert.True(GameRun.reach("unitEdit"));

			// The form shows the party's dolls and weapons, a row each.
			Assert.True(GameRun.until(() => h.command("show").Contains("uis_/editInput/1/weapon/text: 1")));
			Assert.Contains("uis_/editInput/1/unit/text: 1", h.command("show"));
			var user = GameRun.server.state.users.Values.Last();
			var doll = user.units.First(u => u.sid == 1);
			submit(h, "submitButton", "unitEdit/debugParam_/uis_/editInput/1/weapon", "111");

			// Weapon.add, then Unit.equipWeapon of the new weapon on the row's doll.
			Assert.True(GameRun.press(h, "sendBtnPressed"));
			Assert.True(GameRun.until(() => user.weapons.Any(w => w.wid == 111 && doll.weapon1 == w.id)));
			// The party reloaded, the form shows again.
			Assert.True(GameRun.until(() => h.command("show").Contains("uis_/editInput/1/unit/text: 1")));
		}
	}
}
