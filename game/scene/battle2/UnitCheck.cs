/*
 * Runs a debug viewer scene that shows one player unit and one enemy and plays their motions on
 * demand. It also carries battle helpers for targets, turn order, damage numbers, fades, fever
 * backgrounds and the skill cost pool. onStart seeds debugParam_ with starting IDs, builds the
 * background and calls reset. reset's sprite callback, load, creates the enemy and starts a chain
 * of loads (preload, preloadCharacterEnd, preloadEffectEnd, enemyloadEnd) that binds materials,
 * removes the loading screen and shows the debug UI. Button handlers edit the stored IDs, switch
 * between inspecting the player and the enemy, and play motions through AnimationProc;
 * resetBtnPressed destroys the sprites and runs reset again. The battle helpers assume that
 * enemies_ and enemyCharacters_ share one index order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.spritestudio;
using game.common.ngui;
using game.common.signal;
using game.util;
using game.character;
using game.data;
using game.save;
using game.scene.battle2.state;
using game.scene.loading;
using game.scene.mainmenu;
using game.common.delivery;

namespace game.scene.battle2
{
	// The scene file's root also holds the Renderer2D that SceneBase reads (system, setupMaterial).
	[RequireComponent(typeof(lib.system.Renderer2D))]
	public class UnitCheck : SceneBase<UnitCheck>
	{
		/// <summary>
		/// パネルの横の数
		/// </summary>
		public const int kWidth = 6;
		
		/// <summary>
		/// パネルの縦の数
		/// </summary>
		public const int kHeight = 4;

		/// <summary>
		/// Base pitch for the coordinate helpers below. Columns step by 103 (kPanelSize-7) and rows
		/// by 75 (kPanelSize-35).
		/// </summary>
		public const int kPanelSize = 110;
		private const int kAreaWidth = 620;
		private const int kAreaHeight = 400;

		public static readonly SceneName moniker = (SceneName)"unitCheck";

		/// <summary>
		/// Scale tables kept as public statics for other code to read; this class reads none of
		/// these two arrays itself.
		/// </summary>
		public static readonly float[] panelScaleX = {1.0f, 1.5f, 1.5f, 1.0f};
		public static readonly float[] panelScaleY = {1.0f, 1.2f, 1.5f, 2.0f, 3.0f};
		/// <summary>
		/// In this class, reset reads entry 1 of playerSpCoords together with entry 1 of
		/// playerSpScales, and load reads entry 1 of playerScales for doll enemies.
		/// </summary>
		public static readonly Vector3[] playerCoords = { new Vector3(-25.0f, 1072.0f, -50.0f), new Vector3(-46.0f, 619.0f, -40.0f), new Vector3( 15.0f, 389.0f,-30.0f), new Vector3(-997.0f, 329.0f, -25.0f), new Vector3(-1159.0f, 792.0f, -45.0f), new Vector3(-1300.0f, 556.0f, -35.0f) };
		public static readonly Vector3[] playerSpCoords = { new Vector3(210.0f, 490.0f, -30.0f),new Vector3(77.0f, 611.0f, -40.0f), new Vector3(250.0f, 770.0f, -50.0f) };
		public static readonly Vector3[] playerBackWardCoords = { new Vector3(-197.0f, 329.0f, -25.0f), new Vector3(-359.0f, 792.0f, -45.0f), new Vector3(-500.0f, 556.0f, -35.0f) };
		public static readonly float[] playerScales = { 2.4f, 1.7f, 1.3f , 1.25f, 1.9f, 1.65f};
		public static readonly float[] playerSpScales = { 1.55f, 1.6f, 1.65f};

		/// <summary>
		/// Row k holds k+1 positions. load places its single enemy at enemyCoords[0][0], which is
		/// (913, 650).
		/// </summary>
		private static readonly Vector2[][] enemyCoords = {
			new Vector2[] { new Vector2(913.0f, 650.0f) },
			new Vector2[] { new Vector2(864.0f, 510.0f), new Vector2(971.0f, 868.0f) },
			new Vector2[] {
				new Vector2(842.0f, 389.0f),
				new Vector2(939.0f, 619.0f),
				new Vector2(1009.0f, 1035.0f)
			}
		};
		/// <summary>
		/// Same shape as enemyCoords. load uses only [0][0], a scale of 1, and multiplies it by the
		/// enemy's baseScale for non-doll enemies.
		/// </summary>
		private static readonly Vector3[][] enemyScale = {
			new Vector3[]{new Vector3(1.0f, 1.0f, 1.0f)},
			new Vector3[]{new Vector3(0.775f, 0.775f, 0.775f), new Vector3(1.0f, 1.0f, 1.0f)},
			new Vector3[]{new Vector3(0.8f, 0.8f, 0.8f), new Vector3(1.0f, 1.0f, 1.0f), new Vector3(1.4f, 1.4f, 1.4f)}
		};

		// テスト用
		private static readonly int[][] enemySets = {
			// Slime
			new int[]{ 1, 2},
			// Goblin
			new int[]{ 1, 2,3},
			// Plumts
			new int[]{ 16, 20,19},
			// Kulikuli
			new int[]{ 10},
		};

		protected override bool isRequireResident {
			get {
				return false;
			}
		}

		/// <summary>
		/// Assigned in the Unity inspector. It supplies the player and enemy roots, the background
		/// slots, the damage-font prefabs and the HUD objects used throughout this class.
		/// </summary>
		[SerializeField]
		private BattleUnityParameters inspector_;
		public BattleUnityParameters inspector {
			get {
				return inspector_;
			}
		}
		
		/// <summary>
		/// Holds the IDs, motion speed and loop flag that the debug UI edits, plus the uis root
		/// whose children the handlers look up by name.
		/// </summary>
		[SerializeField]
		private DebugUnitParameters debugParam_;
		public DebugUnitParameters debugParam {
			get {
				return debugParam_;
			}
		}

		/// <summary>
		/// Current scene state. changeState calls exit on it before replacing it.
		/// </summary>
		private game.scene.battle2.state.State status_;

		private game.character.Player player_;
		private List<game.character.Enemy> enemies_;
		/// <summary>
		/// Skill cost pool. canUseSkill compares against it, healCost and useCost change it, and
		/// updateCostValue shows it.
		/// </summary>
		private game.common.ParameterValue<int, IntBasicArithmetic> cost_;
		
		/// <summary>
		/// Sprite wrappers for the enemies. targetEnemyCharacter, activeEnemyCharacter, eraseEnemy
		/// and appearEnemy take an index from enemies_ and use it here.
		/// </summary>
		private List<CharacterObject> enemyCharacters_;

		/// <summary>
		/// Written only by setTargetPlayerCharacter, so it stays null until that method is called.
		/// </summary>
		private CharacterObject targetPlayerCharacter_;
		/// <summary>
		/// Created by reset and filled by load, then set to null by resetDestory. onUpdate checks
		/// for null, so it copes with the gap between those calls.
		/// </summary>
		private List<CharacterObject> playerCharacters_;
		private int stageCount_;
		private int stageEnd_;
		private int questId_;
		private int prospectDamage_;
		/// <summary>
		/// True while appearEnemy runs, from the moment the sprite is activated until the slide-in
		/// ends.
		/// </summary>
		private bool isAppearEnemy_;
		/// <summary>
		/// Records whether dangerIn was the last animation started, so setDanagerEnabled starts an
		/// animation only when the requested state changes.
		/// </summary>
		private bool isDanager_;
		/// <summary>
		/// Cached target enemy. The targetEnemy getter replaces it once it dies, and
		/// updateStageCount clears it.
		/// </summary>
		private game.character.Enemy targetEnemy_;
		/// <summary>
		/// Set when ferver starts and cleared by clearBg. feverBtnPressed checks it so that a
		/// second fade-in is not started.
		/// </summary>
		private bool isFerver_;

		/// <summary>
		/// False shows the player panel and puts the player root in front. True shows the enemy
		/// panel and swaps the two roots' z values.
		/// </summary>
		private bool isEnemyChange_;
		/// <summary>
		/// Toggled by hideBtnPressed to switch between the hidden and the shown debug panels.
		/// </summary>
		private bool isHide_;
		private bool isSkillAttackUsed_;

		/// <summary>
		/// These three fields point at the active slot among the inspector's background arrays, as
		/// chosen by setBackground.
		/// </summary>
		private GameObject backgroundMain_;
		private GameObject backgroundObj_;
		private GameObject backgroundDistance_;
		/// <summary>
		/// The obj sprite's alpha saved by fadeOutBackgroundObj, which fadeInBackgroundObj later
		/// restores.
		/// </summary>
		private float backgroundObjAlpa_;

		/// <summary>
		/// Every reward passed to addDropReward, kept in order. getDropMoney sums the type 2
		/// entries.
		/// </summary>
		private List<game.data.QuestEnemyRewardData> enemyRewards_;

		private bool isTransitionTurn_;
		private bool isPlayerRemoved_;

		/// <summary>
		/// パネル
		/// </summary>
		private Panel[,] panels_ = new Panel[kWidth,kHeight];
		
		/// <summary>
		/// ボスバトル
		/// </summary>
		private bool isNotBossBattle_;

		/// <summary>
		/// Starts empty, with room reserved for 24 entries (6 × 4).
		/// </summary>
		private List<UI2DSprite> panelObjects_ = new List<UI2DSprite>(kWidth * kHeight);

		/// <summary>
		/// Turn order. activeEnemy, activePlayerCharacter, nextPlayerCharacters and
		/// getPlayerCharacter all read its current item or its list.
		/// </summary>
		private CTB ctb_ = new CTB();

		/// <summary>
		/// False means the right loop strip is showing. Each call to bgChangeBtnPressed flips it.
		/// </summary>
		private bool isBgChange = false;

		/// <summary>
		/// Set from outside through setHistoryPanelCount and only read back through the property.
		/// </summary>
		private int historyPanelCount_;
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

		public List<game.data.QuestEnemyRewardData> enemyRewards {
			get {
				return enemyRewards_;
			}
		}

		/// <summary>
		/// Only index 0 of each list is destroyed, and both lists are nulled. Calling this again
		/// before reset throws.
		/// </summary>
		public void resetDestory()
		{
			DestoryObject(playerCharacters_[0].sprite.gameObject);
			// With both lists null, onUpdate finds no character until reset and load build them
			// again.
			playerCharacters_.Clear();
			playerCharacters_ = null;

			DestoryObject(enemyCharacters_[0].sprite.gameObject);
			enemyCharacters_.Clear();
			enemyCharacters_ = null;
		}

		public void reset() {
			// The holder is disposed before load and the preload chain add the new unit's and
			// enemy's texture entries.
			TextureHolder.instance().dispose();

			// Capacity 5, although one reset cycle adds a single character through load.
			playerCharacters_ = new List<CharacterObject>(5);
			// The unit is built from unitId, then its weapon is replaced with weaponId. onStart
			// seeds weaponId from the unit's own weapon, so the first run keeps that weapon.
			var vv = new Kajitama(this.debugParam_.unitId);
			var w = this.debugParam_.weaponId;
			Debug.Log("wId:"+w);
			vv.weaponForceChange(w);
			// Shows the current IDs in the debug labels. FindChild returns null for a missing
			// child, so every node on these paths must exist under uis or the chain throws.
			UILabel pidLabel = debugParam_.uis.transform.FindChild("player").FindChild("uid").FindChild("text").GetComponent<UILabel>();
			pidLabel.text = this.debugParam_.unitId.ToString();
			UILabel widLabel = debugParam_.uis.transform.FindChild("player").FindChild("wid").FindChild("text").GetComponent<UILabel>();
			widLabel.text = this.debugParam_.weaponId.ToString();
			UILabel qidLabel = debugParam_.uis.transform.FindChild("quest").FindChild("text").GetComponent<UILabel>();
			qidLabel.text = this.debugParam_.questId.ToString();

			// プレイヤー

			var effect = playEffectAsync(inspector.playerRoot, vv.getWaitMotion(), new Vector2(-800, 500), 0, (s)=>load(vv, s));
			// The (-800, 500) given to playEffectAsync is overwritten at once with special slot 1,
			// (-46, 619, -40), and that slot's scale of 1.6.
			effect.transform.localPosition = playerSpCoords[1];
			effect.transform.localScale = new Vector3(playerSpScales[1], playerSpScales[1], 0.0f);
		}

		private void load(game.character.Kajitama vv, SsSprite sprite)
		{
			// Wraps the unit and the sprite that playEffectAsync handed back, and adds the pair to
			// the list that reset just created.
			var c = new CharacterObject(vv, sprite);
			playerCharacters_.Add(c);
			// A fixed uid is used, and any texture held under it is removed so the newly chosen
			// unit does not reuse the previous one's texture.
			c.character.toKajitama().uid = "chara:1";
			TextureHolder.instance().remove(c.character.toKajitama().uid, true);

			// A negative y scale flips the roots vertically. The player's z of -450 places it in
			// front of the enemy's -200.
			inspector_.playerRoot.transform.localScale = new Vector3(0.5f, -0.5f, 1.0f);
			inspector_.playerRoot.transform.localPosition = new Vector3(84, -396, -450);

			inspector_.enemyRoot.transform.localScale = new Vector3(0.5f, -0.5f, 1.0f);
			inspector_.enemyRoot.transform.localPosition = new Vector3(84, -396, -200);

			// 敵
			enemyCharacters_ = new List<CharacterObject>();
			{
				// The enemy is rebuilt from enemyId at level 1 on every reset. Its sprite is
				// created with an empty callback, so no later step waits on it.
				var ss = new Enemy(this.debugParam_.enemyId);
				ss.setLevel(1);
				
				UILabel eidLabel = debugParam_.uis.transform.FindChild("enemy").FindChild("enemyid").FindChild("text").GetComponent<UILabel>();
				eidLabel.text = this.debugParam_.enemyId.ToString();
				
				// The enemy sprite is placed at the single-enemy slot, enemyCoords[0][0], under
				// enemyRoot.
				var ee = new CharacterObject(ss, playEffectAsync(inspector.enemyRoot, ss.getWaitMotion(), enemyCoords[0][0], 0, (s) => {}));
				if(ss.isDollUnit){
					// Doll enemies use the player's scale slot 1 and are flipped horizontally to
					// face the player.
					ee.sprite.transform.localScale = new Vector3(1, 1, 1) * playerScales[1] * ss.baseScale;
				}else{
					// Non-doll enemies get a scale of 1 times baseScale. For example, baseScale
					// 1.2 gives 1.2 on each axis here, while a doll gets 1.7 × 1.2 = 2.04.
					ee.sprite.transform.localScale = enemyScale[0][0] * ss.baseScale;
				}
				if(ss.isDollUnit){
					ee.sprite.hFlip = true;
				}
				enemyCharacters_.Add(ee);
			}
			// Starts the load chain only once both lists exist. preload reads playerCharacters_,
			// and later steps of the chain read enemyCharacters_.
			preload();
		}

		// 座標関連
		public static Vector2 calculateCoord(int x, int y) {
			int dx = 55;
			int dy = 55;
			const int ox = 51;
			const int oy = 37;
			const int ex = 20;
			const int ey = 30;
			const int mx = 101;
			// Column value: 103·(x+1) - 51 - 55 - 20 - 101 = 103·(x+1) - 227. So x=0 gives -124
			// and x=5 gives 391.
			int ax = ((kPanelSize-7) * (x + 1)) - ox - dx - ex - mx;
			// Row value: 75·(y+1) - 37 - 55 - 30 = 75·(y+1) - 122. So y=0 gives -47 and y=3 gives
			// 178.
			int ay = ((kPanelSize-35) * (y + 1)) - oy - dy - ey;
			// The row value goes into x and the column value into y. calculateCoord(0,0) is
			// therefore (-47, -124) and calculateCoord(5,3) is (178, 391).
			return new Vector2(ay, ax);
		}
		
		/// <summary>
		/// Same row formula as calculateCoord, with the column fixed at -mx. For y=0 this gives
		/// (-47, -101).
		/// </summary>
		public static Vector2 calculateNextCoord(int y) {
			int dx = 55;
			int dy = 55;
			const int ox = 51;
			const int oy = 37;
			const int ex = 20;
			const int ey = 30;
			const int mx = 101;
			int ax = -mx;
			// The column is fixed, so only the row changes. For example, y=3 gives (178, -101).
			int ay = ((kPanelSize-35) * (y + 1)) - oy - dy - ey;
			return new Vector2(ay, ax);
		}
		
		public void preuseCost() {
		}

		protected override void onStart(Parcels parcels) {
			// Fixed starting values are written before anything reads debugParam_, so each scene
			// entry begins at unit 73, enemy 1, quest 1, speed 1 and looping on.
			debugParam_.unitId = 73;
			debugParam_.motionSpeed = 1.0f;
			debugParam_.enemyId = 1;
			// A temporary unit is built only to read its default weapon ID into weaponId.
			var vv = new Kajitama(debugParam_.unitId);
			debugParam_.weaponId = vv.weapon.weaponId;
			debugParam_.questId = 1;
			debugParam_.loop = true;

			// Both holders are cleared before reset, so the load chain starts without materials or
			// enemy textures left from earlier.
			MaterialHolder.instance().clear();
			TextureHolder.instance().unloadAsset("enemy");

			// The debug UI stays hidden behind the loading screen until enemyloadEnd turns it on
			// again.
			debugParam_.uis.SetActive(false);
			Loading.showLoading();

			isFerver_ = false;
			isNotBossBattle_ = false;
			isTransitionTurn_ = false;

			stageCount_ = 0;

			enemyRewards_ = new List<game.data.QuestEnemyRewardData>();

			// enemies_ starts empty here. The target, gauge and fade helpers index into it and
			// into enemyCharacters_ with the same numbers.
			enemies_ = new List<game.character.Enemy>();
			// The cost is created with 99 and then set to 80.
			cost_ = new ParameterValue<int, IntBasicArithmetic>(99);
			cost_.set(80);
			// The quest's background entry is looked up with questId and passed in, but
			// setBackground reads only its fixed master entry, so questId does not change the
			// scene's background.
			setBackground(MasterParam.instance().GetMasterQuestList()[debugParam_.questId].background);
			// reset runs last, after the cost pool, the lists and the background exist.
			reset();
		}


		protected override void onLeave() {
			// Unloads the same "enemy" asset that onStart unloads on entry.
			TextureHolder.instance().unloadAsset("enemy");
		}

		protected override void onDestroy() {
			// getPlayerCharacters skips dead units, so clearStatus is called only on living ones.
			// base.onDestroy runs afterwards.
			foreach(CharacterObject co in getPlayerCharacters)
			{
				co.character.toKajitama().clearStatus();
			}
			base.onDestroy();
		}

		/// <summary>
		/// Applies the debug speed and shows the current frame for the player, or for the enemy in
		/// enemy mode.
		/// </summary>
		protected override void onUpdate() {
			if(!isEnemyChange_) {
				// These checks cover the time between resetDestory and load, when there is no
				// player sprite to read.
				if(playerCharacters_ != null && playerCharacters_.Count > 0) {
					var chara = playerCharacters_[0];
					chara.sprite.Speed = debugParam_.motionSpeed;
					// The label is looked up by name on every frame. The cast truncates, so an
					// AnimFrame of 12.7 shows "flame:12".
					UILabel flameLabel = debugParam_.uis.transform.Find("flame").GetComponent<UILabel>();
					int frame = (int)chara.sprite.AnimFrame;
					flameLabel.text = "flame:" + frame.ToString();
				}
			} else if(enemyCharacters_ != null && enemyCharacters_.Count > 0) {
				var chara = enemyCharacters_[0];
				chara.sprite.Speed = debugParam_.motionSpeed;
				UILabel flameLabel = debugParam_.uis.transform.Find("flame").GetComponent<UILabel>();
				int frame = (int)chara.sprite.AnimFrame;
				flameLabel.text = "flame:" + frame.ToString();
			}
		}

		// preload
		private void preload() {
			Debug.Log("preload...");
			// Queues eleven motions per character: attacks 0 to 3 plus step, damage, chain cut-in,
			// body cut-in, win, run and wait. preloadPlayer adds two more, lose and lose-loop.
			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> packs = new List<AsyncLoader.TexturePack>();
			foreach(CharacterObject e in playerCharacters_){
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.getAttackMotion(0)), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.getAttackMotion(1)), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.getAttackMotion(2)), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.getAttackMotion(3)), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getStepMotion()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getDamageMotion()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getChainCutinEffect()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getBodyCutinEffect()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getWinMotion()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getRunMotion()), typeof(SsAnimation), true));
				targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(e.character.toKajitama().getWaitMotion()), typeof(SsAnimation), true));
				var kk = e.character.toKajitama();
				// Registers the default texture under the uid without checking isContain first,
				// then queues the texture pack built for that unit.
				TextureHolder.instance().add(kk.uid, AsyncLoader.TexturePack.defaultTexture);
				packs.Add(makePackedTextureRule(kk));
			}
			// preloadCharacterEnd is passed as the callback that continues the chain after these
			// targets and packs.
			loadAsync(targets, packs, this.preloadCharacterEnd);
		}

		/// <summary>
		/// Queues thirteen motions for a Kajitama. packs may be null to load motions only; then no
		/// texture entry or pack is added.
		/// </summary>
		private void preloadPlayer(Kajitama p, List<AsyncLoader.Information> targets, List<AsyncLoader.TexturePack> packs) {
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.getAttackMotion(0)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.getAttackMotion(1)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.getAttackMotion(2)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.getAttackMotion(3)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getStepMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getDamageMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getChainCutinEffect()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getBodyCutinEffect()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getWinMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getRunMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getWaitMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getLoseMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(p.toKajitama().getLoseLoopMotion()), typeof(SsAnimation), true));
			if(packs != null) {
				// The default texture is registered only when the uid is absent, so an entry
				// already held under that uid is kept.
				if(!TextureHolder.instance().isContain(p.uid)) {
					var texture = AsyncLoader.TexturePack.defaultTexture;
					TextureHolder.instance().add(p.uid, texture);
				}
				packs.Add(makePackedTextureRule(p));
			}
		}

		/// <summary>
		/// Queues eight motions from the enemy's doll unit (four attacks plus step, damage, run and
		/// wait) and packs the texture under the enemy's own textureName.
		/// </summary>
		private void preloadEnemyDoll(Enemy e, List<AsyncLoader.Information> targets, List<AsyncLoader.TexturePack> packs) {
			var dollKajitama = e.enemyKajitama;
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.getAttackMotion(0)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.getAttackMotion(1)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.getAttackMotion(2)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.getAttackMotion(3)), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.toKajitama().getStepMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.toKajitama().getDamageMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.toKajitama().getRunMotion()), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(dollKajitama.toKajitama().getWaitMotion()), typeof(SsAnimation), true));
			if(packs != null) {
				// The key is the enemy's textureName, not a uid. The default texture's name is set
				// to that key before it is registered.
				if(!TextureHolder.instance().isContain(e.textureName)) {
					var texture = AsyncLoader.TexturePack.defaultTexture;
					texture.name = e.textureName;
					TextureHolder.instance().add(e.textureName, texture);
				}
				packs.Add(makePackedEnemyTextureRule(e));
			}
		}

		/**
		 * プレイヤーキャラクターの素材をロードし終えた
		 */
		private void preloadCharacterEnd() {
			// Player materials are bound here, and only then does the enemy load start, so the two
			// loads run one after the other.
			foreach(CharacterObject e in playerCharacters_){
				setupMaterial(e.sprite, e.character.toKajitama().uid);
			}
			preloadEffectEnd();
		}

		private void preloadEffectEnd() {
			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> packs = new List<AsyncLoader.TexturePack>();
			
			// Each enemy takes one of three paths: a doll with motion type 5, any other doll, or a
			// regular enemy.
			foreach(CharacterObject e in enemyCharacters_){
				var enemy = e.character.toEnemy();
				if(enemy.isDollUnit) {
					// Doll enemies with motion type 5 load the doll motion set, without cut-ins or
					// win and lose motions. Other dolls load the full player set.
					if(enemy.data.motionType_ == 5) {
						preloadEnemyDoll(enemy, targets, packs);
					}else{
						preloadPlayer(enemy.enemyKajitama, targets, packs);
					}
				} else {
					// Every regular enemy loads its wait and damage motions. Large ones also load
					// dead and emerge, which damageEnemy and enemy buttons 4 and 5 use.
					targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getWaitMotion()), typeof(SsAnimation), true));
					targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getDamageMotion()), typeof(SsAnimation), true));
					if(enemy.isLearge){
						targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getDeadMotion()), typeof(SsAnimation), true));
						targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getEmergeMotion()), typeof(SsAnimation), true));
					}
					// Skill IDs missing from the master are skipped, so their attack motion is not
					// preloaded.
					foreach(int activeSkillId in enemy.routine.skills) {
						ActiveSkillData activeSkillData;
						if(MasterParam.instance().GetMasterActiveSkillData().TryGetValue(activeSkillId, out activeSkillData)) {
							targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(enemy.getAttackMotion(activeSkillData.motion)), typeof(SsAnimation), true));
						}
					}
					// Regular enemy textures are decoded here, outside the async pack load, and
					// only when the holder does not already have that textureName.
					if(!TextureHolder.instance().isContain(enemy.textureName)) {
						Texture2D texture;
						// Large enemies get a 1024 texture and others 512. LoadImage replaces the
						// size with that of the loaded image.
						if(enemy.isLearge) {
							texture = new Texture2D(1024, 1024, TextureFormat.Alpha8, false, true);
						} else {
							texture = new Texture2D(512, 512, TextureFormat.Alpha8, false, true);
						}
						texture.name = enemy.textureName;
						texture.LoadImage(ISingleton<ExternalResources>.instance().load(enemy.textureName));
						TextureHolder.instance().add(enemy.textureName, texture);
					}
				}
			}
			// The fever text animation is queued on every run because ferver plays it.
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath("fever_txt_ssa"), typeof(SsAnimation), true));

			// enemyloadEnd is the callback that ends the chain.
			loadAsync(targets, packs, this.enemyloadEnd);
		}

		/**
		 * 敵キャラクターの素材をロードし終えた
		 */
		private void enemyloadEnd() {
			// Each enemy sprite is bound to the material held under its textureName.
			foreach(CharacterObject e in enemyCharacters_){
				setupMaterial(e.sprite, e.character.toEnemy().textureName);
			}
			
			// The loading screen is removed only after both loads. The panel shown follows
			// isEnemyChange_, so a reset in enemy mode stays in enemy mode.
			Loading.destroy();
			debugParam_.uis.SetActive(true);
			if(!isEnemyChange_){
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(true);
				
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(true);
			
			}else{
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(false);
				// The roots are swapped again because load had set player z to -450 and enemy z to
				// -200.
				Utility.setTransformZ(inspector_.playerRoot, -200);
				Utility.setTransformZ(inspector_.enemyRoot, -450);
			}
		}

		/**
		 * 背景を設定する
		 * @param backgroundData クエストに設定されている背景の情報
		 */
		public void setBackground(game.data.QuestBackground backgroundData) {
			// Always reads entry 7 of the background master. index = systemId-1 must fall in the
			// two slots that are switched off below.
			game.data.QuestBackground tutorial = (MasterParam.instance().GetMasterBackgroundData())[7];
			int mainId = tutorial.id;
			int systemId = tutorial.systemId;
			int feverId = tutorial.feverId;
			int index = systemId - 1;

			// Slots 0 and 1 are all switched off, then only the chosen slot is switched on, so
			// exactly one background set stays active.
			for(int i = 0; i < 2; i++) {
				inspector_.backGroundSystems[i].SetActive(false);
				inspector_.backGroundObjs[i].SetActive(false);
				inspector_.backGroundDistances[i].SetActive(false);
			}

			backgroundMain_ = inspector_.backGroundSystems[index];
			backgroundObj_ = inspector_.backGroundObjs[index];
			backgroundDistance_ = inspector_.backGroundDistances[index];

			backgroundMain_.SetActive(true);
			backgroundObj_.SetActive(true);
			backgroundDistance_.SetActive(true);

			// Loads the fever sheet with feverId padded to three digits and the main sheet with
			// mainId padded to four. For example, feverId 7 and mainId 12 load battle_bg_fever_007
			// and battle_bg_0012.
			var feverTexture = new Texture2D(1024, 1024, TextureFormat.Alpha8, false, true);
			feverTexture.name = "feverTexture";
			feverTexture.LoadImage(ISingleton<ExternalResources>.instance().load("battle_bg_fever_" + string.Format ("{0:000}",feverId)));
			var mainTexture = new Texture2D(1024, 1024, TextureFormat.Alpha8, false, true);
			mainTexture.name = "mainTexture";
			mainTexture.LoadImage (ISingleton<ExternalResources>.instance().load("battle_bg_" + string.Format ("{0:0000}",mainId)));

			// Source rectangles into the 1024 square sheet: the loop strip, boss strip, distance
			// strip and fog frame. Main and fever sheets share the same layout.
			var rect = new Rect(2.0f, 62.0f, 320.0f, 960.0f);
			var bossRect = new Rect(647.0f, 62.0f, 320.0f, 960.0f);
			var distanceRect = new Rect(325.0f, 542.0f, 320.0f, 480.0f);
			var fogframeRect = new Rect(325.0f, 60.0f, 320.0f, 480.0f);
			// The center, left and right loop strips all share mainSprite, and their fever
			// children all share feverSprite.
			var mainSprite = Sprite.Create(mainTexture, rect, Vector2.zero);
			var feverSprite = Sprite.Create(feverTexture, rect, Vector2.zero);

			var mainUi = backgroundMain_.transform.FindChild("battle_bg_loop").GetComponent<UI2DSprite>();
			var mainLeft = mainUi.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			var mainRight = mainUi.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			var mainBoss = mainUi.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			mainUi.sprite2D = mainSprite;
			mainLeft.sprite2D = mainSprite;
			mainRight.sprite2D = mainSprite;

			var mainFeverUi = mainUi.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var mainFeaverLeft = mainLeft.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var mainFeaverRight = mainRight.transform.FindChild("fever").GetComponent<UI2DSprite>();
			mainFeverUi.sprite2D = feverSprite;
			mainFeaverLeft.sprite2D = feverSprite;
			mainFeaverRight.sprite2D = feverSprite;

			// The boss strip starts in its normal form with its fever overlay disabled, like the
			// distance overlay below. ferver later enables these overlays.
			var mainBossSprite = Sprite.Create(mainTexture, bossRect, Vector2.zero);
			var feverBossSprite = Sprite.Create(feverTexture, bossRect, Vector2.zero);
			mainBoss.sprite2D = mainBossSprite;
			mainBoss.enabled = true;
			var mainBossFever = mainBoss.transform.FindChild("fever").GetComponent<UI2DSprite>();
			mainBossFever.sprite2D = feverBossSprite;
			mainBossFever.enabled = false;
			
			// The distance strip and its fever overlay are cut from the same rectangle on the two
			// sheets.
			var mainDistanceSprite = Sprite.Create(mainTexture, distanceRect, Vector2.zero);
			var feverDistanceSprite = Sprite.Create(feverTexture, distanceRect, Vector2.zero);
			var mainDistanceUI = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			mainDistanceUI.sprite2D = mainDistanceSprite;
			var mainDistanceFeverUI = mainDistanceUI.transform.FindChild("fever").GetComponent<UI2DSprite>();
			mainDistanceFeverUI.sprite2D = feverDistanceSprite;
			mainDistanceFeverUI.enabled = false;

			// If this slot has no obj child, no fog sprite is set. The two background fade
			// coroutines make the same check and exit early.
			var fogUI = backgroundObj_.transform.FindChild("obj");
			if(fogUI != null) {
				var fogSprite = Sprite.Create(mainTexture, fogframeRect, Vector2.zero);
				fogUI.GetComponent<UI2DSprite>().sprite2D = fogSprite;
			}
		}

		/**
		 * スキルを使えるかどうかをチェックする
		 */
		public bool canUseSkill(game.character.Character character) {
			// The comparison uses >=. For example, with the starting pool of 80, a skill costing
			// 80 is allowed and one costing 81 is not.
			return cost.current >= getPlayerUseCost(character);
		}

		public int getPlayerUseCost(game.character.Character character)
		{
			// The cost is read straight from the unit's active skill. No reservation or change is
			// applied here.
			int cost = character.toKajitama().activeSkill.conditionCost;
			return cost;
		}

		public void setHistoryPanelCount(int historyCount)
		{
			historyPanelCount_ = historyCount;
		}

		public void setActiveSkillUsed()
		{
			isSkillAttackUsed_ = true;
		}

		public void clearActiveSkillUsed()
		{
			isSkillAttackUsed_ = false;
		}

		public void setPlayerRemoved()
		{
			isPlayerRemoved_ = true;
		}

		public void clearPlayerRemoved()
		{
			isPlayerRemoved_ = false;
		}
	
		public void setTargetEnemy(game.character.Enemy enemy){
			targetEnemy_ = enemy;
		}

		public void setTargetPlayerCharacter()
		{
			// Stores whatever activePlayerCharacter resolves to at this moment. Later turn changes
			// do not update it.
			targetPlayerCharacter_ = activePlayerCharacter;
		}
		
		public List<CharacterObject> forardTargetPlayerCharacters()
		{
			// Keeps living characters whose positionNumber is 0, 1 or 2, in list order.
			// getPlayerCharacters has already left out dead units.
			List<CharacterObject> playerCharacters= new List<CharacterObject>();
			foreach(CharacterObject characterObj in getPlayerCharacters)
			{
				if(characterObj.positionNumber == 0
				   || characterObj.positionNumber == 1
				   || characterObj.positionNumber == 2){
					playerCharacters.Add(characterObj);
				}
			}

			return playerCharacters;
		}

		/// <summary>
		/// Random.Range(0,100) yields 0 to 99. With two or more waiting characters, 0-70 picks the
		/// target, 71-90 the active character and 91-99 the first waiting one. Otherwise 0-80 picks
		/// the target and 81-99 the active character. The target can be null if
		/// setTargetPlayerCharacter was never called.
		/// </summary>
		public CharacterObject getRomdomTargetPlayerCharacter()
		{
			int nextCount = nextPlayerCharacters.Count;
			int rand = UnityEngine.Random.Range(0,100);
			Debug.Log("rand:"+rand);
			// With exactly one waiting character, the else branch applies, so that character is
			// never picked directly.
			if(nextCount > 1) {
				// 交代枠に2枠以上キャラがいる場合
				if(rand <= 70) {
					// 70%でターゲットキャラ
					return targetPlayerCharacter_;
				} else if(70 < rand && rand <= 90) {
					// 20%でアクティブキャラ
					return activePlayerCharacter;
				} else {
					// 10%で交代待機キャラ
					return nextPlayerCharacters[0];
				}
			} else {
				if(rand <= 80) {
					// 80%でターゲットキャラ
					return targetPlayerCharacter_;
				} else {
					// 20%でアクティブキャラ
					return activePlayerCharacter;
				}
			}
		}

		/// <summary>
		/// 敵が出現中かどうか
		/// </summary>
		/// <returns><c>true</c> if this instance is appear enemy; otherwise, <c>false</c>.</returns>
		public bool isAppearEnemy {
			get {
				return isAppearEnemy_;
			}
		}

		/// <summary>
		/// True on the last stage unless setNotBossBattle was called. Example: with stageEnd_ = 3,
		/// stageCount_ = 2 is the boss stage.
		/// </summary>
		public bool isBossBattle {
			get {
				// With stageEnd_ at its default of 0, the test already passes at stageCount_ 0.
				if(stageCount_ + 1 >= stageEnd_ && !isNotBossBattle_) {
					return true;
				}else{
					return false;
				}
			}
		}

		public List<game.character.Enemy> enemies {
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
		/// Keeps the current target while it lives. Otherwise it caches and returns the first
		/// living enemy in list order, and returns null when all enemies are dead.
		/// </summary>
		public game.character.Enemy targetEnemy {
			get {
				if(targetEnemy_ != null && !targetEnemy_.isDead){
					return targetEnemy_;
				}
				foreach(game.character.Enemy e in enemies_){
					if(!e.isDead){
						targetEnemy_ = e;
						return e;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Relies on enemies_ and enemyCharacters_ sharing the same index order. Returns null when
		/// there is no living target.
		/// </summary>
		public CharacterObject targetEnemyCharacter {
			get{ 
				int n = enemies_.IndexOf(targetEnemy);
				if(n >= 0){
					return enemyCharacters_[n];
				}else{
					return null;
				}
			}
		}

		public game.scene.battle2.CharacterObject targetPlayerCharacter {
			get {
				return targetPlayerCharacter_;
			}
		}

		public game.character.Enemy activeEnemy {
			get {
				// Reads ctb_.now. When the current turn belongs to a player character, this
				// returns null.
				game.character.Character character = ctb_.now.character;
				if(character.isEnemy()){
					return character as game.character.Enemy;
				}else{
					return null;
				}
			}
		}

		public game.scene.battle2.CharacterObject activeEnemyCharacter {
			get{ 
				var enemy = activeEnemy;
				if(enemy != null) {
					// The index is also checked against enemyCharacters_.Count, so an enemy past
					// the end of the sprite list gives null.
					int index = enemies_.IndexOf(enemy); 
					if(index >= 0 && index < enemyCharacters_.Count) {
						return enemyCharacters_[index];
					} else {
						return null;
					}
				}
				return null;
			}
		}

		public int arriveEnemyCount(){
			// Counts the living entries. For example, three enemies with one dead gives 2.
			int cnt = 0;
			foreach(game.character.Enemy e in enemies){
				if(e.isDead){
					continue;
				}
				cnt++;
			}
			return cnt;
		}
		
		public CharacterObject activePlayerCharacter {
			get {
				// Matches ctb_.now by reference. If no player wrapper matches, it falls back to
				// getPlayerCharacter(0), the first player in turn order.
				game.character.Character character = ctb_.now.character;
				foreach(CharacterObject characterObj in playerCharacters_) {
					if(characterObj.character == character) {
						return characterObj;
					}
				}
				return getPlayerCharacter(0);
			}
		}

		public List<CharacterObject> nextPlayerCharacters {
			get {
				List<CharacterObject> nexts = new List<CharacterObject>();
				// Walks the CTB list in order and collects player wrappers other than the active
				// one, with no duplicates, so the result follows turn order.
				foreach(CTBItem ctbItem in ctb.list) {
					if(!ctbItem.character.isEnemy()) {
						foreach(CharacterObject characterObj in playerCharacters_) {
							if(characterObj.character == ctbItem.character
							   && this.activePlayerCharacter.character != ctbItem.character
							   && !nexts.Contains(characterObj))
							{
								nexts.Add(characterObj);
							}
						}
					}
				}
				return nexts;
			}
		}
#region
		public List<CharacterObject> getPlayerCharacters {
			get {
				// A new list is built on every read, so callers can change it without touching
				// playerCharacters_.
				List<CharacterObject> players = new List<CharacterObject>();				
				foreach(CharacterObject characterObject in playerCharacters_) {
					if(characterObject.character.toKajitama().isDead)
					{
						continue;
					}

					players.Add(characterObject);
				}				
				return players;
			}
		}
		

		/// <summary>
		/// プレイヤーが存在するだけのキャラクター
		/// </summary>
		public List<game.scene.battle2.CharacterObject> getPlayerCharactersAll {
			get {
				// Returns the scene's own list, dead units included. Changing it changes what
				// every other member sees.
				return playerCharacters_;
			}
		}

		/// <summary>
		/// 反発座標がnoのキャラクターを返す(1-4)
		/// </summary>
		public CharacterObject getPlayerCharacter(int no) {
			List<CTBItem> ctbs = ctb_.list;
			game.character.Character character = null;
			foreach(CTBItem ctbI in ctbs){
				if(!ctbI.character.isEnemy()){
					// Because of the pre-decrement, no=0 and no=1 both pick the first player in
					// turn order. For example, with the order enemy, A, B, no=2 decrements to 1 at
					// A and to 0 at B, so it picks B.
					if(--no <= 0){
						character = ctbI.character;
						break;
					}
				}
			}
			// Returns null when the turn order has too few players or the chosen unit has no
			// wrapper in playerCharacters_.
			if(character != null){
				foreach(CharacterObject characterObj in playerCharacters_) {
					if(characterObj.character == character) {
						return characterObj;
					}
				}
			}
			return null;
		}
		
		#endregion

		/// <summary>
		/// プレイヤーキャラクター
		/// </summary>
		public game.character.Player player {
			get {
				return player_;
			}
		}

		public CTB ctb {
			get {
				return ctb_;
			}
		}

		/// <summary>
		/// ボスバトル無しでエネミー表示
		/// </summary>
		public void setNotBossBattle() {
			isNotBossBattle_ = true;
		}

		/// <summary>
		/// 常時ゲージの表示化
		/// </summary>
		public void setHpProssBerEnabled(bool enabled) {

			// In a boss battle the "nokori" sprite of the single boss gauge is toggled. Otherwise
			// the one on the gauge at the target's index in enemies_ is toggled.
			if(isBossBattle) {
				var bosshp = inspector.bossHpObject;
				bosshp.transform.FindChild("nokori").GetComponent<UI2DSprite>().enabled = enabled;
			} else {
				// When no enemy is targeted, IndexOf gives -1 and the array access throws.
				int index = enemies_.IndexOf(targetEnemy);
				var enemyhp = inspector.enemyHpObjects[index].transform;
				enemyhp.FindChild("nokori").GetComponent<UI2DSprite>().enabled = enabled;
			}
		}

		public GameObject CreateDamageFont(int damage, bool isCritical, CharacterObject enemyCharacter) {

			if(isCritical) {
				// Here damage_num2 is found under damage_num1, while the normal branch finds both
				// directly under the root. Each prefab's hierarchy must match its branch.
				GameObject critical = UnityEngine.Object.Instantiate(inspector_.criticalDamageFont) as GameObject;
				critical.SetActive(true);

				// damageFontRoot takes enemyRoot's scale and position on each call, so the enemy
				// sprite's local position can be reused for placing the number.
				GameObject bgFrame = inspector.damageFontRoot;
				bgFrame.transform.localScale = inspector.enemyRoot.transform.localScale;
				bgFrame.transform.localPosition = inspector.enemyRoot.transform.localPosition;
				
				critical.transform.parent = bgFrame.transform;
				// The -1.5 y scale cancels the root's -0.5 flip, so the digits read upright.
				critical.transform.localScale = new Vector3(1.5f, -1.5f, 1.0f);
				// ofst is 0 to 149, so the number appears 180 to 329 units left and 151 to 300
				// units up from the enemy (the sprite roots are flipped in y).
				int ofst = UnityEngine.Random.Range(0,150);
				critical.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-180-ofst, -300+ofst, 0);

				Transform damageFont = critical.transform.FindChild("damage_num1");
				damageFont.GetComponent<UILabel>().text = damage.ToString();
				Transform damageFont2 = damageFont.FindChild("damage_num2");
				damageFont2.GetComponent<UILabel>().text = damage.ToString();

				return critical;
			} else {
				// Same placement as the critical branch, with the same random offset range, using
				// the plain damageFont prefab.
				GameObject effect = UnityEngine.Object.Instantiate(inspector_.damageFont) as GameObject;
				effect.SetActive(true);

				GameObject bgFrame = inspector.damageFontRoot;
				bgFrame.transform.localScale = inspector.enemyRoot.transform.localScale;
				bgFrame.transform.localPosition = inspector.enemyRoot.transform.localPosition;

				effect.transform.parent = bgFrame.transform;
				effect.transform.localScale = new Vector3(1.5f, -1.5f, 1.0f);
				int ofst = UnityEngine.Random.Range(0,150);
				effect.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3(-180-ofst, -300+ofst, 0);
			
				Transform damageFont = effect.transform.FindChild("damage_num1");
				damageFont.GetComponent<UILabel>().text = damage.ToString();
				Transform damageFont2 = effect.transform.FindChild("damage_num2");
				damageFont2.GetComponent<UILabel>().text = damage.ToString();

				return effect;
			}
		}

		public GameObject CreateDamageFont(int damage, CharacterObject playerCharacter) {
			// Aligns damageFontRoot with playerRoot and places the number at its origin at scale
			// 2, with the y flip undone and no random offset.
			GameObject effect = UnityEngine.Object.Instantiate(inspector_.damageEnemyFont) as GameObject;
			effect.SetActive(true);

			GameObject bgFrame = inspector.damageFontRoot;
			bgFrame.transform.localScale = inspector.playerRoot.transform.localScale;
			bgFrame.transform.localPosition = inspector.playerRoot.transform.localPosition;

			effect.transform.parent = bgFrame.transform;
			effect.transform.localScale = new Vector3(2.0f, -2.0f, 1.0f);
			effect.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

			var damageFont = effect.transform.FindChild("damage_num1");
			damageFont.GetComponent<UILabel>().text = damage.ToString();
			var damageFont2 = effect.transform.FindChild("damage_num2");
			damageFont2.GetComponent<UILabel>().text = damage.ToString();

			return effect;
		}

		public GameObject CreateRecoveryFont(int damage, CharacterObject playerCharacter) {
			GameObject damageEffect = UnityEngine.Object.Instantiate (inspector_.recoveryFontRoot) as GameObject;
			damageEffect.SetActive (true);

			GameObject bgFrame = inspector.damageFontRoot;
			bgFrame.transform.localScale = inspector.playerRoot.transform.localScale;
			bgFrame.transform.localPosition = inspector.playerRoot.transform.localPosition;
			
			// The label is first parented to the character so the offset 280*baseScale is measured
			// in the character's space. It is then reparented to bgFrame, and Unity keeps its
			// world position when the parent changes.
			damageEffect.transform.parent = playerCharacter.sprite.transform;
			damageEffect.transform.localScale = new Vector3(1.3f, -1.3f, 1.0f);
			// For example, a baseScale of 1.5 places the label 420 units up in the character's
			// local space before it is reparented.
			damageEffect.transform.localPosition = new Vector3(0.0f,280.0f*playerCharacter.character.baseScale,0);
			
			var damageFont = damageEffect.transform.FindChild ("damage_num1");
			damageFont.GetComponent<UILabel> ().text = damage.ToString ();
			var damageFont2 = damageEffect.transform.FindChild ("damage_num2");
			damageFont2.GetComponent<UILabel> ().text = damage.ToString ();
			
			damageEffect.transform.parent = bgFrame.transform;
			// Unity keeps world scale when the parent changes, so the local scale is set to 1.7
			// again, this time in bgFrame's space.
			damageEffect.transform.localScale = new Vector3(1.7f, -1.7f, 1.0f);

			return damageEffect;
		}

		public GameObject CreateTotalDamageFont(int damage, CharacterObject enemyCharacter) {
			GameObject damageEffect = UnityEngine.Object.Instantiate (inspector_.damageTotalFontRoot) as GameObject;
			damageEffect.SetActive (true);
			GameObject bgFrame = inspector.damageFontRoot;
			bgFrame.transform.localScale = inspector.enemyRoot.transform.localScale;
			bgFrame.transform.localPosition = inspector.enemyRoot.transform.localPosition;
			
			damageEffect.transform.parent = bgFrame.transform;
			damageEffect.transform.localScale = new Vector3 (1.5f, -1.5f, 1f);
			// The offset from the enemy is fixed at (-570, -400) with no random spread.
			damageEffect.transform.localPosition = enemyCharacter.sprite.transform.localPosition + new Vector3 (-570, -400, 0);
			
			var damageFont = damageEffect.transform.FindChild ("damage_num1");
			damageFont.GetComponent<UILabel> ().text = damage.ToString ();
			var damageFont2 = damageEffect.transform.FindChild ("damage_num2");
			damageFont2.GetComponent<UILabel> ().text = damage.ToString ();
			
			return damageEffect;
		}

		public void DestoryObject(GameObject obj) {
			// Unity carries out the destroy at the end of the current frame, not at once.
			UnityEngine.Object.Destroy(obj);
		}

		public void addDropReward(game.character.Enemy enemy) {
			// Money is totalled per call, only for the label animation. The stored rewards keep
			// the full history.
			int totalDropMoney = 0;
			foreach(game.data.QuestEnemyRewardData reward in enemy.rewards) {
				// Reward type 2 counts as money. Every reward is still recorded, whatever its
				// type.
				if(reward.type == 2) {
					totalDropMoney += reward.amount;
				}

				enemyRewards_.Add(reward);
			}

			if(totalDropMoney > 0) {
				var dropMoney = inspector_.dropMoney;
				// Reads the current total back from the label text. int.Parse throws if the label
				// does not hold a plain integer.
				int currentValue = int.Parse(dropMoney.text);
				// Passes the shown value and that value plus this drop. For example, a label of
				// 120 and drops of 30 give setValue(120, 150) before start.
				dropMoney.GetComponent<SystemFontNumber>().setValue(currentValue, currentValue + totalDropMoney);
				dropMoney.GetComponent<SystemFontNumber>().start();
			}
		}

		public int getDropMoney() {
			// Sums over every stored reward. For example, type 2 rewards of 30 and 50 plus a type
			// 1 reward of 1 give 80.
			int totalDropMoney = 0;
			foreach(game.data.QuestEnemyRewardData reward in enemyRewards_) {
				if(reward.type == 2) {
					totalDropMoney += reward.amount;
				}
			}
			return totalDropMoney;
		}

		/// <summary>
		/// ステージ進行度を進める
		/// </summary>
		public void updateStageCount(){
			// Clearing the cache makes the next targetEnemy read scan enemies_ again for the new
			// stage.
			targetEnemy_ = null;
			stageCount_++;
		}
		
		public void setPlayerTaikiEnabled(bool enabled) {
			inspector.playerTaiki.enabled = enabled;
			inspector.playerTaiki.GetComponent<Animator>().enabled = enabled;
		}
		
		/// <summary>
		/// 敵対象のゲージ表示の変更
		/// </summary>
		public void setEnemyHpTarget() {
			// Stops at the first break enemy, so icons for the enemies after it are left
			// unchanged.
			for(int i = 0; i < enemies_.Count; i++) {
				if(enemies_[i].isBreakEnemy){
					return;
				}
				var target = inspector.enemyHpObjects[i];
				var enemyhp = target.transform;				
				var iconsprite = enemyhp.transform.FindChild("ui_b_now_enemy");
				// Reading targetEnemy can switch the cached target when the old one has died, so
				// the marker moves to the new target.
				if(enemies_[i] == targetEnemy) {
					iconsprite.GetComponent<UI2DSprite>().enabled = true;
				} else  {
					iconsprite.GetComponent<UI2DSprite>().enabled = false;
				}
			}
		}

		private void setEnemyHpAlpha(bool isBoss, int index, float alpha) {
			// Fades the gauge's background, level labels and name together. A regular gauge also
			// has its target marker turned off.
			if(isBoss) {
				var bosshp = inspector.bossHpObject;
				bosshp.GetComponent<UI2DSprite>().alpha = alpha;
				bosshp.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				bosshp.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				bosshp.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
			} else {
				var target = inspector.enemyHpObjects[index];
				var enemyhp = target.transform;
				var bg = enemyhp.GetComponent<UI2DSprite>();
				bg.alpha = alpha;
				bg.transform.FindChild("lv_num").GetComponent<UILabel>().alpha = alpha;
				bg.transform.FindChild("lv_txt").GetComponent<UILabel>().alpha = alpha;
				bg.transform.FindChild("enemy_name").GetComponent<UILabel>().alpha = alpha;
				var iconsprite = bg.transform.FindChild("ui_b_now_enemy");
				iconsprite.GetComponent<UI2DSprite>().enabled = false;
			}
		}

		public void resetPlayers() {
			// Each character has its status cleared, its object reactivated and every _colors
			// entry set back to an alpha of 1.
			foreach(var v in playerCharacters_) {
				v.character.toKajitama().clearStatus();
				SsSprite sprite = v.sprite;
				sprite.gameObject.SetActive(true);
				for(int i = 0; i < sprite._colors.Length; i++) {
					var c = sprite._colors[i];
					c.a = 1.0f;
					sprite._colors[i] = c;
				}
			}
		}
		
		/// <summary>
		/// Waits until the sprite is in its dead motion (large enemies) or damage motion (others)
		/// before fading. The large case always waits at least one frame. If that motion never
		/// plays, this waits forever.
		/// </summary>
		public IEnumerator eraseEnemy(game.character.Enemy enemy) {
			int index = enemies_.IndexOf(enemy);
			CharacterObject enemyCharacter = enemyCharacters_[index];
			if(enemy.isLearge) {
				// The do-while yields at least once before the first check, so a dead motion
				// started this frame is seen on the next one.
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

			const float time_ = 0.5f;
			float time = time_;
			// Easing.time counts down from 0.5 s and alpha is 1 minus the eased value, so the
			// sprite and its gauge fade together.
			while(time > 0) {
				float t = Easing.ease(Easing.time(time, time_));
				float alpha = 1.0f - t;
				for(int i = 0; i < sprite._colors.Length; i++) {
					var c = sprite._colors[i];
					c.a = alpha;
					sprite._colors[i] = c;
				}

				// Gauges of break enemies are left as they are, both during the fade and
				// afterwards.
				if(!enemy.isBreakEnemy){
					this.setEnemyHpAlpha(false, index, alpha);
				}
				sprite._colorChanged = true;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			// After the fade, the regular gauge's "nokori" sprite is turned off and the gauge
			// object hidden.
			if(!enemy.isBreakEnemy){
				var enemyhp = inspector.enemyHpObjects[index];			
				var hpobj = enemyhp.transform;			
				hpobj.transform.FindChild("nokori").GetComponent<UI2DSprite>().enabled = false;							
				enemyhp.SetActive(false);
			}

			// After the 0.5 s fade, every part is forced fully transparent, so the last eased
			// frame cannot leave a remainder visible.
			for(int i = 0; i < sprite.GetParts().Length; i++) {
				sprite.GetPart(i).ForceAlpha(0.0f);
			}
			sprite._colorChanged = true;
		}

		/// <summary>
		/// isAppearEnemy_ stays true from the moment the sprite is activated, including while it
		/// waits for the erase coroutine. The erase must finish first so that its fade-out does not
		/// overwrite the restored alpha.
		/// </summary>
		public IEnumerator appearEnemy(game.character.Enemy enemy, Coroutine waitEraseEnemy) {
			int index = enemies_.IndexOf(enemy);
			CharacterObject enemyCharacter = enemyCharacters_[index];
			enemyCharacter.sprite.gameObject.SetActive(true);
			isAppearEnemy_ = true;

			if(waitEraseEnemy != null) {
				yield return waitEraseEnemy;
			}

			// The callback forces every part visible and sets alpha back to 1, undoing
			// eraseEnemy's faded colours and ForceAlpha(0).
			switchAnimation(enemyCharacter.sprite, enemy.getWaitMotion(), delegate(SsSprite sprite) {
				for(int i = 0; i < sprite.GetParts().Length; i++) {
					sprite.GetParts()[i].ForceShow(true);					
				}
				for(int i = 0; i < sprite._colors.Length; i++) {
					var c = sprite._colors[i];
					c.a = 1.0f;
					sprite._colors[i] = c;
				}
				sprite._colorChanged = true;
			});
			const float time_ = 0.4f;
			float time = time_;
			// oldX is read after the erase wait, so the slide ends wherever the sprite stood at
			// that point.
			float oldX = enemyCharacter.sprite.transform.localPosition.x;
			while(time > 0.0f) {
				// Slides in from 400 units to the right back to the stored x over 0.4 s. The final
				// block snaps to oldX so frame timing cannot leave an offset.
				float t = Easing.ease(Easing.time(time, time_), oldX + 400.0f, oldX);
				var position = enemyCharacter.sprite.transform.localPosition;
				position.x = t;
				enemyCharacter.sprite.transform.localPosition = position;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			{
				var position = enemyCharacter.sprite.transform.localPosition;
				position.x = oldX;
				enemyCharacter.sprite.transform.localPosition = position;
			}

			isAppearEnemy_ = false;
		}
		
		public IEnumerator ssFadeout(SsSprite sprite, float endTime, bool destroy) {
			if(sprite != null) {
				float kTime = endTime;
				float time = kTime;
				// With an endTime of 0 or less the loop is skipped, and the sprite is destroyed or
				// hidden at once at its current alpha.
				while(time > 0.0f) {
					float t = Easing.ease(Easing.time(time, kTime));
					float alpha = 1.0f-t;
					for(int i = 0; i < sprite._colors.Length; i++) {
						var c = sprite._colors[i];
						c.a = alpha;
						sprite._colors[i] = c;
					}
					sprite._colorChanged = true;
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}
				if(destroy) {
					DestoryObject(sprite.gameObject);
				} else {
					sprite.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// プレイヤー状態異常付与のアニメーション
		/// </summary>
		/// <returns>The player poison animating.</returns>
		public IEnumerator statusUpAnimating(string text, bool isPlayer) {

			inspector_.statusUp.SetActive(true);
			var pos = inspector_.statusUp.transform.localPosition;

			// Player-side popups sit at x = -252 and enemy-side ones at 100. y and z keep the
			// object's current values.
			if(isPlayer) {
				inspector_.statusUp.transform.localPosition = new Vector3(-252.0f, pos.y, pos.z);
			} else {
				inspector_.statusUp.transform.localPosition = new Vector3(100.0f, pos.y, pos.z);
			}
			UILabel statusText = inspector_.statusUp.transform.FindChild("status_up").FindChild("status_txt").GetComponent<UILabel>();
			UILabel statusTextW = inspector_.statusUp.transform.FindChild("status_up").FindChild("status_txt_w").GetComponent<UILabel>();
			UI2DSprite corsol = inspector_.statusUp.transform.FindChild("status_up").FindChild("corsol").GetComponent<UI2DSprite>();
			statusText.text = text;
			statusTextW.text = text;
			statusText.alpha = 1.0f;
			statusTextW.alpha = 1.0f;
			corsol.alpha = 1.0f;
			// pos is read again so the rise starts from the new x.
			pos = inspector_.statusUp.transform.localPosition;

			float endPositionY = pos.y + 30.0f;
			float kTime = 0.5f;
			float time = kTime;

			while(time > 0.0f) {

				float t = Easing.ease(Easing.time(time, kTime));
				// Linear blend from pos.y to pos.y+30 by eased t, taking 0.5 s. The label then
				// holds for 1 s and fades out over 0.3 s.
				float y = endPositionY * t + pos.y - pos.y * t;

				inspector_.statusUp.transform.localPosition = new Vector3(pos.x, y, pos.z);

				time -= Time.deltaTime;

				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(1.0f);

			kTime = 0.3f;
			time = kTime;
			while(time > 0.0f) {

				float t = Easing.ease(Easing.time(time, kTime));
				statusText.alpha = 1.0f-1.0f*t;
				statusTextW.alpha = 1.0f-1.0f*t;
				corsol.alpha = 1.0f-1.0f*t;

				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}

			// Resets the position so the next call measures its 30-unit move from the same base.
			inspector_.statusUp.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
			inspector_.statusUp.SetActive(false);
		}

		/// <summary>
		/// プレイヤー状態異常軽減のアニメーション
		/// </summary>
		public IEnumerator statusDownAnimating(string text, bool isPlayer) {
			// Same steps as statusUpAnimating, but it moves down by 30 and the enemy-side x is 50.
			// It reads its labels through a child named status_up.
			inspector_.statusDown.SetActive(true);
			var pos = inspector_.statusDown.transform.localPosition;
			
			if(isPlayer) {
				inspector_.statusDown.transform.localPosition = new Vector3(-252.0f, pos.y, pos.z);
			} else {
				inspector_.statusDown.transform.localPosition = new Vector3(50.0f, pos.y, pos.z);
			} 
			UILabel statusText = inspector_.statusDown.transform.FindChild("status_up").FindChild("status_txt").GetComponent<UILabel>();
			UILabel statusTextW = inspector_.statusDown.transform.FindChild("status_up").FindChild("status_txt_w").GetComponent<UILabel>();
			UI2DSprite corsol = inspector_.statusDown.transform.FindChild("status_up").FindChild("corsol").GetComponent<UI2DSprite>();
			statusText.text = text;
			statusTextW.text = text;
			statusText.alpha = 1.0f;
			statusTextW.alpha = 1.0f;
			corsol.alpha = 1.0f;
			pos = inspector_.statusDown.transform.localPosition;

			// For example, a pos.y of 200 ends the move at 170.
			float endPositionY = pos.y - 30.0f;
			float kTime = 0.5f;
			float time = kTime;
			
			while(time > 0.0f) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				float y = endPositionY * t + pos.y - pos.y * t;
				
				inspector_.statusDown.transform.localPosition = new Vector3(pos.x, y, pos.z);
				
				time -= Time.deltaTime;
				
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForSeconds(1.0f);
			
			kTime = 0.3f;
			time = kTime;
			while(time > 0.0f) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				statusText.alpha = 1.0f-1.0f*t;
				statusTextW.alpha = 1.0f-1.0f*t;
				corsol.alpha = 1.0f-1.0f*t;				
				
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			inspector_.statusDown.transform.localPosition = new Vector3(pos.x, pos.y, pos.z);
			inspector_.statusDown.SetActive(false);
		}

		/// <summary>
		/// 背景効果付きなどのあれこれ
		/// </summary>
		#region
		private void clearBg() {
			// Restores the normal background: base sprites enabled, every fever overlay disabled
			// at alpha 0, and the same depths that ferver sets.
			isFerver_ = false;

			var tmain = backgroundMain_.transform.FindChild("battle_bg_loop");
			var center = tmain.GetComponent<UI2DSprite>();
			var left = center.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			var right = center.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			var boss = center.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			var distance = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			// Center and boss draw at depth -5, in front of the side strips and the distance layer
			// at -10.
			center.depth = -5;
			left.depth = -10;
			right.depth = -10;
			boss.depth = -5;
			distance.depth = -10;

			var centerFever = center.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var leftFever = left.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var rightFever = right.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var bossFever = boss.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var distanceFever = distance.transform.FindChild("fever").GetComponent<UI2DSprite>();
			centerFever.alpha = 0.0f;
			centerFever.enabled = false;
			leftFever.alpha = 0.0f;
			leftFever.enabled = false;
			rightFever.alpha = 0.0f;
			rightFever.enabled = false;
			bossFever.alpha = 0.0f;
			bossFever.enabled = false;
			distanceFever.alpha = 0.0f;
			distanceFever.enabled = false;
		
			center.enabled = true;
			left.enabled = true;
			right.enabled = true;
			boss.enabled = true;
			distance.enabled = true;
		}

		/// <summary>
		/// Fades the fever layers in over 0.5 s. It then disables the normal layers and pins the
		/// fever alpha at 1. clearBg reverses this.
		/// </summary>
		public IEnumerator ferver() {
			isFerver_ = true;

			const float time_ = 0.5f;
			float time = time_;
			var tmain = backgroundMain_.transform.FindChild("battle_bg_loop");
			var center = tmain.GetComponent<UI2DSprite>();
			var left = center.transform.FindChild("battle_bg_loop_left").GetComponent<UI2DSprite>();
			var right = center.transform.FindChild("battle_bg_loop_right").GetComponent<UI2DSprite>();
			var boss = center.transform.FindChild("battle_bg_boss").GetComponent<UI2DSprite>();
			var distance = backgroundDistance_.transform.FindChild("distance").GetComponent<UI2DSprite>();
			center.depth = -5;
			left.depth = -10;
			right.depth = -10;
			boss.depth = -5;
			distance.depth = -10;

			var centerFever = center.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var leftFever = left.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var rightFever = right.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var bossFever = boss.transform.FindChild("fever").GetComponent<UI2DSprite>();
			var distanceFever = distance.transform.FindChild("fever").GetComponent<UI2DSprite>();
			centerFever.enabled = true;
			centerFever.alpha = 0.0f;
			leftFever.enabled = true;
			leftFever.alpha = 0.0f;
			rightFever.enabled = true;
			rightFever.alpha = 0.0f;
			bossFever.enabled = true;
			bossFever.alpha = 0.0f;
			distanceFever.enabled = true;
			distanceFever.alpha = 0.0f;

			// The fever text is played through playEffect and then moved under cutinTop.
			SsSprite feverTxt = playEffect("fever_txt_ssa", new Vector2(0.0f, 0.0f), 1);
			feverTxt.transform.parent = inspector.cutinTop.transform;
			while(time > 0) {
				// The overlays fade in with the eased value, from 0 to 1 over 0.5 s. The base
				// sprites stay enabled underneath until the loop ends.
				float t = Easing.ease(Easing.time(time, time_));
				centerFever.alpha = t;
				leftFever.alpha = t;
				rightFever.alpha = t;
				bossFever.alpha = t;
				distanceFever.alpha = t;
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			center.enabled = false;
			centerFever.alpha = 1.0f;
			left.enabled = false;
			leftFever.alpha = 1.0f;
			right.enabled = false;
			rightFever.alpha = 1.0f;
			boss.enabled = false;
			bossFever.alpha = 1.0f;
			distance.enabled = false;
			distanceFever.alpha = 1.0f;
		}

		public IEnumerator roundVisible() {
			inspector_.round.SetActive(true);
			
			var top = inspector_.round.transform.FindChild("LeftTop");
			var round = top.FindChild("round");
			SpriteNumber roundNum = round.FindChild("ui_animation_roundtxt").FindChild("ui_b_txt_round_num_0").GetComponent<SpriteNumber>();
			// Shows stageCount_ plus one, so stageCount_ 0 appears as 1 on the sprite number and
			// as "round1" in the label.
			roundNum.setValueImmidiate(stageCount_+1);
			UILabel roundText = inspector_.roundText;
			roundText.text = "round" + (stageCount_+1).ToString();
			
			// Held for 1.5 s of frame time, then the round object is hidden.
			float time = 1.5f;
			while(time > 0) {
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			
			inspector_.round.SetActive(false);
		}

		#endregion

		/// <summary>
		/// Clear once the count has passed the end. Example: with stageEnd_ = 3, this is true from
		/// stageCount_ = 3.
		/// </summary>
		public bool isStageClear() {
			if(stageCount_ + 1 > stageEnd_) {
				return true;
			}
			return false;
		}

		public void changeScene(SceneName moniker) {
			// While Unity is still loading a level, the switch waits for WaitLoadLevelSignal to
			// fire and then calls the two-argument changeScene.
			if(Application.isLoadingLevel) {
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
			inspector_.specialBlow.SetActive(true);
			UILabel blowText = inspector_.specialBlow.transform.FindChild("blow_text").GetComponent<UILabel>();
			blowText.text = text;
			UITexture blowBottom = inspector_.specialBlow.transform.FindChild("blow_bottom").GetComponent<UITexture>();
			// Player and enemy text get different band colours. The band's alpha is set to 0.6 in
			// both cases.
			if(isPlayer) {
				blowBottom.color = new Color(0.0f, 0.49411765f, 1.0f);
			} else {
				blowBottom.color = new Color(0.9411765f, 0.16470589f, 0.16470589f);
			}
			blowBottom.alpha = 0.6f;
		}

		public void clearSpecialBolowText() {
			inspector_.specialBlow.SetActive(false);
		}

		/// <summary>
		/// Danger at 30% of max HP or below. Example: max 1000 gives a border of 300, so 300 is
		/// danger and 301 is not.
		/// </summary>
		public bool isDanager() {
			float current = player_.hp.current;
			float border = player_.hp.max * 0.3f;
			if(current <= border) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// The flag stops a second in or out animation from starting while already in that state.
		/// </summary>
		public void setDanagerEnabled(bool enabled) {
			if(enabled) {
				if(!isDanager_) {
					StartCoroutine(dangerIn());
					isDanager_ = true;
				}
			} else if(isDanager_) {
				StartCoroutine(dangerOut());
				isDanager_ = false;
			}
		}

		/// <summary>
		/// Each check runs in turn, so a later match overrides the effect chosen by an earlier one.
		/// A panel that passes several checks gets the state set by the last one, and the effect
		/// that goes with it.
		/// </summary>
		public void changePanel() {
			// foreach on the 2-D array visits all 24 entries of panels_.
			foreach(Panel panel in panels) {
				string effectName = string.Empty;
				if(panel.changeToSpecial()) {
					effectName = "effect_panel_perfect_pop_ssa";
					panel.setSpecial();
				}
				if(panel.changeToOherWeaponCategory()) {
					effectName = "effect_panel_normal_pop_ssa";
					panel.setOtherWeaponCategory();
				}
				if(panel.changeToDefault()) {
					effectName = "effect_panel_normal_pop_ssa";
					panel.setDefault();
				}
				if(!string.IsNullOrEmpty(effectName)) {
					// Plays one effect per changed panel, with its shaders swapped, placed under
					// mainIconRoot at the panel's position and at z = -500.
					SsSprite effect = playEffect(effectName, new Vector2(0.0f, 0.0f), 1);
					changeSpriteShader(effect, "NonColorAddAlpha", "NonColorTopAddAlpha");
					effect.transform.parent = inspector_.mainIconRoot.transform;
					effect.transform.localPosition = new Vector3(panel.parameter.Position.x, panel.parameter.Position.y, -500.0f);
				}
			}
		}

		public void playBattleEffect(CharacterObject character, GameObject root, string name) {
			SsSprite sprite = character.sprite;
			// The effect copies the character's position and scale and sits 1 unit lower in z
			// under the given root.
			Vector3 position = sprite.transform.localPosition;
			Vector3 scale = sprite.transform.localScale;
			SsSprite effect = playEffect(root, name, new Vector2(position.x, position.y), 1);
			effect.transform.localPosition = new Vector3(position.x, position.y, position.z - 1.0f);
			effect.transform.localScale = scale;
		}

		/// <summary>
		/// Starts the two bands 100 units outward and eases them back to their stored positions
		/// over 0.5 s.
		/// </summary>
		public IEnumerator dangerIn() {
			inspector_.danger.SetActive(true);
			Transform dangerLeft = inspector_.danger.transform.FindChild("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild("danger_bg2");
			Vector3 positionLeft = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;
			float offset = 100.0f;
			dangerLeft.localPosition = new Vector3(positionLeft.x - offset, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x + offset, positionRight.y, positionRight.z);

			float kTime = 0.5f;
			float time = kTime;
			while(time > 0.0f) {
				float t = Easing.ease(Easing.time(time, kTime));
				// rear shrinks from 100 to 0 as t goes from 0 to 1. For example, t = 0.25 leaves
				// each band 75 units out.
				float rear = offset - offset * t;
				dangerLeft.localPosition = new Vector3(positionLeft.x - rear, positionLeft.y, positionLeft.z);
				dangerRight.localPosition = new Vector3(positionRight.x + rear, positionRight.y, positionRight.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			dangerLeft.localPosition = new Vector3(positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);
		}

		/// <summary>
		/// Moves the bands 100 units outward, then restores their positions before hiding. This way
		/// the next dangerIn starts from the same base.
		/// </summary>
		public IEnumerator dangerOut() {
			inspector_.danger.SetActive(true);
			Transform dangerLeft = inspector_.danger.transform.FindChild("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild("danger_bg2");
			Vector3 positionLeft = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;
			float offset = 100.0f;

			float kTime = 0.5f;
			float time = kTime;
			while(time > 0.0f) {
				float t = Easing.ease(Easing.time(time, kTime));
				// rear grows from 0 to 100. For example, t = 0.5 puts each band 50 units out.
				float rear = offset * t;
				dangerLeft.localPosition = new Vector3(positionLeft.x - rear, positionLeft.y, positionLeft.z);
				dangerRight.localPosition = new Vector3(positionRight.x + rear, positionRight.y, positionRight.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			dangerLeft.localPosition = new Vector3(positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);
			inspector_.danger.SetActive(false);
		}

		public IEnumerator playWarning() {
			// At once it plays the warning effect and sound. After 1 s the boss music starts, and
			// after 1.5 s more the effect is paused, faded over 0.3 s and destroyed.
			SsSprite warning = playEffect("warning_effect_ssa", new Vector2(0.0f, 0.0f), 0);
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
			while(time > 0.0f) {
				// The volume runs from 1 down to 0 with the eased time. It is then forced to 0 and
				// stopBgm(0) is called.
				float t = 1.0f - Easing.ease(Easing.time(time, kTime));
				setVolume(t);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			setVolume(0.0f);
			stopBgm(0);
		}

		/// <summary>
		/// Stores the current alpha so fadeInBackgroundObj can return to it. Fade-in therefore
		/// expects a fade-out first; otherwise the stored value is 0.
		/// </summary>
		public IEnumerator fadeOutBackgroundObj() {
			float kTime = 0.5f;
			float time = kTime;
			var obj = backgroundObj_.transform.FindChild("obj");
			if(obj == null) {
				yield break;
			}
			backgroundObjAlpa_ = obj.GetComponent<UI2DSprite>().alpha;
			// The Animator stays off after the fade-out. Only fadeInBackgroundObj turns it back
			// on.
			obj.GetComponent<Animator>().enabled = false;
			while(time > 0.0f) {
				float t = Easing.ease(Easing.time(time, kTime));
				// For example, a stored alpha of 0.8 at t = 0.5 gives 0.4.
				float alpha = backgroundObjAlpa_ - backgroundObjAlpa_ * t;
				obj.GetComponent<UI2DSprite>().alpha = alpha;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			obj.GetComponent<UI2DSprite>().alpha = 0.0f;
		}

		public IEnumerator fadeInBackgroundObj() {
			float kTime = 0.5f;
			float time = kTime;
			var obj = backgroundObj_.transform.FindChild("obj");
			if(obj == null) {
				yield break;
			}
			obj.GetComponent<Animator>().enabled = false;
			while(time > 0.0f) {
				float t = Easing.ease(Easing.time(time, kTime));
				// Rises from 0 to the saved alpha. For example, 0.8 at t = 0.25 gives 0.2.
				float alpha = backgroundObjAlpa_ * t;
				obj.GetComponent<UI2DSprite>().alpha = alpha;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			obj.GetComponent<UI2DSprite>().alpha = backgroundObjAlpa_;
			// The Animator is switched off during the fade so it cannot overwrite alpha, and is
			// switched back on afterwards.
			obj.GetComponent<Animator>().enabled = true;
		}

		public IEnumerator shakeEnemy(game.character.Enemy targetEnemy, CharacterObject enemyCharacter, WeaponCategory weapon, bool isSpecial) {
			// Dead enemies get neither sound nor shake. After 0.1 s, the sound depends on the
			// weapon category, with a separate sound for special attacks; any other category plays
			// none.
			if(!targetEnemy.isDead) {
				yield return new WaitForSeconds(0.1f);
				if(weapon == WeaponCategory.kPierce) {
					if(isSpecial) {
						playSe("SE_B19", true);
					} else {
						playSe("SE_B02", true);
					}
				}
				if(weapon == WeaponCategory.kSlash) {
					if(isSpecial) {
						playSe("SE_B17", true);
					} else {
						playSe("SE_B00", true);
					}
				}
				if(weapon == WeaponCategory.kHit) {
					if(isSpecial) {
						playSe("SE_B18", true);
					} else {
						playSe("SE_B01", true);
					}
				}
				SsSprite enemy = enemyCharacter.sprite;
				const float time_ = 0.5f;
				float time = time_;
				Vector3 position = enemy.transform.localPosition;
				float redMax = 0.0f;
				// An angered enemy keeps a red offset of 0.3 after the shake.
				if(targetEnemy.isAnger) {
					redMax = 0.3f;
				}
				while(time > 0.0f) {
					float t = Easing.ease(Easing.time(time, time_));
					// The red offset eases from 1 toward redMax and then stays at redMax: 0.3 for
					// an angered enemy, 0 otherwise. The jitter is ±4 units per frame, and the
					// position is restored at the end.
					ColorOffset color = new ColorOffset(1.0f - t + redMax * t, 0.0f, 0.0f);
					SceneBase<Battle>.changeAnimationColor(enemy, color);
					// Integer Random.Range(-4, 4) returns -4 to 3. Each offset is added to the
					// saved position rather than accumulated.
					enemy.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-4, 4), UnityEngine.Random.Range(-4, 4), 0.0f);
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}
				SceneBase<Battle>.changeAnimationColor(enemy, new ColorOffset(redMax, 0.0f, 0.0f));
				enemy.transform.localPosition = position;
			}
		}

		/// <summary>
		/// A large enemy plays its dead motion when HP is at or below 0. A small enemy leaves the
		/// death animation to others: in pause mode it exits, otherwise it plays damage and skips
		/// the return to wait.
		/// </summary>
		public IEnumerator damageEnemy(game.character.Enemy targetEnemy, CharacterObject enemyCharacter, bool isPause) {
			if(!targetEnemy.isDead) {
				bool isDead = false;
				// This isDead is the HP check alone, separate from the enemy's own isDead flag
				// tested above.
				if(targetEnemy.hp.current <= 0) {
					isDead = true;
				}
				if(targetEnemy.isLearge) {
					// In pause mode the current motion is not replaced. Once IsPlaying turns
					// false, the same sprite is played again.
					if(isPause) {
						while(enemyCharacter.sprite.IsPlaying()) {
							yield return new WaitForEndOfFrame();
						}
						// The material is set both before and after Play, since playing may
						// reapply a different material to the sprite.
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
						enemyCharacter.sprite.Play();
						setupMaterial(enemyCharacter.sprite, targetEnemy.textureName);
					} else {
						string motion = targetEnemy.getDamageMotion();
						if(isDead) {
							motion = targetEnemy.getDeadMotion();
						}
						switchAnimation(enemyCharacter, motion);
						enemyCharacter.sprite.PlayCount = 1;
					}
					// Broken parts are checked after the motion starts and again after the wait
					// motion resumes.
					targetEnemy.checkBrokenParts(enemyCharacter.sprite, null);
					while(enemyCharacter.sprite.IsPlaying()) {
						yield return new WaitForEndOfFrame();
					}
				} else if(isPause) {
					// A small enemy that is killed in pause mode returns at once and leaves the
					// sprite as it is.
					if(isDead) {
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
				// Returns to the looping wait motion (PlayCount 0) only after the single-play
				// damage motion has ended.
				if(!isDead) {
					while(enemyCharacter.sprite.IsPlaying()) {
						yield return new WaitForEndOfFrame();
					}
					switchAnimation(enemyCharacter, targetEnemy.getWaitMotion());
					enemyCharacter.sprite.PlayCount = 0;
					targetEnemy.checkBrokenParts(enemyCharacter.sprite, null);
				}
			}
		}

		/// <summary>
		/// Plays only when the enemy is in its wait motion; otherwise it exits. After starting the
		/// damage or dead motion, it waits for the first user-data key in the animation and pauses
		/// there.
		/// </summary>
		public IEnumerator damageBoss(game.character.Enemy enemy, CharacterObject enemyCharacter, bool isDead) {
			if(!enemy.isDead) {
				if(enemyCharacter.sprite.Animation.name.IndexOf("wait") < 0) {
					yield break;
				}
				bool isPause = false;
				string motion = enemy.getDamageMotion();
				// The dead motion replaces damage only for large enemies. Small enemies play
				// damage even when isDead is true.
				if(isDead && enemy.isLearge) {
					motion = enemy.getDeadMotion();
				}
				switchAnimation(enemyCharacter, motion);
				enemyCharacter.sprite.PlayCount = 1;
				enemy.checkBrokenParts(enemyCharacter.sprite, null);
				// The lambda captures isPause, so the loop below ends at the first user-data key
				// raised by the root part.
				SsPart.KeyframeCallback callback = (SsPart part, SsAttrValueInterface value) => {
					isPause = true;
				};
				// The handler is added on each call and is never removed here.
				enemyCharacter.sprite._rootPart.OnUserDataKey += callback;
				while(!isPause) {
					yield return new WaitForEndOfFrame();
				}
				enemyCharacter.sprite.Pause();
				setupMaterial(enemyCharacter.sprite, enemy.textureName);
			}
		}

		public IEnumerator shakeBackground(float range, float kTime) {
			float time = kTime;
			Vector3 position = inspector_.rearRoot.transform.localPosition;
			while(time > 0.0f) {
				// Each frame shifts rearRoot by an offset within ±range on both axes (float
				// Random.Range includes both ends), and the saved position is restored after
				// kTime.
				inspector_.rearRoot.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-range, range), UnityEngine.Random.Range(-range, range), 0.0f);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			inspector_.rearRoot.transform.localPosition = position;
		}

		/**
		 * パネルの行を更新する
		 */
		public void updatePanelLine() {
		}

		/**
		 * ターン終わって次へ
		 */
		public void reserve() {
			ctb.next();
		}
		
		/**
		 * プレイヤーを交代する
		 */
		public void swapReserved(game.character.Character character) {
			// After changeFirst, activePlayerCharacter and nextPlayerCharacters follow the new
			// turn order.
			ctb_.changeFirst(character);
		}
#region
		public void switchAnimation(CharacterObject character, string name) {
			switchAnimation(character.sprite, name, delegate(SsSprite sprite) {
				setupMaterial(character.sprite);
			});
			Debug.Log("speed:" + character.sprite.Speed);
		}

		public void setMaterial(SsSprite sprite, string name)  {
			setupMaterial(sprite, name);
		}

		/**
		 * シーンステートを変更する
		 */
		public void changeState(game.scene.battle2.state.State next) {
			// exit on the old state runs before startup on the new one. The first call has no old
			// state.
			if(status_ != null) {
				status_.exit();
			}
			status_ = next;
			status_.startup();
		}

		/**
		 * コンティニュー画面で「はい」が押された
		 */
		public void onContinueOkPressed() {
		}

		/**
		 * コンティニュー画面で「いいえ」が押された
		 */
		public void onContinueCancelPressed() {
			// Calls changeScene with MainScene2's moniker, which waits first if a level is still
			// loading.
			changeScene(MainScene2.moniker);
		}

		#endregion

		public IEnumerator AnimationProc(CharacterObject chara, string anime){
			switchAnimation(chara, anime);

			if(chara.character.isEnemy()){
				chara.character.toEnemy().checkBrokenParts(chara.sprite, null);
			}
			// PlayCount 0 loops, so the loop below never ends and the wait motion is not restored
			// while looping is on.
			if(debugParam_.loop){
				chara.sprite.PlayCount = 0;
			}else{
				chara.sprite.PlayCount = 1;
			}
			// The speed is taken from debugParam_ at the start, and onUpdate keeps applying it on
			// every frame.
			chara.sprite.Speed = debugParam_.motionSpeed;

			while(chara.sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}

			switchAnimation(chara, chara.character.getWaitMotion());
			chara.sprite.PlayCount = 0;

		}
#region

		// debug用のアクションあれこれ

		public void submitpIdButton() {
			// Input that is not a number is ignored. A valid ID is only stored, and takes effect
			// on the next reset.
			string text = UIInput.current.value;
			int n = 0;
			var isParseSucces = int.TryParse(text, out n);
			if(isParseSucces){
				debugParam.unitId = int.Parse(text);
			}
		}

		public void submitwIdButton() {
			// The weapon ID reaches the unit through weaponForceChange on the next reset.
			string text = UIInput.current.value;
			int n = 0;
			var isParseSucces = int.TryParse(text, out n);
			if(isParseSucces){
				debugParam.weaponId = int.Parse(text);
			}
		}

		public void submiteIdButton() {
			// The enemy ID is read by load on the next reset.
			string text = UIInput.current.value;
			int n = 0;
			var isParseSucces = int.TryParse(text, out n);
			if(isParseSucces){
				debugParam.enemyId = int.Parse(text);
			}
		}

		public void submitqIdButton() {
			// The quest ID is only shown in the label on the next reset. The background is set in
			// onStart alone.
			string text = UIInput.current.value;
			int n = 0;
			var isParseSucces = int.TryParse(text, out n);
			if(isParseSucces){
				debugParam.questId = int.Parse(text);
			}
		}
		
		/// <summary>
		/// The label names the state the next press switches to.
		/// </summary>
		public void bgChangeBtnPressed() {
			if(this.isBgChange)
			{
				isBgChange = false;
				var backGroundSysytem = this.backgroundMain;
				var backTrans = backGroundSysytem.transform.FindChild("battle_bg_loop");
				backTrans.FindChild("battle_bg_loop_right").transform.gameObject.SetActive(true);
				backTrans.FindChild("battle_bg_boss").gameObject.SetActive(false);
				this.debugParam_.uis.transform.FindChild("bg").FindChild("text").GetComponent<UILabel>().text = "bg:boss";
			}
			else
			{
				// Boss view hides the right loop strip and shows the boss strip at the loop's
				// origin. The other branch reverses both.
				var backGroundSysytem = this.backgroundMain;
				var backTrans = backGroundSysytem.transform.FindChild("battle_bg_loop");
				backTrans.FindChild("battle_bg_loop_right").transform.gameObject.SetActive(false);
				backTrans.FindChild("battle_bg_boss").gameObject.SetActive(true);
				backTrans.FindChild("battle_bg_boss").transform.localPosition = new Vector3(0, 0, 0);
				this.debugParam_.uis.transform.FindChild("bg").FindChild("text").GetComponent<UILabel>().text = "bg:loop";
				this.isBgChange = true;
			}
		}

		public void feverBtnPressed() {
			// The ferver coroutine runs on system. The isFerver_ check stops further presses from
			// restarting it.
			if(!isFerver_){
				system.StartCoroutine(this.ferver());
			}
		}
		
		/// <summary>
		/// The old sprites must be destroyed before reset builds new lists; otherwise they remain
		/// in the scene.
		/// </summary>
		public void resetBtnPressed() {
			// The debug UI stays hidden under the loading screen until the rebuilt chain reaches
			// enemyloadEnd.
			debugParam_.uis.SetActive(false);
			Loading.showLoading();
			this.resetDestory();
			this.reset();
		}
		
		/// <summary>
		/// Swaps the root depths so the side being inspected is drawn in front.
		/// </summary>
		public void changeBtnPressed() {
			if(!isEnemyChange_)
			{
				isEnemyChange_ = true;
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(false);
				// Enemy mode puts enemyRoot at -450 and playerRoot at -200, the reverse of what
				// load sets.
				Utility.setTransformZ(inspector_.playerRoot, -200);
				Utility.setTransformZ(inspector_.enemyRoot, -450);
			}
			else
			{
				isEnemyChange_ = false;
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(true);
				Utility.setTransformZ(inspector_.playerRoot, -450);
				Utility.setTransformZ(inspector_.enemyRoot, -200);
			}
		}

		public void hideBtnPressed() {
			// Hiding turns off every debug panel and tints the enemy red by 0.3. Showing restores
			// the panels but leaves the tint in place.
			if(!isHide_){
				isHide_ = true;
				debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("player").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("reset").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("change").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("quest").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("bg").gameObject.SetActive(false);
				debugParam_.uis.transform.FindChild("fever").gameObject.SetActive(false);
				var target = enemyCharacters_[0];
				ColorOffset c = new ColorOffset(0.3f, 0.0f, 0.0f);
				SceneBase<Battle>.changeAnimationColor(target.sprite, c);
			}else{
				isHide_ = false;			
				if(!isEnemyChange_){
					debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(false);
					debugParam_.uis.transform.FindChild("player").gameObject.SetActive(true);
				}else{
					debugParam_.uis.transform.FindChild("enemy").gameObject.SetActive(true);
					debugParam_.uis.transform.FindChild("player").gameObject.SetActive(false);
				}
				debugParam_.uis.transform.FindChild("reset").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("change").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("quest").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("bg").gameObject.SetActive(true);
				debugParam_.uis.transform.FindChild("fever").gameObject.SetActive(true);
			}
		}
		
		public void cutinBtnPressed() {
			var target = playerCharacters_[0];
			// The body cut-in is bound to the material under the player's uid, the key that
			// preload registers.
			var s = this.playEffect(target.character.toKajitama().getBodyCutinEffect(), new Vector2(0.0f,0.0f), 1);
			this.setupMaterial(s, target.character.toKajitama().uid);
		}
		
		public void eyeCutinBtnPressed() {
			var target = playerCharacters_[0];
			// Same as cutinBtnPressed but plays the chain cut-in effect, placed 320 units up.
			var s = this.playEffect(target.character.toKajitama().getChainCutinEffect(), new Vector2(0.0f,320.0f), 1);
			this.setupMaterial(s, target.character.toKajitama().uid);
		}

		public void summmonBtnPressed() {
			// Hides the player, flips the enemy and moves it 750 units left. Each further press
			// moves it another 750.
			playerCharacters_[0].sprite.gameObject.SetActive(false);
			var sprite = enemyCharacters_[0].sprite;
			sprite.hFlip = true;
			float offsetX = sprite.transform.localPosition.x - 750.0f;
			Utility.setTransformX(sprite, offsetX);
		}

		public void unitMotionBtnPressed() {
			// Button names must be integers, since int.Parse throws otherwise. Buttons under
			// "player" and "enemy" select motions.
			var button = "" + UIButton.current.transform.parent.name;
			if(button == "player"){
				// Player buttons 0 to 10 pick motions, though not in index order: 1 plays attack
				// 3, 2 plays attack 1 and 3 plays attack 2.
				var idx = int.Parse(""+UIButton.current.name);
				if(idx == 0){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getAttackMotion(0)));
				}else if(idx == 1){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getAttackMotion(3)));
				}else if(idx == 2){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getAttackMotion(1)));
				}else if(idx == 3){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getAttackMotion(2)));
				}else if(idx == 4){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getRunMotion()));
				}else if(idx == 5){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getDamageMotion()));
				}else if(idx == 6){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getLoseMotion()));
				}else if(idx == 7){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getLoseLoopMotion()));
				}else if(idx == 8){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getWinMotion()));
				}else if(idx == 9){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getWaitMotion()));
				}else if(idx == 10){
					var chara = playerCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toKajitama().getStepMotion()));
				}
			}
			if(button == "enemy"){
				var idx = int.Parse(""+UIButton.current.name);
				if(idx == 0){
					var chara = enemyCharacters_[0];
					// Enemy attack motion indices are 13-15, or 10-12 for dolls. The second attack
					// is only available for large enemies and dolls.
					var atk = 13;
					if(chara.character.toEnemy().isDollUnit){
						atk = 10;
					}
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getAttackMotion(atk)));
				}else if(idx == 1){
					var chara = enemyCharacters_[0];
					if(!chara.character.toEnemy().isLearge && !chara.character.toEnemy().isDollUnit){
						return;
					}
					var atk = 14;
					if(chara.character.toEnemy().isDollUnit){
						atk = 11;
					}
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getAttackMotion(atk)));
				}else if(idx == 2){
					var chara = enemyCharacters_[0];
					var atk = 15;
					if(chara.character.toEnemy().isDollUnit){
						atk = 12;
					}
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getAttackMotion(atk)));
				}else if(idx == 3){
					var chara = enemyCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getDamageMotion()));
				}else if(idx == 4){
					var chara = enemyCharacters_[0];
					// preloadEffectEnd loads the dead and emerge motions only for large enemies,
					// and buttons 4 and 5 return early for any other enemy.
					if(!chara.character.toEnemy().isLearge){
						return;
					}
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getDeadMotion()));
				}else if(idx == 5){
					var chara = enemyCharacters_[0];
					if(!chara.character.toEnemy().isLearge){
						return;
					}
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getEmergeMotion()));
				}else if(idx == 6){
					var chara = enemyCharacters_[0];
					system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getWaitMotion()));
				}else if(idx == 7){
					// パーツ壊し
					var chara = enemyCharacters_[0];
					var enemy = chara.character.toEnemy();
					if(enemy.getParts().Count > 0) {
						// Breaks every part by dealing its full max HP, then replays the wait
						// motion to show the broken state.
						for(int i = 0; i < enemy.getParts().Count; i++) {
							enemy.getParts()[i].hurt(enemy.getParts()[i].hp.max, null);
							enemy.getParts()[i].breakMark = true;
						}
						system.StartCoroutine(AnimationProc(chara, chara.character.toEnemy().getWaitMotion()));
					}
				}
			}
		}

		void OnGUI() {
		}
		#endregion

		private class WaitGaugeAnimation: game.common.signal.Signal
		{
			private game.common.Gauge gauge_;

			public WaitGaugeAnimation(game.common.Gauge g)
			{
				gauge_ = g;
			}

			/// <summary>
			/// Fires as soon as the gauge reports that it is not animating.
			/// </summary>
			public override bool isFire()
			{
				return !(gauge_.isAnimating());
			}
			
		}

		private class WaitGaugeAnimations: game.common.signal.Signal
		{
			private List<game.common.Gauge> gauge_;
			
			public WaitGaugeAnimations(List<game.common.Gauge> g)
			{
				gauge_ = g;
			}
			
			/// <summary>
			/// An empty list fires immediately.
			/// </summary>
			public override bool isFire()
			{
				// A single gauge that is still animating holds the signal back.
				foreach(var g in gauge_) {
					if(g.isAnimating()) {
						return false;
					}
				}
				return true;
			}
		}

		private delegate void callBack_(long dollID, long weaponID);

		public Panel[,] panels {get {return panels_;}}

		public void showPopupOnFinger() {
		}

		public void hidePopupOnFinger() {
		}

		/// <summary>
		/// Effects played through here run at 1.5 times their speed.
		/// </summary>
		public SsSprite playEffect(string effectName, Vector2 coord, int count) {
		// Plays under the inspector's effector root. The speed change multiplies the sprite's
		// existing speed, so 1.0 becomes 1.5.
		SsSprite sprite = playEffect(inspector.effector, effectName, coord, count);
		float speed = sprite.Speed;
		sprite.Speed = speed * 1.5f;
		return sprite;
		}

		public ParameterValue<int, IntBasicArithmetic> cost {
			get {
				return cost_;
			}
		}

		/**
		 * コストを回復させる
		 */
		public void healCost(int heal) {
			// The change to the cost value is shown right away on both labels.
			cost.heal(heal);
			updateCostValue();
		}

		/**
		 * コストを消費させる
		 */
		public void useCost(int use) {
			// damage lowers the pool, and both labels update at once, as in healCost.
			cost.damage(use);
			updateCostValue();
		}

		/**
		 * コストを消費する予約を行う
		 */
		public void reserveCost(int reserve) {
		}

		/**
		 * コスト表示を更新する
		 */
		public void updateCostValue() {
			// Writes the same number to the main label and to its cost_num child.
			inspector_.playerCost.text = cost.current.ToString();
			inspector_.playerCost.transform.FindChild("cost_num").GetComponent<UILabel>().text = cost.current.ToString();
		}
	}
}
