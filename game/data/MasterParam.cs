/*
 * Keeps the game's master tables in memory as maps keyed by record id, held in one shared
 * MasterParam instance and fed from server responses and the DefineCache save singletons.
 * masterConnect walks 17 table slots of the "Define#get" response, compares each slot's version
 * with the cached one, writes changed raw records into the cache, replaces the in-memory maps with
 * empty ones and saves the cache sections when anything changed. The Get* methods then rebuild any
 * empty map from cached records on first use, so emptiness serves as the not-loaded marker. Quest,
 * raid, event, sub quest, shrine, mission and banner data come through their own set* calls, each
 * checking a "v" version and reading its payload key only when that version changed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.data{
	/// <summary>
	/// Holds every master table as a map keyed by the id each record reports; a map that is empty
	/// is treated as not yet loaded by the lazy getters, so clearing one forces a rebuild from the
	/// save cache on the next access.
	/// </summary>
	public class MasterParam
	{
		/// <summary>
		/// Set once by instance() on first use and returned by every later call.
		/// </summary>
		private static MasterParam instance_ = null;

		// key of getting current version
		private static readonly string [] kConnectKey = new string[]{
			"Weapons",
			"Units",
			"ActiveSkills",
			"PassiveSkills",
			"SpecialBlows",
			"Items",
			"Materials",
			"Summons",
			"Backgrounds",
			"Gachas",
			"Gachas",
			"Enemies",
			"EnemyAIs",
			"EnemysParts",
			"EnemysParts",
			"EnemyAnger",
			"EnemyAnger",
		};

		// key of getting current data
		private static readonly string [] kGetKey = new string[]{
			"Weapons",
			"Units",
			"ActiveSkills",
			"PassiveSkills",
			"SpecialBlows",
			"Items",
			"Materials",
			"Summons",
			"Backgrounds",
			"GachaSets",
			"Gachas",
			"Enemies",
			"EnemyAIs",
			"EnemysParts",
			"EnemysPartsDrop",
			"EnemyAnger",
			"EnemyAngerSet"
		};

		/// <summary>
		/// Tables filled by the lazy Get* loaders after masterConnect empties them; because keys
		/// come from the records, a repeated id in the source throws ArgumentException from
		/// Dictionary.Add.
		/// </summary>
		private Dictionary< int,WeaponData > masterWeaponData_;
		private Dictionary< int,DollData > masterDollData_;
		private Dictionary< int,EnemyData > masterEnemyData_;
		private Dictionary< int,ActiveSkillData > masterActiveSkillData_;
		private Dictionary< int,PassiveSkillData > masterPassiveSkillData_;
		private Dictionary< int,SpecialBlowData > masterSpecialBlowData_;
		private Dictionary< int,EnemyAIData > masterEnemyAIData_;
		private Dictionary< int,EnemysPartsData > masterEnemysPartsData_;
		private Dictionary< int,ItemData > masterItemData_;
		private Dictionary< int,MaterialData > masterMaterialData_;
		private Dictionary< int,SummonData > masterSummonData_;
		private Dictionary< int,AngerData > masterAngerData_;
		private Dictionary< int,AngerSetData > masterAngerSetData_;

		/// <summary>
		/// Filled only by setShrineData from the shrine payload's present item list; null before
		/// that call.
		/// </summary>
		private Dictionary< int,PresentItemData > masterPresentItemData_;
		/// <summary>
		/// Built only by setMissionData.
		/// </summary>
		private MissionData masterMissionData_;
		private Dictionary< int,BannerData > masterBannerData_;

		/// <summary>
		/// Main quest tree split three ways: worlds, plus flat maps of every area and every quest,
		/// so a lookup by area or quest id needs no walk through the worlds.
		/// </summary>
		private Dictionary< int, QuestWorldData > masterQuestData_;
		private Dictionary< int, QuestAreaData > masterQuestAreaDataList_;
		private Dictionary< int, QuestData > masterQuestDataList_;

		/// <summary>
		/// Raid quests in the same three-way layout, built only by setRaidQuestData.
		/// </summary>
		private Dictionary< int, QuestWorldData > masterRaidQuestData_;
		private Dictionary< int, QuestAreaData > masterRaidQuestAreaDataList_;
		private Dictionary< int, QuestData > masterRaidQuestDataList_;

		/// <summary>
		/// Event quests; the area and quest maps are rebuilt by both setEventQuestData and
		/// setEventQuestDataFragment, so whichever call runs last decides their content.
		/// </summary>
		private Dictionary< int, QuestWorldData > masterEventQuestData_;
		private Dictionary< int, QuestAreaData > masterEventQuestAreaDataList_;
		private Dictionary< int, QuestData > masterEventQuestDataList_;

		/// <summary>
		/// Sub quests: the area and quest maps are reset by InitializeSubQuestData and filled
		/// lazily from the sub quest fragment cache.
		/// </summary>
		private Dictionary< int, QuestWorldData > masterSubQuestData_;
		private Dictionary< int, QuestAreaData > masterSubQuestAreaDataList_;
		private Dictionary< int, QuestData > masterSubQuestDataList_;

		private Dictionary< int,QuestBackground > masterBackgroundData_;
		private Dictionary< int,GachaData > masterGachasData_;
		private Dictionary< int,GachaSetData > masterGachaSetsData_;
		/// <summary>
		/// Built only by setShrineData.
		/// </summary>
		private ShrineDataSet masterShrineData_;

		/// <summary>
		/// Compares a table's incoming version with the cached one and returns true when it
		/// differs; most implementations also store the new version as a side effect.
		/// </summary>
		private delegate bool Validater( int version );
		/// <summary>
		/// Receives a table's raw records (null when the version is unchanged or the key is
		/// absent), stores non-null ones into cache.defines, and returns null in each shown
		/// implementation.
		/// </summary>
		private delegate Dictionary< string,object >[] Modifier( Dictionary< string,object >[] datas );
		/// <summary>
		/// Takes one raw record and adds what it describes to its table.
		/// </summary>
		private delegate void Setter( Dictionary< string,object > data );

		public MasterParam() {}

		/// <summary>
		/// Creation is lazy, so every map field starts null until masterConnect, a set* method or a
		/// lazy getter fills it.
		/// </summary>
		public static MasterParam instance()
		{
			if( instance_ == null )
			{
				instance_ = new MasterParam();
			}

			return instance_;
		}

		/// <summary>
		/// Handles one table slot for masterConnect: reads "&lt;tag&gt;-version" from the define
		/// map, asks the validater whether it changed, passes the raw records stored under get
		/// (only when changed) to the modifier, and returns whether the version changed.
		/// </summary>
		private bool setData(
			Dictionary<string, object> define, string tag, string get,
			Validater validater, Modifier modifer, Setter setter )
		{
			// The version must be present and boxed as int; a missing key throws
			// KeyNotFoundException and another type throws InvalidCastException, which
			// masterConnect logs with the tag and rethrows.
			int		version = (int)define[ tag + "-version" ];
			bool	valid	= validater( version );
			Dictionary<string, object>[] datas = null;

			// Records are read only for a changed version, so an unchanged table leaves datas null
			// and the modifier keeps what the cache already holds.
			if( valid && define.ContainsKey( get ) )
			{
				datas = define[ get ] as Dictionary<string, object>[];
			}

			// The modifier is called even when datas is null; each shown modifier then leaves the
			// cache untouched.
			datas = modifer( datas );

			// Returns the version check result, not whether records were found: a changed version
			// without a matching data key still reports an update.
			return valid;
		}

		/// <summary>
		/// Shared lazy loader for the Get* methods: a null or empty list is replaced by a new map
		/// built from defineOf()'s records, each converted by dataOf and keyed by idOf; a non-empty
		/// list is returned as is without reading the cache.
		/// </summary>
		private Dictionary< int, T > setMasterData<T>(
			Dictionary< int,T > list, System.Func<Dictionary< string,object >[]> defineOf,
			System.Func<Dictionary<string, object>, T> dataOf,
			System.Func<T, int> idOf )
		{
			// Emptiness doubles as the not-loaded marker, so a source with no records produces an
			// empty map and the rebuild runs again on every call.
			if( list == null || list.Count <= 0 )
			{
				list = new Dictionary< int, T >();

				// defineOf is evaluated only here, so the cache is read lazily; a null array makes
				// the foreach throw NullReferenceException.
				Dictionary< string,object >[] datas = defineOf();

				foreach( Dictionary< string,object > data in datas )
				{
					T newData = dataOf( data );
					// A repeated id throws ArgumentException here; the exception leaves the method
					// before the return, so the caller's field keeps its old, empty map.
					list.Add( idOf( newData ), newData );
				}
			}

			return list;
		}


		/// <summary>
		/// Adds a record keyed by id_; used for weapons, dolls and enemies, whose base type exposes
		/// id_ where the skill types expose id.
		/// </summary>
		private void setUnit<T>(Dictionary< int,T > list, T data) where T : game.data.UnitData
		{
			list.Add( data.id_, data );
		}

		private void setSkill<T>(Dictionary< int,T > list, T data) where T : game.data.SkillCommonData
		{
			list.Add( data.id, data );
		}

		private void setAI(  Dictionary< int,EnemyAIData > list, EnemyAIData data)
		{
			list.Add( data.id, data );
		}

		private void setParts(  Dictionary< int,EnemysPartsData > list, EnemysPartsData data)
		{
			list.Add( data.id, data );
		}

		/// <summary>
		/// Attaches a drop record to the parts entry named by its partsenemyid; that entry must
		/// already be in the map, or the indexer throws KeyNotFoundException, and a non-int value
		/// throws InvalidCastException.
		/// </summary>
		private void setPartsDrop( Dictionary< int,EnemysPartsData > list, Dictionary<string, object> data)
		{
			list[ (int)data["partsenemyid"] ].addDropItem( (Dictionary<string, object>)data );
		}

		private void setItem(  Dictionary< int,ItemData > list, ItemData data)
		{
			list.Add( data.id, data );
		}

		private void setMaterial(  Dictionary< int,MaterialData > list, MaterialData data)
		{
			list.Add( data.id, data );
		}

		private void setSummon(  Dictionary< int,SummonData > list, SummonData data)
		{
			list.Add( data.id, data );
		}

		private void setAnger(Dictionary< int,AngerData > list, AngerData data)
		{
			list.Add( data.id, data );
		}

		private void setAngerSet(Dictionary< int,AngerSetData > list, AngerSetData data)
		{
			list.Add( data.id, data );
		}


		private void setBackground( Dictionary< int,QuestBackground > list, QuestBackground data)
		{
			list.Add( data.id, data );
		}

		private void setGachaSet( Dictionary< int,GachaSetData > list, GachaSetData data)
		{
			list.Add( data.id, data );
		}

		private void setGacha( Dictionary< int,GachaData > list, GachaData data)
		{
			list.Add( data.id, data );
		}

		/// <summary>
		/// Processes the "Define#get" part of a server result: for each table slot it checks the
		/// version and moves changed raw records into the DefineCache, then saves the cache
		/// sections and advances progress if any slot changed.
		/// </summary>
		public void masterConnect( Dictionary<string, object> result, ref float progress )
		{
			// cache is captured by the validater and modifier lambdas below, which read and write
			// its versions and defines.
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			// Replacing every map with an empty one makes the Get* loaders treat it as unloaded,
			// so even tables whose version did not change are rebuilt from the cache on next
			// access.
			masterWeaponData_ = new Dictionary< int,WeaponData >();
			masterDollData_ = new Dictionary< int,DollData >();
			masterEnemyData_ = new Dictionary< int,EnemyData >();
			masterActiveSkillData_ = new Dictionary< int,ActiveSkillData >();
			masterPassiveSkillData_ = new Dictionary< int,PassiveSkillData >();
			masterSpecialBlowData_ = new Dictionary< int,SpecialBlowData >();
			masterEnemyAIData_ = new Dictionary< int,EnemyAIData >();
			masterEnemysPartsData_ = new Dictionary< int,EnemysPartsData >();
			masterItemData_ = new Dictionary< int,ItemData >();
			masterMaterialData_ = new Dictionary< int,MaterialData >();
			masterSummonData_ = new Dictionary< int,SummonData >();
			masterAngerData_ = new Dictionary< int,AngerData >();
			masterAngerSetData_ = new Dictionary< int,AngerSetData >();

			masterBackgroundData_ = new Dictionary< int,QuestBackground >();
			masterGachasData_ = new Dictionary< int,GachaData >();
			masterGachaSetsData_ = new Dictionary< int,GachaSetData >();

		// If the entry is not a string-keyed dictionary, define is null and the first version read
		// in setData throws NullReferenceException, which the loop logs and rethrows.
		Dictionary<string, object> define = result[ "Define#get" ] as Dictionary<string, object>;

		// validator
		Validater[] validater = new Validater[]
		{
			( int version ) =>
			{
				// The three arrays below must keep the order of kConnectKey and kGetKey, 17
				// entries each, since one idx indexes all five. Each validator reads the old
				// cached version first, then the assignment stores the new one and yields it, so
				// the comparison is old == new and == false turns it into "changed". Example:
				// cached 3, incoming 4 gives 3 == 4 false, false == false true, and weapons
				// becomes 4.
				return cache.versions.weapons == ( cache.versions.weapons = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.units == ( cache.versions.units = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.activeSkills == ( cache.versions.activeSkills = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.passiveSkills == ( cache.versions.passiveSkills = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.specialBlows == ( cache.versions.specialBlows = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.items == ( cache.versions.items = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.materials == ( cache.versions.materials = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.summons == ( cache.versions.summons = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.background == ( cache.versions.background = version ) == false;
			},
			( int version ) =>
			{
				// Slots 9 and 10 share the "Gachas-version" tag; this one compares without
				// storing, so slot 10 still sees the old cached value and gacha sets and gachas
				// update together. If this slot stored the version, slot 10 would compare new ==
				// new and skip the gacha records.
				return cache.versions.gachas == version == false;
			},
			( int version ) =>
			{
				return cache.versions.gachas == ( cache.versions.gachas = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.enemies == ( cache.versions.enemies = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.enemyAIs == ( cache.versions.enemyAIs = version ) == false;
			},
			( int version ) =>
			{
				// enemysParts and enemysPartsDrop both read "EnemysParts-version" but keep
				// separate cached versions, so each compares against its own last stored value.
				return cache.versions.enemysParts == ( cache.versions.enemysParts = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.enemysPartsDrop == ( cache.versions.enemysPartsDrop = version ) == false;
			},
			( int version ) =>
			{
				// angers and angersets likewise share the "EnemyAnger-version" tag with separate
				// cached versions.
				return cache.versions.angers == ( cache.versions.angers = version ) == false;
			},
			( int version ) =>
			{
				return cache.versions.angersets == ( cache.versions.angersets = version ) == false;
			}
		};

		// modifer
		Modifier[] modifier = new Modifier[]
		{
			( Dictionary< string,object >[] datas ) => {
				// Each modifier writes the records to its cache.defines slot only when setData
				// found them; null keeps the previously cached records.
				if( datas != null )
				{
					cache.defines.weapons = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.units = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.activeSkills = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.passiveSkills = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.specialBlows = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.items = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.materials = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.summons = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.backgrounds = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					// Slot 9 stores the GachaSets records and slot 10 the Gachas records, matching
					// kGetKey.
					cache.defines.gachaSets = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.gachas = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.enemies = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.enemyAIs = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.enemysParts = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.enemysPartsDrop = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.angers = datas;
				}
				return null;
			},
			( Dictionary< string,object >[] datas ) => {
				if( datas != null )
				{
					cache.defines.angersets = datas;
				}
				return null;
			}
		};

		// setter
		Setter[] setter = new Setter[]
		{
			( Dictionary< string,object > data ) => {
				setUnit<WeaponData>( masterWeaponData_, new WeaponData(data));
			},
			( Dictionary< string,object > data ) => {
				setUnit<DollData>( masterDollData_, new DollData(data));
			},
			( Dictionary< string,object > data ) => {
				setSkill<ActiveSkillData>( masterActiveSkillData_, new ActiveSkillData(data));
			},
			( Dictionary< string,object > data ) => {
				setSkill<PassiveSkillData>( masterPassiveSkillData_, new PassiveSkillData(data));
			},
			( Dictionary< string,object > data ) => {
				setSkill<SpecialBlowData>( masterSpecialBlowData_, new SpecialBlowData(data));
			},
			( Dictionary< string,object > data ) => {
				setItem( masterItemData_, new ItemData(data));
			},
			( Dictionary< string,object > data ) => {
				setMaterial( masterMaterialData_, new MaterialData(data));
			},
			( Dictionary< string,object > data ) => {
				setSummon( masterSummonData_, new SummonData(data));
			},
			( Dictionary< string,object > data ) => {
				setBackground( masterBackgroundData_, new QuestBackground(data));
			},
			( Dictionary< string,object > data ) => {
				setGachaSet( masterGachaSetsData_, new GachaSetData(data));
			},
			( Dictionary< string,object > data ) => {
				setGacha( masterGachasData_, new GachaData(data));
			},
			( Dictionary< string,object > data ) => {
				this.setUnit<EnemyData>( masterEnemyData_, new EnemyData(data));
			},
			( Dictionary< string,object > data ) => {
				setAI( masterEnemyAIData_, new EnemyAIData(data));
			},
			( Dictionary< string,object > data ) => {
				setParts( masterEnemysPartsData_, new EnemysPartsData(data));
			},
			( Dictionary< string,object > data ) => {
				setPartsDrop( masterEnemysPartsData_, data );
			},
			( Dictionary< string,object > data ) => {
				setAnger(masterAngerData_, new AngerData(data));
			},
			( Dictionary< string,object > data ) => {
				setAngerSet(masterAngerSetData_, new AngerSetData(data));
			}
		};

		// Set when at least one slot's version changed; gates the cache save below.
		bool	updated = false;

		// set data.
		foreach( int idx in game.Range.each( kConnectKey.Length ) )
		{
			// A failure in any slot logs that slot's tag and rethrows, so later slots are not
			// processed and no cache save happens.
			try
			{
				bool	bUpdate = setData(
					define,
					kConnectKey[ idx ], kGetKey[ idx ],
					validater[ idx ], modifier[ idx ], setter[ idx ] );

				if( bUpdate )
				{
					updated = true;
				}
			}
			catch
			{
				Debug.Log( kConnectKey[ idx ] );
				throw;
			}
		}

		// The four DefineCache sections are saved in a fixed order with progress raised between
		// saves; progress is left unchanged when no version changed.
		if( updated )
		{
			Debug.Log( "cacheSaveStart");
			game.common.ISingleton< game.save.DefineCache >.instance().content.save();

			progress = 0.2f;

			game.common.ISingleton< game.save.DefineCache >.instance().enemy.save();

			progress = 0.3f;

			game.common.ISingleton< game.save.DefineCache >.instance().parameter.save();

			progress = 0.4f;

			game.common.ISingleton< game.save.DefineCache >.instance().quest.save();

			Debug.Log( "cacheSaveEnd");
		}
	}

		/// <summary>
		/// Builds world objects from raw world records and flattens them: every area of every world
		/// goes into areas and every quest of every area into quests, each keyed by its own id. A
		/// repeated id anywhere throws ArgumentException from Dictionary.Add, leaving the maps
		/// partly filled.
		/// </summary>
		private void setQuestDataImpl( Dictionary< string,object >[] datas,
			Dictionary< int, QuestWorldData > worlds,
			Dictionary< int, QuestAreaData > areas,
			Dictionary< int, QuestData > quests )
		{
			foreach( Dictionary< string,object > data in datas )
			{
				QuestWorldData world = new QuestWorldData( data );

				foreach( QuestAreaData area in world.areas )
				{
					areas.Add( area.id, area );

					foreach( QuestData quest in area.quests )
					{
						quests.Add( quest.id, quest );
					}
				}

				{
					// The world is added after its areas and quests, so a duplicate area or quest
					// id aborts before the world is registered.
					worlds.Add( world.id, world );
				}
			}
		}

		/// <summary>
		/// Loads the main quest tree from a response with a "v" version and a "qd" array of world
		/// records, falling back to the cached records when the version is unchanged, then rebuilds
		/// all three quest maps and saves the quest cache section.
		/// </summary>
		public void setQuestData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			// dirty is true when the version differs; the new version is stored right after,
			// before any records are parsed.
			bool dirty = ( cache.versions.quests == version ) == false;

			cache.versions.quests = version;
			Dictionary<string, object>[] define = null;

			if( dirty && data.ContainsKey( "qd" ) )
			{
				define = data[ "qd" ] as Dictionary<string, object>[];
			}
			// Fresh records are written to cache.defines.quests and used; otherwise the cached
			// records are used. Example: cached version 5 and incoming 5 leave define null, so the
			// previous records are rebuilt.
			define = ( define != null ) ? cache.defines.quests = define : cache.defines.quests;

			// The maps are replaced on every call, not merged, so quests missing from the source
			// disappear.
			masterQuestData_ = new Dictionary< int, QuestWorldData >();
			masterQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
			masterQuestDataList_ = new Dictionary< int, QuestData >();

			setQuestDataImpl( define, masterQuestData_, masterQuestAreaDataList_, masterQuestDataList_ );

			game.common.ISingleton< game.save.DefineCache >.instance().quest.save();
		}

		/// <summary>
		/// Fragment variant where "qd" is one dictionary holding flat lists: it stores new data in
		/// DefineQuestFragmentCache and empties the three main quest maps, which
		/// GetMasterQuestData, GetMasterQuestAreaList and GetMasterQuestList then fill from that
		/// cache on next access.
		/// </summary>
		public void setQuestDataFragment( Dictionary< string,object > data )
		{
			game.save.DefineQuestFragmentCache cache = game.common.ISingleton< game.save.DefineQuestFragmentCache >.instance();

			int version = (int)data[ "v" ];
			// Unlike setQuestData, the cached version is updated only when new quest data is
			// saved, so a changed version without "qd" is compared again next time.
			bool dirty = ( cache.version == version ) == false;

			// Empty, non-null maps are required: the lazy getters fill them with Add and do not
			// create them.
			masterQuestData_ = new Dictionary< int, QuestWorldData >();
			masterQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
			masterQuestDataList_ = new Dictionary< int, QuestData >();

			Dictionary<string, object> questdata = null;
			if( dirty && data.ContainsKey( "qd" ) )
			{
				questdata = data[ "qd" ] as Dictionary<string, object>;
			}

			if( questdata != null )
			{
				Debug.Log("save");
				cache.version = version;
				cache.setFragmentQuest( questdata );
				cache.save();
			}
			else
			{
				// Nothing is parsed on this path; the cached fragment is read later by the
				// getters.
				Debug.Log("cache");
			}
		}

		/// <summary>
		/// Event fragment: resets the event area and quest maps, stores new "qd" data or falls back
		/// to the cached fragment, then fills both maps at once from its "questareas" and "quests"
		/// lists; the event world map is not touched.
		/// </summary>
		public void setEventQuestDataFragment( Dictionary< string,object > data )
		{
			game.save.DefineEventQuestFragmentCache cache = game.common.ISingleton< game.save.DefineEventQuestFragmentCache >.instance();

			int version = (int)data[ "v" ];
			bool dirty = ( cache.version == version ) == false;

			// The reset comes first so the Adds below start from empty maps and do not throw on
			// ids left from an earlier call.
			InitializeEventQuestData();

			Dictionary<string, object> questdata = null;
			if( dirty && data.ContainsKey( "qd" ) )
			{
				questdata = data[ "qd" ] as Dictionary<string, object>;
			}

			// With no fresh data the cached fragment is used; the version is stored only together
			// with newly saved data.
			if( questdata == null )
			{
				questdata = cache.fragmentQuest;
			}
			else
			{
				cache.version = version;
				cache.setFragmentQuest( questdata );
				cache.save();
			}

			// A missing key throws KeyNotFoundException, and a list of another type becomes null
			// through as and throws NullReferenceException in the foreach.
			Dictionary< string,object >[] areaDatas = questdata[ "questareas" ] as Dictionary< string,object >[];

			foreach( Dictionary< string,object > tmp in areaDatas )
			{
				QuestAreaData newData = new QuestAreaData(tmp);
				masterEventQuestAreaDataList_.Add( newData.id, newData );
			}

			Dictionary< string,object >[] questDatas = questdata[ "quests" ] as Dictionary< string,object >[];

			foreach( Dictionary< string,object > tmp in questDatas )
			{
				QuestData newData = new QuestData(tmp);
				masterEventQuestDataList_.Add( newData.id, newData );
			}
		}

		/// <summary>
		/// Replaces the event area and quest maps with new empty ones; maps handed out earlier keep
		/// their old contents.
		/// </summary>
		public void InitializeEventQuestData()
		{
			masterEventQuestDataList_ = null;
			masterEventQuestDataList_ = new Dictionary< int, QuestData >();

			masterEventQuestAreaDataList_ = null;
			masterEventQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
		}

		/// <summary>
		/// Sub quest fragment: resets the sub maps and stores new "qd" data with its version;
		/// GetMasterSubQuestAreaList and GetSubMasterQuestList fill the maps later from the sub
		/// fragment cache.
		/// </summary>
		public void setSubQuestDataFragment( Dictionary< string,object > data )
		{
			game.save.DefineSubQuestFragmentCache cache = game.common.ISingleton< game.save.DefineSubQuestFragmentCache >.instance();

			int version = (int)data[ "v" ];
			bool dirty = ( cache.version == version ) == false;

			InitializeSubQuestData();

			Dictionary<string, object> questdata = null;
			if( dirty && data.ContainsKey( "qd" ) )
			{
				questdata = data[ "qd" ] as Dictionary<string, object>;
			}

			if( questdata != null )
			{
				cache.version = version;
				cache.setFragmentQuest( questdata );
				cache.save();
			}
		}

		/// <summary>
		/// Gives the sub area and quest maps fresh empty instances, which the sub getters need
		/// because they Add into the existing map.
		/// </summary>
		public void InitializeSubQuestData()
		{
			masterSubQuestDataList_ = null;
			masterSubQuestDataList_ = new Dictionary< int, QuestData >();

			masterSubQuestAreaDataList_ = null;
			masterSubQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
		}

		/// <summary>
		/// Raid counterpart of setQuestData using the raids version and cached records; the new
		/// version is stored before parsing and the quest section is saved afterwards.
		/// </summary>
		public void setRaidQuestData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			bool dirty = ( cache.versions.raids == version ) == false;

			cache.versions.raids = version;
			Dictionary<string, object>[] define = null;

			if( dirty && data.ContainsKey( "qd" ) )
			{
				define = data[ "qd" ] as Dictionary<string, object>[];
			}

			// Fresh records replace cache.defines.raids; otherwise the cached raid records are
			// rebuilt.
			define = ( define != null ) ? cache.defines.raids = define : cache.defines.raids;

			masterRaidQuestData_ = new Dictionary< int, QuestWorldData >();
			masterRaidQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
			masterRaidQuestDataList_ = new Dictionary< int, QuestData >();

			setQuestDataImpl( define, masterRaidQuestData_, masterRaidQuestAreaDataList_, masterRaidQuestDataList_ );

			game.common.ISingleton< game.save.DefineCache >.instance().quest.save();
		}

		/// <summary>
		/// Event counterpart of setQuestData; it overwrites the event area and quest maps that
		/// setEventQuestDataFragment may have filled.
		/// </summary>
		public void setEventQuestData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			bool dirty = ( cache.versions.events == version ) == false;

			cache.versions.events = version;
			Dictionary<string, object>[] define = null;

			if( dirty && data.ContainsKey( "qd" ) )
			{
				define = data[ "qd" ] as Dictionary<string, object>[];
			}

			define = ( define != null ) ? cache.defines.events = define : cache.defines.events;

			masterEventQuestData_ = new Dictionary< int, QuestWorldData >();
			masterEventQuestAreaDataList_ = new Dictionary< int, QuestAreaData >();
			masterEventQuestDataList_ = new Dictionary< int, QuestData >();

			setQuestDataImpl( define, masterEventQuestData_, masterEventQuestAreaDataList_, masterEventQuestDataList_ );

			game.common.ISingleton< game.save.DefineCache >.instance().quest.save();
		}

		/// <summary>
		/// Loads the shrine set from "sd" (one dictionary), falling back to the cached one, then
		/// builds the present item map from its "define_presentitem" list and saves the content
		/// section.
		/// </summary>
		public void setShrineData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			int pre = cache.versions.shrines;
			// Same compare-and-store idiom as the masterConnect validators: the old value is read
			// first, so dirty means pre != version, and shrines now holds version.
			bool dirty = pre == ( cache.versions.shrines = version ) == false;

			Dictionary<string, object> define = null;

			if( dirty && data.ContainsKey( "sd" ) )
			{
				// A direct cast, so a value of another type throws InvalidCastException instead of
				// falling back to the cache.
				define = (Dictionary<string, object>)data[ "sd" ];
			}

			define = ( define != null ) ? cache.defines.shrines = define : cache.defines.shrines;

			masterShrineData_ = new ShrineDataSet(define );

			masterPresentItemData_ = new Dictionary< int,PresentItemData >();

			// Present items come from the same shrine dictionary, fresh or cached; a missing key
			// throws KeyNotFoundException.
			Dictionary< string,object >[] item = (Dictionary< string,object >[])define[ "define_presentitem" ];

			foreach( var tmp in item )
			{
				PresentItemData newData = new PresentItemData(tmp);
				masterPresentItemData_.Add( newData.id, newData );
			}

			game.common.ISingleton< game.save.DefineCache >.instance().content.save();
		}

		/// <summary>
		/// Loads mission data from "mmd" with the same version check and cache fallback as
		/// setShrineData, wrapping the result in a new MissionData.
		/// </summary>
		public void setMissionData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			int pre = cache.versions.missions;

			bool dirty = pre == ( cache.versions.missions = version ) == false;

			Dictionary<string, object> define = null;

			if( dirty && data.ContainsKey( "mmd" ) )
			{
				define = (Dictionary<string, object>)data[ "mmd" ];
			}

			define = ( define != null ) ? cache.defines.missions = define : cache.defines.missions;

			masterMissionData_ = new MissionData( define );
		}

		/// <summary>
		/// Loads banners from the "bbd" array, cached when the version is unchanged, and rebuilds
		/// the banner map keyed by id_; a repeated id throws from Add.
		/// </summary>
		public void setBannerData( Dictionary< string,object > data )
		{
			game.save.DefineCache cache = game.common.ISingleton< game.save.DefineCache >.instance();

			int version = (int)data[ "v" ];
			int pre = cache.versions.banners;

			bool dirty = pre == ( cache.versions.banners = version ) == false;

			Dictionary<string, object>[] define = null;

			if( dirty && data.ContainsKey( "bbd" ) )
			{
				define = (Dictionary<string, object>[])data[ "bbd" ];
			}

			define = ( define != null ) ? cache.defines.banners = define : cache.defines.banners;

			masterBannerData_ = new Dictionary< int,BannerData >();

			foreach( var tmp in define )
			{
				BannerData newData = new BannerData(tmp);
				masterBannerData_.Add( newData.id_, newData );
			}
		}

		/// <summary>
		/// Lazy getter: rebuilds from the content section's units only while the map is null or
		/// empty; masterConnect empties it, so the first call after a connect rebuilds.
		/// </summary>
		public Dictionary< int,DollData > GetMasterDollData()
		{
			masterDollData_ = setMasterData<DollData>( masterDollData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().content.units,
				o => new DollData( o ),
				o => o.id_ );

			return masterDollData_;
		}

		public Dictionary< int,EnemyData > GetMasterEnemyData()
		{
			masterEnemyData_ = setMasterData<EnemyData>( masterEnemyData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().enemy.enemies,
				o => new EnemyData( o ),
				o => o.id_ );

			return masterEnemyData_;
		}

		public Dictionary< int,WeaponData > GetMasterWeaponData() 
		{
			masterWeaponData_ = setMasterData<WeaponData>( masterWeaponData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().content.weapons,
				o => new WeaponData( o ),
				o => o.id_ );

			return masterWeaponData_;
		}

		/// <summary>
		/// Parts need their drops attached after the parts exist, so the check wraps both steps and
		/// drops are applied only in the call that rebuilds the map. Without the outer check each
		/// call would attach the drop records again to an already filled map.
		/// </summary>
		public Dictionary< int,EnemysPartsData > GetMasterEnemysPartsData() 
		{
			if( masterEnemysPartsData_ == null || masterEnemysPartsData_.Count <= 0 )
			{
				masterEnemysPartsData_ = setMasterData<EnemysPartsData>( masterEnemysPartsData_,
					() => game.common.ISingleton< game.save.DefineCache >.instance().enemy.enemysParts,
					o => new EnemysPartsData( o ),
					o => o.id );

				// Each drop looks up its parts entry by partsenemyid, so a drop for a parts id
				// missing from enemysParts throws KeyNotFoundException.
				foreach( Dictionary< string,object > data in game.common.ISingleton< game.save.DefineCache >.instance().enemy.enemysPartsDrop )
				{
					setPartsDrop( masterEnemysPartsData_, data );
				}
			}

			return masterEnemysPartsData_;
		}

		public Dictionary< int,EnemyAIData > GetMasterEnemyAIData() 
		{
			masterEnemyAIData_ = setMasterData<EnemyAIData>( masterEnemyAIData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().enemy.enemyAIs,
				o => new EnemyAIData( o ),
				o => o.id );

			return masterEnemyAIData_;
		}

		public Dictionary< int,ActiveSkillData > GetMasterActiveSkillData() 
		{
			masterActiveSkillData_ = setMasterData<ActiveSkillData>( masterActiveSkillData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().parameter.activeSkills,
				o => new ActiveSkillData( o ),
				o => o.id );

			return masterActiveSkillData_;
		}

		public Dictionary< int,PassiveSkillData > GetMasterPassiveSkillData() 
		{
			masterPassiveSkillData_ = setMasterData<PassiveSkillData>( masterPassiveSkillData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().parameter.passiveSkills,
				o => new PassiveSkillData( o ),
				o => o.id );

			return masterPassiveSkillData_;
		}

		public Dictionary< int,SpecialBlowData > GetMasterSpecialBlowData() 
		{
			masterSpecialBlowData_ = setMasterData<SpecialBlowData>( masterSpecialBlowData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().parameter.specialBlows,
				o => new SpecialBlowData( o ),
				o => o.id );

			return masterSpecialBlowData_;
		}

		public Dictionary< int,ItemData > GetItemData() 
		{
			masterItemData_ = setMasterData<ItemData>( masterItemData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().content.items,
				o => new ItemData( o ),
				o => o.id );

			return masterItemData_;
		}

		public Dictionary< int,MaterialData > GetMaterialData() 
		{
			masterMaterialData_ = setMasterData<MaterialData>( masterMaterialData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().content.materials,
				o => new MaterialData( o ),
				o => o.id );

			return masterMaterialData_;

		}

		/// <summary>
		/// No lazy load: returns null until setShrineData has run.
		/// </summary>
		public Dictionary< int,PresentItemData > GetMasterPresentItemData()
		{
			return masterPresentItemData_;
		}

		public Dictionary< int,SummonData > GetMasterSummonData() 
		{
			masterSummonData_ = setMasterData<SummonData>( masterSummonData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().content.summons,
				o => new SummonData( o ),
				o => o.id );

			return masterSummonData_;
		}

		public Dictionary< int,AngerData > GetMasterAngerData() 
		{
			masterAngerData_ = setMasterData<AngerData>( masterAngerData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().enemy.angers,
				o => new AngerData( o ),
				o => o.id );

			return masterAngerData_;
		}

		public Dictionary< int,AngerSetData > GetMasterAngerSetData() 
		{
			masterAngerSetData_ = setMasterData<AngerSetData>( masterAngerSetData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().enemy.angersets,
				o => new AngerSetData( o ),
				o => o.id );

			return masterAngerSetData_;
		}

		/// <summary>
		/// Fills an empty main world map from the quest fragment cache's "questworlds" list. The
		/// map must already exist, as setQuestData and setQuestDataFragment create it; only
		/// emptiness triggers loading.
		/// </summary>
		public Dictionary< int,QuestWorldData > GetMasterQuestData() 
		{
			if( masterQuestData_ == null || masterQuestData_.Count == 0 )
			{
				Dictionary < string, object >[] worlds = game.common.ISingleton< game.save.DefineQuestFragmentCache >.instance().fragmentQuest[ "questworlds" ] as Dictionary < string, object >[];

				foreach( Dictionary< string,object > data in worlds )
				{
					QuestWorldData world = new QuestWorldData( data );
					masterQuestData_.Add( world.id, world );
				}
			}

			return masterQuestData_;
		}

		/// <summary>
		/// Returns what setRaidQuestData built, or null before it runs; no lazy load.
		/// </summary>
		public Dictionary< int,QuestWorldData > GetMasterRaidQuestData() 
		{
			return masterRaidQuestData_;
		}

		public Dictionary< int,QuestWorldData > GetMasterEventQuestData() 
		{
			return masterEventQuestData_;
		}

		/// <summary>
		/// Area counterpart of GetMasterQuestData, reading the flat "questareas" list from the
		/// fragment cache rather than walking worlds.
		/// </summary>
		public Dictionary< int,QuestAreaData > GetMasterQuestAreaList() 
		{
			if( masterQuestAreaDataList_ == null || masterQuestAreaDataList_.Count == 0 )
			{
				Dictionary < string, object >[] areas = game.common.ISingleton< game.save.DefineQuestFragmentCache >.instance().fragmentQuest[ "questareas" ] as Dictionary < string, object >[];

				foreach( Dictionary< string,object > data in areas )
				{
					QuestAreaData world = new QuestAreaData( data );
					masterQuestAreaDataList_.Add( world.id, world );
				}
			}

			return masterQuestAreaDataList_;
		}

		public Dictionary< int,QuestAreaData > GetMasterRaidQuestAreaList() 
		{
			return masterRaidQuestAreaDataList_;
		}
		public Dictionary< int,QuestAreaData > GetMasterEventQuestAreaList() 
		{
			return masterEventQuestAreaDataList_;
		}

		public Dictionary< int,QuestData > GetMasterQuestList() 
		{
			if( masterQuestDataList_ == null || masterQuestDataList_.Count == 0 )
			{
				Dictionary < string, object >[] quests = game.common.ISingleton< game.save.DefineQuestFragmentCache >.instance().fragmentQuest[ "quests" ] as Dictionary < string, object >[];

				foreach( Dictionary< string,object > data in quests )
				{
					QuestData world = new QuestData( data );
					masterQuestDataList_.Add( world.id, world );
				}
			}

			return masterQuestDataList_;
		}

		/// <summary>
		/// Sub quest areas loaded lazily from DefineSubQuestFragmentCache; InitializeSubQuestData
		/// or setSubQuestDataFragment must have created the map.
		/// </summary>
		public Dictionary< int,QuestAreaData > GetMasterSubQuestAreaList() 
		{
			if( masterSubQuestAreaDataList_ == null || masterSubQuestAreaDataList_.Count == 0 )
			{
				Dictionary < string, object >[] areas = game.common.ISingleton< game.save.DefineSubQuestFragmentCache >.instance().fragmentQuest[ "questareas" ] as Dictionary < string, object >[];

				foreach( Dictionary< string,object > data in areas )
				{
					QuestAreaData world = new QuestAreaData( data );
					masterSubQuestAreaDataList_.Add( world.id, world );
				}
			}

			return masterSubQuestAreaDataList_;
		}

		public Dictionary< int,QuestData > GetSubMasterQuestList() 
		{
			if( masterSubQuestDataList_ == null || masterSubQuestDataList_.Count == 0 )
			{
				Dictionary < string, object >[] quests = game.common.ISingleton< game.save.DefineSubQuestFragmentCache >.instance().fragmentQuest[ "quests" ] as Dictionary < string, object >[];

				foreach( Dictionary< string,object > data in quests )
				{
					QuestData world = new QuestData( data );
					masterSubQuestDataList_.Add( world.id, world );
				}
			}

			return masterSubQuestDataList_;
		}

		public Dictionary< int,QuestData > GetMasterRaidQuestList() 
		{
			return masterRaidQuestDataList_;
		}

		public Dictionary< int,QuestData > GetMasterEventQuestList() 
		{
			return masterEventQuestDataList_;
		}

		/// <summary>
		/// Rebuilds from cache.defines.backgrounds, the same slot the masterConnect modifiers
		/// write.
		/// </summary>
		public Dictionary< int,QuestBackground > GetMasterBackgroundData()
		{
			masterBackgroundData_ = setMasterData<QuestBackground>( masterBackgroundData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().defines.backgrounds,
				o => new QuestBackground( o ),
				o => o.id );

			return masterBackgroundData_;
		}

		public ShrineDataSet GetMasterShrineData()
		{
			return masterShrineData_;
		}

		public MissionData GetMasterMissionData()
		{
			return masterMissionData_;
		}


		public Dictionary< int,BannerData > GetMasterBannerData()
		{
			return masterBannerData_;
		}

		/// <summary>
		/// Rebuilds from cache.defines.gachas, the slot written by the slot-10 modifier in
		/// masterConnect.
		/// </summary>
		public Dictionary< int,GachaData > GetMasterGacha()
		{
			masterGachasData_ = setMasterData<GachaData>( masterGachasData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().defines.gachas,
				o => new GachaData( o ),
				o => o.id );

			return masterGachasData_;
		}

		public Dictionary< int,GachaSetData > GetMasterGechaSet()
		{
			masterGachaSetsData_ = setMasterData<GachaSetData>( masterGachaSetsData_,
				() => game.common.ISingleton< game.save.DefineCache >.instance().defines.gachaSets,
				o => new GachaSetData( o ),
				o => o.id );

			return masterGachaSetsData_;
		}

		/// <summary>
		/// Resolves a display name from an ItemType code and id: table-backed types read the name
		/// from their master map, while currency-like types return fixed strings. An id absent from
		/// its table throws KeyNotFoundException from the indexer.
		/// </summary>
		public string GetItemName( int type, int id )
		{
			game.data.types.ItemType kind = (game.data.types.ItemType)type;
			switch( kind )
			{
				case game.data.types.ItemType.kItem:
					return GetItemData()[ id ].name;
				case game.data.types.ItemType.kMaterial:
					return GetMaterialData()[ id ].name;
				case game.data.types.ItemType.kMoney:
					return "コイン";
				case game.data.types.ItemType.kPresent:
					// Present names come from the map setShrineData fills; before that call the
					// map is null.
					return GetMasterPresentItemData()[ id ].name;
				case game.data.types.ItemType.kSummon:
					return GetMasterSummonData()[ id ].name;
				case game.data.types.ItemType.kUnit:
					return GetMasterDollData()[ id ].name_;
				case game.data.types.ItemType.kWeapon:
					return GetMasterWeaponData()[ id ].name_;
				case game.data.types.ItemType.kCrystal:
					return "神晶石";
				case game.data.types.ItemType.kFriendPoint:
					return "フレンドポイント";
				case game.data.types.ItemType.kRaidPoint:
					return "レイドポイント";
			}

			// Any type value outside the handled cases, including values not defined in the enum,
			// logs an error with type and id and returns an empty string.
			Debug.LogError( "不正アイテムID:" + type + "/" + id );
			return string.Empty;
		}
	}    //MasterParam
}
