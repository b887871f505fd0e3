using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using game.data;
using game.save;
using UnityEngine;

// The engine stand-in, the singletons and the static fields are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Shared setup: a fresh engine and save folder, scene-file fields, and master data loaded the
	/// way Title's boot loads it.
	/// </summary>
	static class World
	{
		// Versions of the master sets, apart from those the server stand-in sends.
		private static int version_ = 1000000;

		/// <summary>
		/// Resets the engine and points the saves at an empty folder, as the splash scene does.
		/// </summary>
		public static string fresh()
		{
			Engine.reset();
			// A new process: the master tables are built afresh from the next definitions.
			typeof(MasterParam).GetField("instance_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			// persistentDataPath gets no separator from SaveSystem, so it carries one here.
			string dir = Path.Combine(AppContext.BaseDirectory, "saves") + Path.DirectorySeparatorChar;
			if (Directory.Exists(dir)) {
				Directory.Delete(dir, true);
			}
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
			SaveSystem.setup();
			// Nor do the master-data caches hold rows that an earlier test left.
			game.common.ISingleton<DefineCache>.instance().clearAll();
			return dir;
		}

		/// <summary>
		/// Sets a [SerializeField] as the scene file would.
		/// </summary>
		public static void field(object target, string name, object value)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType) {
				var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
				if (f != null) {
					f.SetValue(target, value);
					return;
				}
			}
			throw new MissingFieldException(target.GetType().Name, name);
		}

		/// <summary>
		/// A Units/Weapons/Enemies row: every column UnitData and WeaponData read, 0 unless given
		/// as name, value pairs.
		/// </summary>
		public static Dictionary<string, object> unit(params object[] pairs)
		{
			var row = new Dictionary<string, object> {
				{ "name", "unit" }, { "text", "" }, { "rare", 1 }, { "scale", 100 }, { "elementid", 1 },
				{ "weaponcategoryid", 1 }, { "evolutionunitid", -1 }, { "evolutionmaterial", new int[0] },
			};
			foreach (var key in ("id texture motiontype aitype unittypeid weapontypeid maxlv passiveskillid activeskillid specialblowid "
				+ "hitpoint maxhitpoint defense maxdefense attack maxattack heal maxheal speed maxspeed "
				+ "fire water wind light dark none maxfire maxwater maxwind maxlight maxdark maxnone "
				+ "resistfire resistwater resistwind resistlight resistdark resistnone resistslash resisthit resistpierce "
				+ "evolutioncost gold maxgold criticalpercentage criticaldamage specialblowpercentage breakblowid").Split(' ')) {
				row[key] = 0;
			}
			for (int i = 0; i < pairs.Length; i += 2) {
				row[(string)pairs[i]] = pairs[i + 1];
			}
			return row;
		}

		/// <summary>
		/// Fills MasterParam through masterConnect and builds the experience tables, as Title does
		/// with the Define.get reply. Every rarity levels up on the table unitLevels.
		/// </summary>
		public static void master(Dictionary<string, object>[] units, Dictionary<string, object>[] weapons,
			Dictionary<string, object>[] enemies, Dictionary<string, object>[] enemyAIs, long[] unitLevels,
			Dictionary<string, object>[] enemyParts = null)
		{
			var none = new Dictionary<string, object>[0];
			var define = new Dictionary<string, object> {
				{ "Units", units }, { "Weapons", weapons }, { "Enemies", enemies }, { "EnemyAIs", enemyAIs },
				{ "EnemysParts", enemyParts ?? none }, { "EnemysPartsDrop", none }, { "EnemyAnger", none }, { "EnemyAngerSet", none },
			};
			// A new version for every set, so the rows replace the cached ones.
			++version_;
			foreach (var tag in new[] { "Weapons", "Units", "ActiveSkills", "PassiveSkills", "SpecialBlows", "Items", "Materials",
				"Summons", "Backgrounds", "Gachas", "Enemies", "EnemyAIs", "EnemysParts", "EnemyAnger" }) {
				define[tag + "-version"] = version_;
			}
			float progress = 0;
			MasterParam.instance().masterConnect(new Dictionary<string, object> { { "Define#get", define } }, ref progress);

			var et = new Dictionary<string, object> { { "playerlv", unitLevels }, { "mikolv", unitLevels } };
			for (int i = 1; i <= 7; ++i) {
				et["unitrare" + i] = unitLevels;
				et["weaponrare" + i] = unitLevels;
			}
			ExperienceTables.build(new Dictionary<string, object> { { "et", et } });
		}
	}
}
