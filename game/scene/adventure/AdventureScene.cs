/*
 * Plays a scripted story scene, taking the scenario choice from incoming parcels or, for an
 * optional event, from the player's active quest. onStart picks the scenario, loads its pack, then
 * calls startScriptEngine. startScriptEngine builds lookups for the characters, backgrounds, BGM,
 * SE and voices the pack uses and registers the engine controllers. It then preloads SpriteStudio
 * animations and starts the engine with endScriptEngine as the finish callback. endScriptEngine
 * frees what was loaded, stops sound and changes to the scene named by the incoming "nextScene"
 * parcel. The UI button handlers forward to the engine; opening the backlog pauses controller
 * coroutines and closing it resumes them.
 */
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.spritestudio;
using game.scene.map;
using game.scene.menu;
using game.scene.loader;
using game.scene.main;
using game.scriptEngine;
using game.character;
using game.data;
using game.util;
using game.save;
using game.data.types;
using daltalor;

namespace game.scene.adventure
{
// The scene's object carries the script engine beside the scene (init fetches it).
[RequireComponent(typeof(ScriptEngine))]
public class AdventureScene : SceneBase<AdventureScene>
{
	//-------------------------------------------------------
	// プロパティ

	public static readonly SceneName moniker = (SceneName)"adventure";

	protected override bool isRequireResident
	{
		get { return false; }
	}



	//-------------------------------------------------------
	// Publicメソッド

	public void onMessageButtonPressed()
	{
		// Each press asks the engine to move on by one script index.
		engine_.goNextScriptIndex ();
	}

	public void onSkipButtonPressed()
	{
		// Asks the engine to finish the whole scenario at once.
		engine_.finishScenario ();
	}

	public void onBackLogButtonPressed()
	{
		engine_.showBacklog ();
		
		// These ids must stay the same as the list in onBackLogCloseButtonPressed, or a controller
		// paused here is never resumed.
		List<string> controllerIds = new List<string> ();
		controllerIds.Add ("Balloon");
		controllerIds.Add ("Bg");
		controllerIds.Add ("Chara");
		controllerIds.Add ("MessageBoxScroll");
		controllerIds.Add ("Message");
		controllerIds.Add ("MiniChara");
		controllerIds.Add ("ScreenSwitch");


		Dictionary<string, ControllerBase> commandController = engine_.getCommandController (controllerIds.ToArray ());
		// Only controllers the engine returns for these ids get the flag; an id it does not return
		// is passed over.
		foreach (var target in commandController.Keys) {
			commandController[target].IsCoroutineStop_ = true;
		}
	}

	/// <summary>
	/// Undoes onBackLogButtonPressed by hiding the backlog and clearing the pause flag on the same
	/// controllers.
	/// </summary>
	public void onBackLogCloseButtonPressed()
	{
		engine_.hideBacklog ();
		
		List<string> controllerIds = new List<string> ();
		controllerIds.Add ("Balloon");
		controllerIds.Add ("Bg");
		controllerIds.Add ("Chara");
		controllerIds.Add ("MessageBoxScroll");
		controllerIds.Add ("Message");
		controllerIds.Add ("MiniChara");
		controllerIds.Add ("ScreenSwitch");

		Dictionary<string, ControllerBase> commandController = engine_.getCommandController (controllerIds.ToArray ());
		foreach (var target in commandController.Keys) {
			commandController[target].IsCoroutineStop_ = false;
		}
	}



	//-------------------------------------------------------
	// 継承メソッド

	protected override void onStart (Parcels parcels)
	{
		// Unloads unused assets and drops cached textures found under these three keys before the
		// scenario assets are loaded.
		Resources.UnloadUnusedAssets ();

		TextureHolder.instance ().disposeFindTexture ("enemy");
		TextureHolder.instance ().disposeFindTexture ("sozai");
		TextureHolder.instance ().disposeFindTexture ("banner");

		// These stay 0, which names part "A" of chapter 0 story 0, when there are no parcels and
		// the optional-event branch is not taken.
		int chapter=0;
		int story=0;
		int part=0;

		// Flags are reset before the parcels are read, so a missing parcel falls back to a normal
		// scenario.
		isSubScenario_ = false;	//default
		isTutorial1_ = false;
		isTutorial2_ = false;

		// init already stops port 0; both ports are stopped because commandPlayBGM alternates
		// between 0 and 1.
		init();

		stopBgm(0);
		stopBgm(1);

		// These defaults are what endScriptEngine forwards when no parcels arrive; nextScene_ is
		// not reset here.
		friendDoll_ = null;
		questType_ = -1;
		nonce_ = string.Empty;

		// Each obtain call gets the value to fall back on; chapter, story and part fall back to
		// their current 0.
		if(parcels != null) {
			Parcel lastSceneParam = parcels.get("isSubScenario");
			isSubScenario_ = lastSceneParam.obtain<bool> (false);

			Parcel isTutorial1Param = parcels.get("isTutorial1");
			isTutorial1_ = isTutorial1Param.obtain<bool> (false);

			Parcel isTutorial2Param = parcels.get("isTutorial2");
			isTutorial2_ = isTutorial2Param.obtain<bool> (false);

			Parcel chapterParam = parcels.get("chapter");
			chapter = chapterParam.obtain<int>(chapter);

			Parcel storyParam = parcels.get("story");
			story = storyParam.obtain<int> (story);

			Parcel partParam = parcels.get ("part");
			part = partParam.obtain <int> (part);

			Parcel friendDollParam = parcels.get("friendDoll");
			// With no friend doll in the parcels, a new Kajitama(1) is used.
			friendDoll_ = friendDollParam.obtain<Kajitama> (new Kajitama(1));

			Parcel questTypeParam = parcels.get("questType");
			questType_ = questTypeParam.obtain<int> (-1);

			Parcel nonceParam = parcels.get("nonce");
			nonce_ = nonceParam.obtain<string> (string.Empty);

			Parcel nextSceneParam = parcels.get("nextScene");
			// nextScene_ is read with no fallback argument, and endScriptEngine routes by it.
			nextScene_ = nextSceneParam.obtain<SceneName> ();
		}

		//任意イベントの場合
		if(questType_ == 0 && !(isTutorial1_ || isTutorial2_)) {

			// Quest ids come in blocks of 30 per chapter and 5 per story. Within a story, offsets
			// 0–1 map to part 0, 2–3 to part 1 and 4 to part 2. For id 37: chapter 36/30+1 = 2,
			// story (36%30)/5+1 = 2, part (6%5)/2 = 0.
			int activeQuestId = PlayerParam.instance ().activeQuest;

			//round1の為に処理追加
			if(activeQuestId == 0) {
				// Quest id 0 is treated as quest 1, so the master list lookup below uses id 1.
				activeQuestId = 1;
			}

			Debug.Log ("activeQuest = " + activeQuestId);
			chapter 	= (activeQuestId - 1) / 30 + 1;
			story 		= ((activeQuestId - 1) % 30) / 5 + 1;
			part 		= (((activeQuestId -1) % 30) % 5) / 2;

			Debug.Log ("chapter = " + chapter);
			Debug.Log ("story =" + story);
			Debug.Log ("part = " + part);

			QuestData questData = MasterParam.instance().GetMasterQuestList()[activeQuestId];

			//クリアされている最終クエストならパートを1進める
			QuestStatus progress = ISingleton<QuestProgress>.instance().getProgress(activeQuestId);
			// Only a cleared quest that is the fifth of its story moves to the next part. For id
			// 35: chapter 2, story 1, part 4/2 = 2, and if cleared, part 3, which gives scenario
			// letter D.
			if(progress == QuestStatus.kCleared) {

				if (activeQuestId % 5 == 0) {
					part += 1;
				}			
			}
		}

		// Parts 26 to 29 are markers for special scenarios rather than letters. The flags set here
		// override the generated name in preloadScenarioPack; preloadSubScenarioPack ignores them.
		if (part == 26) {
			isTutorial1_ = true;
		} else if (part == 27) {
			isTutorial2_ = true;
		} else if (part == 28) {
			isTest1_ = true;
		} else if (part == 29) {
			isTest2_ = true;
		}


		// Coming from the debug scene, the pack is loaded synchronously from Resources; otherwise
		// it goes through the async loader.
		if(nextScene_ == AdventureDebugScene.moniker)
		{
			if(isSubScenario_)
			{
				// startScriptEngine runs once pack_ has been assigned, even if the load gave null.
				preloadSubScenarioPack (chapter, story, part, startScriptEngine, true);
			}
			else
			{
				preloadScenarioPack (chapter, story, part, startScriptEngine, true);
			}

		}
		else
		{
			if(isSubScenario_)
			{
				preloadSubScenarioPack (chapter, story, part, startScriptEngine);
			}
			else
			{
				preloadScenarioPack (chapter, story, part, startScriptEngine);
			}
		}
			
	}



	protected override void onUpdate()
	{

	}

	protected override void onLeave()
	{

	}

	/// <summary>
	/// Sets up display, sound and engine state, and must run before any controller is registered on
	/// engine_.
	/// </summary>
	public void init ()
	{
		// activeBGMPort_ = -1 means no BGM has played yet, so the first commandPlayBGM plays
		// without a crossfade.
		UiResidentScene.hide (true);
		stopBgm(0);
		activeBGMPort_ = -1;


		// The RequireComponent attribute on the class ensures this component is present on the
		// same object.
		engine_ = gameObject.GetComponent<ScriptEngine>();
		engine_.init(commandPlaySE);
	}

	private void initDollList (Dictionary<string, DefineCharaData.Param> defineCharaDictionary)
	{
		// Builds one Kajitama per defined character, keyed by the script's character name; the
		// keys come from a dictionary, so Add cannot see a duplicate.
		dollList_ = new Dictionary<string, Kajitama> ();
		foreach (var target in defineCharaDictionary.Keys) {
			DefineCharaData.Param charaParam = defineCharaDictionary[target];
			Kajitama kajitama = new Kajitama (charaParam.id_);

			// Every doll is equipped with the same weapon id.
			Weapon weapon = new Weapon (11001);

			kajitama.equipWeapon (weapon);

			dollList_.Add (target, kajitama);
		}
	}

	private void initEmotionList()
	{
		// Five emotion categories map to SpriteStudio prefab names. preloadSSTexture preloads
		// them, commandCreateSSEmotion plays them, and endScriptEngine unloads them.
		emotionList_ = new Dictionary<CharaData.CharaEmotionCategory, string> ();
		emotionList_.Add (CharaData.CharaEmotionCategory.Heart, "emotion_heart_ssa");
		emotionList_.Add (CharaData.CharaEmotionCategory.Ikari, "emotion_ikari_ssa");
		emotionList_.Add (CharaData.CharaEmotionCategory.Onpu, "emotion_onpu_ssa");
		emotionList_.Add (CharaData.CharaEmotionCategory.Surprise, "emotion_surprise_ssa");
		emotionList_.Add (CharaData.CharaEmotionCategory.Sweat, "emotion_sweat_ssa");
	}

	private void initEngineController (Dictionary<string, DefineCharaData.Param> defineCharaDictionary, Dictionary<string, DefineBgData.Param> defineBgDictionary, Dictionary<string, DefineBGMData.Param> defineBGMDictionary, Dictionary<string, DefineSEData.Param> defineSEDictionary, Dictionary<string, DefineVoiceData.Param> defineVoiceDictionary)
	{
		// Each controller is initialised with its parent object and callbacks, then added to the
		// engine. Those that resolve script names get their definition lookup through initDefine
		// after being added.
		MessageBoxScrollController messageBoxScrollController = new MessageBoxScrollController ();
		messageBoxScrollController.init (leftTop_, messagePrefab_, getAdventureSprite);
		engine_.addController (messageBoxScrollController);
		messageBoxScrollController.initDefine (defineCharaDictionary);

		MessageDataController messageDataController = new MessageDataController ();
		messageDataController.init (leftTop_);
		engine_.addController (messageDataController);

		CharaDataController charaDataController = new CharaDataController ();
		charaDataController.init (leftTop_, leftTopSSEmotion_, commandCreateSSEmotion, getAdventureSprite, standingCharaPrefab_);
		engine_.addController (charaDataController);
		charaDataController.initDefine (defineCharaDictionary);

		MiniCharaController miniCharaController = new MiniCharaController ();
		miniCharaController.init (leftTopSSMiniChara_, commandCreateSSMiniChara);
		engine_.addController (miniCharaController);

		BalloonDataController balloonDataController = new BalloonDataController ();
		balloonDataController.init (leftTop_);
		engine_.addController (balloonDataController);

		BgDataController bgDataController = new BgDataController ();
		bgDataController.init (leftTopBack_, getAdventureSprite);
		engine_.addController (bgDataController);
		bgDataController.initDefine (defineBgDictionary);

		SelectButtonController selectButtonController = new SelectButtonController ();
		EventDelegate eventDelegate = new EventDelegate ();
		eventDelegate.Set (this, "commandSelectButtonEvent");
		selectButtonController.init (leftTop_, selectButtonPrefab_, eventDelegate);
		engine_.addController (selectButtonController);

		ScreenSwitchController screenSwitchController = new ScreenSwitchController ();
		screenSwitchController.init (leftTopTop_);
		engine_.addController (screenSwitchController);

		ScreenEffectController screenEffectController = new ScreenEffectController ();
		screenEffectController.init (shaderList_);
		engine_.addController (screenEffectController);

		BackDropDataController backDropDataController = new BackDropDataController ();
		backDropDataController.init (leftTopBack_);
		engine_.addController (backDropDataController);

		BGMDataController bgmDataController = new BGMDataController ();
		// The BGM controller receives play, stop and volume callbacks; stop fades out whichever
		// port is active at call time, with a fade of 0.
		bgmDataController.init (commandPlayBGM, () => {
			sound_.stopBGM (activeBGMPort_,0);
		}, (volume) => {
			setVolume(volume);
		});
		engine_.addController (bgmDataController);
		bgmDataController.initDefine (defineBGMDictionary);

		SEDataController seDataController = new SEDataController ();
		seDataController.init (commandPlaySE);
		engine_.addController (seDataController);
		seDataController.initDefine (defineSEDictionary);

		VoiceDataController voiceDataController = new VoiceDataController ();
		// Voice stop and playing checks go straight to the sound manager.
		voiceDataController.init (commandPlayVoice, sound_.stop, sound_.isPlaying);
		engine_.addController (voiceDataController);
		voiceDataController.initDefine (defineVoiceDictionary);

		BackLogController backLogController = new BackLogController ();
		backLogController.init (leftTopTop_, logMessagePrefab_);
		engine_.addController (backLogController);
	}

	/// <summary>
	/// Queues animation loads for every doll and emotion, then calls onPreloadFinish after the
	/// async load, or at once if nothing was queued.
	/// </summary>
	private void preloadSSTexture(System.Action onPreloadFinish)
	{
		List<AsyncLoader.Information> informationList = new List<AsyncLoader.Information> ();
		List<AsyncLoader.TexturePack> texturePackList = new List<AsyncLoader.TexturePack> ();

		foreach (var target in dollList_.Keys) {
			Kajitama doll = dollList_ [target];
			// The uid is written back to the doll; endScriptEngine and commandCreateSSMiniChara
			// depend on this same "adventure:" + name form.
			string uid = "adventure:" + doll.name;
			doll.uid = uid;

			// A doll whose texture is already held under its uid is neither reloaded nor given a
			// new texture pack.
			if (TextureHolder.instance ().find (uid) == null) {
				informationList.Add (new AsyncLoader.Information (CustomSsAssetDataBase.getPath(doll.getFlatMotion()), typeof(SsAnimation)));

				// A placeholder texture is registered under the uid before loading, so a later
				// doll with the same name finds it and is skipped.
				TextureHolder.instance ().add (doll.uid, AsyncLoader.TexturePack.defaultTexture);

				AsyncLoader.TexturePack texturePack = makePackedAdventureTextureRule (doll);
				texturePackList.Add (texturePack);
			}
		}

		// Emotion animations are queued on every call with no cache check.
		foreach (var target in emotionList_.Keys) {
			string prefabName = emotionList_ [target];

			informationList.Add (new AsyncLoader.Information (CustomSsAssetDataBase.getPath(prefabName), typeof(SsAnimation)));
		}

		if (informationList.Count > 0) {

			Debug.Log("begin preload.");

			loadAsync (informationList, texturePackList, onPreloadFinish);

		} else {

			if (onPreloadFinish != null) {
				onPreloadFinish ();
			}
		}
	}

	/// <summary>
	/// Builds the scenario name, then loads the pack into pack_ before calling onPreloadFinish. The
	/// tutorial and test flags take precedence, in that order, over the chapter, story and part
	/// numbers.
	/// </summary>
	private void preloadScenarioPack (int chapter, int story, int part, System.Action onPreloadFinish, bool debug = false)
	{
		string scenarioName = string.Empty;

		if (isTutorial1_) {
			scenarioName = "Tutorial_01";
		} else if (isTutorial2_) {
			scenarioName = "Tutorial_02";
		} else if(isTest1_) {
			scenarioName = "Test_01";
		} else if(isTest2_) {
			scenarioName = "Test_02";
		} else {
			// For chapter 2, story 3, part 1 the name is "Scenario_02_03_B".
			scenarioName = "Scenario";															// ヘッダ
			scenarioName += "_" + string.Format ("{0:D2}", chapter);							// 章
			scenarioName += "_" + string.Format ("{0:D2}", story);								// 話
			// part 0 gives 'A', 1 gives 'B' and 3 gives 'D'.
			scenarioName += "_" + System.Convert.ToChar (part + 'A');							// パート
		}
			
		// The debug path loads the pack folder's "ScenarioPack" asset directly. A missing asset
		// leaves pack_ null, which startScriptEngine handles.
		if(debug) {
			Debug.Log("debug load: scenario = "+scenarioName);

			string path = "scenario/" + scenarioName + "/" + "ScenarioPack";

			pack_ = (ScenarioDataPack)Resources.Load (path);

			if(onPreloadFinish!=null) {
				onPreloadFinish ();
			}
		} else {
			Debug.Log("async load: scenario = "+scenarioName);
			List<AsyncLoader.Information> informationList = new List<AsyncLoader.Information>();

			string path = "scenario/" + scenarioName;

			informationList.Add(new AsyncLoader.Information(path, typeof(ScenarioDataPack)));
			loadAsync(informationList, ()=>{
				// The "as" cast leaves pack_ null if the loaded object is missing or not a
				// ScenarioDataPack.
				pack_ = PreloadHolder.get(path) as ScenarioDataPack;
				if(onPreloadFinish!=null) {
					onPreloadFinish ();
				}
			});
		}
	}

	/// <summary>
	/// Works like preloadScenarioPack for sub-scenarios, with no tutorial or test override.
	/// </summary>
	private void preloadSubScenarioPack (int chapter, int story, int part, System.Action onPreloadFinish, bool debug = false)
	{
		string scenarioName = "SScenario";		//ヘッダ
		// The chapter here is padded to four digits: chapter 12, story 3, part 0 gives
		// "SScenario_0012_03_A".
		scenarioName += "_" + string.Format ("{0:D4}", chapter);		//章
		scenarioName += "_" + string.Format ("{0:D2}", story);		//話
		scenarioName += "_" + System.Convert.ToChar (part + 'A');

		if(debug) {
			Debug.Log("debug load: scenario = "+scenarioName);

			string path = "scenario/" + scenarioName + "/" + "ScenarioPack";

			pack_ = (ScenarioDataPack)Resources.Load (path);

			if(onPreloadFinish!=null) {
				onPreloadFinish ();
			}
		} else {
			Debug.Log("async load: scenario = "+scenarioName);
			List<AsyncLoader.Information> informationList = new List<AsyncLoader.Information>();

			string path = "scenario/" + scenarioName;

			informationList.Add(new AsyncLoader.Information(path, typeof(ScenarioDataPack)));
			loadAsync(informationList, ()=>{
				pack_ = PreloadHolder.get(path) as ScenarioDataPack;
				if(onPreloadFinish!=null) {
					onPreloadFinish ();
				}
			});
		}
	}

	/// <summary>
	/// Each of these loaders reads its definition table from Resources on every call.
	/// </summary>
	private DefineCharaData loadDefineCharaData ()
	{
		string resourcePath = "scenario/Define/DefineCharaData";
		DefineCharaData defineCharaData = (DefineCharaData)Resources.Load (resourcePath);

		return defineCharaData;

	}

	private DefineBgData loadDefineBgData ()
	{
		string resourcePath = "scenario/Define/DefineBgData";
		DefineBgData defineBgData = (DefineBgData)Resources.Load (resourcePath);
		return defineBgData;
	}

	private DefineBGMData loadDefineBGMData ()
	{
		string resourcePath = "scenario/Define/DefineBGMData";
		DefineBGMData defineBGMData = (DefineBGMData)Resources.Load (resourcePath);
		return defineBGMData;
	}

	private DefineSEData loadDefineSEData ()
	{
		string resourcePath = "scenario/Define/DefineSEData";
		DefineSEData defineSEData = (DefineSEData)Resources.Load (resourcePath);
		return defineSEData;
	}

	private DefineVoiceData loadDefineVoiceData ()
	{
		string resourcePath = "scenario/Define/DefineVoiceData";
		DefineVoiceData defineVoiceData = (DefineVoiceData)Resources.Load (resourcePath);
		return defineVoiceData;
	}

	/// <summary>
	/// For each character name the pack uses, takes the first definition with the same name_.
	/// Unmatched names are left out. A name listed twice in the pack makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<string, DefineCharaData.Param> createDefineCharaDictionary (ScenarioDataPack pack)
	{
		DefineCharaData defineCharaData = loadDefineCharaData ();

		Dictionary<string, DefineCharaData.Param> defineCharaDictionary = new Dictionary<string, DefineCharaData.Param> ();
		foreach (var use in pack.useChara_.getList()) {
			foreach (var define in defineCharaData.getList ()) {
				if (define.name_ == use) {
					defineCharaDictionary.Add (use, define);
					break;
				}
			}
		}

		return defineCharaDictionary;
	}

	/// <summary>
	/// Same matching as createDefineCharaDictionary, over the pack's background names.
	/// </summary>
	private Dictionary<string, DefineBgData.Param> createDefineBgDictionary (ScenarioDataPack pack)
	{
		DefineBgData defineBgData = loadDefineBgData ();

		Dictionary<string, DefineBgData.Param> defineBgDictionary = new Dictionary<string, DefineBgData.Param> ();
		foreach (var use in pack.useBg_.getList()) {
			foreach (var define in defineBgData.getList ()) {
				if (define.name_ == use) {
					defineBgDictionary.Add (use, define);
					break;
				}
			}
		}

		return defineBgDictionary;
	}

	/// <summary>
	/// Same matching, over the pack's BGM names; BGMDataController resolves names through this
	/// table.
	/// </summary>
	private Dictionary<string, DefineBGMData.Param> createDefineBGMDictionary (ScenarioDataPack pack)
	{
		DefineBGMData defineBGMData = loadDefineBGMData ();

		Dictionary<string, DefineBGMData.Param> defineBGMDictionary = new Dictionary<string, DefineBGMData.Param> ();
		foreach (var use in pack.useBgm_.getList()) {
			foreach (var define in defineBGMData.getList ()) {
				if (define.name_ == use) {
					defineBGMDictionary.Add (use, define);
					break;
				}
			}
		}

		return defineBGMDictionary;
	}

	/// <summary>
	/// Same matching, over the pack's SE names.
	/// </summary>
	private Dictionary<string, DefineSEData.Param> createDefineSEDictionary (ScenarioDataPack pack)
	{
		DefineSEData defineSEData = loadDefineSEData ();

		Dictionary<string, DefineSEData.Param> defineSEDictionary = new Dictionary<string, DefineSEData.Param> ();
		foreach (var use in pack.useSe_.getList()) {
			foreach (var define in defineSEData.getList ()) {
				if (define.name_ == use) {
					defineSEDictionary.Add (use, define);
					break;
				}
			}
		}

		return defineSEDictionary;
	}

	/// <summary>
	/// Same matching, over the pack's voice names.
	/// </summary>
	private Dictionary<string, DefineVoiceData.Param> createDefineVoiceDictionary (ScenarioDataPack pack)
	{
		DefineVoiceData defineVoiceData = loadDefineVoiceData ();

		Dictionary<string, DefineVoiceData.Param> defineVoiceDictionary = new Dictionary<string, DefineVoiceData.Param> ();
		foreach (var use in pack.useVoice_.getList()) {
			foreach (var define in defineVoiceData.getList ()) {
				if (define.name_ == use) {
					defineVoiceDictionary.Add (use, define);
					break;
				}
			}
		}

		return defineVoiceDictionary;
	}




	/// <summary>
	/// The steps must run in this order. The doll list needs the character lookup, the controllers
	/// need the lookups, and preloadSSTexture needs the doll and emotion lists before the engine
	/// starts.
	/// </summary>
	private void startScriptEngine ()
	{
		if(pack_ != null) {
			Dictionary<string, DefineCharaData.Param> defineCharaDictionary = createDefineCharaDictionary (pack_);
			Dictionary<string, DefineBgData.Param> defineBgDictionary = createDefineBgDictionary (pack_);
			Dictionary<string, DefineBGMData.Param> defineBGMDictionary = createDefineBGMDictionary (pack_);
			Dictionary<string, DefineSEData.Param> defineSEDictionary = createDefineSEDictionary (pack_);
			Dictionary<string, DefineVoiceData.Param> defineVoiceDictionary = createDefineVoiceDictionary (pack_);

			initDollList (defineCharaDictionary);
			initEmotionList ();

			//シナリオ情報の割り当て
			initEngineController (defineCharaDictionary, defineBgDictionary, defineBGMDictionary, defineSEDictionary, defineVoiceDictionary);

			// The engine starts only after the animation preload finishes, and endScriptEngine
			// runs when the engine reports the end.
			preloadSSTexture (() => {
				engine_.start(pack_, ()=>{
					endScriptEngine();
				});
			});
		} else {
			Debug.Log ("シナリオパックデータ読み込み失敗しました。");

			// After a FrameSignal of 2, falls back to the load scene with the same parcels
			// endScriptEngine sends there; keep the two in step.
			StartCoroutine (waitSignal (new FrameSignal (2), ()=>{

				Parcels pachels = new Parcels ();

				pachels.add (Parcel.create<Kajitama> ("friendDoll", friendDoll_));
				pachels.add (Parcel.create<int> ("questType", questType_));
				pachels.add (Parcel.create<string> ("nonce", nonce_));
				// An empty party list adds the isTutorial flag for the load scene.
				if(PlayerParam.instance ().GetParties().Count <= 0) {
					pachels.add (Parcel.create<bool>("isTutorial",true));
				}

				delivery(UiLoadScene.moniker, pachels);
				changeScene(UiLoadScene.moniker, false);
			}));
		}
	}

	/// <summary>
	/// Frees what startScriptEngine loaded, stops sound and leaves for nextScene_.
	/// </summary>
	private void endScriptEngine ()
	{
		//テクスチャ開放
		foreach (var target in dollList_.Keys) {
			// Textures are removed under the uid form set in preloadSSTexture; each doll's
			// animation is unloaded whether or not its texture is found.
			Kajitama doll = dollList_ [target];

			string uid = "adventure:" + doll.name;
			if (TextureHolder.instance ().find (uid) != null) {
				TextureHolder.instance ().remove (uid, true);
			}

			string flatMotion = doll.getFlatMotion ();
			spritestudio.unload (flatMotion);
		}
		dollList_.Clear ();

		foreach (var target in emotionList_.Keys) {
			string resourcePath = emotionList_ [target];
			spritestudio.unload (resourcePath);
		}
		emotionList_.Clear ();

		// All sound stops before the scene changes, so no BGM or voice carries over.
		sound_.stopAll ();

		Parcels parcels = null;

		Debug.Log ("nextScene_ = " + nextScene_.name);

		// The load scene gets friend doll, quest type and nonce, plus isTutorial when there is no
		// party.
		if (nextScene_ == UiLoadScene.moniker) {	//LOAD
			parcels = new Parcels ();
			parcels.add (Parcel.create<Kajitama> ("friendDoll", friendDoll_));
			parcels.add (Parcel.create<int> ("questType", questType_));
			parcels.add (Parcel.create<string> ("nonce", nonce_));
			if(PlayerParam.instance ().GetParties().Count <= 0) {
				parcels.add (Parcel.create<bool>("isTutorial",true));
			}

			delivery(UiLoadScene.moniker, parcels);
			changeScene(UiLoadScene.moniker, false);

		} else if (nextScene_ == GameObjectLoader.moniker) {
			parcels = new Parcels ();
			parcels.add (Parcel.create<SceneName> ("nextSceneName", UiMapArea.moniker));

			delivery(nextScene_, parcels);
			changeScene(nextScene_, false);

		} else {
			// Any other scene is entered with no parcels.
			changeScene (nextScene_, false);
		}
	}


		



	//SS用コマンドFunc
	private SsSprite commandCreateSSMiniChara (string charaName, MiniCharaController controller)
	{
		// Builds a still mini character from the doll's animation: placed at a fixed local
		// position, scaled by the doll's base scale and textured from the doll's uid. Returns null
		// for a name with no doll, that is, one not defined for this pack.
		if (dollList_.ContainsKey (charaName)) {
			Kajitama doll = dollList_ [charaName];

			SsSprite effectSSSprite = playEffect (controller.getParent (), doll.getFlatMotion (), Vector2.zero);
			effectSSSprite.transform.localPosition = new Vector3 (80.0f, 800.0f, 1.0f);
			effectSSSprite.transform.localScale = Vector3.one * doll.baseScale;

			setupMaterial (effectSSSprite, doll.uid);

			// Frame 1 with speed 0 and Pause holds a single pose, and DestroyAtEnd false keeps the
			// sprite alive for the controller.
			effectSSSprite._animeFrame = 1.0f;
			effectSSSprite.Speed = 0.0f;
			effectSSSprite.Pause ();
			effectSSSprite.DestroyAtEnd = false;

			return effectSSSprite;

		} else {
			Debug.Log ("SS用テクスチャが読み込まれていません。");
		}
		return null;
	}

	private SsSprite commandCreateSSEmotion (CharaData.CharaEmotionCategory emotionCategory, CharaDataController controller)
	{
		// Returns null for a category with no prefab; only the five added in initEmotionList
		// exist.
		if (emotionList_.ContainsKey(emotionCategory)) {
			string prefabName = emotionList_[emotionCategory];

			SsSprite effectSSSprite = playEffect (controller.getParent ().gameObject, prefabName, Vector2.zero);
			return effectSSSprite;
		} else {
			Debug.Log ("SS用テクスチャが読み込まれていません。");
		}
		return null;
	}

	private void commandPlayBGM (string name, float volume)
	{
		Debug.Log ("BGM name = " + name);
		// Saved BGM level over 5 times the script volume: with a saved level of 3 and volume 0.5,
		// this gives 0.3.
		float bgmVolume = (ISingleton<SaveData>.instance().bgm / 5.0f) * volume;

		SDSoundManager.PlayingParameter param = 
			new SDSoundManager.PlayingParameter().setVolume(bgmVolume).setTag(name);


		// The first BGM plays plainly on port 0. Later ones crossfade, with a fade of 500, from
		// the active port to the other (0 to 1, 1 to 0), and the active port flips.
		if (activeBGMPort_ == -1) {
			activeBGMPort_ = 0;
			playExternalBgm("sound/bgm/" + name, activeBGMPort_, param);
		} else {
			crossFadeBGM ("sound/bgm/" + name, activeBGMPort_, (activeBGMPort_ ^ 1), 500, param, false);
			activeBGMPort_ = (activeBGMPort_ ^ 1);
		}

		// The volume is applied to the port that is now active.
		sound_.setBGMVolume (activeBGMPort_, bgmVolume, 0);
	}

	private void commandPlaySE (string name, float volume)
	{
		// Scaled like BGM, using the saved SE level.
		float soundVolume = (ISingleton<SaveData>.instance().se / 5.0f) * volume;
		Debug.Log ("SE name = " + name);

		SDSoundManager.PlayingParameter param = 
			new SDSoundManager.PlayingParameter().setVolume(soundVolume).setTag(name);

		// SE names are passed as they are, with no path prefix, unlike BGM and voice.
		playSe(name, param);
	}

	private void commandPlayVoice (string name, float volume)
	{
		// Scaled by the saved voice level, and loaded from the sound/voice folder.
		float soundVolume = (ISingleton<SaveData>.instance().voice / 5.0f) * volume;
		Debug.Log ("VOICE name = " + name);

		SDSoundManager.PlayingParameter param = 
			new SDSoundManager.PlayingParameter().setVolume(soundVolume).setTag(name);

		playExternalSound ("sound/voice/" + name, param);
	}



	private void commandSelectButtonEvent (SelectButtonData data)
	{
		// Bound by name through EventDelegate.Set in initEngineController, so renaming this method
		// breaks that binding.
		data.runEnd (engine_);
	}



		
	/// <summary>
	/// Uses the last path segment as the texture name: "bg/town/day" gives "day". The sprite's
	/// pivot is set to Vector2.zero.
	/// </summary>
	private Sprite getAdventureSprite (int size, string filePath, Rect rect)
	{
		// A path with no '/' uses the whole path as the name.
		var split = filePath.Split ('/');
		Texture2D texture = createSceneTexture2d (size, filePath, split [split.Length - 1]);
		Sprite sprite = createSprite (texture, rect, Vector2.zero);

		return sprite;
	}



	//-------------------------------------------------------
	// データメンバ

	[SerializeField]
	GameObject leftTop_;

	/// <summary>
	/// Scene objects and prefabs are assigned in the inspector and passed to the controllers in
	/// initEngineController.
	/// </summary>
	[SerializeField]
	GameObject leftTopBack_;

	[SerializeField]
	GameObject leftTopSSMiniChara_;

	[SerializeField]
	GameObject leftTopSSEmotion_;

	[SerializeField]
	GameObject leftTopTop_;

	[SerializeField]
	GameObject messagePrefab_;

	[SerializeField]
	GameObject logMessagePrefab_;

	[SerializeField]
	GameObject standingCharaPrefab_;

	[SerializeField]
	GameObject selectButtonPrefab_;

	[SerializeField]
	List<Shader> shaderList_;

	/// <summary>
	/// Fetched in init from the component on this object.
	/// </summary>
	ScriptEngine engine_;
	/// <summary>
	/// Set by the preload methods; null means the pack failed to load.
	/// </summary>
	ScenarioDataPack pack_;

	/// <summary>
	/// Set only from the "nextScene" parcel, and read by endScriptEngine to choose where to go.
	/// </summary>
	SceneName nextScene_;
	Kajitama friendDoll_;
	int questType_;
	string nonce_;

	bool isSubScenario_;	//サブシナリオか（S_A)
	bool isTutorial1_;
	bool isTutorial2_;

	/// <summary>
	/// Set only in onStart, from part 28 or 29, and checked after the tutorial flags when naming
	/// the scenario.
	/// </summary>
	bool isTest1_;
	bool isTest2_;

	/// <summary>
	/// Keyed by script character name and filled in initDollList; endScriptEngine clears it.
	/// </summary>
	Dictionary<string, Kajitama> dollList_;
	/// <summary>
	/// Filled in initEmotionList and cleared in endScriptEngine.
	/// </summary>
	Dictionary<CharaData.CharaEmotionCategory, string> emotionList_;
	/// <summary>
	/// -1 before any BGM has played, then 0 or 1, alternating with each new track.
	/// </summary>
	int activeBGMPort_;
}

}
