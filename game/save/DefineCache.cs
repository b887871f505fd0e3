/*
 * Gathers the four master-data caches behind one object: content, enemy, parameter and quest each
 * come from their own singleton, fetched through instance() on every access rather than held.
 * Versions and Defines forward each table's version number and rows to the cache that owns the
 * table, so a read or write through them lands in that cache's data. load(index) loads one cache
 * per index from 0 to saveDataCount - 1, so a caller can loop over the indexes. clearAll clears
 * all four.
 */
using System.Collections.Generic;
using game.common;
using game.save.define;

namespace game.save
{
	/// <summary>
	/// One face over the four master-data cache files (content, enemy, parameter, quest): the
	/// version and the rows of each table, and loading or clearing the files.
	/// </summary>
	public sealed class DefineCache : ISingleton<DefineCache>
	{
		/// <summary>
		/// Versions and Defines keep no fields of their own, so one instance of each is made here
		/// and reused; every value they return comes from the cache singletons.
		/// </summary>
		public DefineCache()
		{
			versions_ = new Versions();
			defines_  = new Defines();
		}

		/// <summary>
		/// Each accessor calls instance() on every use, so this class holds no cache object between
		/// calls.
		/// </summary>
		public DefineContentCache content {
			get { return DefineContentCache.instance(); }
		}

		public DefineEnemyCache enemy {
			get { return DefineEnemyCache.instance(); }
		}

		public DefineParameterCache parameter {
			get { return DefineParameterCache.instance(); }
		}

		public DefineQuestCache quest {
			get { return DefineQuestCache.instance(); }
		}

		public Versions versions {
			get { return versions_; }
		}

		public Defines defines {
			get { return defines_; }
		}

		/// <summary>
		/// Number of cache files, each loaded by load(index).
		/// </summary>
		public int saveDataCount {
			// Fixed at 4 to match the four cases in load; a new cache file needs both a higher
			// count and a new case, or a loop over the indexes would miss it.
			get { return 4; }
		}

		public void load(int index)
		{
			// Index order is content, enemy, parameter, quest; an index outside 0 to 3 matches no
			// case and loads nothing, without throwing.
			switch (index) {
				case 0: content.load(); break;
				case 1: enemy.load(); break;
				case 2: parameter.load(); break;
				case 3: quest.load(); break;
			}
		}

		/// <summary>
		/// Empties every cache and deletes its files, so every version reads 0.
		/// </summary>
		public void clearAll()
		{
			// The four are cleared in turn; if one clear throws, the ones after it are not
			// cleared.
			content.clear();
			enemy.clear();
			parameter.clear();
			quest.clear();
		}

		/// <summary>
		/// Version of each table, kept in the file that holds the table.
		/// </summary>
		public sealed class Versions
		{
			/// <summary>
			/// Static forwarders, so each version property below reads and writes the owning cache
			/// directly.
			/// </summary>
			private static DefineContentCache content { get { return DefineContentCache.instance(); } }
			private static DefineEnemyCache enemy { get { return DefineEnemyCache.instance(); } }
			private static DefineParameterCache parameter { get { return DefineParameterCache.instance(); } }
			private static DefineQuestCache quest { get { return DefineQuestCache.instance(); } }

			/// <summary>
			/// The content cache holds ten versions, resources through shops; resources has a
			/// version here but no rows in Defines.
			/// </summary>
			public int resources       { get { return content.resourcesVersion; }       set { content.resourcesVersion = value; } }
			public int weapons         { get { return content.weaponsVersion; }         set { content.weaponsVersion = value; } }
			public int units           { get { return content.unitsVersion; }           set { content.unitsVersion = value; } }
			public int items           { get { return content.itemsVersion; }           set { content.itemsVersion = value; } }
			public int materials       { get { return content.materialsVersion; }       set { content.materialsVersion = value; } }
			public int summons         { get { return content.summonsVersion; }         set { content.summonsVersion = value; } }
			public int shrines         { get { return content.shrinesVersion; }         set { content.shrinesVersion = value; } }
			public int missions        { get { return content.missionsVersion; }        set { content.missionsVersion = value; } }
			public int banners         { get { return content.bannersVersion; }         set { content.bannersVersion = value; } }
			public int shops           { get { return content.shopsVersion; }           set { content.shopsVersion = value; } }
			/// <summary>
			/// Enemy cache versions; the names enemysParts and enemysPartsDrop match the cache's
			/// own property names.
			/// </summary>
			public int enemies         { get { return enemy.enemiesVersion; }           set { enemy.enemiesVersion = value; } }
			public int enemyAIs        { get { return enemy.enemyAIsVersion; }          set { enemy.enemyAIsVersion = value; } }
			public int enemysParts     { get { return enemy.enemysPartsVersion; }       set { enemy.enemysPartsVersion = value; } }
			public int enemysPartsDrop { get { return enemy.enemysPartsDropVersion; }   set { enemy.enemysPartsDropVersion = value; } }
			public int angers          { get { return enemy.angersVersion; }            set { enemy.angersVersion = value; } }
			public int angersets       { get { return enemy.angersetsVersion; }         set { enemy.angersetsVersion = value; } }
			/// <summary>
			/// Parameter cache versions; gachaSets in Defines has no version property of its own
			/// here.
			/// </summary>
			public int activeSkills    { get { return parameter.activeSkillsVersion; }  set { parameter.activeSkillsVersion = value; } }
			public int passiveSkills   { get { return parameter.passiveSkillsVersion; } set { parameter.passiveSkillsVersion = value; } }
			public int specialBlows    { get { return parameter.specialBlowsVersion; }  set { parameter.specialBlowsVersion = value; } }
			public int gachas          { get { return parameter.gachasVersion; }        set { parameter.gachasVersion = value; } }
			/// <summary>
			/// Quest cache versions; background forwards to backgroundsVersion, and its rows are
			/// Defines.backgrounds.
			/// </summary>
			public int quests          { get { return quest.questsVersion; }            set { quest.questsVersion = value; } }
			public int raids           { get { return quest.raidsVersion; }             set { quest.raidsVersion = value; } }
			public int events          { get { return quest.eventsVersion; }            set { quest.eventsVersion = value; } }
			public int background      { get { return quest.backgroundsVersion; }       set { quest.backgroundsVersion = value; } }
		}

		/// <summary>
		/// Rows of each table, kept in the file that holds the table.
		/// </summary>
		public sealed class Defines
		{
			/// <summary>
			/// Same static forwarders as in Versions, so each table property below reaches the
			/// owning cache.
			/// </summary>
			private static DefineContentCache content { get { return DefineContentCache.instance(); } }
			private static DefineEnemyCache enemy { get { return DefineEnemyCache.instance(); } }
			private static DefineParameterCache parameter { get { return DefineParameterCache.instance(); } }
			private static DefineQuestCache quest { get { return DefineQuestCache.instance(); } }

			/// <summary>
			/// Setting a table hands the value to the cache property as it is; this class neither
			/// saves nor checks it, and the table's version is a separate property in Versions.
			/// </summary>
			public Dictionary<string, object>[] weapons         { get { return content.weapons; }         set { content.weapons = value; } }
			public Dictionary<string, object>[] units           { get { return content.units; }           set { content.units = value; } }
			public Dictionary<string, object>[] items           { get { return content.items; }           set { content.items = value; } }
			public Dictionary<string, object>[] materials       { get { return content.materials; }       set { content.materials = value; } }
			public Dictionary<string, object>[] summons         { get { return content.summons; }         set { content.summons = value; } }
			public Dictionary<string, object>[] banners         { get { return content.banners; }         set { content.banners = value; } }
			/// <summary>
			/// shrines, missions and shops are one dictionary each, not an array of rows like the
			/// other tables.
			/// </summary>
			public Dictionary<string, object>   shrines         { get { return content.shrines; }         set { content.shrines = value; } }
			public Dictionary<string, object>   missions        { get { return content.missions; }        set { content.missions = value; } }
			public Dictionary<string, object>   shops           { get { return content.shops; }           set { content.shops = value; } }
			/// <summary>
			/// Enemy tables, all held by the enemy cache.
			/// </summary>
			public Dictionary<string, object>[] enemies         { get { return enemy.enemies; }           set { enemy.enemies = value; } }
			public Dictionary<string, object>[] enemyAIs        { get { return enemy.enemyAIs; }          set { enemy.enemyAIs = value; } }
			public Dictionary<string, object>[] enemysParts     { get { return enemy.enemysParts; }       set { enemy.enemysParts = value; } }
			public Dictionary<string, object>[] enemysPartsDrop { get { return enemy.enemysPartsDrop; }   set { enemy.enemysPartsDrop = value; } }
			public Dictionary<string, object>[] angers          { get { return enemy.angers; }            set { enemy.angers = value; } }
			public Dictionary<string, object>[] angersets       { get { return enemy.angersets; }         set { enemy.angersets = value; } }
			/// <summary>
			/// gachas and gachaSets both live in the parameter cache.
			/// </summary>
			public Dictionary<string, object>[] activeSkills    { get { return parameter.activeSkills; }  set { parameter.activeSkills = value; } }
			public Dictionary<string, object>[] passiveSkills   { get { return parameter.passiveSkills; } set { parameter.passiveSkills = value; } }
			public Dictionary<string, object>[] specialBlows    { get { return parameter.specialBlows; }  set { parameter.specialBlows = value; } }
			public Dictionary<string, object>[] gachas          { get { return parameter.gachas; }        set { parameter.gachas = value; } }
			public Dictionary<string, object>[] gachaSets       { get { return parameter.gachaSets; }     set { parameter.gachaSets = value; } }
			/// <summary>
			/// Quest tables, all held by the quest cache.
			/// </summary>
			public Dictionary<string, object>[] quests          { get { return quest.quests; }            set { quest.quests = value; } }
			public Dictionary<string, object>[] raids           { get { return quest.raids; }             set { quest.raids = value; } }
			public Dictionary<string, object>[] events          { get { return quest.events; }            set { quest.events = value; } }
			public Dictionary<string, object>[] backgrounds     { get { return quest.backgrounds; }       set { quest.backgrounds = value; } }
		}

		/// <summary>
		/// Readonly and set once in the constructor; they hold no table data themselves.
		/// </summary>
		private readonly Versions versions_;
		private readonly Defines  defines_;
	}
}
