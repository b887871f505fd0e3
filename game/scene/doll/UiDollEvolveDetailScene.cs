/*
 * Shows the evolution screen for one doll: current and evolved stats, six material slots with
 * owned counts, the coin cost, and an evolve button that is disabled when any requirement fails.
 * onStart takes the doll from the "selectDoll" parcel and runs init, which builds two display
 * dolls, fills labels and icons, and preloads the SpriteStudio animations that createSpriteStudio
 * then instantiates. Evolving may first ask for confirmation, then sends the request, applies the
 * reply's money and material removal, plays the production coroutines, and opens a stat-up or
 * extend window before returning to the doll list. isConnecting_ blocks the buttons during a
 * request, and reset unloads the loaded assets.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.ngui;
using game.common.signal;
using game.common.spritestudio;
using game.character;
using game.data;
using game.dialog;
using game.net;
using game.net.api;
using game.save;
using game.scene.main;
using game.scene.loader;
using game.scene.loading;

namespace game.scene.doll
{
	public class UiDollEvolveDetailScene : SceneBase<UiDollEvolveDetailScene>
	{
		// 行動抑制フラグ
		private bool isConnecting_;
		// シーン内で生成するプレハブ
		[SerializeField]
		private GameObject dollIconPrefab_;
		// 進化対象のドールの情報
		[SerializeField]
		private GameObject dollNameParent_;
		[SerializeField]
		private GameObject dollCategoryParent_;
		[SerializeField]
		private GameObject dollRareParent_;
		// 必要素材のアイコンを表示する親
		[SerializeField]
		private List<GameObject> needDollIconParentList_;
		/// <summary>
		/// The four slot lists are index-aligned with the six material slots; setupNeedDollIconList
		/// and setupProduction index them 0 to 5, so each list needs at least six entries.
		/// </summary>
		[SerializeField]
		private List<GameObject> needDollIconNoneParentList_;
		[SerializeField]
		private List<GameObject> needHaveNumParentList_;
		[SerializeField]
		private List<GameObject> needQuestionParentList_;
		// はてなのアイコン表示用
		[SerializeField]
		private GameObject questionParent_;
		// 進化後のドールの情報
		[SerializeField]
		private GameObject evolutionDollCategoryParent_;
		[SerializeField]
		private GameObject evolutionDollRareParent_;
		/// <summary>
		/// Both stat lists are read by setupDollParam at indices 0 to 5 (level, max level, attack,
		/// HP, speed, heal), so each needs six objects with a UILabel.
		/// </summary>
		[SerializeField]
		private List<GameObject> dollParamParentList_;
		[SerializeField]
		private List<GameObject> evolutionDollParamParentList_;
		// 必要ゴールド数
		[SerializeField]
		private GameObject needCoinParent_;
		// 進化ボタンの親
		[SerializeField]
		private GameObject evolutionButtonParent_;
		// スプライトスタジオの親
		[SerializeField]
		private GameObject spriteStudioParent_;
		// 進化演出の親
		[SerializeField]
		private GameObject spriteStudioProductionParent_;
		// SS用シェーダー
		[SerializeField]
		private Shader ssEvolveDollShader_;
		// シェーダー
		[SerializeField]
		private Shader grayOutShader_;
		// 進化演出スキップボタンの親
		[SerializeField]
		private GameObject productionSkipButtonParent_;
		// ヘルプテキストの親
		[SerializeField]
		private GameObject helpTextParent_;
		
		// 詳細画面で表示していたドールの情報
		private Kajitama selectDoll_;
		// 必要ドールのアイコンを表示するクラス
		private DollIconSetter dollIconSetter_;
		
		// 進化する際必要なドールの情報リスト
		private List<Kajitama> needDollList_;
		// ベースのドール
		private Kajitama baseDoll_;
		// 進化した後のドール
		private Kajitama evolveDoll_;
		// 進化可能か
		private bool isEnableEvolve_;
		// スプライトスタジオのuid
		private string kBaseDollUid_ = "evolve1";
		/// <summary>
		/// Both uids are set on the two display dolls in init and serve as TextureHolder keys in
		/// setupSpriteStudio, setupMaterial and reset, so the texture registered at load is the one
		/// removed on leave.
		/// </summary>
		private string kEvolveDollUid_ = "evolve2";
		
		// スプライトスタジオの名称リスト
		private List<string> ssProductionName_;
		// 進化演出のスプライトスタジオの情報
		private List<SsSprite> ssSpriteList_;
		// 進化演出のスプライトスタジオの情報（raw）
		private List<SsSprite> ssSpriteRawList_;
		
		// スキップフラグ
		private bool skipFlg_;
		// 戻る際フラグ
		private bool isBack_;

		/// <summary>
		/// Scene name used by other scenes to deliver parcels to this scene and switch to it.
		/// </summary>
		public static readonly SceneName	moniker = (SceneName)"ui_doll_evolve_detail";
		
		protected override bool isRequireResident { get	{ return true; } }
		protected override string bgm { get { return "coach"; } }
		
		static private Action	asr;
		
		/// <summary>
		/// The incoming Parcels must contain a "selectDoll" Kajitama; every later step reads
		/// selectDoll_.data, so a missing parcel stops the screen from building.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			Parcel getData = parcels.get ("selectDoll");
			selectDoll_ = getData.obtain<Kajitama> ();
			// As a dialog, init runs inside onStartDialog so it runs while the panel is still
			// transparent and input is guarded.
			if (isDialog_) {
				StartCoroutine (onStartDialog (init));
			} else {
				init ();
			}
		}
		
		/// <summary>
		/// init runs as finishFunc while the panel alpha is 0 and a button guard blocks input;
		/// after one frame plus 0.1 seconds the panel fades in and the guard is lifted, so the
		/// half-built screen is never shown or tapped.
		/// </summary>
		private IEnumerator onStartDialog(Action finishFunc) {
			isAnimatedDialog_ = false;
			isNotScaling = true;
			ngui.GetComponent<UIPanel> ().alpha = 0.0f;
			// The doll list is hidden here and made active again in onBackButtonPressed.
			if (UiDollListScene.instance() != null) {
				UiDollListScene.instance().gameObject.SetActive(false);
			}
			createButtonGuarderToBack();
			if (finishFunc != null) {
				finishFunc();
			}
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(sceneDialogFadeIn());
			removeButtonGuarder();
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
			// 演出を除去
			questionParent_.SetActive(false);
			// The back path has already called reset and set isBack_, so skipping it here avoids
			// removing the same textures and unloading the same animations twice.
			if (!isBack_) {
				reset();
			}
		}
		
		/// <summary>
		/// Expects init to have run: baseDoll_ and evolveDoll_ are dereferenced without checks.
		/// Only the two character sprites (indices 0 and 1) are deactivated; the production sprites
		/// are hidden by their own coroutines.
		/// </summary>
		private void reset() {
			if (ssSpriteList_ != null) {
				if (ssSpriteList_[0] != null) {
					ssSpriteList_[0].gameObject.SetActive(false);
				}
				if (ssSpriteList_[1] != null) {
					ssSpriteList_[1].gameObject.SetActive(false);
				}
			}
			// Removing by uid releases the textures registered under these keys in
			// setupSpriteStudio.
			TextureHolder.instance().remove(kBaseDollUid_, true);
			TextureHolder.instance().remove(kEvolveDollUid_, true);
			string motion = baseDoll_.getFlatMotion();
			spritestudio.unload(motion);
			string evolveMotion = evolveDoll_.getFlatMotion();
			spritestudio.unload(evolveMotion);
			if (ssProductionName_ != null) {
				foreach (string disproductionName in ssProductionName_) {
					spritestudio.unload(disproductionName);
				}
			}
		}
		
		/// <summary>
		/// Order matters: reset and isBack_ are done before switching so onLeave does not reset
		/// again, and the hidden doll list is reactivated before handing the same selectDoll_ back
		/// to UiDollWeaponEquipWindow.
		/// </summary>
		public void onBackButtonPressed() {
			if (!isConnecting_) {
				string tag = GameObjectLoader.kTagDoll;
				GameObjectLoader.getMasterParent(tag).IsSetting_ = false;
				questionParent_.SetActive(false);
				reset ();
				isBack_ = true;
				UiDollListScene.instance().gameObject.SetActive(true);
				// UiDollWeaponEquipWindowに戻る
				var pcs = new Parcels();
				pcs.add( Parcel.create<Kajitama>("selectDoll", selectDoll_) );
				delivery(UiDollWeaponEquipWindow.moniker, pcs);
				switchDialog( UiDollWeaponEquipWindow.moniker );
				removeDestroySceneObject();
				destroySceneObject();
			}
		}
		
		/// <summary>
		/// Ignored while a request is in flight. If the player already owns a doll whose master id
		/// equals this doll's evolution target, evolving merges into it: a party member is refused
		/// with a one-button dialog, otherwise a confirm dialog starts the request on OK. With no
		/// such doll owned the request starts at once.
		/// </summary>
		public void onEvolveButtonPressed() {
			if (!isConnecting_) {
				bool select = false;
				// Compares master ids (data.id_), not per-player ids, so any owned copy of the
				// evolved type counts.
				foreach (Kajitama buf in PlayerParam.instance().GetDolls()) {
					if (buf.data.id_ == selectDoll_.data.evolutionUnitId_) {
						select = true;
						break;
					}
				}
				if (select) {
					bool isPartyMember = PlayerParam.instance().getIsPartyMember(selectDoll_);
					if (isPartyMember) {
						openDialog(OneButtonDialogS.moniker, ()=>{
							var dialog = SceneBase<OneButtonDialogS>.instance();
							dialog.setTitle(Language.text(3));
							dialog.setText("パーティーに属している為\n進化を行うことができません");
							dialog.setOKButtonLabel(Language.text(0));
						});
					} else {
						openDialog( TwoButtonDialog.moniker, ()=>{
							var dialog = SceneBase<TwoButtonDialog>.instance();
							dialog.setTitle(Language.text(3));
							dialog.setText("進化先のドールがすでに存在しているため\n自動合成されてこのドールは失われます\n\n進化を行いますか？");
							dialog.setOKButtonLabel( Language.text(0) );
							dialog.setNGButtonLabel( Language.text(1) );
							dialog.onOK += (MonoBehaviour button)=> {
								playMetaSe("sse_0041", true);
								setupConnectEvolution();
							};
						});
					}
				} else {
					playMetaSe("sse_0041", true);
					setupConnectEvolution();
				}
			}
		}
		
		public void onProductionSkipButtonPressed() {
			Debug.Log ("skip");
		}
		
		/// <summary>
		/// Builds fresh Kajitama objects from the master ids for display and animation, so their
		/// uids can be overwritten without touching the player's own doll. setupDollData must run
		/// before setupSpriteStudio only in the sense that both read baseDoll_ and evolveDoll_,
		/// which are set first.
		/// </summary>
		private void init() {
			isConnecting_ = false;
			int dollId = selectDoll_.data.id_;
			baseDoll_ = new Kajitama(dollId);
			baseDoll_.uid = kBaseDollUid_;
			// 進化先のドールIDの取得
			int evolveDollId = selectDoll_.data.evolutionUnitId_;
			evolveDoll_ = new Kajitama(evolveDollId);
			evolveDoll_.uid = kEvolveDollUid_;
			// ドールのデータをセット
			setupDollData();
			// スプライトスタジオの設定
			setupSpriteStudio();
			// スキップボタンの非表示
			productionSkipButtonParent_.SetActive(false);
			// スキップフラグの初期化
			skipFlg_ = false;
		}
		
		/// <summary>
		/// Waits one frame before showing the connecting indicator and raising isConnecting_. On
		/// success, resultEvolution updates state and calls back synchronously before starting the
		/// production; on failure the loading screen is cleared after WaitLoadLevelSignal and an
		/// error dialog opens. Both paths lower isConnecting_ only after that signal.
		/// </summary>
		private void setupConnectEvolution() {
			StartCoroutine(waitSignal (new FrameSignal (1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				connectEvolution( ( Dictionary<string, object> result )=>{
					resultEvolution( result, ()=>{
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
							Loading.destroy();
							isConnecting_ = false;
						}));
					});
				},(string error) =>{
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}
		
		// 進化通信
		private void connectEvolution(Action<Dictionary<string,object>> resultFunc, Action<string> errorFunc) {
			WebAPI api = new WebAPI();
			var unit = new game.net.api.Unit(api);
			long userDollId = selectDoll_.id;
			List<Kajitama> materialDolls = new List<Kajitama>();
			foreach (Kajitama doll in needDollList_) {
				materialDolls.Add(doll);
			}
			unit.evlove(userDollId, materialDolls );
			
			api.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) => {
				if (resultFunc != null) {
					resultFunc( unit.result("evolve") );
				}}, (int code, string error, Dictionary<string, object> result) => {
				
				string errorText = string.Empty;
				
				if (Unit.getErrorData.ContainsKey(code)) {
					errorText = Unit.getErrorData[code];
				} else {
					errorText = Language.text(8);
				}
				
				errorFunc(errorText);
			}
			);
		}
		
		// 進化通信の結果受け取り
		private void resultEvolution(Dictionary<string, object> result, Action finishFunc) {
			long userDollID = (long)result["id"];
			int sid = (int)result["sid"];
			long money	= (long)result["m"];
			int extend = (int)result["e"];
			
			// 所持金(プレイヤー)
			Dictionary<string, object> playerParam = new Dictionary<string, object>();
			playerParam.Add("money", money);
			PlayerParam.instance().setMoney(playerParam);
			SceneBase<UiResidentScene>.instance().updateMoneyNum();
			
			NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
			// Materials are removed from both the new-content list and the owned dolls before the
			// production starts, so the setupNeedDollIconList call inside setupProduction recounts
			// ownership without them.
			foreach (Kajitama doll in needDollList_) {
				newContent.removeUnit(doll.id);
				PlayerParam.instance().GetDolls().Remove(doll);
			}
			newContent.save();
			
			// カジタマの子の設定を解除
			string tag = game.scene.loader.GameObjectLoader.kTagDoll;
			// Clears the doll loader's setting flag so the doll list rebuilds its children after
			// evolution.
			GameObjectLoader.getMasterParent(tag).IsSetting_ = false;
			
			if ( finishFunc != null ) {
				finishFunc();
			}
			
			//  進化演出の(スプライトスタジオと素材アイコンの表示切替)
			StartCoroutine(setupProduction(()=> {
				// A returned id different from the selected doll means the evolution merged into
				// an already-owned doll: that doll's extend is raised and the selected doll is
				// removed. An equal id means the selected doll itself evolved in place.
				if (selectDoll_.id != userDollID) {
					// 進化ドールのidが進化後のidと違う場合
					Kajitama newExtendDoll = null;
					Kajitama extendDoll = null;
					int	beforeExtend = 0;
					// "eu" carries a doll produced when the merge target hit its extend limit.
					// Dictionary.Add throws if the reply already holds any of the five added keys,
					// so the reply must omit them.
					if (result.ContainsKey("eu")) {
						Dictionary<string, object> exData = (Dictionary<string, object>)result["eu"];
						{
							exData.Add("e", 0);
							exData.Add("fav", false);
							exData.Add("ew1", 0L);
							exData.Add("ew2", 0L);
							exData.Add("exp", 0L);
						}
						newExtendDoll = new Kajitama(exData);
						PlayerParam.instance().GetDolls().Add(newExtendDoll);
					}
					// Records the old extend before overwriting, so the window shows the increase;
					// for example beforeExtend 2 and extend 3 gives play(extendDoll, 1).
					foreach (Kajitama doll in PlayerParam.instance().GetDolls()) {
						if (doll.id == userDollID) {
							beforeExtend = doll.extend;
							extendDoll = doll;
							extendDoll.extend = extend;
							break;
						}
					}
					// 能力値UP兼進化失敗画面を出す
					openDialog(UiDollExtendWindow.moniker, ()=> {
						// The selected doll is removed only once the extend window opens, since it
						// has been merged into extendDoll.
						newContent.removeUnit(selectDoll_.id);
						newContent.save();
						PlayerParam.instance().GetDolls().Remove(selectDoll_);
						GameObject ignitio = UnityEngine.GameObject.Find(UiDollExtendWindow.moniker.name);
						UiDollExtendWindow component = ignitio.GetComponent<UiDollExtendWindow>();
						component.play(extendDoll, extendDoll.extend - beforeExtend);
						// When a converted doll was produced, a notice naming it is shown first
						// and backScene runs on its OK; otherwise backScene runs directly.
						component.setCallbackBack(() => {
							if (newExtendDoll != null) {
								openDialog (OneButtonDialogS.moniker, () => {
									var dialog = SceneBase<OneButtonDialogS>.instance ();
									dialog.setTitle (Language.text (3));
									dialog.setText ("自動強化限界に達したため\n【" + newExtendDoll.getName() + "】を\n強化用ドールに変換しました");
									dialog.setOKButtonLabel (Language.text (0));
									dialog.onOK += (MonoBehaviour button) => {
										backScene(extendDoll);
									};
								});
							} else {
								backScene(extendDoll);
							}
						});
						// Resumes the paused production one frame after the window opens, so the
						// remaining animation plays over it.
						StartCoroutine(waitSignal(new FrameSignal (1), ()=>{
							StartCoroutine(setupProductionNext(null));
						}));
					});
					// はてなを非表示
					questionParent_.SetActive(false);
					
				} else {
					// 選択中のドールを進化後のドールに差し替え
					foreach (Kajitama doll in PlayerParam.instance().GetDolls()) {
						if (doll.id == userDollID) {
							selectDoll_ = doll;
							selectDoll_.setupEvolution();
							selectDoll_.extend = extend;
							break;
						}
					}
					// ドールの能力UP演出を呼び出す
					openDialog(UiDollDetailWindow.moniker, () => {
						GameObject ignitio = GameObject.Find(UiDollDetailWindow.moniker.name);
						UiDollDetailWindow component = ignitio.GetComponent<UiDollDetailWindow>();
						component.play(selectDoll_);
						component.setCallbackBack(()=> {
							backScene(selectDoll_);
						});
						StartCoroutine(waitSignal(new FrameSignal (1), ()=>{
							StartCoroutine(setupProductionNext(null));
						}));
						// はてなを非表示
						questionParent_.SetActive(false);
					});
				}
			}));
		}
		
		// ドールのデータをセット
		private void setupDollData() {
			// ドールの名前
			UILabel dollName = dollNameParent_.GetComponent<UILabel>();
			dollName.text = selectDoll_.getName();
			
			// カジタマの列情報を取得
			WeaponParamSetter weaponParamSetter = new WeaponParamSetter();
			int categoryId = selectDoll_.data.weaponCategoryId_;
			weaponParamSetter.setupWeaponCategorySprite(dollCategoryParent_, categoryId);
			
			// カジタマのレア度を取得
			RareSpriteSetter rareSpriteSetter = new RareSpriteSetter();
			int rare = selectDoll_.data.rare_;
			rareSpriteSetter.setupRare(dollRareParent_, rare);
			
			// カジタマ表示親生成
			dollIconSetter_ = new DollIconSetter();
			dollIconSetter_.setupIconMap(createSceneTexture2d);
			// 必要素材アイコンを生成
			setupNeedDollIconList();

			// 進化前のドールのパラメーターを表示
			setupDollParam(dollParamParentList_, selectDoll_);
			
			// 進化後のドールのパラメーターを表示
			setupDollParam(evolutionDollParamParentList_, (isEnableEvolve_) ? evolveDoll_ : null);
			
			// カジタマの列情報を取得
			int evolveCategoryId = evolveDoll_.data.weaponCategoryId_;
			weaponParamSetter.setupWeaponCategorySprite(evolutionDollCategoryParent_, evolveCategoryId);
			
			// カジタマのレア度を取得
			int evolveRare = evolveDoll_.data.rare_;
			rareSpriteSetter.setupRare(evolutionDollRareParent_, evolveRare);
			
			// 必要なcoinを進化先ドールのデータから取得
			UILabel evolutionCoin = needCoinParent_.GetComponent<UILabel>();
			evolutionCoin.text = Number.makeCommaValue(selectDoll_.data.evolutionCost_);
			// Coinが足りていない場合は赤色に
			if (PlayerParam.instance().GetMoney() < selectDoll_.data.evolutionCost_) {
				evolutionCoin.color = Color.red;
				evolutionCoin.effectColor = Color.black;
			}
		}
		
		/// <summary>
		/// Called once from setupDollData and again from setupProduction after materials are
		/// consumed, so it rebuilds needDollList_ and all slot visuals each time.
		/// </summary>
		private void setupNeedDollIconList() {
			// データが正常かチェック
			foreach (int buf in selectDoll_.data.evolutionMaterial_) {
				Debug.Log("必要ドールid = " + buf);
			}
			Debug.Log("進化先ドールid = " + selectDoll_.data.evolutionUnitId_);
			// evolutionMaterial_ must hold at most six ids or CopyTo throws; shorter arrays leave
			// the remaining slots 0, which mean "no material".
			int[] evolveMaterial = new int[6];
			selectDoll_.data.evolutionMaterial_.CopyTo(evolveMaterial, 0);
			int needNum = 0;
			// needNum counts positive ids, and only the first needNum entries of evolveMaterial
			// are then filled; slots at or past needNum show the empty icon.
			foreach (int buf in evolveMaterial) {
				if (buf > 0) {
					needNum++;
				}
			}
			// 選択したカジタマが何体持っているかをカウントする辞書
			Dictionary<int, int> haveCount = new Dictionary<int, int>();
			needDollList_ = new List<Kajitama>();
			for (int i = 0; i < needNum; i++) {
				int dollId = evolveMaterial[i];
				if (dollId == 0) {
					continue;
				}
				Kajitama resultDoll = null;
				// Picks the first owned doll of the required type not already placed in another
				// slot, so two slots needing the same type take two different copies.
				foreach (Kajitama doll in PlayerParam.instance().GetDolls()) {
					if ((doll.data.id_ == dollId) &&
					    (needDollList_.Find(delegate(Kajitama o) {
							return o != null && o.id == doll.id;
						}) == null))
					{
						resultDoll = doll;
						break;
					}

				}
				if (!haveCount.ContainsKey(dollId)) {
					haveCount.Add(dollId, 0);
				}
				// With no unused copy left, the slot gets a doll built only from the master id;
				// haveCount is not increased for it.
				if (resultDoll == null) {
					resultDoll = new Kajitama(-2, dollId);
				} else {
					haveCount[dollId] += 1;
				}
				needDollList_.Add(resultDoll);
			}
			
			// isFavorite or パーティー設定されているドールは、進化しに使用できない
			for (int i = 0; i < needDollList_.Count; i++) {
				Kajitama doll = needDollList_[i];
				if ((doll.isFavorite) || (PlayerParam.instance().getIsPartyMember(doll))) {
					foreach (Kajitama buf in PlayerParam.instance().GetDolls()) {
						if ((buf.id != doll.id) && 
						    (buf.data.id_ == doll.data.id_) && 
						    (!buf.isFavorite) && 
						    (!PlayerParam.instance().getIsPartyMember(buf)) &&
						    (needDollList_.Find(delegate(Kajitama o) {
							return o.id == buf.id;
						}) == null))
						{
							needDollList_[i] = buf;
						}
					}
				}
			}
			
			// 素材アイコンの表示
			isEnableEvolve_ = true;
			// Each of the six slots ends in one of three states: empty icon for unused slots,
			// empty icon with a count label and question mark when no copy is owned, or the real
			// icon with an owned count.
			for (int i = 0; i < 6; i++) {
				int dollId = evolveMaterial[i];
				// 配列が条件を満たさない(素材が存在していない)場合はデフォルトアイコンに差し替え
				if ((needNum <= i) || (dollId == 0)) {
					needDollIconParentList_[i].SetActive(false);
					needDollIconNoneParentList_[i].SetActive(true);
					needHaveNumParentList_[i].SetActive(false);
					needQuestionParentList_[i].SetActive(false);
				} else {
					UILabel needHave = needHaveNumParentList_[i].GetComponent<UILabel>();
					// 素材ドールを一体も持っていない場合はNoneアイコン
					if (haveCount[dollId] == 0) {
						needDollIconParentList_[i].SetActive(false);
						needDollIconNoneParentList_[i].SetActive(true);
						needHaveNumParentList_[i].SetActive(true);
						needQuestionParentList_[i].SetActive(true);
						needHave.text = "未入手";
					} else {
						needDollIconParentList_[i].SetActive(true);
						needDollIconNoneParentList_[i].SetActive(false);
						needHaveNumParentList_[i].SetActive(true);
						needQuestionParentList_[i].SetActive(false);
						needHave.text = haveCount[dollId] + "体所持";
						
						bool isFavorite = false;
						bool isEquip = false;
						// A slot doll with a negative id is treated as both favorite and equipped.
						// For example, two slots needing one type with a single owned copy give
						// haveCount 1 for both, so the second slot shows an icon; if its built
						// doll carries a negative id, it is grayed out and blocks evolution.
						if( needDollList_[i].id < 0 ){
							isFavorite = true;
							isEquip    = true;
						}else{
							isFavorite = needDollList_[i].isFavorite;
							isEquip = PlayerParam.instance().getIsPartyMember(needDollList_[i]);
						}
						
						
						DollIconParam dollIconParam = needDollIconParentList_[i].GetComponent<DollIconParam>();
						if( dollIconParam == null ){
							dollIconParam = needDollIconParentList_[i].AddComponent<DollIconParam>();
						}
						// id_ records the slot index; isCheck_ is cleared so the icon never shows
						// as selected.
						dollIconParam.id_ = i;
						dollIconParam.doll_ = needDollList_[i];
						dollIconParam.isEquip_ = isEquip;
						dollIconParam.isCheck_ = false;
						dollIconSetter_.setup(needDollIconParentList_[i], dollIconParam, false, true);
						dollIconSetter_.setupDepth(needDollIconParentList_[i], 8);

						// お気に入りに設定しているか、パーティーに設定しているか
						if ((isFavorite) || (isEquip)) {
							isEnableEvolve_ = false;
							dollIconSetter_.setupGrayOut(needDollIconParentList_[i], grayOutShader_);
						}
					}
				}
			}
			// ドールのlvが最大値でなかったら遷移不可
			if (selectDoll_.level.level < selectDoll_.level.max) {
				isEnableEvolve_ = false;
			}
			// 所持ゴールドが足りなかったら遷移不可
			if (PlayerParam.instance().GetMoney() < selectDoll_.data.evolutionCost_) {
				isEnableEvolve_ = false;
			}
			
			// 遷移不可の場合は、進化ボタンを押下不可にする
			if (!isEnableEvolve_) {
				BoxCollider evolveCollider = evolutionButtonParent_.GetComponent<BoxCollider>();
				evolveCollider.enabled = false;
				// 進化ボタンを暗くする
				UI2DSprite evolveSprite = evolutionButtonParent_.GetComponent<UI2DSprite>();
				evolveSprite.color = new Color(0.5f, 0.5f, 0.5f);
				// ヘルプテキストの表示
				UILabel helpText = helpTextParent_.GetComponent<UILabel>();
				helpText.text = "進化に必要な条件が不足しています";
			}
		}
		
		// プレイ中のドールの情報をセット
		private void setupDollParam(List<GameObject> parents, Kajitama doll) {
			// ドールのlv
			UILabel lv = parents[0].GetComponent<UILabel>();
			lv.text = (doll != null) ? doll.level.level.ToString() : "?";
			// ドールの最大lv
			UILabel maxLv = parents[1].GetComponent<UILabel>();
			maxLv.text = (doll != null) ? "Max" + doll.level.max.ToString() : "Max?";
			// ドールの攻撃力
			UILabel attack = parents[2].GetComponent<UILabel>();
			attack.text = (doll != null) ? doll.attack.ToString() : "?";
			// ドールのHP
			UILabel hp = parents[3].GetComponent<UILabel>();
			hp.text = (doll != null) ? doll.maxHP.ToString() : "?";
			// ドールの速度
			UILabel speed = parents[4].GetComponent<UILabel>();
			speed.text = (doll != null) ? doll.speed.ToString() : "?";
			// ドールの回復力
			UILabel heal = parents[5].GetComponent<UILabel>();
			heal.text = (doll != null) ? doll.heal.ToString() : "?";
		}
		
		/// <summary>
		/// Unloads this screen's assets, tells the doll list to destroy its objects without
		/// requiring a receiver, then changes scene to the list with the given doll as
		/// "selectDoll".
		/// </summary>
		private void backScene(Kajitama selectDoll) {
			reset();
			// 一覧画面を破棄
			UiDollListScene.instance().SendMessage("destroySceneObject", SendMessageOptions.DontRequireReceiver);

			// 詳細情報を戻る際に渡す情報に取得
			Parcels pcs = new Parcels();
			pcs.add( Parcel.create<Kajitama>("selectDoll", selectDoll) );
			delivery( UiDollListScene.moniker, pcs );
			changeScene( UiDollListScene.moniker, false );
		}
		
		/// <summary>
		/// Each doll motion is queued only if its uid is not yet in TextureHolder; registering the
		/// uid with the default texture at once makes a repeat call skip it. The seven production
		/// animations are queued on every call, and createSpriteStudio runs once loading finishes.
		/// </summary>
		private void setupSpriteStudio() {
			// 演出画像を取得
			ssProductionName_ = new List<string>();
			ssProductionName_.Add("power_up_doll_evolution_ssa");
			ssProductionName_.Add("power_up_evolution_raw_L_1_ssa");
			ssProductionName_.Add("power_up_evolution_raw_L_2_ssa");
			ssProductionName_.Add("power_up_evolution_raw_L_3_ssa");
			ssProductionName_.Add("power_up_evolution_raw_R_1_ssa");
			ssProductionName_.Add("power_up_evolution_raw_R_2_ssa");
			ssProductionName_.Add("power_up_evolution_raw_R_3_ssa");
			List<AsyncLoader.Information> infs = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> packs = new List<AsyncLoader.TexturePack>();
			if (TextureHolder.instance().find(kBaseDollUid_) == null) {
				infs.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(baseDoll_.getFlatMotion()), typeof(SsAnimation), true));
				TextureHolder.instance().add(kBaseDollUid_, AsyncLoader.TexturePack.defaultTexture);
				packs.Add(makePackedTextureRule(baseDoll_));
			}
			if (TextureHolder.instance().find(kEvolveDollUid_) == null) {
				infs.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath (evolveDoll_.getFlatMotion()), typeof(SsAnimation), true));
				TextureHolder.instance().add(kEvolveDollUid_, AsyncLoader.TexturePack.defaultTexture);
				packs.Add(makePackedTextureRule(evolveDoll_));
			}
			foreach (string ss in ssProductionName_) {
				infs.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(ss), typeof(SsAnimation), true));
			}
			if (infs.Count > 0) {
				Debug.Log("begin preload.");
				loadAsync(infs, packs, createSpriteStudio);
			} else {
				createSpriteStudio();
			}
		}

		// スプライトスタジオの作成
		private void createSpriteStudio() {
			// ベースのキャラクターのスプライトスタジオ作成
			// 変化後のキャラクターのスプライトスタジオ作成
			// 進化演出のスプライトスタジオ作成
			ssSpriteList_ = new List<SsSprite>();
			ssSpriteRawList_ = new List<SsSprite>();
			createSSBaseChara();
			createSSEvolveChara();
			createSSProduction();
		}
		
		/// <summary>
		/// 進化対象キャラクターのSS作成
		/// </summary>
		private void createSSBaseChara() {
			// positionを設定
			SsSprite sprite = playEffect(spriteStudioParent_, baseDoll_.getFlatMotion(), Vector2.zero, 0);
			sprite.transform.localPosition = new Vector3(160f, 600f, 1f);
			sprite.transform.localScale = new Vector3(1f, 1f, 1f) * baseDoll_.baseScale;
			setupMaterial(sprite, baseDoll_.uid);
			sprite.DestroyAtEnd = false;
			ssSpriteList_.Add(sprite);
		}
		
		/// <summary>
		/// 変化後のキャラクターのSS作成
		/// </summary>
		private void createSSEvolveChara() {
			// positionを設定
			SsSprite sprite = playEffect(spriteStudioParent_, evolveDoll_.getFlatMotion(), Vector2.zero, 0);
			sprite.transform.localPosition = new Vector3(460f, 460f, 1f);
			sprite.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f) * evolveDoll_.baseScale;
			setupMaterial(sprite, evolveDoll_.uid);
			sprite._animeFrame = 1f;
			sprite.Speed = 0f;
			sprite.Pause();
			sprite.DestroyAtEnd = false;
			foreach (var material in sprite._materials) {
				if (material != null) {
					material.shader = ssEvolveDollShader_;
				}
			}
			ssSpriteList_.Add(sprite);
		}
		
		/// <summary>
		/// 進化演出のSsAssetData作成
		/// </summary>
		private void createSSProduction() {
			// positions is indexed by nameCount, which follows the order of ssProductionName_, so
			// both lists must stay in the same order and length. Every production sprite starts
			// hidden and paused.
			int nameCount = 0;
			foreach (string name in ssProductionName_) {
				Vector3[] positions = {
					new Vector3(320f, 480f, -10f), // アニメ(Base)
					new Vector3(338f, 270f, -10f), // アニメ(rawL1)
					new Vector3(338f, 365f, -10f), // アニメ(rawL2)
					new Vector3(338f, 460f, -10f), // アニメ(rawL3) 
					new Vector3(570f, 270f, -10f), // アニメ(rawR1)
					new Vector3(570f, 365f, -10f), // アニメ(rawR2)
					new Vector3(570f, 460f, -10f)  // アニメ(rawR3)                         
				};
				SsSprite sprite = playEffect(spriteStudioProductionParent_, name, Vector2.zero, 1);
				sprite.transform.localPosition = positions[nameCount];
				sprite.transform.localScale = Vector3.one;
				sprite.gameObject.SetActive(false);
				sprite.Pause();
				sprite.DestroyAtEnd = false;
				// Only the main production name goes to ssSpriteList_, as index 2; the other six
				// go to ssSpriteRawList_.
				if (name != "power_up_doll_evolution_ssa") {
					ssSpriteRawList_.Add(sprite);
				} else {
					ssSpriteList_.Add(sprite);	
				}
				nameCount++;
			}
		}
		
		/// <summary>
		/// 進化演出の設定
		/// </summary>
		private IEnumerator setupProduction(Action finishFunc) {
			// 進化演出スキップボタンを表示
			productionSkipButtonParent_.SetActive(true);
			skipFlg_ = false;
			SceneBase<UiResidentScene>.instance().setEnableButton(false);
			playMetaSe("sse_0030", true);
			int count = 0;
			foreach(SsSprite sprite in ssSpriteRawList_) {
				if (needDollList_.Count > count) {
					sprite.gameObject.SetActive(true);
					sprite.Play();
				}
				count++;
			}
			
			
			ssSpriteList_[2].gameObject.SetActive(true);
			ssSpriteList_[2].Play();
			
			// At frame 80 every slot switches to the question-mark state and the main production
			// is pinned at frame 80 and paused; setupProductionNext later resumes it from there.
			yield return StartCoroutine(waitAnimeFrame(ssSpriteList_[2], 80.0f, ()=>{
				// 素材リストを、全て?に切替
				foreach (GameObject iconParent in needDollIconParentList_) {
					iconParent.SetActive(false);
				}
				foreach (GameObject iconNoneParent in needDollIconNoneParentList_) {
					iconNoneParent.SetActive(true);
				}
				foreach (GameObject haveParent in needHaveNumParentList_) {
					haveParent.SetActive(false);
				}
				foreach (GameObject questionParent in needQuestionParentList_) {
					questionParent.SetActive(true);
				}
				// 素材リストのアップ演出
				ssSpriteList_[2]._animeFrame = 80.0f;
				ssSpriteList_[2].Pause();
				// 素材リストのデフォルト演出の消去
				foreach (SsSprite sprite in ssSpriteRawList_) {
					sprite.gameObject.SetActive(false);
				}
			}));
			// Rebuilds the slots from current ownership, which by now excludes the consumed
			// materials.
			setupNeedDollIconList();
			// 進化演出スキップボタンを非表示
			productionSkipButtonParent_.SetActive(false);
			skipFlg_ = false;
			SceneBase<UiResidentScene>.instance().setEnableButton(true);
			// finishFunc opens the result windows, so they appear only after the first half of the
			// production.
			if (finishFunc != null) {
				finishFunc();
			}
			yield break;
		}

		/// <summary>
		/// 演出完了後の初期化
		/// </summary>
		private IEnumerator setupProductionNext(Action finishFunc) {
			string setSEName = string.Empty;
			if (selectDoll_.data.rare_ <= 3) {
				// 進化前のドールの星の数が4よりも小さい場合
				setSEName = "sse_0027";
			} else if (selectDoll_.data.rare_ <= 4) {
				setSEName = "sse_0028";
			} else {
				setSEName = "sse_0029";
			}
			playMetaSe(setSEName, true);
			playMetaSe("se_0050", true);
			playMetaSe("sse_0024", true);
			ssSpriteList_[2].Play();
			yield return StartCoroutine(waitPlayingAnime(ssSpriteList_[2], ()=> {
				ssSpriteList_[2].gameObject.SetActive(false);
				ssSpriteList_[2]._animeFrame = 0f;

				foreach (SsSprite sprite in ssSpriteRawList_) {
					sprite.gameObject.SetActive(false);
					sprite._animeFrame = 0f;
				}
				if (finishFunc != null) {
					finishFunc();
				}
			}));
		}

		/// <summary>
		/// スプライトスタジオの再生が終わるまで待つ
		/// </summary>
		private IEnumerator waitPlayingAnime(SsSprite sprite, Action finishFanc) {
			while (sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
			if (finishFanc != null) {
				finishFanc();
			}
		}

		/// <summary>
		/// 指定のフレームになるまで待つ
		/// </summary>
		private IEnumerator waitAnimeFrame(SsSprite sprite, float frame, Action finishFunc) {
			while (sprite.AnimFrame < frame) {
				yield return new WaitForEndOfFrame();
			}
			yield return new WaitForEndOfFrame();
			if (finishFunc != null) {
				finishFunc();
			}
		}
	}
}
