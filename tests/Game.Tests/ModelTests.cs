using System.Collections.Generic;
using System.Linq;
using game.character;
using game.character.routine;
using game.common;
using game.data.types;
using game.save;
using game.scene.battle2.expression;
using Xunit;

namespace Game.Tests
{
	// Dolls, enemies and quest progress built from master rows and saves, as the game builds them.
	public class ModelTests
	{
		private const string kRoutine = "always will 0 9, ally 50 use 8, hp 30 use 7, after 7 use 6, turn 3 use 5, exception use 3";

		// A fire doll whose default weapon (101) slashes; enemy 1 resists nothing, enemy 2 lets
		// through 50 % of fire and 80 % of slash. Every unit levels up on [0, 100].
		private static void loadMaster()
		{
			World.fresh();
			World.master(
				new[] { World.unit("id", 1, "weapontypeid", 101, "fire", 100, "maxfire", 200, "hitpoint", 500, "maxhitpoint", 500) },
				new[] { World.unit("id", 101, "weapontypeid", 101) },
				new[] { enemy(1), enemy(2, "resistfire", 50, "resistslash", 80), enemy(3, "attack", 100, "maxattack", 100) },
				new[] { new Dictionary<string, object> { { "id", 1 }, { "routine", kRoutine } } },
				new long[] { 0, 100 },
				new[] { part(1, 150), part(2, 120) });
		}

		// A part of enemy 3 with its attack percent.
		private static Dictionary<string, object> part(int id, int attack)
		{
			return World.unit("id", id, "enemyid", 3, "attack", attack, "partshitpoint", 1, "defaultname", "角", "breakname", "折れた角",
				"partsnames", new[] { "角" }, "breakableweaponcategory", new int[0], "hpbwc", new int[0], "breakableweapontype", new int[0], "hpbwt", new int[0]);
		}

		private static Dictionary<string, object> enemy(int id, params object[] resistances)
		{
			var row = World.unit("id", id, "aitype", 1, "motiontype", 1, "texture", id, "hitpoint", 100, "maxhitpoint", 100);
			foreach (var key in new[] { "fire", "water", "wind", "light", "dark", "none", "slash", "hit", "pierce" }) {
				row["resist" + key] = 100;
			}
			for (int i = 0; i < resistances.Length; i += 2) {
				row[(string)resistances[i]] = resistances[i + 1];
			}
			return row;
		}

		[Fact]
		public void ResistancesScaleTheDamageOfADoll()
		{
			loadMaster();
			// As PlayerParam reads a doll: 100 experience is level 2 of 2, and 99 is fully extended.
			var doll = new Kajitama(new Dictionary<string, object> {
				{ "id", 7L }, { "sid", 1 }, { "e", 99 }, { "fav", false }, { "ew1", 0L }, { "ew2", 0L }, { "exp", 100L },
			});
			Assert.Equal(2, doll.level.level);
			Assert.Equal(Element.kFire, doll.element);
			Assert.Equal(WeaponCategory.kSlash, doll.weapon.weaponCategory);

			// Fire 200 at the top level, plus 100 (half of maxfire) from the extension.
			Assert.Equal(300, Expression.calculatePlayerAttack(doll, new Enemy(1)));
			var tough = new Enemy(2);
			Assert.Equal(120, Expression.calculatePlayerAttack(doll, tough));
			// A blow doubling the damage that slash weapons do to this enemy.
			tough.setZokuseiDamageScale((int)WeaponCategory.kSlash, 2f);
			Assert.Equal(240, Expression.calculatePlayerAttack(doll, tough));

			// Not extended: fire 200 alone, with no bonus in any element.
			var plain = new Kajitama(new Dictionary<string, object> {
				{ "id", 8L }, { "sid", 1 }, { "e", 0 }, { "fav", false }, { "ew1", 0L }, { "ew2", 0L }, { "exp", 100L },
			});
			Assert.Equal(200, Expression.calculatePlayerAttack(plain, new Enemy(1)));
		}

		// Parts add their attack percent over 100: 150 and 120 make 170 %.
		[Fact]
		public void PartsRaiseTheAttackOfAnEnemy()
		{
			loadMaster();
			Assert.Equal(170, new Enemy(3).attack);
		}

		// A turn that CTB.build lays ahead keeps its weight when the turn list is refreshed.
		[Fact]
		public void ATurnLaidAheadKeepsItsWeight()
		{
			var turn = new game.scene.battle2.CTBItem(null, 40f, 120f);
			turn.update();
			Assert.Equal(120f, turn.weight);
		}

		// Raid and event worlds come in replies of their own: with the same version, the event
		// quests are still the event's rows, and the raids keep theirs.
		[Fact]
		public void RaidAndEventQuestsKeepTheirOwnRows()
		{
			World.fresh();
			var master = game.data.MasterParam.instance();
			master.setRaidQuestData(worlds(987654, "レイド"));
			master.setEventQuestData(worlds(987654, "イベント"));
			Assert.Equal("イベント", master.GetMasterEventQuestData()[1].name);
			master.setRaidQuestData(new Dictionary<string, object> { { "v", 987654 } });
			Assert.Equal("レイド", master.GetMasterRaidQuestData()[1].name);
		}

		private static Dictionary<string, object> worlds(int version, string name)
		{
			var world = new Dictionary<string, object> { { "id", 1 }, { "name", name }, { "x", 0 }, { "y", 0 }, { "areas", new Dictionary<string, object>[0] } };
			return new Dictionary<string, object> { { "v", version }, { "qd", new[] { world } } };
		}

		[Fact]
		public void EnemyRoutinePicksTheFirstRuleThatHolds()
		{
			loadMaster();
			var self = new Enemy(1);
			var ally = new Enemy(2);
			self.setLevel(1);
			ally.setLevel(1);
			var p = new EnemyRoutine.Parameter {
				enemies = new List<Enemy> { self, ally }, self = self, turn = 1,
				playerHP = new ParameterValue<int, IntBasicArithmetic>(100),
			};
			Assert.Equal(new[] { 9, 8, 7, 6, 5, 3 }, self.routine.skills.ToArray());

			// Nothing holds (and "will 0" never rolls), so the exception rule picks.
			Assert.Equal(3, self.routine.work(p).skillId);
			p.turn = 6;
			Assert.Equal(5, self.routine.work(p).skillId);
			p.previousSkill = 7;
			Assert.Equal(6, self.routine.work(p).skillId);
			p.playerHP.set(30);
			Assert.Equal(7, self.routine.work(p).skillId);
			ally.hp.set(50);
			var healAlly = self.routine.work(p);
			Assert.Equal(8, healAlly.skillId);
			Assert.Equal(1, healAlly.targetId);
		}

		[Fact]
		public void QuestStatusSurvivesSaveAndLoad()
		{
			World.fresh();
			var progress = new QuestProgress();
			progress.setup(new Dictionary<string, object> {
				{ "p", new[] { new Dictionary<string, object> { { "qi", 101 }, { "ss", "cleared" } } } },
			});
			progress.setProgress(102, QuestStatus.kStarted);
			progress.save();

			var back = new QuestProgress();
			back.load();
			Assert.Equal(QuestStatus.kCleared, back.getProgress(101));
			Assert.Equal(QuestStatus.kStarted, back.getProgress(102));
			Assert.Equal(QuestStatus.kNone, back.getProgress(103));
		}
	}
}
