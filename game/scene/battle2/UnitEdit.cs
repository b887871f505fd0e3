/*
 * Builds a unit-and-weapon edit screen on top of the battle scene helpers. It loads up to five
 * party characters from a Player, places their sprites, sets the quest background, preloads their
 * animations and textures, and then fills a form with each character's unit and weapon numbers.
 * The setup runs as a chain: onStart, then reset, then preload, then loadAsync, then
 * preloadCharacterEnd, then enemyloadEnd, then initializeInputForm. sendBtnPressed sends
 * add-then-equip weapon requests per slot and later rebuilds the party through resetDestory and
 * reset. playerCharacters_, ctb_ and the two number lists are shared by all of these steps. Most
 * remaining members are battle helpers: target picking, damage numbers, fades, shakes and cost
 * display.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game;
using game.common;
using game.common.ngui;
using game.common.signal;
using game.common.spritestudio;
using game.util;

using game.character;
using game.data;
using game.scene.loading;
using game.scene.battle2;
using game.scene.battle2.state;
namespace game.scene.battle2
{
	// The scene file's root also holds the Renderer2D that SceneBase reads (system, setupMaterial).
	[RequireComponent(typeof(lib.system.Renderer2D))]
	public class UnitEdit : SceneBase<UnitEdit> {

		/// <summary>
		/// Grid size for panels_, which is kWidth by kHeight (6 by 4, so 24 cells). calculateCoord
		/// divides kAreaWidth by kWidth to get the cell width.
		/// </summary>
		public const int kWidth = 6;
		public const int kHeight = 4;

		public const int kPanelSize = 110;

		/// <summary>
		/// Used only in calculateCoord, where 620 / 6 is 103 in integer division.
		/// </summary>
		private const int kAreaWidth = 620; //620
		private const int kAreaHeight = 400; //400

		/// <summary>
		/// Holds the scene object references this class drives: roots, HP bars, fonts, backgrounds
		/// and overlays. reset overwrites the scale and position of its player and enemy roots.
		/// </summary>
		[SerializeField]
		private BattleUnityParameters inspector_;

		/// <summary>
		/// onStart overwrites several of its values on every start. Its uis object is the edit
		/// form, which stays hidden while loading.
		/// </summary>
		[SerializeField]
		private DebugUnitParameters debugParam_;

		/// <summary>
		/// Changed only through changeState, which exits the old state before starting the new one.
		/// </summary>
		private State status_;
		
		private Player player_;
		private List<Enemy> enemies_;
		
		private ParameterValue<int, IntBasicArithmetic> cost_;
		private bool isSkillAttackUsed_;
		
		private List<CharacterObject> enemyCharacters_;
		/// <summary>
		/// Stays null until setTargetPlayerCharacter runs. getRomdomTargetPlayerCharacter returns
		/// it in most draws, so it can return null before that call.
		/// </summary>
		private CharacterObject targetPlayerCharacter_;
		
		/// <summary>
		/// reset fills this in slot order 0 to 4 and skips empty slots, so a list index equals the
		/// party slot only while no lower slot is empty. resetDestory sets it to null, and every
		/// member that walks it needs reset to have run since then.
		/// </summary>
		private List<CharacterObject> playerCharacters_;
		
		private int prospectDamage_;
		/// <summary>
		/// True from the start of appearEnemy until its slide-in finishes.
		/// </summary>
		private bool isAppearEnemy_;
		/// <summary>
		/// Once set, isBossBattle returns false for the rest of the scene; nothing shown clears it.
		/// </summary>
		private bool isNotBossBattle_;
		/// <summary>
		/// Zero-based round index. roundVisible shows it plus one, and updateStageCount advances
		/// it.
		/// </summary>
		private int stageCount_;
		/// <summary>
		/// Compared with stageCount_ + 1 by isBossBattle (&gt;=) and isStageClear (&gt;).
		/// </summary>
		private int stageEnd_;
		/// <summary>
		/// Remembers whether the danger overlay is in, so setDanagerEnabled starts dangerIn or
		/// dangerOut only when the state actually changes.
		/// </summary>
		private bool isDanager_;
		/// <summary>
		/// Cached enemy target. The targetEnemy getter replaces it once it is dead, and
		/// updateStageCount clears it for the next wave.
		/// </summary>
		private Enemy targetEnemy_;
		private bool isFerver_;
		private int questId_;
		
		private GameObject backgroundMain_;
		private GameObject backgroundObj_;
		private GameObject backgroundDistance_;
		
		/// <summary>
		/// Alpha saved by fadeOutBackgroundObj and restored by fadeInBackgroundObj. It keeps the
		/// field default of 0 until a fade-out has run.
		/// </summary>
		private float backgroundObjAlpa_;

		private bool isEnemyChange_;
		/// <summary>
		/// Collects every reward passed to addDropReward over the whole scene. getDropMoney sums
		/// the type 2 entries from it.
		/// </summary>
		private List<QuestEnemyRewardData> enemyRewards_;
		private bool isHide_;

		private bool isTransitionTurn_;
		private bool isPlayerRemoved_;

		private int historyPanelCount_;

		public static readonly SceneName moniker = (SceneName)"unitEdit";
		/// <summary>
		/// Cells start null. changePanel calls methods on every cell, so each cell must hold a
		/// Panel before it runs.
		/// </summary>
		private Panel[,] panels_ = new Panel[kWidth, kHeight];
		
		private List<UI2DSprite> panelObjects_ = new List<UI2DSprite>(kWidth * kHeight);

		/// <summary>
		/// Turn order. The active and next character properties read ctb_.now and ctb_.list, and
		/// reset adds each loaded character to it.
		/// </summary>
		private CTB ctb_ = new CTB();

		public static readonly float[] panelScaleX = new float[]{
			1f, 1.5f,
			1.5f, 1f
		};

		public static readonly float[] panelScaleY = new float[]{
			1, 1.2f,
			1.5f, 2, 3f
		};

		// 外部からパネル座標を取得する用
		public static readonly Vector3[] playerCoords = new Vector3[]{
			new Vector3(293, 963, -50), // 中央
			new Vector3(534, 390, -40), // 上
			new Vector3(-25, 390, -30), // 下
			new Vector3(534, -128, -25), // 裏上 
			new Vector3(-25, -128, -45), // 裏下
		};
		
		public static readonly Vector3[] playerSpCoords = new Vector3[]{
			new Vector3(210, 490, -30),
			new Vector3(77, 611, -40),
			new Vector3(250, 770, -50)
		};
		
		public static readonly Vector3[] playerBackWardCoords = new Vector3[]{
			new Vector3(-197, 329, -25),
			new Vector3(-359, 792, -45),
			new Vector3(-500, 556, -35)
		};
		
		public static readonly float[] playerScales = new float[]{
			2.4f, 1.7f, 1.3f,
			1.25f, 1.9f, 1.65f,
		};
		
		public static readonly float[] playerSpScales = new float[]{
			1.55f, 1.6f, 1.65f,
		};
		
		
		// 敵キャラの表示座標
		
		
			
		private static readonly Vector2[][] enemyCoords = new Vector2[][]{
		
	            new Vector2[] {
			 new Vector2(913.0f, 650.0f),
		},
		
		 new Vector2[] {
			 new Vector2(864.0f, 510.0f),
			 new Vector2(971.0f, 868.0f),
		},
		
		new Vector2[] {
			 new Vector2(842.0f, 389.0f),
			 new Vector2(939.0f, 619.0f),
			 new Vector2(1009.0f, 1035.0f),

		},
		};
		
		private static readonly Vector3[][] enemyScale = new Vector3[][]{
		
		new Vector3[]{
			new Vector3(1, 1, 1),
		},
		
		new Vector3[]{
			new Vector3(0.775f, 0.775f, 0.775f),
			new Vector3(1f, 1f, 1f),
		},
		
		new Vector3[]{
			new Vector3(0.8f, 0.8f, 0.8f),
			new Vector3(1f, 1f, 1f),
			new Vector3(1.4f, 1.4f, 1.4f),
		}
		
		};
		
		private static readonly int[][] enemySets = new int[][]{
			new int[]{
				1, 2,
			},
			new int[]{
				1, 2, 3,
			},
			new int[]{ //Quest1 
				16, 20, 19,
			},
			new int[]{ //Quest2
				10,
			},
		};

		
		
		protected override bool isRequireResident {
			get {
				return false;
			}
		}
		
		public BattleUnityParameters inspector {
			get {
				return inspector_;
			}
		}
		
		public DebugUnitParameters debugParam {
			get {
				return debugParam_;
			}
		}
		
		public int stageCount {
			get {
				return stageCount_;
			}
		}

		public int stageEnd {
			get {
				return stageEnd_;
			}
		}

		public int historyPanelCount {
			get {
				return historyPanelCount_;
			}
		}

		public bool isFerver {
			get {
				return isFerver_;
			}
		}

		public bool isActiveSkillUsed {
			get {
				return isSkillAttackUsed_;
			}
		}

		public bool isTransitionTurn {
			get {
				return isTransitionTurn_;
			}
		}
		
		public bool isPlayerRemoved {
			get {
				return isPlayerRemoved_;
			}
		}

		public GameObject backgroundMain {
			get {
				return backgroundMain_;
			}
		}
		
		public List<QuestEnemyRewardData> enemyRewards {
			get {
				return enemyRewards_;
			}
		}

		///リソースを除いたオブジェクト破棄
		public void resetDestory()
		{
			// Destroys only the sprite GameObjects, not the textures. The list is then cleared and
			// set to null, so reset must run before anything reads playerCharacters_ again.
			foreach (CharacterObject chara in playerCharacters_) {
				DestoryObject (chara.sprite.gameObject);
			}
			playerCharacters_.Clear ();
			playerCharacters_ = null;
		}

		/// <summary>
		/// Rebuilds the party and background, then starts the asset load chain that ends by showing
		/// the edit form. player_ must already exist.
		/// </summary>
		public void reset() {
			// Drops textures held under the "enemy" group before a new load.
			TextureHolder.instance().unloadAsset("enemy");
			
			// Capacity only. The list holds one entry per non-null slot, up to five.
			playerCharacters_ = new List<CharacterObject>(player.weaponCount);
			
			// Slots 0 to 4. An empty slot, where takeKajitama returns null, gets no sprite, no
			// turn entry and no list entry.
			for (int i = 0; i < 5; ++i) {
				Kajitama kajitama = player.takeKajitama(i);
				if (kajitama != null) {
					// Statusの状態をクリア.
					kajitama.clearStatus();
					// CTB追加.
					ctb_.addCharacter(kajitama, 0);
					// Spriteオブジェクト作成
					SsSprite sprite = playEffectAsync(inspector.playerRoot, kajitama.getWaitMotion(), new Vector2(-800, 500), 0, (s)=>{});
					// 場所調整
					sprite.transform.localPosition = playerCoords[i];
					// Overrides the spawn scale. The position above comes from playerCoords
					// indexed by slot, not by list index.
					sprite.transform.localScale = new Vector3(1.5f, 1.5f, 1);
					// キャラクター生成.
					CharacterObject param = new CharacterObject(kajitama, sprite);
					playerCharacters_.Add(param);

					// The uid is keyed by slot, so a reload reuses the same texture key. The
					// remove call then drops any old entry before preload adds a fresh one under
					// it.
					param.character.toKajitama().uid = "chara:" + i.ToString();
					TextureHolder.instance().remove(param.character.toKajitama().uid, true);

				}
			}
			
			// Both roots get a negative Y scale. The damage-number methods copy these transforms
			// onto damageFontRoot and give their numbers a negative Y scale to match.
			inspector_.playerRoot.transform.localScale = new Vector3(0.5f, -0.5f, 1);
			inspector_.playerRoot.transform.localPosition = new Vector3(130, -400, -450.0f);	
			inspector_.enemyRoot.transform.localScale = new Vector3(0.5f, -0.5f, 1);
			inspector_.enemyRoot.transform.localPosition = new Vector3(84, -396, -200.0f);

			enemyCharacters_ = new List<CharacterObject>();
			// An active quest id of 0 falls back to the debug quest id, which onStart sets to 1.
			int qid = PlayerParam.instance().activeQuest;
			if (qid==0) {
				questId_ = debugParam_.questId;
			} else {
				questId_=qid;
			}
			QuestData qd = MasterParam.instance ().GetMasterQuestList () [questId_];
			QuestBackground backgroundData = qd.background;
			// setBackground needs the background's systemId to be 1 or 2, since it indexes
			// two-slot arrays.
			setBackground(backgroundData);

			// Starts the async load. Control comes back in preloadCharacterEnd.
			preload ();
		}

		protected override void onStart(game.common.delivery.Parcels parcels) {
			// Fixed debug values are written on every start, replacing whatever the inspector
			// held.
			debugParam_.unitId = 73;
			debugParam_.motionSpeed = 1.0f;
			debugParam_.enemyId = 1;



			// This Kajitama is built only to read the default weapon number for the debug unit.
			Kajitama a = new Kajitama(debugParam_.unitId);

			debugParam_.weaponId = a.weapon.weaponId;
			debugParam_.questId = 1;

			
			debugParam_.loop = true;
			
			MaterialHolder.instance().clear();
			TextureHolder.instance().unloadAsset("enemy");

			// The form stays hidden until enemyloadEnd shows it. The loading overlay shown next is
			// destroyed there as well.
			debugParam_.uis.SetActive(false);
			Loading.showLoading();
			

			isFerver_ = false;
			isNotBossBattle_ = false;
			isTransitionTurn_ = false;
			stageCount_ = 0;
			enemyRewards_ = new List<QuestEnemyRewardData>();

			// Must come before reset, which reads player.takeKajitama for each slot.
			player_ = new Player();
			enemies_ = new List<Enemy>();

			
			// The constructor gets 99 and the current value is then set to 80. canUseSkill
			// compares cost.current against a skill's condition cost.
			cost_ = new ParameterValue<int, IntBasicArithmetic>(99);
			cost_.@set(80);

			// Runs last, so the flags, lists, player and cost above are ready before the load
			// chain starts.
			reset ();


		}
		
		protected override void onLeave() {
			TextureHolder.instance().unloadAsset("enemy");

		}
		protected override void onDestroy()
		{
			// getPlayerCharacters skips dead members, so only living characters have their status
			// cleared before the base teardown.
			foreach (CharacterObject param in getPlayerCharacters) {
				param.character.toKajitama().clearStatus();
			}
			base.onDestroy();
		}

		/// <summary>
		/// Queues eleven animation loads per character: attack motions 0 to 3, step, damage, chain
		/// cut-in, body cut-in, win, run and wait. It also queues one texture pack per character
		/// and seven shared effect animations, then hands everything to loadAsync.
		/// </summary>
		private void preload() {
			Debug.Log("preload...");
			List<AsyncLoader.Information> rules = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> textures = new List<AsyncLoader.TexturePack>();
			
			foreach (CharacterObject param in playerCharacters_) {
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.getAttackMotion(0)), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.getAttackMotion(1)), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.getAttackMotion(2)), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.getAttackMotion(3)), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getStepMotion()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getDamageMotion()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getChainCutinEffect()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getBodyCutinEffect()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getWinMotion()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getRunMotion()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(param.character.toKajitama().getWaitMotion()), typeof(SsAnimation), true));
				
				Kajitama kajitama = param.character.toKajitama();
				// Registers a default texture under the slot uid first, so the key exists while
				// the packed texture is still loading.
				TextureHolder.instance().add(kajitama.uid, AsyncLoader.TexturePack.defaultTexture);

				textures.Add(makePackedTextureRule(kajitama));
			}
			
			string[] effects = new string[]{
				"askill_sp_bg_bg_ssa", "effect_panel_perfect_out_ssa", "effect_panel_normal_out_ssa",
				"effect_panel_perfect_pop_ssa", "effect_panel_normal_pop_ssa", "target_marker_ssa",
				"warning_effect_ssa"
			};
			
			foreach (string e in effects) {
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e), typeof(SsAnimation), true));
			}
			
			// preloadCharacterEnd is the completion callback for this batch.
			loadAsync(rules, textures, preloadCharacterEnd);
		}
		
		/// <summary>
		/// Binds each sprite's material to its slot texture once loading has finished, then goes
		/// straight to enemyloadEnd.
		/// </summary>
		private void preloadCharacterEnd() {

			foreach (CharacterObject param in playerCharacters_) {
				setupMaterial(param.sprite, param.character.toKajitama().uid);
			}
			enemyloadEnd ();
		}

		/// <summary>
		/// Queues wait and damage motions for each enemy, and also dead and emerge motions for
		/// large ones. It adds one attack motion for each routine skill found in the master
		/// active-skill table; skill ids missing from the table are skipped. Enemy textures are
		/// loaded synchronously from Resources when not already held, so setupMaterial can bind
		/// them right away.
		/// </summary>
		private void preloadEffectEnd() {
			List<AsyncLoader.Information> rules = new List<AsyncLoader.Information>();
			foreach (CharacterObject param in enemyCharacters_) {
				
				
				Enemy enemy = (Enemy)param.character;
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getWaitMotion()), typeof(SsAnimation), true));
				rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getDamageMotion()), typeof(SsAnimation), true));
				if (enemy.isLearge) {
					rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getDeadMotion()), typeof(SsAnimation), true));
					rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getEmergeMotion()), typeof(SsAnimation), true));
				}

				
				foreach(int skill in enemy.routine.skills) {
					ActiveSkillData skilldata;
					if (MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skill, out skilldata)) {
						rules.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getAttackMotion(skilldata.motion)), typeof(SsAnimation), true));
					}
				}

				if (!TextureHolder.instance().isContain(enemy.textureName))
				{
					string path = "textures/chara/enemy/" + enemy.textureName;
					Debug.Log("path:" + path);
					TextureHolder.instance().add(enemy.textureName, Resources.Load(path) as Texture2D);
				}
				setupMaterial(param.sprite, enemy.textureName);
			}

			loadAsync(rules, enemyloadEnd);
		}

		/// <summary>
		/// Last step of the load chain. It removes the loading overlay, shows the edit form and
		/// fills it from the loaded party.
		/// </summary>
		private void enemyloadEnd() {
			Loading.destroy ();
			Loading.destroy ();


			debugParam_.uis.SetActive(true);

			initializeInputForm ();
		}

		/// <summary>
		/// Indexed by form row minus one. submitButton overwrites entries in both lists, and
		/// sendBtnPressed reads weaponNumList.
		/// </summary>
		List<int> weaponNumList = new List<int> ();
		List<int> unitNumList = new List<int> ();
		/// <summary>
		/// Fills row i (1 to 5) from playerCharacters_[i-1] and rebuilds both lists in row order.
		/// This keeps list index = row - 1 = party slot for sendBtnPressed and submitButton. Rows
		/// past the loaded characters are left unfilled.
		/// </summary>
		void initializeInputForm()
		{
			weaponNumList.Clear ();
			unitNumList.Clear ();

			// FindChild returns null when a name is missing, and the calls chained on it then
			// fail. The form must hold rows named "1" to "5", each with "unit/text" and
			// "weapon/text" children.
			Transform editInput = debugParam_.uis.transform.FindChild ("editInput");
			for (int i=1; i<=5; i++) {
				Transform status = editInput.transform.FindChild (i.ToString ());
				
				UILabel unitID = status.FindChild ("unit").FindChild ("text").GetComponent<UILabel> ();
				UILabel weaponID = status.FindChild ("weapon").FindChild ("text").GetComponent<UILabel> ();
				
				// The check comes after the label lookups, so the first row past the party must
				// still have its children.
				if (i > playerCharacters_.Count) {
					break;
				}
				Kajitama drop = playerCharacters_[i-1].character.toKajitama();
				unitID.text = drop.data.id_.ToString ();
				weaponID.text = drop.weapon.data.id_.ToString ();

				weaponNumList.Add(drop.weapon.data.id_);
				unitNumList.Add(drop.data.id_);
			}
		}

		/// <summary>
		/// connectEquipWeapon invokes it with the Kajitama's id and the weapon number that was
		/// requested.
		/// </summary>
		delegate void callBack_ (long dollID, long weaponID);
		/// <summary>
		/// Step one of the chain for one slot. It asks the server to add a new weapon built from
		/// the given number. On success it waits for WaitLoadLevelSignal, stores the returned
		/// weapon in PlayerParam and continues with connectEquipWeapon. On error it only removes
		/// the loading overlay and logs, so the callback never runs.
		/// </summary>
		void connectAddWeapon(Kajitama kajitama, long selectWeaponID, callBack_ callback)
		{
			net.WebAPI api = new net.WebAPI ();
			net.api.Weapon weapon = new net.api.Weapon (api);
			game.character.Weapon newWeapon = new game.character.Weapon((int)selectWeaponID);
			weapon.add (newWeapon);
			api.connect (Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string,object> result, byte[] raw) {
				
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
					// The new weapon has to be in PlayerParam before connectEquipWeapon searches
					// that list for it.
					PlayerParam.instance().addWeapon(weapon.result("add"));
					
					connectEquipWeapon (kajitama, selectWeaponID, callback);
					
				}));
			}

			, delegate(int code, string error, Dictionary<string,object> result) {
				Loading.destroy ();
				Debug.Log ("error = " + error);
			}
			);
		}

		/// <summary>
		/// Step two. It looks up the owned weapon whose master number matches and asks the server
		/// to equip it on the Kajitama. The local equip and the callback happen only after the
		/// server succeeds.
		/// </summary>
		void connectEquipWeapon(Kajitama kajitama, long selectWeaponID, callBack_ callback)
		{
			net.WebAPI api = new net.WebAPI ();
			Debug.Log ("---------------------------------------------");
			Debug.Log ("connectEquipWeapon");
			net.api.Unit unit = new net.api.Unit (api);
			// Takes the first owned weapon with that master number, so with duplicates the
			// earliest in list order is used. List.Find returns null when none match.
			game.character.Weapon weapon = PlayerParam.instance().GetWeapons().Find((game.character.Weapon o) => {
			return o.data.id_ == selectWeaponID;
		});
		unit.equipWeapon (kajitama.id, weapon.id);
		api.connect (Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string,object> result, byte[] raw) {
			kajitama.equipWeapon(weapon.id);
			callback.Invoke (kajitama.id, selectWeaponID);
		}
		, delegate(int code, string error, Dictionary<string,object> result) {
			Loading.destroy ();
			Debug.Log ("error = " + error);
		}
		);
		}


		/// <summary>
		/// Sends an add-unit request for a new Kajitama built from unitID. On success it waits for
		/// WaitLoadLevelSignal and then runs an empty body. On error it removes the loading overlay
		/// and logs.
		/// </summary>
		void connectAddUnit(Kajitama kajitama, int unitID, callBack_ callback)
		{
			net.WebAPI api = new net.WebAPI ();
			net.api.Unit unit = new net.api.Unit (api);
			game.character.Kajitama newKajitama = new game.character.Kajitama(unitID);
			unit.add (newKajitama);
			api.connect (Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string,object> result, byte[] raw) {

				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
					
				}));
			}
			
			, delegate(int code, string error, Dictionary<string,object> result) {
				Loading.destroy ();
				Debug.Log ("error = " + error);
			}
			);
		}

		/// <summary>
		/// Completion callback for the weapon chain; it only logs the two ids.
		/// </summary>
		void connectEnd(long dollID, long weaponID)
		{
			Debug.Log ("dollID:" + dollID);
			Debug.Log ("weaponID:" + weaponID);
		}

		/// <summary>
		/// Shows background set systemId - 1 (systemId 1 or 2) and hides the other. It then cuts
		/// sprites from two textures picked by id and feverId.
		/// </summary>
		public void setBackground(QuestBackground backgroundData)
		{
			int id = backgroundData.id;
			int systemId = backgroundData.systemId;
			int feverId = backgroundData.feverId;
			
			// systemId is 1-based. For example, systemId 2 selects index 1 of the three background
			// arrays.
			int backgroundNo = systemId - 1;
			
			for (int i=0; i<2; ++i) {
				inspector_.backGroundSystems[i].SetActive(false);
				inspector_.backGroundObjs[i].SetActive(false);
				inspector_.backGroundDistances[i].SetActive(false);
			}
			
			backgroundMain_ = inspector_.backGroundSystems[backgroundNo];
			backgroundObj_ = inspector_.backGroundObjs[backgroundNo];
			backgroundDistance_ = inspector_.backGroundDistances[backgroundNo];
			
			backgroundMain_.SetActive(true);
			backgroundObj_.SetActive(true);
			backgroundDistance_.SetActive(true);
			
			string path = "textures/battle_bg/";

			// The normal texture number is padded to four digits and the fever one to three. For
			// example, id 7 and feverId 7 load battle_bg_0007 and battle_bg_fever_007.
			Texture2D texture = Resources.Load(path + "battle_bg_" + string.Format("{0:0000}", id)) as Texture2D;
			Texture2D textureFever = Resources.Load(path + "battle_bg_fever_" + string.Format("{0:000}", feverId)) as Texture2D;
			// Regions in texture pixels, with Unity's origin at the bottom-left. The loop strip
			// and the boss strip are 320x960; the distance and object pieces are 320x480.
			Rect rclip = new Rect(2, 62, 320, 960);

			Rect rclipBoss = new Rect(647, 62, 320, 960);
			
			Rect rclipDistance = new Rect(325, 542, 320, 480);
			
			Rect rclipObj = new Rect(325, 60, 320, 480);
			
			//通常背景 上中下分け
			Sprite loopArt = Sprite.Create(texture, rclip, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			Sprite loopFeverArt = Sprite.Create(textureFever, rclip, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			
			UI2DSprite fixedSprite = backgroundMain_.transform.FindChild("battle_bg_loop").GetComponent<UI2DSprite>();
			UI2DSprite leftSprite = fixedSprite.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			UI2DSprite rightSprite = fixedSprite.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			UI2DSprite bossSprite = fixedSprite.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			
			fixedSprite.sprite2D = loopArt;
			leftSprite.sprite2D = loopArt;
			rightSprite.sprite2D = loopArt;
			
			UI2DSprite fixedSpriteFever = fixedSprite.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite leftSpriteFever = leftSprite.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite rightSpriteFever = rightSprite.transform.FindChild("fever").GetComponent<UI2DSprite>();
			
			fixedSpriteFever.sprite2D = loopFeverArt;
			leftSpriteFever.sprite2D = loopFeverArt;
			rightSpriteFever.sprite2D = loopFeverArt;
			
			//大ボス背景
			Sprite bossArt = Sprite.Create(texture, rclipBoss, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			Sprite bossFeverArt = Sprite.Create(textureFever, rclipBoss, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			bossSprite.sprite2D = bossArt;
			bossSprite.enabled = true;
			UI2DSprite bossSpriteFever = bossSprite.transform.FindChild("fever").GetComponent<UI2DSprite>();
			bossSpriteFever.sprite2D = bossFeverArt;
			// The boss and distance fever layers start disabled. The loop fever layers keep
			// whatever enabled state they already had until ferver turns them on.
			bossSpriteFever.enabled = false;
			
			//背景（バトル発生座標）
			Sprite distanceArt = Sprite.Create(texture, rclipDistance, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			Sprite distanceFeverArt = Sprite.Create(textureFever, rclipDistance, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
			
			UI2DSprite distanceSprite = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			distanceSprite.sprite2D = distanceArt;
			UI2DSprite distanceFeverSprite = distanceSprite.transform.FindChild("fever").GetComponent<UI2DSprite>();
			distanceFeverSprite.sprite2D = distanceFeverArt;
			distanceFeverSprite.enabled = false;
			
			//オブジェ
			Transform obj = backgroundObj_.transform.FindChild("obj");
			// The "obj" child is optional. Without it, no object sprite is set, and both
			// background-object fades end at once.
			if (obj != null) {
				Sprite objArt = Sprite.Create(texture, rclipObj, Vector2.zero, 100, 0, SpriteMeshType.FullRect);
				obj.GetComponent<UI2DSprite>().sprite2D = objArt;
			}
		}


		/// <summary>
		/// Uses &gt;=, so a cost of 80 allows a skill whose condition cost is exactly 80.
		/// </summary>
		public bool canUseSkill(Character character) {
			return cost.current >= getPlayerUseCost(character);
		}

		public int getPlayerUseCost(Character character) {
			
			// The character must convert to a Kajitama. The cost is its active skill's condition
			// cost.
			int consumptionCost = character.toKajitama().activeSkill.conditionCost;
				
			return consumptionCost;
		}

		public void setHistoryPanelCount(int historyCount) {
			historyPanelCount_ = historyCount;
		}

		public void setActiveSkillUsed() {
			isSkillAttackUsed_ = true;
		}

		public void clearActiveSkillUsed() {
			isSkillAttackUsed_ = false;
		}

		public void setPlayerRemoved() {
			isPlayerRemoved_ = true;
		}

		public void clearPlayerRemoved() {
			isPlayerRemoved_ = false;
		}
		
		public void setTargetEnemy(Enemy enemy) {
			targetEnemy_ = enemy;
		}

		public void setTargetPlayerCharacter() {
			// Takes a snapshot of the current active character; later turn changes do not update
			// it.
			targetPlayerCharacter_ = activePlayerCharacter;
		}
		
		/// <summary>
		/// Returns living party members whose positionNumber is 0, 1 or 2, in party order, as a new
		/// list.
		/// </summary>
		public List<CharacterObject> forardTargetPlayerCharacters()
		{
			List<CharacterObject> playerCharacters = new List<CharacterObject> ();
			foreach (CharacterObject character in getPlayerCharacters) {
				if (character.positionNumber == 0 || character.positionNumber == 1 || character.positionNumber == 2) {
					playerCharacters.Add (character);
				}
			}
			return playerCharacters;
		}


		/// <summary>
		/// Random.Range(0, 100) gives 0 to 99. With two or more queued members, 0 to 70 (71%) picks
		/// the stored target, 71 to 90 (20%) the active character, and 91 to 99 (9%) the first
		/// queued member. Otherwise 0 to 80 (81%) picks the target and the rest the active
		/// character.
		/// </summary>
		public CharacterObject getRomdomTargetPlayerCharacter()
		{
			int nextCharaNum = nextPlayerCharacters.Count;
			int rand = UnityEngine.Random.Range(0, 100);
			Debug.Log ("rand:" + rand);
			if (nextCharaNum > 1) {
				if (rand <= 70) {
					return targetPlayerCharacter_;
				} else if (70 < rand && rand <= 90) {
					return activePlayerCharacter;
				} else {
					return nextPlayerCharacters[0];
				}
			} else {
				if (rand <= 80) {
					return targetPlayerCharacter_;
				} else {
					return activePlayerCharacter;
				}
			}
		}


		public bool isAppearEnemy {
			get {
				return isAppearEnemy_;
			}
		}
		
		public bool isBossBattle {
			get {
				// True from the last stage on unless setNotBossBattle was called. With stageEnd_
				// 3, stageCount_ 2 gives 3 >= 3, so it is a boss battle.
				if ((stageCount_ + 1) >= stageEnd_ && !isNotBossBattle_) {
					return true;
				}
				return false;
			}
		}

		public List<Enemy> enemies {
			get {
				return enemies_;
			}
		}
		
		public List<CharacterObject> enemyCharacters {
			get {
				return enemyCharacters_;
			}
		}
		
		/// <summary>
		/// Keeps the cached target while it lives. Otherwise it caches and returns the first living
		/// enemy in list order, and returns null when none is alive.
		/// </summary>
		public Enemy targetEnemy {
			get {
				if (targetEnemy_ != null && !targetEnemy_.isDead) {
					return targetEnemy_;
				}
				
				foreach (Enemy enemy in enemies_) {
					if (!enemy.isDead) {
						targetEnemy_ = enemy;
						return enemy;
					}
				}
				return null;
			}
		}
		
		public CharacterObject targetEnemyCharacter {
			get {
				// Assumes enemies_ and enemyCharacters_ line up by index. A null target gives
				// IndexOf -1, so the result is null.
				int index = enemies_.IndexOf(targetEnemy);
				if (index >= 0) {
					return enemyCharacters_[index];
				}
				return null;
			}
		}
		
		public CharacterObject targetPlayerCharacter {
			get {
				return targetPlayerCharacter_;
			}
		}
		
		public Enemy activeEnemy {
			get {
				// Needs the turn order to have a current item. Returns null on a player's turn.
				Character character = ctb_.now.character;
				if (character.isEnemy()) {
					return character as Enemy;
				}
				return null;
			}
		}
		
		public CharacterObject activeEnemyCharacter {
			get {
				Enemy enemy = activeEnemy;
				if (enemy != null) {
					int index = enemies_.IndexOf(enemy);
					// Checks the index against enemyCharacters_ too, so a shorter sprite list
					// yields null instead of throwing.
					if (index >= 0 && index < enemyCharacters_.Count) {
						return enemyCharacters_[index];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Counts enemies not flagged dead; an empty list gives 0.
		/// </summary>
		public int arriveEnemyCount() {
			int ret = 0;
			foreach (Enemy enemy in enemies) {
				if (enemy.isDead) {
					continue;
				}

				++ret;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Matches the current turn's character against the party by reference.
		/// </summary>
		public CharacterObject activePlayerCharacter {
			get {
				Character character = ctb_.now.character;
				foreach(CharacterObject param in playerCharacters_) {
					if (param.character == character) {
						return param;
					}
				}
				
				// Falls back to the first party member in turn order. On an enemy turn this
				// returns a player, not null.
				return getPlayerCharacter(0); // 構築Action抜けを表示しない為.
			}
		}
		
		/// <summary>
		/// Walks the turn list in order and collects party members once each, leaving out whatever
		/// activePlayerCharacter returns. On an enemy turn that is the first queued player, because
		/// of the fallback.
		/// </summary>
		public List<CharacterObject> nextPlayerCharacters {
			get {
				List<CharacterObject> container = new List<CharacterObject>();
				List<CTBItem> items = ctb.list;
				foreach(CTBItem item in items) {
					if (!item.character.isEnemy()) {
						foreach(CharacterObject param in playerCharacters_) {
							if (param.character == item.character && activePlayerCharacter.character != item.character && !container.Contains(param)) {
								container.Add(param);
							}
						}						
					}
				}				
				return container;
			}
		}
		
		/// <summary>
		/// Builds a new list of living members on each call, so removing from the result does not
		/// touch the party.
		/// </summary>
		public List<CharacterObject> getPlayerCharacters {
			get {
				List<CharacterObject> container = new List<CharacterObject>();
				foreach(CharacterObject param in playerCharacters_) {
					if (!param.character.toKajitama().isDead) {
						container.Add(param);
					}
				}
				
				return container;
			}
		}
		
		/// <summary>
		/// Returns the live list itself, including dead members. It is null after resetDestory
		/// until reset runs.
		/// </summary>
		public List<CharacterObject> getPlayerCharactersAll {
			get {
				return playerCharacters_;
			}
		}
		
		/// <summary>
		/// Finds the no-th party member in turn order by pre-decrementing no and skipping enemies.
		/// Both 0 and 1 pick the first player, because --0 is -1, which passes the &lt;= 0 test. 2
		/// picks the second. Returns null when the turn list has too few players.
		/// </summary>
		public CharacterObject getPlayerCharacter(int no) {
			
			List<CTBItem> items = ctb_.list;
			
			Character target = null;
			foreach (CTBItem item in items) {
				if (!item.character.isEnemy()) {
					if (--no <= 0) {
						target = item.character;
						break;
					}
				}
			}
			
			if (target != null)
			{
				foreach (CharacterObject param in playerCharacters_) {
					if (param.character == target) {
						return param;
					}
				}
			}

			return null;
		}

		public Player player {
			get {
				return player_;
			}
		}
		
		public CTB ctb {
			get {
				return ctb_;
			}
		}
		
		public void setNotBossBattle() {
			isNotBossBattle_ = true;
		}
		
		/// <summary>
		/// Toggles the "nokori" sprite of the boss HP bar in boss battles. Otherwise it toggles the
		/// bar at the target enemy's index, so a living target must exist for that index to be
		/// valid.
		/// </summary>
		public void setHpProssBerEnabled(bool enabled) {
			if (isBossBattle == true) {
				GameObject damageObj = inspector.bossHpObject;
				
				UI2DSprite damageSprite = damageObj.transform.FindChild("nokori").GetComponent<UI2DSprite>();
				damageSprite.enabled = enabled;
				
			} else {
				int index = enemies_.IndexOf(targetEnemy);
				Transform enemyHp = inspector.enemyHpObjects[index].transform;
				UI2DSprite damageSprite = enemyHp.FindChild("nokori").GetComponent<UI2DSprite>();
				damageSprite.enabled = enabled;
			}
		}
		
		/// <summary>
		/// Both branches align damageFontRoot with enemyRoot, so the enemy sprite's local position
		/// can be reused in that space. The -1.5 Y scale matches the root's negative Y. A random
		/// offset from 0 to 149 moves the number left by 180 + offset and by -300 + offset in Y;
		/// offset 50 gives (-230, -250). The critical prefab nests damage_num2 under damage_num1,
		/// while the normal one has both as direct children.
		/// </summary>
		public GameObject CreateDamageFont(int damage, bool isCritical, CharacterObject enemyCharacter) {
			
			if (isCritical) {
				GameObject damageObj = Instantiate(inspector_.criticalDamageFont) as GameObject;
				damageObj.SetActive(true);
				GameObject damageFontRoot = inspector.damageFontRoot;
				damageFontRoot.transform.localScale = inspector.enemyRoot.transform.localScale;
				damageFontRoot.transform.localPosition = inspector.enemyRoot.transform.localPosition;
				damageObj.transform.parent = damageFontRoot.transform;
				damageObj.transform.localScale = new Vector3(1.5f, -1.5f, 1);
				int offset = UnityEngine.Random.Range(0, 150);
				damageObj.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-180 - offset, -300 + offset, 0);

				Transform num1 = damageObj.transform.FindChild("damage_num1");

				num1.GetComponent<UILabel>().text = damage.ToString();
				
				Transform num2 = num1.FindChild("damage_num2");
				num2.GetComponent<UILabel>().text = damage.ToString();

				return damageObj;
			
			} else {
				GameObject damageObj = Instantiate(inspector_.damageFont) as GameObject;
				damageObj.SetActive(true);
				GameObject damageFontRoot = inspector.damageFontRoot;
				damageFontRoot.transform.localScale = inspector.enemyRoot.transform.localScale;
				damageFontRoot.transform.localPosition = inspector.enemyRoot.transform.localPosition;
				damageObj.transform.parent = damageFontRoot.transform;
				damageObj.transform.localScale = new Vector3(1.5f, -1.5f, 1);
				int offset = UnityEngine.Random.Range(0, 150);
				damageObj.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-180 - offset, -300 + offset, 0);

				damageObj.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
				damageObj.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();
				
				return damageObj;
			}
		}

		public GameObject CreateDamageFont(int damage, CharacterObject playerCharacter) {
			// Player damage numbers use playerRoot's transform and sit at the root origin at scale
			// 2, -2, wherever the hit character is.
			GameObject damageObj = Instantiate(inspector_.damageEnemyFont) as GameObject;
			damageObj.SetActive(true);
			GameObject damageFontRoot = inspector.damageFontRoot;
			damageFontRoot.transform.localScale = inspector.playerRoot.transform.localScale;
			damageFontRoot.transform.localPosition = inspector.playerRoot.transform.localPosition;
			damageObj.transform.parent = damageFontRoot.transform;
			damageObj.transform.localScale = new Vector3(2, -2, 1);
			damageObj.transform.localPosition = new Vector3(0, 0, 0);
			damageObj.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			damageObj.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();

			return damageObj;
		}
		
		/// <summary>
		/// Parents the number to the character's sprite first, so 280 * baseScale places it above
		/// that sprite. Setting transform.parent keeps the world position, so moving it under
		/// damageFontRoot keeps the spot; only the scale is then reset to 1.7.
		/// </summary>
		public GameObject CreateRecoveryFont(int damage, CharacterObject playerCharacter) {
			GameObject damageObj = Instantiate(inspector_.recoveryFontRoot) as GameObject;
			damageObj.SetActive(true);
			GameObject damageFontRoot = inspector.damageFontRoot;
			damageFontRoot.transform.localScale = inspector.playerRoot.transform.localScale;
			damageFontRoot.transform.localPosition = inspector.playerRoot.transform.localPosition;
			damageObj.transform.parent = playerCharacter.sprite.transform;
			damageObj.transform.localScale = new Vector3(1.3f, -1.3f, 1);
			damageObj.transform.localPosition = new Vector3(0, 280 * playerCharacter.character.baseScale , 0);
			damageObj.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			damageObj.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();
			damageObj.transform.parent = damageFontRoot.transform;
			damageObj.transform.localScale = new Vector3(1.7f, -1.7f, 1);
			return damageObj;
		}
		
		/// <summary>
		/// Placed at a fixed offset of (-570, -400) from the enemy sprite, in enemyRoot space, with
		/// no random jitter.
		/// </summary>
		public GameObject CreateTotalDamageFont(int damage, CharacterObject enemyCharacter) 
		{
			GameObject damageObj = Instantiate(inspector_.damageTotalFontRoot) as GameObject;
			damageObj.SetActive(true);
			
			GameObject damageFontRoot = inspector.damageFontRoot;
			damageFontRoot.transform.localScale = inspector.enemyRoot.transform.localScale;
			damageFontRoot.transform.localPosition = inspector.enemyRoot.transform.localPosition;
			
			damageObj.transform.parent = damageFontRoot.transform;	
			
			damageObj.transform.localScale = new Vector3(1.5f, -1.5f, 1);
			damageObj.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-570, -400, 0);

			damageObj.transform.FindChild("damage_num1").GetComponent<UILabel>().text = damage.ToString();
			damageObj.transform.FindChild("damage_num2").GetComponent<UILabel>().text = damage.ToString();
			return damageObj;
		}
		public void DestoryObject(GameObject obj)
		{
			// Unity's Destroy takes effect at the end of the frame, not at once.
			Destroy(obj);
		}
		
		/// <summary>
		/// Appends every reward of the enemy to enemyRewards_ and sums the type 2 amounts. If that
		/// sum is positive, it animates the money label from its current number upward. For
		/// example, a label reading 120 with type 2 rewards of 30 and 20 counts from 120 to 170.
		/// int.Parse throws if the label text is not a whole number.
		/// </summary>
		public void addDropReward(Enemy enemy)
		{
			int moneyAmount = 0;
			foreach (QuestEnemyRewardData rewardInfo in enemy.rewards) {
				
				// 1->ドロップ 2->ゲーム内通貨 3->課金通貨
				if (rewardInfo.type == 2) {
					moneyAmount += rewardInfo.amount;
				}
				enemyRewards_.Add(rewardInfo);
			}
			
			if (moneyAmount > 0) {
				UILabel moneyLabel   = inspector_.dropMoney;
				
				int fromMoney = int.Parse(moneyLabel.text);
				
				moneyLabel.GetComponent<SystemFontNumber>().setValue(fromMoney, fromMoney + moneyAmount);
				moneyLabel.GetComponent<SystemFontNumber>().start();
			}
			
		}
		
		/// <summary>
		/// Total type 2 money over every reward collected so far in this scene, not just one
		/// enemy's drops.
		/// </summary>
		public int getDropMoney() {
			
			int moneyAmount = 0;
			foreach (QuestEnemyRewardData rewardInfo in enemyRewards_) {
				
				// 1->ドロップ 2->ゲーム内通貨 3->課金通貨
				if (rewardInfo.type == 2) {
					moneyAmount += rewardInfo.amount;
				}
			}
			
			return moneyAmount;
		}
		
		public void updateStageCount()
		{
			// Clearing the cache makes targetEnemy pick the first living enemy of the next wave.
			targetEnemy_ = null;
			stageCount_ ++;
		}
		
		public void setPlayerTaikiEnabled(bool enabled) {
			inspector.playerTaiki.enabled = enabled;
			// Both the sprite and its Animator are toggled, so the Animator cannot drive the
			// sprite while it is disabled.
			inspector.playerTaiki.GetComponent<Animator> ().enabled = enabled;
		}
		
		/// <summary>
		/// Shows the "ui_b_now_enemy" marker only on the target's HP bar. It stops at the first
		/// break enemy, leaving later bars unchanged, and needs enemyHpObjects to have an entry per
		/// enemy up to that point.
		/// </summary>
		public void setEnemyHpTarget() {
			for (int i=0; i<enemies_.Count; i++) {
				if (enemies_[i].isBreakEnemy) {
					return;
				}
				GameObject enemyHpObject = inspector.enemyHpObjects[i];
				Transform enemyHp = enemyHpObject.transform;
				Transform target = enemyHp.FindChild("ui_b_now_enemy");
				if (enemies_[i] == targetEnemy) {
					target.GetComponent<UI2DSprite>().enabled = true;
				} else {
					target.GetComponent<UI2DSprite>().enabled = false;
				}
			}
		}
		
		/// <summary>
		/// The non-boss branch also hides that bar's target marker, because eraseEnemy calls this
		/// while fading out an enemy.
		/// </summary>
		private void setEnemyHpAlpha(bool isBoss, int index, float alpha) {
			if (isBoss == true) {
				GameObject damageObj = inspector.bossHpObject;
				damageObj.GetComponent<UI2DSprite>().alpha = alpha;
				damageObj.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				damageObj.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				damageObj.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
				
			} else {
				GameObject damageObj = inspector.enemyHpObjects[index];
				UI2DSprite enemyHp = damageObj.GetComponent<UI2DSprite>();
				enemyHp.alpha = alpha;
				enemyHp.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				enemyHp.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				enemyHp.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
				Transform target = enemyHp.transform.FindChild("ui_b_now_enemy");
				
				target.GetComponent<UI2DSprite>().enabled = false;
			}
		}

		
		
		/// <summary>
		/// Restores every party member, dead ones included: status cleared, sprite reactivated and
		/// every color entry set back to full alpha.
		/// </summary>
		public void resetPlayers() {
			foreach (CharacterObject param in playerCharacters_) {
				param.character.toKajitama().clearStatus();
				SsSprite sprite = param.sprite;
				sprite.gameObject.SetActive(true);
				for (int i = 0; i < sprite._colors.Length; i++) {
					Color color = sprite._colors[i];
					color.a = 1;
					sprite._colors[i] = color;
				}
			}
		}
		
		/// <summary>
		/// First waits until the enemy's current animation name contains "dead" (large enemies,
		/// checked after at least one frame) or "damage" (others, checked at once). It then plays a
		/// sound and fades the sprite and its HP bar over 0.5 s. Break enemies have no per-enemy HP
		/// bar, so their bar is left alone.
		/// </summary>
		public IEnumerator eraseEnemy(Enemy enemy) {
			int index = enemies_.IndexOf(enemy);
			CharacterObject enemyCharacter = enemyCharacters_[index];
			if (enemy.isLearge) {
				do {
					yield return new WaitForEndOfFrame();
				} while(enemyCharacter.sprite.Animation.name.IndexOf("dead") < 0);
			} else {
				while(enemyCharacter.sprite.Animation.name.IndexOf("damage") < 0) {
					yield return new WaitForEndOfFrame();
				}
			}
			
			SsSprite sprite = enemyCharacter.sprite;
			
			playSe("SE_B06", true);
			float time = 0.5f;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, 0.5f));
				float alpha = 1 - t;
				for (int i = 0; i < sprite._colors.Length; i++) {
					Color color = sprite._colors[i];
					color.a = alpha;
					sprite._colors[i] = color;
				}
				if (enemy.isBreakEnemy) {
				} else {
					setEnemyHpAlpha(false, index, alpha);
				}
				sprite._colorChanged = true;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			if (enemy.isBreakEnemy) {
			} else {
				GameObject enemyHpObject = inspector.enemyHpObjects[index];
				Transform enemyHp = enemyHpObject.transform;
				UI2DSprite nokori = enemyHp.FindChild("nokori").GetComponent<UI2DSprite>();
				
				nokori.enabled = false;
				enemyHpObject.SetActive(false);
			}
			// Forces every part fully transparent, whatever the last eased alpha was. appearEnemy
			// undoes this through ForceShow and full alpha.
			for (int i = 0; i < sprite.GetParts().Length; i++) {
				sprite.GetPart(i).ForceAlpha(0);
			}
			sprite._colorChanged = true;
		}
		
		/// <summary>
		/// Waits for the erase coroutine first when one is given; yielding a Coroutine waits for it
		/// to finish. It then switches to the wait motion, makes all parts visible and opaque, and
		/// slides the sprite in from 400 units to the right over 0.4 s.
		/// </summary>
		public IEnumerator appearEnemy(Enemy enemy, Coroutine waitEraseEnemy) {
			int index = enemies_.IndexOf(enemy);
			CharacterObject enemyCharacter = enemyCharacters_[index];
			enemyCharacter.sprite.gameObject.SetActive(true);
			isAppearEnemy_ = true;
			if (waitEraseEnemy != null) {
				yield return waitEraseEnemy;
			}
			switchAnimation(enemyCharacter.sprite, enemy.getWaitMotion(), (SsSprite sprite) => {
				for (int i = 0; i < sprite.GetParts().Length; i++) {
					sprite.GetParts()[i].ForceShow(true);
				}
				for (int i = 0; i < sprite._colors.Length; i++) {
					Color color = sprite._colors[i];
					color.a = 1;
					sprite._colors[i] = color;
				}
				sprite._colorChanged = true;

			});
			
			float time = 0.4f;
			float oldX = enemyCharacter.sprite.transform.localPosition.x;
			while (time > 0) {
				// Eases X from oldX + 400 back to oldX. With oldX 864, the slide starts near 1264.
				float t = Easing.ease(Easing.time(time, 0.4f), oldX + 400, oldX);
				Vector3 position = enemyCharacter.sprite.transform.localPosition;
				position.x = t;
				enemyCharacter.sprite.transform.localPosition = position;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			{
				// Snaps to the exact start X, since the loop exits on the last frame's eased
				// value.
				Vector3 position = enemyCharacter.sprite.transform.localPosition;
				position.x = oldX;
				enemyCharacter.sprite.transform.localPosition = position;
			}
			isAppearEnemy_ = false;
		}
		
		/// <summary>
		/// Does nothing for a null sprite. Otherwise it fades all color entries over endTime
		/// seconds, then destroys or deactivates the sprite's GameObject.
		/// </summary>
		public IEnumerator ssFadeout(SsSprite sprite, float endTime, bool destroy) {
			if (sprite != null) {
				float kTime = endTime;
				float time = kTime;
				while (time > 0) {
					float t = Easing.ease(Easing.time(time, kTime));
					float alpha = 1 - t;
					for (int i = 0; i < sprite._colors.Length; i++)
					{
						Color color = sprite._colors[i];
						color.a = alpha;
						sprite._colors[i] = color;
					} 
					sprite._colorChanged = true;
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}

				if (destroy) {
					DestoryObject(sprite.gameObject);
				} else {
					sprite.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Moves the banner to X -252 for a player or 100 otherwise. It rises 30 units over 0.5 s,
		/// holds 1 s, fades its texts and cursor over 0.3 s, and then restores the position and
		/// hides it.
		/// </summary>
		public IEnumerator statusUpAnimating(string text, bool isPlayer) {
			
			inspector_.statusUp.SetActive(true);
			
			Vector3 position = inspector_.statusUp.transform.localPosition;
			if (isPlayer) {
				inspector_.statusUp.transform.localPosition = new Vector3(-252, position.y, position.z);
			} else {
				inspector_.statusUp.transform.localPosition = new Vector3(100, position.y, position.z);
			}
			
			UILabel statusText = inspector_.statusUp.transform.FindChild("status_up").FindChild("status_txt").GetComponent<UILabel>();
			UILabel statusTextW = inspector_.statusUp.transform.FindChild("status_up").FindChild("status_txt_w").GetComponent<UILabel>();
			UI2DSprite corsol = inspector_.statusUp.transform.FindChild("status_up").FindChild("corsol").GetComponent<UI2DSprite>();
			statusText.text = text;
			statusTextW.text = text;
			statusText.alpha  = 1;
			statusTextW.alpha = 1;
			corsol.alpha = 1;
			
			
			position = inspector_.statusUp.transform.localPosition;
			float endPositionY = position.y + 30;
			
			
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				// Works out to position.y + 30 * t: at t = 0.5 it is 15 units up, and at t = 1 it
				// is at endPositionY.
				float y = endPositionY * t + position.y - position.y * t;
				inspector_.statusUp.transform.localPosition = new Vector3(position.x, y, position.z);
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForSeconds(1.0f);
			
			kTime = 0.3f;
			time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				statusText.alpha = 1 - 1 * t;
				statusTextW.alpha = 1 - 1 * t;
				corsol.alpha = 1 - 1 * t;
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			inspector_.statusUp.transform.localPosition = new Vector3(position.x, position.y, position.z);
			inspector_.statusUp.SetActive(false);
		}
		
		
		
		
		
		/// <summary>
		/// Same sequence as statusUpAnimating, on the statusDown object: X is 50 for enemies, and
		/// the banner moves 30 units down instead of up. It looks up the same "status_up" child
		/// names under statusDown.
		/// </summary>
		public IEnumerator statusDownAnimating(string text, bool isPlayer) {
			
			inspector_.statusDown.SetActive(true);
			Vector3 position = inspector_.statusDown.transform.localPosition;
			if (isPlayer) {
				inspector_.statusDown.transform.localPosition = new Vector3(-252, position.y, position.z);
			} else {
				inspector_.statusDown.transform.localPosition = new Vector3(50, position.y, position.z);
			}
			
			UILabel statusText = inspector_.statusDown.transform.FindChild("status_up").FindChild("status_txt").GetComponent<UILabel>();
			UILabel statusTextW = inspector_.statusDown.transform.FindChild("status_up").FindChild("status_txt_w").GetComponent<UILabel>();
			UI2DSprite corsol = inspector_.statusDown.transform.FindChild("status_up").FindChild("corsol").GetComponent<UI2DSprite>();
			statusText.text = text;
			statusTextW.text = text;
			statusText.alpha  = 1;
			statusTextW.alpha = 1;
			
			corsol.alpha = 1;
			
			position = inspector_.statusDown.transform.localPosition;
			float endPositionY = position.y - 30;
			
			
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				float y = endPositionY * t + position.y - position.y * t;
				inspector_.statusDown.transform.localPosition = new Vector3(position.x, y, position.z);
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForSeconds(1.0f);
			
			kTime = 0.3f;
			time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				statusText.alpha = 1 - 1 * t;
				statusTextW.alpha = 1 - 1 * t;
				corsol.alpha = 1 - 1 * t;
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			inspector_.statusDown.transform.localPosition = new Vector3(position.x, position.y, position.z);
			inspector_.statusDown.SetActive(false);
		}
		
		/// <summary>
		/// Sets the fever flag at once. The base layers are pushed to lower NGUI depths, all fever
		/// children fade in over 0.5 s and the fever text plays on cutinTop. The base sprites are
		/// then disabled, leaving only the fever art; nothing shown reverses this.
		/// </summary>
		public IEnumerator ferver() {
			
			isFerver_ = true;
			
			float time = 0.5f;
			
			UI2DSprite center = backgroundMain_.transform.FindChild("battle_bg_loop").GetComponent<UI2DSprite>();
			UI2DSprite left = center.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			UI2DSprite right = center.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			
			UI2DSprite boss = center.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			
			UI2DSprite distance = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			
			center.depth = -5;
			left.depth = -10;
			right.depth = -10;
			boss.depth = -5;
			distance.depth = -10;
			
			UI2DSprite centerFever = center.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite leftFever = left.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite rightFever = right.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite bossFever = boss.transform.FindChild("fever").GetComponent<UI2DSprite>();
			UI2DSprite distanceFever = distance.transform.FindChild("fever").GetComponent<UI2DSprite>();
			
			centerFever.enabled = true;
			centerFever.alpha = 0;
			leftFever.enabled = true;
			leftFever.alpha = 0;
			rightFever.enabled = true;
			rightFever.alpha = 0;
			bossFever.enabled = true;
			bossFever.alpha = 0;
			distanceFever.enabled = true;
			distanceFever.alpha = 0;
			
			SsSprite feverTxt = playEffect("fever_txt_ssa", new Vector2(0, 0), 1);
			feverTxt.transform.parent = inspector.cutinTop.transform;
			
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, 0.5f));
				
				centerFever.alpha = t;
				leftFever.alpha = t;
				rightFever.alpha = t;
				
				bossFever.alpha = t;
				distanceFever.alpha = t;
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			center.enabled = false;
			centerFever.alpha = 1;
			
			left.enabled = false;
			leftFever.alpha = 1;
			
			right.enabled = false;
			rightFever.alpha = 1;
			
			boss.enabled = false;
			bossFever.alpha = 1;
			
			distance.enabled = false;
			distanceFever.alpha = 1;
		}
		
		/// <summary>
		/// Shows the one-based round number for 1.5 s. stageCount_ 0 shows round1.
		/// </summary>
		public IEnumerator roundVisible() {
			
			inspector_.round.SetActive(true);
			Transform top = inspector_.round.transform.FindChild("LeftTop");
			Transform round = top.FindChild("round");
			
			Transform rounNumber = round.FindChild("ui_animation_roundtxt").FindChild("ui_b_txt_round_num_0");
			 
			rounNumber.GetComponent<SpriteNumber> ().setValueImmidiate(stageCount_ + 1);
			inspector_.roundText.text = "round" + (stageCount_ + 1).ToString();
			float time = 1.5f;
			while (time > 0) {
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			inspector_.round.SetActive(false);
		}
		
		/// <summary>
		/// Cell width is 620 / 6 = 103 and row step is 75 (3 * 25). rowParam simplifies to 103x -
		/// 124 (x = 0 gives -124, x = 5 gives 391). columnParam simplifies to 75y - 47 (y = 0 gives
		/// -47, y = 3 gives 178). The grid Y index becomes the result's X and the grid X index its
		/// Y.
		/// </summary>
		public static Vector2 calculateCoord(int x, int y) {
			int height = 25;
			int width = kAreaWidth / kWidth; //103
			
			int rowParam = width * (x + 1) - width / 2 - 55 - 20 - 101;
			int columnParam = (height * 3) * (y + 1) - height * 3 / 2 - 55 - 30;;
			
			return new Vector2(columnParam, rowParam);
		}
		
		/// <summary>
		/// Uses the same column formula as calculateCoord, with the row fixed at -101.
		/// </summary>
		public static Vector2 calculateNextCoord(int y) {//101
			int height = 25;
			
			int rowParam = -101;
			int columnParam = (height * 3) * (y + 1) - height * 3 / 2 - 55 - 30;;
			
			return new Vector2(columnParam, rowParam);
		}

		public void preuseCost() {
		}
		
		protected override void onUpdate() {

		}

		public bool isStageClear() {
			// With stageEnd_ 3, this is true once stageCount_ reaches 3, one step after
			// isBossBattle first turns true.
			if (stageCount_ + 1 > stageEnd_) {
				return true;
			}
			return false;
		}
		
		public void changeScene(SceneName moniker) {
			// While Unity is still loading a level, the switch waits for WaitLoadLevelSignal
			// before calling the base changeScene.
			if (Application.isLoadingLevel) {
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
					changeScene(moniker, true);
				}));
			} else {
				changeScene(moniker, true);
			}
		}

		public void setButtonEnabled(bool enabled) {

		}

		public void setSpecialBolowText(string text, bool isPlayer) {
			string front = text;

			inspector_.specialBlow.SetActive(true);
			UILabel label = inspector_.specialBlow.transform.FindChild("blow_text").GetComponent<UILabel>();
			label.text = front;

			UITexture tex = inspector_.specialBlow.transform.FindChild("blow_bottom").GetComponent<UITexture>();
			// Blue bar (0, 126, 255) for the player and red (240, 42, 42) otherwise, both drawn at
			// 60% alpha.
			if (isPlayer) {
				tex.color = new Color(0x00/255f, 0x7E/255f, 0xFF/255f);
			} else {
				tex.color = new Color(0xF0/255f, 0x2A/255f, 0x2A/255f);
			}
			tex.alpha = 0.6f;
		}

		public void clearSpecialBolowText() {
			inspector_.specialBlow.SetActive(false);
		}
		
		public bool isDanager() {
			float current = player_.hp.current;
			// Danger begins at 30% HP or less. With a maximum of 1000, a current HP of 300 counts.
			float max = player_.hp.max * 0.3f;
			
			if (current <= max) {
				return true;
			}
			return false;
		}
		
		public void setDanagerEnabled(bool enabled) {

			if (enabled) {
				if (!isDanager_) {
					StartCoroutine(dangerIn());
					isDanager_ = true;
				}
			} else {
				if (isDanager_) {
					StartCoroutine(dangerOut());
					isDanager_ = false;
				}
			}
			
		}
		
		
		
		/// <summary>
		/// The checks run in order and each may replace effectName, so when several conditions
		/// hold, the last match picks the effect while every matching setter still runs. The effect
		/// is placed at the panel's position at Z -500 under mainIconRoot.
		/// </summary>
		public void changePanel() {

			Panel panel;

			Panel[,] values = panels;
			int width = values.GetLength(0);
			int height = values.GetLength(1);
			for(int rowIndex = 0; rowIndex < width; ++rowIndex){
				for(int columnIndex = 0; columnIndex < height; ++columnIndex){
					panel = values[rowIndex, columnIndex];
					string effectName = string.Empty;
					if (panel.changeToSpecial()) {
						effectName =  "effect_panel_perfect_pop_ssa";
						panel.setSpecial();
					}
					if (panel.changeToOherWeaponCategory()) {
						effectName =  "effect_panel_normal_pop_ssa";
						panel.setOtherWeaponCategory();
					}
					
					if (panel.changeToDefault()) {
						effectName =  "effect_panel_normal_pop_ssa";
						panel.setDefault();
					}
					
					if (!string.IsNullOrEmpty(effectName)) {
						SsSprite panelEffect = playEffect(effectName, new Vector2(0, 0), 1);
						changeSpriteShader (panelEffect, "NonColorAddAlpha", "NonColorTopAddAlpha");
						panelEffect.transform.parent = inspector_.mainIconRoot.transform;
						panelEffect.transform.localPosition = new Vector3(panel.parameter.Position.x, panel.parameter.Position.y, -500);
					}
					
				}
			}
			

		}

		public void playBattleEffect(CharacterObject character, GameObject root, string name ) {
			SsSprite sprite = character.sprite;
			Vector3 sp = sprite.transform.localPosition;
			Vector3 ss = sprite.transform.localScale;
			// The sprite's local coordinates are copied into root's local space, one Z unit in
			// front and at the sprite's scale.
			SsSprite comEffect = playEffect(root, name, new Vector2(sp.x, sp.y), 1);
			comEffect.transform.localPosition = new Vector3 (sp.x, sp.y, sp.z - 1);
			comEffect.transform.localScale = ss;
		}
		
		/// <summary>
		/// Pushes the two panels 100 units outward, then slides them back to where they were over
		/// 0.5 s (rear goes from 100 to 0), and snaps them to their saved positions.
		/// </summary>
		public IEnumerator dangerIn() {
			inspector_.danger.SetActive(true);
			Transform dangerLeft = inspector_.danger.transform.FindChild("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild("danger_bg2");
			
			Vector3 positionLeft = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;
			
			float offset = 100f;
			float rear = offset;
			
			dangerLeft.localPosition = new Vector3(positionLeft.x - offset, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x + offset, positionRight.y, positionRight.z);
			
			
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				
				rear = offset - offset * t;
				inspector_.danger.transform.FindChild("danger_bg1").localPosition = new Vector3(positionLeft.x - rear, positionLeft.y, positionLeft.z);
				inspector_.danger.transform.FindChild("danger_bg2").localPosition = new Vector3(positionRight.x + rear, positionRight.y, positionRight.z);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			dangerLeft.localPosition = new Vector3(positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);
		}
		
		/// <summary>
		/// Slides the panels 100 units outward over 0.5 s, then puts them back at their saved
		/// positions before hiding. The next dangerIn therefore starts from the original layout.
		/// </summary>
		public IEnumerator dangerOut() {
			inspector_.danger.SetActive(true);
			Transform dangerLeft = inspector_.danger.transform.FindChild("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild("danger_bg2");
			
			Vector3 positionLeft = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;
			
			float offset = 100f;
			float rear = offset;
			
			dangerLeft.localPosition = new Vector3(positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);
			
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				rear = offset * t;
				
				dangerLeft.localPosition = new Vector3(positionLeft.x - rear, positionLeft.y, positionLeft.z);
				dangerRight.localPosition = new Vector3(positionRight.x + rear, positionRight.y, positionRight.z);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			dangerLeft.localPosition = new Vector3(positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);
			inspector_.danger.SetActive(false);
			
		}
		
		/// <summary>
		/// Plays the warning effect and sound, switches the music after 1 s, then 1.5 s later
		/// pauses the effect and fades it out over 0.3 s, destroying it at the end.
		/// </summary>
		public IEnumerator playWarning() {
			SsSprite warning = playEffect("warning_effect_ssa", new Vector2(0, 0), 0);
			warning.transform.parent = inspector.cutinTop.transform;
			playSe("SE_B20", true);
			
			yield return new WaitForSeconds(1.0f);
			
			playBgm("RegularBoss_loop.akb", 0);
			yield return new WaitForSeconds(1.5f);
			
			warning.Pause();
			StartCoroutine(ssFadeout(warning, 0.3f, true));
		}
		
		public IEnumerator bgmFadeOut(float endTime) {
			float kTime = endTime;
			float time = kTime;
			while (time > 0) {
				// The volume follows 1 minus the eased value. It is then forced to 0 and the music
				// stopped, since the loop ends on the last frame's value.
				float t = 1 - Easing.ease(Easing.time(time, kTime));
				setVolume(t);
				
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			setVolume(0);
			stopBgm(0);
		}
		
		
		
		public IEnumerator fadeOutBackgroundObj() {
			
			float kTime = 0.5f;
			float time = kTime;
			
			Transform obj = backgroundObj_.transform.FindChild("obj");
			
			if (obj == null) {
				yield break;
			}

			// Saves the current alpha for fadeInBackgroundObj. The Animator is turned off so it
			// cannot write alpha during the fade, and it stays off until the fade-in turns it back
			// on.
			backgroundObjAlpa_ = obj.GetComponent<UI2DSprite>().alpha;
			obj.GetComponent<Animator>().enabled = false;
			
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				float alpha = backgroundObjAlpa_ - backgroundObjAlpa_ * t;
				obj.GetComponent<UI2DSprite>().alpha = alpha;
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			obj.GetComponent<UI2DSprite>().alpha = 0;
		}
		
		public IEnumerator fadeInBackgroundObj() {
			
			float kTime = 0.5f;
			float time = kTime;
			
			Transform obj = backgroundObj_.transform.FindChild("obj");
			
			if (obj == null) {
				yield break;
			}
			
			// Fades from 0 to the saved alpha over 0.5 s, then turns the object's Animator back
			// on.
			obj.GetComponent<Animator>().enabled = false;
			
			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				float alpha = backgroundObjAlpa_ * t;
				obj.GetComponent<UI2DSprite>().alpha = alpha;
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			obj.GetComponent<UI2DSprite>().alpha = backgroundObjAlpa_;
			obj.GetComponent<Animator>().enabled = true;
		}

		/// <summary>
		/// Does nothing for a dead enemy. After 0.1 s it plays a hit sound chosen by weapon
		/// category and isSpecial; other categories play none. It then shakes the sprite by
		/// whole-number offsets from -4 to 3 for 0.5 s while changing its red color offset. The red
		/// offset ends at 0.3 for an angered enemy and 0 otherwise, and the sprite goes back to its
		/// start position.
		/// </summary>
		public IEnumerator shakeEnemy(Enemy targetEnemy, CharacterObject enemyCharacter, WeaponCategory weapon, bool isSpecial ) {

			if (!targetEnemy.isDead)	
			{
				yield return new WaitForSeconds(0.1f);

				if (weapon == WeaponCategory.kPierce) {
					if (isSpecial) {
						playSe("SE_B19", true);
					} else {
						playSe("SE_B02", true);
					}
				}
				
				if (weapon == WeaponCategory.kWave) {
					if (isSpecial) {
						playSe("SE_B17", true);
					} else {
						playSe("SE_B00", true);
					}
				}
				
				if (weapon == WeaponCategory.kHit) {
					if (isSpecial) {
						playSe("SE_B18", true);
					} else {
						playSe("SE_B01", true);
					}
				}

				SsSprite enemy = enemyCharacter.sprite;
				
				float time = 0.5f;
				
				Vector3 position = enemy.transform.localPosition;
				
				float redMax = 0;
				if (targetEnemy.isAnger) {
					redMax = 0.3f;
				}

				while (time > 0) {
					float t = Easing.ease(Easing.time(time, 0.5f));
					
					ColorOffset color = new ColorOffset((1 - t) + redMax * t, 0, 0);
					changeAnimationColor(enemy, color);

					enemy.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-4, 4), UnityEngine.Random.Range(-4, 4), 0);
					
					yield return new WaitForEndOfFrame();
					
					time -= Time.deltaTime;
				}
				
				changeAnimationColor(enemy, new ColorOffset(redMax, 0, 0));
				
				enemy.transform.localPosition = position;

				
			}
		}
		
		/// <summary>
		/// With isPause true, it waits for the current animation to stop and resumes it with Play;
		/// damageBoss pauses boss hits this way. Otherwise it plays the damage motion once, or the
		/// dead motion for a large enemy at 0 HP. Survivors go back to the wait motion with
		/// PlayCount 0, which AnimationProc uses for looping.
		/// </summary>
		public IEnumerator damageEnemy(Enemy targetEnemy, CharacterObject enemyCharacter, bool isPause) {
			if (!targetEnemy.isDead)	
			{

				bool isDead = false;
				if (targetEnemy.hp.current <= 0) {
					isDead = true;
				}

				if (targetEnemy.isLearge) {
					if (isPause) {
						while(enemyCharacter.sprite.IsPlaying()) {
							yield return new WaitForEndOfFrame();
						}
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
						enemyCharacter.sprite.Play();
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
					} else {
						string motion = targetEnemy.getDamageMotion();
						if (isDead) {
							motion = targetEnemy.getDeadMotion();
						}
						switchAnimation(enemyCharacter, motion);
						enemyCharacter.sprite.PlayCount = 1;
					}
					
					targetEnemy.checkBrokenParts(enemyCharacter.sprite);
					while(enemyCharacter.sprite.IsPlaying()) {
						yield return new WaitForEndOfFrame();
					}				
				} else {
					if (isPause) {
						if (isDead) {
							// A small enemy at 0 HP is not resumed or returned to wait; its paused
							// animation stays as it is.
							yield break;
						}
						while(enemyCharacter.sprite.IsPlaying()) {
							yield return new WaitForEndOfFrame();
						}
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
						enemyCharacter.sprite.Play();
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
					} else {
						string motion = targetEnemy.getDamageMotion();
						switchAnimation(enemyCharacter, motion);
						enemyCharacter.sprite.PlayCount = 1;
					}
				}
				
				
				
				if (!isDead) {
					while(enemyCharacter.sprite.IsPlaying()) {
						yield return new WaitForEndOfFrame();
					}
					switchAnimation(enemyCharacter, targetEnemy.getWaitMotion());
					enemyCharacter.sprite.PlayCount = 0;
					targetEnemy.checkBrokenParts(enemyCharacter.sprite);
				}
			}
		}
		
		/// <summary>
		/// Acts only while the boss shows a motion whose name contains "wait". It plays the damage
		/// motion once, or the dead motion for a large enemy when isDead is true. It adds a handler
		/// to the root part's user-data key and pauses the sprite at the first key reached.
		/// </summary>
		public IEnumerator damageBoss(Enemy enemy, CharacterObject enemyCharacter, bool isDead) {
			if (!enemy.isDead) {
				
				if (enemyCharacter.sprite.Animation.name.IndexOf("wait") < 0) {
					yield break;
				}
				

				bool isPause = false;

				string motion = enemy.getDamageMotion();
				if (isDead && enemy.isLearge) {
					motion = enemy.getDeadMotion();
				}
				switchAnimation(enemyCharacter, motion);
				enemyCharacter.sprite.PlayCount = 1;
				
				enemy.checkBrokenParts(enemyCharacter.sprite);
				
				SsPart.KeyframeCallback callback = null;
				callback = (part, value) => {
					isPause = true;
				};
				enemyCharacter.sprite._rootPart.OnUserDataKey+= callback;
				
				while(isPause == false)
				{
					yield return new WaitForEndOfFrame();
				}
				enemyCharacter.sprite.Pause();
				setupMaterial(enemyCharacter.sprite, enemy.textureName);
			}
		}
		
		public IEnumerator shakeBackground(float range, float kTime) {
			float time = kTime;
			
			Vector3 position = inspector_.rearRoot.transform.localPosition;
			
			while (time > 0) {
				// UnityEngine.Random.Range with floats includes both ends, so each frame's offset
				// lies in -range to range.
				inspector_.rearRoot.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0f);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime;
			}
			
			inspector_.rearRoot.transform.localPosition = position;
		}
		
		public Panel[,] panels {
			get {
				return panels_;
			}
		}
		
		public void showPopupOnFinger() {
		}
		
		public void hidePopupOnFinger() {
			
		}
		
		
		/// 外部からエフェクトを生成
		public SsSprite playEffect(string effectName, Vector2 coord, int count) {
			// Effects created here live under the inspector's effector root and play 1.5 times
			// faster.
			SsSprite sprite = playEffect(inspector.effector, effectName, coord, count);
			float speed = sprite.Speed;
			sprite.Speed = speed * 1.5f;
			return sprite;
		}

		/// <summary>
		/// Signal that fires once the single gauge has stopped animating.
		/// </summary>
		private class WaitGaugeAnimation : game.common.signal.Signal {

			private game.common.Gauge gauge_;
			
			public WaitGaugeAnimation(game.common.Gauge g) {
				gauge_ = g;
			}
			
			public override bool isFire() {
				return !gauge_.isAnimating();
			}
		}


		
		/// <summary>
		/// Fires only when no gauge in the list is animating; an empty list fires at once.
		/// </summary>
		private class WaitGaugeAnimations : game.common.signal.Signal {
			
			private List<game.common.Gauge> gauge_;
			
			public WaitGaugeAnimations(List<game.common.Gauge> g) {
				gauge_ = g;
			}
			
			public override bool isFire() {
				foreach (game.common.Gauge g in gauge_) {
					if (g.isAnimating()) {
						return false;
					}
				}
				return true;
			}
		}
		
		public ParameterValue<int, IntBasicArithmetic> cost {
			get {
				return cost_;
			}
		}
		
		public void healCost(int heal) {
			// Both cost changes refresh the labels straight away through updateCostValue.
			cost.heal(heal);
			updateCostValue();
		}
		
		public void useCost(int use) {
			cost.damage(use);
			updateCostValue();
		}

		public void reserveCost(int reserve) {
		}
		
		public void updateCostValue() {
			// Writes the same number to the main cost label and to its "cost_num" child.
			inspector_.playerCost.text = cost.current.ToString();
			inspector_.playerCost.transform.FindChild("cost_num").GetComponent<UILabel>().text = cost.current.ToString();
		}
		
		public void updatePanelLine() {

		}
		
		public void reserve() {
			ctb.next();
		}
		
		public void swapReserved(Character character) {
			ctb.changeFirst(character);
		}

		/// <summary>
		/// After switching, the callback rebinds the sprite's material, because the new animation
		/// needs its texture set again.
		/// </summary>
		public void switchAnimation(CharacterObject character, string name) {
			switchAnimation(character.sprite, name, (sprite) => {
				setupMaterial(character.sprite);			
			});
		}

		public void setMaterial(SsSprite sprite, string name) {
			setupMaterial(sprite, name);
		}

		/// <summary>
		/// The first call has no state to exit. next must not be null, because startup is called on
		/// it.
		/// </summary>
		public void changeState(State next) {
			if (status_ != null) {
				status_.exit();
			}
			status_ = next;
			status_.startup();
		}

		public void onContinueOkPressed() {

		}


		public void onContinueCancelPressed() {
			changeScene(mainmenu.MainScene2.moniker);
		}

		/// <summary>
		/// Preview helper. It plays the motion with the debug speed and returns to the wait motion
		/// once IsPlaying turns false. With debugParam_.loop on, PlayCount is 0, which is the
		/// setting the wait motion uses for looping. Enemies also get broken parts checked.
		/// </summary>
		public IEnumerator AnimationProc(CharacterObject chara, string anime) {
			switchAnimation(chara, anime);
			
			
			if (chara.character.isEnemy()) {
				chara.character.toEnemy().checkBrokenParts(chara.sprite);
			}
			if (debugParam_.loop) {
				chara.sprite.PlayCount = 0;
			} else {
				chara.sprite.PlayCount = 1;
			}
			
			chara.sprite.Speed = debugParam_.motionSpeed;
			
			while (chara.sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}
			
			switchAnimation(chara, chara.character.getWaitMotion());
			chara.sprite.PlayCount = 0;
			
		}
		

		/// <summary>
		/// Waits a fixed 2 s, then destroys the party sprites and calls reset. reset starts the
		/// load chain again, and enemyloadEnd later removes the overlay shown here.
		/// </summary>
		public IEnumerator connectWaitEnd()
		{
			Loading.showLoading ();
			yield return new WaitForSeconds(2.0f);
			Loading.destroy ();
			resetDestory ();
			Loading.showLoading ();
			reset ();
		}


		/// <summary>
		/// Sends one add-then-equip request chain per party slot, 0 to 4, using the weapon numbers
		/// typed into the form. It covers only the loaded characters.
		/// The reload in connectWaitEnd starts on a fixed timer and does not wait for these
		/// responses.
		/// </summary>
		public void sendBtnPressed()
		{
			// Hidden until the reload chain reaches enemyloadEnd again.
			debugParam_.uis.SetActive (false);

			//通信処理
			for (int i=0; i<5 && i<playerCharacters_.Count && i<weaponNumList.Count; ++i) {
				Kajitama kajitama = playerCharacters_[i].character.toKajitama();
				connectAddWeapon(kajitama, weaponNumList[i], new callBack_ (connectEnd));

			}
			system.StartCoroutine (connectWaitEnd ());
		}

		public void exitBtnPressed()
		{
			changeScene (game.scene.mainmenu.MainScene2.moniker, true);
		}

		public void submitButton()
		{
			
			// The input's parent object name is the form row number, "1" to "5". The input's own
			// name, "unit" or "weapon", selects the list.
			string unitOrWeapon = UIInput.current.transform.parent.name;
			string value = UIInput.current.value;

			int num = 0;
			// Values that are not whole numbers are ignored. int.Parse on the row name throws if
			// that name is not numeric.
			bool result = int.TryParse (value, out num);

			if (result) {
			
				// For example, typing 1205 into the weapon input of row "3" stores 1205 at
				// weaponNumList[2]. Rows past the loaded entries are ignored.
				int index = int.Parse(unitOrWeapon) - 1;
				if (index >= weaponNumList.Count || index >= unitNumList.Count) {
					return;
				}

				if(UIInput.current.name == "weapon")
				{
					weaponNumList[index] = int.Parse(value);
					Debug.Log ("weapon:" + value);
				}

				if(UIInput.current.name == "unit")
				{

					unitNumList[index] = int.Parse(value);
					Debug.Log ("unit:" + value);
				}

			}
		}

		void OnGUI()
		{
		}
		
	}

}
