/*
 * Shows a popup window for one character, received under the "selectDoll" parcel. It fills labels,
 * icons and button states from that character and sends its buttons to other scenes, to dialogs or
 * to server calls. Toggling the favorite flag and equipping recommended weapons share one pattern:
 * wait one frame, show the connecting overlay and set isConnecting_, then send a WebAPI request.
 * On success the local character is updated and the view refreshed; on failure an error dialog
 * opens; either way the overlay is removed and the flag cleared after a WaitLoadLevelSignal. While
 * isConnecting_ is set, every public button handler returns at once, and optional caller callbacks
 * run from the handlers.
 */
using UnityEngine;
using System; //Action
using System.Collections.Generic;
using game.common;
using game.common.signal; //FrameSignal
using game.common.delivery; //Parcels
using game.common.language; //Language
using game.character; //Kajitama
using game.dialog; //OneButtonDialogS
using game.data; //PlayerParam
using game.scene.loading; //Loading
using game.net; //WebAPI
using game.net.api; //Unit
using Weapon = game.character.Weapon;

namespace game.scene.doll {
	public class UiDollWeaponEquipWindow : SceneBase<UiDollWeaponEquipWindow> {

		/// <summary>
		/// Scene name for this window; the other scenes here are likewise passed to delivery and
		/// switchDialog by their moniker.
		/// </summary>
		public static readonly SceneName moniker = "ui_doll_weapon_equip_win";

		///---------------------------------------------------------------------------------------------
		/// 基底クラスオーバーライド.
		///---------------------------------------------------------------------------------------------
		protected override bool isRequireResident {
			get {
				return false;
			}
		}

		///---------------------------------------------------------------------------------------------
		/// 基底クラスオーバーライド.
		///---------------------------------------------------------------------------------------------
		protected override void onStart(Parcels parcels) {
			// The caller must deliver a parcel named "selectDoll" holding a Kajitama, because init
			// and every later refresh read selectDoll_ without a null check.
			Parcel parcelDoll = parcels.get("selectDoll");
			selectDoll_ = parcelDoll.obtain<Kajitama>();

			// init runs only after selectDoll_ is assigned, since setupWindow inside it reads the
			// character's name, data, level and weapons.
			this.init();
		}

		///---------------------------------------------------------------------------------------------
		/// 基底クラスオーバーライド.
		///---------------------------------------------------------------------------------------------
		protected override void onUpdate() {
		}

		///---------------------------------------------------------------------------------------------
		/// 基底クラスオーバーライド.
		///---------------------------------------------------------------------------------------------
		protected override void onLeave() {
		}

		///---------------------------------------------------------------------------------------------
		/// お気に入りボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onFavoriteButtonPressed() {
			// Blocks a second favorite request while one is in flight; the request itself is built
			// in setupConnectChangeFavorite.
			if(this.isConnecting_ == true) return;

			this.setupConnectChangeFavorite();
		}

		///---------------------------------------------------------------------------------------------
		/// 優勢武器ボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onMainWeaponButtonPressed() {
			if(this.isConnecting_ == true) return;

			// The registered callback fires before the weapon count check, so it runs even when
			// the player owns no weapons and only the message dialog opens.
			if(callbackMainWeapon_ != null) {
				callbackMainWeapon_();
			}

			// With at least one owned weapon the selection scene opens in main-weapon mode; with
			// none, a one-button dialog explains there is nothing to equip.
			int weaponsCount = PlayerParam.instance().GetWeapons().Count;
			if(weaponsCount > 0) {
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create("selectDoll", selectDoll_));
				// isSubWeaponView false is the only difference from the sub-weapon handler, which
				// opens the same selection scene with true.
				parcels.add(Parcel.create("isSubWeaponView", false));

				// The parcels are delivered to the target scene before switching to it, so the
				// selection scene can read "selectDoll" when it starts.
				this.delivery(UiDollMainWeaponSelectScene.moniker, parcels);
				this.switchDialog(UiDollMainWeaponSelectScene.moniker);
			} else {
				this.openDialog(OneButtonDialogS.moniker, () => {
					OneButtonDialogS dialog = OneButtonDialogS.instance();
					dialog.setTitle(Language.text(3));
					dialog.setText("武器を\n所持していません");
					dialog.setOKButtonLabel(Language.text(2));
				});
			}
		}

		///---------------------------------------------------------------------------------------------
		/// 劣勢武器ボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onSubWeaponButtonPressed() {
			if(this.isConnecting_ == true) return;

			if(callbackSubWeapon_ != null) {
				callbackSubWeapon_();
			}

			int weaponsCount = PlayerParam.instance().GetWeapons().Count;
			if(weaponsCount > 0) {
				Parcels parcels = new Parcels();
				parcels.add(Parcel.create("selectDoll", selectDoll_));
				// true asks the shared selection scene to show the sub-weapon slot for the same
				// character.
				parcels.add(Parcel.create("isSubWeaponView", true));

				this.delivery(UiDollMainWeaponSelectScene.moniker, parcels);
				this.switchDialog(UiDollMainWeaponSelectScene.moniker);
			} else {
				this.openDialog(OneButtonDialogS.moniker, () => {
					OneButtonDialogS dialog = OneButtonDialogS.instance();
					dialog.setTitle(Language.text(3));
					dialog.setText("武器を\n所持していません");
					dialog.setOKButtonLabel(Language.text(2));
				});
			}
		}

		///---------------------------------------------------------------------------------------------
		/// おすすめボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onRecommendedButtonPressed() {
			if(this.isConnecting_ == true) return;

			if(callbackRecommended_ != null) {
				callbackRecommended_();
			}

			// Recommended equipping needs at least one owned weapon; with none the one-button
			// dialog is shown and no request is made.
			int weaponsCount = PlayerParam.instance().GetWeapons().Count;
			if(weaponsCount > 0) {
				this.openDialog(TwoButtonDialog.moniker, () => {
					TwoButtonDialog dialog = TwoButtonDialog.instance();
					dialog.setTitle(Language.text(3));
					dialog.setText("現在 装備されていない武器から\nメイン・サブ武器の装備を\nおすすめ設定に\n変更しますか？");
					dialog.setOKButtonLabel(Language.text(0));
					dialog.setNGButtonLabel(Language.text(2));
					// Only the OK button starts setupConnectEquipWeapon; closing with the other
					// button leaves the equipment unchanged.
					dialog.onOK += (MonoBehaviour button) => {
						this.setupConnectEquipWeapon();
					};
				});
			} else {
				this.openDialog(OneButtonDialogS.moniker, () => {
					OneButtonDialogS dialog = OneButtonDialogS.instance();
					dialog.setTitle(Language.text(3));
					dialog.setText("武器を\n所持していません");
					dialog.setOKButtonLabel(Language.text(2));
				});
			}
		}

		///---------------------------------------------------------------------------------------------
		/// 戻るボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onBackButtonPressed() {
			if(this.isConnecting_ == true) return;

			// The callback runs before the window's scene object is removed and destroyed, so a
			// caller can still act while the window exists.
			if(callbackBack_ != null) {
				callbackBack_();
			}

			this.removeDestroySceneObject();
			this.destroySceneObject();
		}

		///---------------------------------------------------------------------------------------------
		/// 強化ボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onUpgradButtonPressed() {
			if(this.isConnecting_ == true) return;

			// This handler does not check level or special ids; setupWindow disables the button's
			// collider and UIButton for those cases so the press never arrives.
			if(callbackUpgrad_ != null) {
				callbackUpgrad_();
			}

			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("selectDoll", selectDoll_));
			// Like the weapon handlers, the character is handed over under "selectDoll" before the
			// switch so the upgrade scene can read it.
			this.delivery(UiDollUpgradDetailScene.moniker, parcels);
			this.switchDialog(UiDollUpgradDetailScene.moniker);
		}

		///---------------------------------------------------------------------------------------------
		/// 進化ボタンが押された.
		///---------------------------------------------------------------------------------------------
		public void onEvolutionButtonPressed() {
			if(this.isConnecting_ == true) return;

			// The evolution button is disabled by setupWindow when the character has no evolution
			// target or is a special id, so this runs only for eligible characters.
			if(callbackEvolution_ != null) {
				callbackEvolution_();
			}

			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("selectDoll", selectDoll_));
			this.delivery(UiDollEvolveDetailScene.moniker, parcels);
			this.switchDialog(UiDollEvolveDetailScene.moniker);
		}

		/// 通信中.
		private bool isConnecting_;

		[SerializeField] GameObject dollNameParent_;		//担当者名.
		[SerializeField] GameObject dollIconParent_;		//担当者画像.
		[SerializeField] GameObject dollRareParent_;		//担当者レア.
		[SerializeField] GameObject dollForteWeaponTypeParent_;		//担当者種族名.
		[SerializeField] GameObject MainWeaponIconParent_;			//優勢武器画像.
		[SerializeField] GameObject SubWeaponIconParent_;			//劣勢武器画像.
		[SerializeField] GameObject MainWeaponIconNoneParent_;		//優勢武器ナシ画像.
		[SerializeField] GameObject SubWeaponIconNoneParent_;		//劣勢武器ナシ画像.
		[SerializeField] GameObject favoriteButtonTextParent_;		//お気に入りボタンのテキスト.
		[SerializeField] GameObject recommendedButtonParent_;		//推奨ボタン.
		[SerializeField] GameObject upgradButtonParent_;		//強化ボタン.
		[SerializeField] GameObject evolutionButtonParent_;		//進化ボタン.
		/// <summary>
		/// Extra labels and sprites that setupWeaponIcon tints grey when the character's data id is
		/// between 217 and 252 inclusive.
		/// </summary>
		[SerializeField] List<UILabel> specialDollGrayTargetLabelList_;
		[SerializeField] List<UI2DSprite> specialDollGrayTargetSpriteList_;

		/// <summary>
		/// The character this window edits; set once in onStart, then mutated in place by the
		/// favorite toggle and the weapon equip flows.
		/// </summary>
		private Kajitama selectDoll_;

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void init() {
			// Cleared before any UI setup so buttons respond from the first frame.
			this.isConnecting_ = false;

			//ウィンドウ初期化.
			setupWindow();

			//ダイアログのHUDの深さ設定.
			{
				// The setter is applied to this scene's ngui object and then discarded.
				DialogDepthSetter ddpSetter = new DialogDepthSetter();
				ddpSetter.setup(ngui);
			}

			//戻るボタンやキャラクタータップでウィンドウを閉じないようにする.
			createButtonGuarderToBack();

			//黒フェードアウト.
			createBlackFade();
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void setupConnectChangeFavorite() {
			// The work waits one frame before showing the overlay and setting isConnecting_.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				this.isConnecting_ = true;

				connectChangeFavorite(
					() => {
						// On success the local flag is flipped first, and only after the
						// load-level signal is the overlay removed, the caller notified and
						// setupWindow rerun so the button text matches the new state.
						this.resultChangeFavorite(() => {
							StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
								Loading.destroy();
								this.isConnecting_ = false;

								if(callbackFavorite_ != null) {
									callbackFavorite_();
								}
								this.setupWindow();
							}));
						});
					},
					(string error) => {
						// On failure the local favorite flag is left as it was; setupWindow still
						// runs after the error dialog opens.
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
							Loading.destroy();
							this.isConnecting_ = false;

							this.openConnectErrorDialog(error, null);
							this.setupWindow();
						}));
					}
				);
			}));
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void connectChangeFavorite(Action resultFunc, Action<string> errorFunc) {
			WebAPI webAPI = new WebAPI();
			Unit kajitamaAPI = new Unit(webAPI);

			// The request asks for the opposite of the current flag, e.g. a character with
			// isFavorite true is sent false; the local flag is not changed here.
			long dollId = selectDoll_.id;
			bool isFavorited = selectDoll_.isFavorite;

			kajitamaAPI.changeFavorite(dollId, !isFavorited);

			// changeFavorite only queues the request on the Unit wrapper; connect is what sends
			// it, and the success branch ignores the response body.
			webAPI.connect(Constant.Net.kAPIURL, null,
				(int code, Dictionary<string, object> result, byte[] raw) => {
					if(resultFunc != null) {
						resultFunc();
					}
				},
				(int code, string error, Dictionary<string, object> result) => {
					string errorDialogMessage = string.Empty;
					// Known error codes map to messages from Unit.getErrorData; any other code
					// falls back to Language.text(8).
					if(Unit.getErrorData.ContainsKey (code)) {
						errorDialogMessage = Unit.getErrorData[code];
					} else {
						errorDialogMessage = Language.text(8);
					}
					if(errorFunc != null) {
						errorFunc(errorDialogMessage);
					}
				}
			);
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void resultChangeFavorite(Action finishFunc) {
			// Mirrors the value sent to the server by toggling the local flag, so it must be
			// called once per successful request.
			selectDoll_.isFavorite = !selectDoll_.isFavorite;

			//お気に入り更新.
			if(finishFunc != null) {
				finishFunc();
			}
		}

		///---------------------------------------------------------------------------------------------
		///武器装備更新.
		///---------------------------------------------------------------------------------------------
		private void setupConnectEquipWeapon() {
			// Same one-frame delay, overlay and isConnecting_ sequence as the favorite flow.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				this.isConnecting_ = true;

				Weapon prevWeaponMain = selectDoll_.weapon;
				Weapon prevWeaponSub = selectDoll_.weaponSub;

				//武器をリセット.
				selectDoll_.equipWeapon(new DefaultWeapon(selectDoll_));
				selectDoll_.equipWeaponSub(null);

				//優勢武器を検索.
				Dictionary<int, List<Weapon>> weaponsDictionary = new Dictionary<int, List<Weapon>>();
				// Candidate weapons are grouped by category; the lookup below assumes every
				// weaponCategoryId_ is 0, 1 or 2, since indexing a Dictionary with any other key
				// throws KeyNotFoundException.
				weaponsDictionary.Add(0, new List<Weapon>());
				weaponsDictionary.Add(1, new List<Weapon>());
				weaponsDictionary.Add(2, new List<Weapon>());
				foreach(Weapon weaponItem in PlayerParam.instance().GetWeapons()) {
					// Only weapons for which PlayerParam.getEquipped returns null become
					// candidates for either slot.
					if(PlayerParam.instance().getEquipped(weaponItem) == null) {
						weaponsDictionary[weaponItem.data.weaponCategoryId_].Add(weaponItem);	
					}
				}

				RecommendWeaponSetter rWSetter = new RecommendWeaponSetter();
				// The same kBalance recommendation type is used for both the main and the sub
				// pick.
				RecommendWeaponSetter.kRecommendType kRecommendTypeItem = RecommendWeaponSetter.kRecommendType.kBalance;

				//武器の優先度から優勢武器を取得.
				List<Weapon> weaponsDeviceMain = weaponsDictionary[selectDoll_.data.weaponCategoryId_];
				Weapon bestWeaponDeviceMain = rWSetter.getBestWeapon(kRecommendTypeItem, selectDoll_, weaponsDeviceMain);
				if(bestWeaponDeviceMain != null) {
					// Removing the main pick from the shared dictionary list keeps it out of the
					// sub candidates. Example: unequipped A (category 0), B and C (category 1),
					// character category 1; if B is chosen for main, the sub candidates become A
					// and C.
					weaponsDeviceMain.Remove(bestWeaponDeviceMain);
				}

				//武器の優先度から劣勢武器を取得.
				List<Weapon> weaponsDeviceSub = new List<Weapon>();
				weaponsDeviceSub.AddRange(weaponsDictionary[0].ToArray());
				weaponsDeviceSub.AddRange(weaponsDictionary[1].ToArray());
				weaponsDeviceSub.AddRange(weaponsDictionary[2].ToArray());
				// The sub pick may come from any category; if getBestWeapon returns null for
				// either slot, null is sent and resultEquipWeapon later turns a null main into a
				// DefaultWeapon.
				Weapon bestWeaponDeviceSub = rWSetter.getBestWeapon(kRecommendTypeItem, selectDoll_, weaponsDeviceSub);
				if(bestWeaponDeviceSub != null) {
					weaponsDeviceSub.Remove(bestWeaponDeviceSub);
				}

				this.connectEquipWeapon(selectDoll_, bestWeaponDeviceMain, bestWeaponDeviceSub,
					(Kajitama resultDoll, Weapon resultWeaponsMain, Weapon resultWeaponsSub) => {
						// The success path applies the weapons and refreshes only the icons;
						// setupWindow is not rerun here.
						this.resultEquipWeapon(resultDoll, resultWeaponsMain, resultWeaponsSub, () => {
							StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
								Loading.destroy();
								this.isConnecting_ = false;
							}));
						});
					},
					(string error) => {
						// On failure the local character gets back the weapons it had before the
						// reset at the start of this method.
						selectDoll_.equipWeapon(prevWeaponMain);
						selectDoll_.equipWeaponSub(prevWeaponSub);
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
							Loading.destroy();
							this.isConnecting_ = false;

							this.openConnectErrorDialog(error, null);
						}));
					}
				);
			}));
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void connectEquipWeapon(Kajitama doll, Weapon mainWeapon, Weapon subWeapon, Action<Kajitama, Weapon, Weapon> resultFunc, Action<string> errorFunc) {
			WebAPI webAPI = new WebAPI();
			Unit kajitamaAPI = new Unit(webAPI);

			List<Dictionary<string, object>> equipArgs = new List<Dictionary<string, object>>();
			// A single entry holding the character and both weapons is queued; equipWeaponAny
			// takes a list, but this window always sends one.
			equipArgs.Add(Unit.buildForEquipWeaponAny(doll, mainWeapon, subWeapon));
			kajitamaAPI.equipWeaponAny(equipArgs);

			webAPI.connect(Constant.Net.kAPIURL, null,
				(int code, Dictionary<string, object> result, byte[] raw) => {
					if(resultFunc != null) {
						// The success callback hands back the same character and weapons it was
						// given rather than values read from the response.
						resultFunc(doll, mainWeapon, subWeapon);
					}
				},
				(int code, string error, Dictionary<string, object> result) => {
					string errorDialogMessage = string.Empty;
					// Same error-code mapping as connectChangeFavorite, so both flows show the
					// same messages for the same codes.
					if(Unit.getErrorData.ContainsKey (code)) {
						errorDialogMessage = Unit.getErrorData[code];
					} else {
						errorDialogMessage = Language.text(8);
					}
					if(errorFunc != null) {
						errorFunc(errorDialogMessage);
					}
				}
			);
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void resultEquipWeapon(Kajitama doll, Weapon weaponsMain, Weapon weaponsSub, Action finishFunc) {
			//武器反映.
			doll.equipWeapon((weaponsMain != null) ? weaponsMain : new DefaultWeapon(doll));
			doll.equipWeaponSub((weaponsSub != null) ? weaponsSub : null);

			//アイコンのセットアップ.
			DollIconSetter iSetter = new DollIconSetter();
			// The character icon is refreshed alongside the weapon icons so both reflect the new
			// equipment.
			iSetter.setupDoll(dollIconParent_, doll);

			this.setupWeaponIcon();

			if(finishFunc != null) {
				finishFunc();
			}
		}

		///---------------------------------------------------------------------------------------------
		///---------------------------------------------------------------------------------------------
		private void setupWindow() {
			//担当者名のセットアップ.
			UILabel dollNamelabel = dollNameParent_.GetComponent<UILabel>();
			dollNamelabel.text = selectDoll_.getName();

			//担当者画像のセットアップ.
			DollIconSetter dollIconSetter = new DollIconSetter();
			// The icon texture for this character's data id is prepared first, so the setup call
			// below can draw it.
			dollIconSetter.setupIconMap(createSceneTexture2d, new List <int>(){selectDoll_.data.id_});

			// A new DollIconParam is added on each call and filled with this window's character
			// before the icon is set up with tap events on and the enable check off.
			DollIconParam dollIconParam = dollIconParent_.AddComponent<DollIconParam>();
			dollIconParam.id_ = 0;
			dollIconParam.doll_ = this.selectDoll_;
			bool isEnableCheck = false;
			bool isTapEvent = true;
			dollIconSetter.setup(dollIconParent_, dollIconParam, isEnableCheck, isTapEvent);

			//担当者レアのセットアップ.
			RareSpriteSetter rSSetter = new RareSpriteSetter();
			rSSetter.setupRare(dollRareParent_, selectDoll_.data.rare_);

			//担当者武器種族名のセットアップ
			WeaponParamSetter wPSetter = new WeaponParamSetter();
			wPSetter.setupWeaponTypeNameLabel(dollForteWeaponTypeParent_, selectDoll_.data.weaponTypeId_);

			//武器画像.
			this.setupWeaponIcon();

			//お気に入りボタンテキスト.
			UILabel favoriteButtonTxtLabel = favoriteButtonTextParent_.GetComponent<UILabel>();
			if(selectDoll_.isFavorite == true) {
				favoriteButtonTxtLabel.text = "お気に入り解除";
			} else {
				favoriteButtonTxtLabel.text = "お気に入り登録";
			}

			// Data ids 217 to 252 inclusive are treated as special: upgrade, evolution and
			// recommended buttons are disabled and the weapon slots are greyed.
			bool isSpecialDoll = (217 <= selectDoll_.data.id_ && selectDoll_.data.id_ <= 252);

			//担当者強化/進化のボタンの表示切替.
			{
				// The upgrade button is disabled when the level has reached its max or the
				// character is special; its collider and UIButton are turned off and sprite and
				// label greyed.
				if(selectDoll_.level.level >= selectDoll_.level.max || isSpecialDoll == true) {
					BoxCollider kajitamaUpgradeCollider = upgradButtonParent_.GetComponent<BoxCollider>();
					kajitamaUpgradeCollider.enabled = false;
					UIButton kajitamaUpgradeUIButton = upgradButtonParent_.GetComponent<UIButton>();
					kajitamaUpgradeUIButton.enabled = false;

					UI2DSprite kajitamaUpgradeSprite = upgradButtonParent_.GetComponent<UI2DSprite>();
					kajitamaUpgradeSprite.color = new Color(0.5f, 0.5f, 0.5f);

					GameObject kajitamaUpgradeTextObject = upgradButtonParent_.transform.FindChild("back_txt").gameObject;
					UILabel kajitamaUpgradeTextLabel = kajitamaUpgradeTextObject.GetComponent<UILabel>();
					kajitamaUpgradeTextLabel.color = new Color(0.5f, 0.5f, 0.5f);
				}

				// An evolutionUnitId_ of 0 disables evolution the same way as upgrade.
				if(selectDoll_.data.evolutionUnitId_ == 0 || isSpecialDoll == true) {
					BoxCollider kajitamaEvolvingCollider = evolutionButtonParent_.GetComponent<BoxCollider>();
					kajitamaEvolvingCollider.enabled = false;
					UIButton kajitamaEvolvingUIButton = evolutionButtonParent_.GetComponent<UIButton>();
					kajitamaEvolvingUIButton.enabled = false;

					UI2DSprite kajitamaEvolvingSprite = evolutionButtonParent_.GetComponent<UI2DSprite>();
					kajitamaEvolvingSprite.color = new Color(0.5f, 0.5f, 0.5f);

					GameObject kajitamaEvolvingTextObject = evolutionButtonParent_.transform.FindChild("back_txt").gameObject;
					UILabel kajitamaEvolvingTextLabel = kajitamaEvolvingTextObject.GetComponent<UILabel>();
					kajitamaEvolvingTextLabel.color = new Color(0.5f, 0.5f, 0.5f);
				}

				// The recommended button is disabled only for special characters; the owned-weapon
				// check happens later when it is pressed.
				if(isSpecialDoll == true) {
					BoxCollider recomendWeaponCollider = recommendedButtonParent_.GetComponent<BoxCollider>();
					recomendWeaponCollider.enabled = false;
					UIButton recomendWeaponButton = recommendedButtonParent_.GetComponent<UIButton>();
					recomendWeaponButton.enabled = false;

					UI2DSprite recomendWeaponSprite = recommendedButtonParent_.GetComponent<UI2DSprite>();
					recomendWeaponSprite.color = new Color(0.1882353f, 0.34117648f, 0.25882354f);

					// This button's text child is found by the name "Label", while the upgrade and
					// evolution buttons use "back_txt"; FindChild returns null if the name is
					// missing, and .gameObject would then throw.
					GameObject kajitamaRecomendWeaponTextObject = recommendedButtonParent_.transform.FindChild ("Label").gameObject;
					UILabel kajitamaRecomendWeaponTextLabel = kajitamaRecomendWeaponTextObject.GetComponent<UILabel>();
					kajitamaRecomendWeaponTextLabel.color = new Color(0.5f, 0.5f, 0.5f);
				}
			}
		}

		///---------------------------------------------------------------------------------------------
		/// 武器画像.
		///---------------------------------------------------------------------------------------------
		private void setupWeaponIcon() {
			WeaponIconSetter wIconSetter = new WeaponIconSetter();

			//武器のテクスチャ取得.
			wIconSetter.setupIconMap(PlayerParam.instance().GetWeapons(), createSceneTexture2d);

			// Same special-id range as setupWindow; both checks must stay in step if it changes.
			bool isSpecialDoll = (217 <= selectDoll_.data.id_ && selectDoll_.data.id_ <= 252);

			Weapon weaponMain = selectDoll_.weapon;
			if(isSpecialDoll == true) {
				// Special characters always show an empty main slot, whatever weapon they hold.
				weaponMain = null;
			}
			if(weaponMain != null) {//優勢武器.
				MainWeaponIconParent_.SetActive(true);

				//武器情報を作成.
				WeaponIconParam weaponIconParam = MainWeaponIconParent_.GetComponent<WeaponIconParam>();
				// The existing WeaponIconParam is reused when present, so repeated refreshes do
				// not stack components on the icon object.
				if(weaponIconParam == null) {
					weaponIconParam = MainWeaponIconParent_.AddComponent<WeaponIconParam>();
				}
				weaponIconParam.weapon_ = weaponMain;
				weaponIconParam.equipDoll_ = this.selectDoll_;
				weaponIconParam.isCheck_ = false;
				bool isTapEvent = true;
				wIconSetter.setup(MainWeaponIconParent_, weaponIconParam, isTapEvent);

				//優勢武器を前に出す.
				wIconSetter.setupDepth (MainWeaponIconParent_, 12);
			} else {
				MainWeaponIconParent_.SetActive(false);
				// The empty-slot sprite is greyed and its collider disabled only for special
				// characters; for others the slot is just hidden.
				if(isSpecialDoll == true) {
					UI2DSprite weaponMainNoneSprite = MainWeaponIconNoneParent_.GetComponent<UI2DSprite>();
					weaponMainNoneSprite.color = new Color(0.5f, 0.5f, 0.5f);
					BoxCollider weaponMainNoneCollider = MainWeaponIconNoneParent_.GetComponent<BoxCollider>();
					weaponMainNoneCollider.enabled = false;
				}
			}

			Weapon weaponSub = selectDoll_.weaponSub;
			if(isSpecialDoll == true) {
				weaponSub = null;
			}
			if(weaponSub != null) {//劣勢武器.
				SubWeaponIconParent_.SetActive(true);

				//武器情報を作成.
				WeaponIconParam weaponIconParam = SubWeaponIconParent_.GetComponent<WeaponIconParam>();
				if(weaponIconParam == null) {
					weaponIconParam = SubWeaponIconParent_.AddComponent<WeaponIconParam>();
				}
				weaponIconParam.weapon_ = weaponSub;
				weaponIconParam.equipDoll_ = this.selectDoll_;
				weaponIconParam.isCheck_ = false;
				bool isTapEvent = true;
				wIconSetter.setup(SubWeaponIconParent_, weaponIconParam, isTapEvent);

				//劣勢武器を前に出す.
				wIconSetter.setupDepth (SubWeaponIconParent_, 12);
			} else {
				SubWeaponIconParent_.SetActive(false);
				if(isSpecialDoll == true) {
					UI2DSprite weaponSubNoneSprite = SubWeaponIconNoneParent_.GetComponent<UI2DSprite>();
					weaponSubNoneSprite.color = new Color(0.5f, 0.5f, 0.5f);
					BoxCollider weaponSubNoneCollider = SubWeaponIconNoneParent_.GetComponent<BoxCollider>();
					weaponSubNoneCollider.enabled = false;
				}
			}

			if(isSpecialDoll == true) {
				// Both the text color and the effect color of each listed label are set to the
				// same grey, along with each listed sprite.
				foreach(UILabel sDGTLabel in specialDollGrayTargetLabelList_) {
					sDGTLabel.color = new Color(0.5f, 0.5f, 0.5f);
					sDGTLabel.effectColor = new Color(0.5f, 0.5f, 0.5f);
				}
				foreach(UI2DSprite sDGTSprite in specialDollGrayTargetSpriteList_) {
					sDGTSprite.color = new Color(0.5f, 0.5f, 0.5f);
				}
			}
		}

		///---------------------------------------------------------------------------------------------
		///お気に入りボタンが押されたときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackFavorite(Action callback) {
			// Stored for use after a successful favorite change, not when the button is pressed;
			// passing null clears it.
			this.callbackFavorite_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///優勢武器ボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackMainWeapon(Action callback) {
			// Runs on every accepted main-weapon press, even if the no-weapons dialog follows.
			this.callbackMainWeapon_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///劣勢武器ボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackSubWeapon(Action callback) {
			this.callbackSubWeapon_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///おすすめボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackRecommended(Action callback) {
			this.callbackRecommended_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///戻るボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackBack(Action callback) {
			this.callbackBack_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///強化ボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackUpgrad(Action callback) {
			this.callbackUpgrad_ = callback;
		}

		///---------------------------------------------------------------------------------------------
		///進化ボタンを押したときのコールバック設定.
		///---------------------------------------------------------------------------------------------
		public void setCallbackEvolution(Action callback) {
			this.callbackEvolution_ = callback;
		}

		/// <summary>
		/// Each callback is optional; every handler checks for null before calling, and setting one
		/// replaces the previous value.
		/// </summary>
		private Action callbackFavorite_;
		private Action callbackMainWeapon_;
		private Action callbackSubWeapon_;
		private Action callbackRecommended_;
		private Action callbackBack_;
		private Action callbackUpgrad_;
		private Action callbackEvolution_;
	}
}
