/*
 * Shows the player's owned weapons as a scrollable grid of icons, five per row, and opens sort,
 * upgrade and detail windows from it. On start the scene reads an optional "selectWeapon" parcel,
 * builds the icons in a coroutine from a pooled parent object kept by GameObjectLoader, then sorts
 * them. If a weapon was passed in, it opens that weapon's upgrade window. The isConnecting_ flag
 * lets only one navigation or dialog action start at a time. The first visit also runs a tutorial
 * that makes a web call and then shows an explanation dialog.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.scene;
using game.scene.studio;
using game.scene.loader;
using game.scene.loading;
using game.scene.coach;
using game.common;
using game.common.delivery;
using game.common.scene;
using game.common.language;
using game.common.signal;
using game.net;
using game.net.api;
using game.util;
using game.save;
using game.data;
using game.character;
using game.dialog;
using Weapon = game.character.Weapon;

namespace game.scene.studio
{
	public class UiStudioWeaponListScene : SceneBase<UiStudioWeaponListScene>
	{
		/// <summary>
		/// Scene key, also used to look up and record this scene's tutorial state in
		/// TutorialSaveData.
		/// </summary>
		public static readonly SceneName moniker = (SceneName)"ui_studio_weapon_list";

		/// <summary>
		/// Set when an action starts. It is cleared by init, by the open callbacks of the sort and
		/// upgrade windows, and when the tutorial call finishes. Back and sale leave it set,
		/// because the scene changes.
		/// </summary>
		private bool isConnecting_ = false;

		[SerializeField]
		private GameObject weaponIconPrefab_ = null;
		[SerializeField]
		private GameObject scrollViewParent_ = null;
		[SerializeField]
		private GameObject weaponHaveNumParent_ = null;
		[SerializeField]
		private GameObject weaponHaveMaxParent_ = null;
		[SerializeField]
		private GameObject sortNameParent_ = null;
		[SerializeField]
		private GameObject scrollViewInPanelParent_ = null;

		/// <summary>
		/// Icons in display order. setupSort replaces this list with the sorted one, so each icon's
		/// WeaponIconParam.id_ matches its index here.
		/// </summary>
		private List <GameObject> weaponIconList_ = null;

		/// <summary>
		/// Weapon received on start. When set, once the icons are built, the upgrade window opens
		/// for the icon whose weapon has the same id.
		/// </summary>
		private Weapon parcelWeapon_ = null;

		protected override bool isRequireResident { get { return true; } }
		protected override string bgm { get { return "coach"; }}

		protected override void onStart (Parcels parcels)
		{
			// パーセルを受け取る
			if (parcels != null) {
				// Only read when parcels are supplied; a null parcels leaves no preselected
				// weapon.
				Parcel parcel = parcels.get ("selectWeapon");
				this.parcelWeapon_ = parcel.obtain<Weapon> ();
			} else {
				this.parcelWeapon_ = null;
			}

			// 初期化
			this.init ();

			// チュートリアル
			this.setupTutorial ();
		}

		protected override void onUpdate ()
		{
			UIPanel panel = this.scrollViewParent_.GetComponent <UIPanel> ();
			BoxCollider boxCollider = this.scrollViewInPanelParent_.GetComponent <BoxCollider> ();
			// Every frame the collider's center follows the panel's clip offset, so it stays over
			// the visible area while scrolling; for example, a clipOffset.y of -240 puts the
			// center y at -461.
			float addPos = panel.clipOffset.y;
			Vector3 newCenter = new Vector3 (156.0f, -221 + addPos, 0.0f);
			boxCollider.center = newCenter;
		}

		protected override void onLeave ()
		{
			// loader
			String tag = GameObjectLoader.kTagWeapon;
			// Called with the same weapon tag that setupWeaponIconAll used to get the pooled
			// parent.
			GameObjectLoader.saveMasterParent (tag);
		}

		////////////////////////////////////////////////////////////////
		public void onBackButtonPressed ()
		{
			if (this.isConnecting_ == false) {
				this.isConnecting_ = true;

				// isConnecting_ stays true, which blocks further presses while the scene changes.
				this.changeScene (game.scene.coach.CoachTop.moniker, false);
			}
		}

		public void onSaleButtonPressed ()
		{
			if (this.isConnecting_ == false) {
				this.isConnecting_ = true;

				this.changeScene (UiWeaponSaleScene.moniker, false);
			}
		}

		public void onSortButtonPressed ()
		{
			if (this.isConnecting_ == false) {
				this.isConnecting_ = true;

				// showing ポップアップ表示
				this.openDialog (UiWeaponSortWindow.moniker, delegate () {
					// The flag is cleared once the window has opened, not when it closes. The
					// window is found by its GameObject name, which must equal the moniker name.
					this.isConnecting_ = false;
					GameObject ngui_ = GameObject.Find (UiWeaponSortWindow.moniker.name);
					UiWeaponSortWindow uiDialog = ngui_.GetComponent <UiWeaponSortWindow> ();
					// When a sort type is picked, two sounds play, the label is refreshed from the
					// current sort type, and the icons are reordered.
					uiDialog.setCallbackSetSortType (delegate () {
						// 効果音
						playMetaSe ("sse_0011", true);
						playMetaSe ("sse_0032", true);

						// ソートを行う
						setupSortName ();
						setupSort ();
					});
				});
			}
		}

		public void onWeaponIconButtonPressed (WeaponIconParam iconParam)
		{
			if (this.isConnecting_ == false) {
				this.isConnecting_ = true;

				// シーンに値を送る
				Parcels parcels = new Parcels ();
				parcels.add (Parcel.create ("selectWeapon", iconParam.weapon_));
				// The selected weapon is delivered before openDialog, so the window can read it
				// when it starts.
				this.delivery (UiWeaponUpgradWindow.moniker, parcels);

				// showing ポップアップ表示
				this.openDialog (UiWeaponUpgradWindow.moniker, delegate () {
					this.isConnecting_ = false;
					GameObject ngui_ = GameObject.Find (UiWeaponUpgradWindow.moniker.name);
					UiWeaponUpgradWindow uiDialog = ngui_.GetComponent <UiWeaponUpgradWindow> ();
					uiDialog.setCallBackFavorite (delegate () {
						// 武器アイコン情報の変化
						WeaponIconSetter iconSetter = new WeaponIconSetter ();
						// Favorite only redraws this one icon; its grid position stays the same.
						iconSetter.setup (iconParam.gameObject, iconParam, true);
					});
					uiDialog.setCallBackBack (delegate () {
					});
					uiDialog.setCallBackUpgrad (delegate () {
					});
					// Quality up redraws the icon and then resorts, so the icon may move to a new
					// slot.
					uiDialog.setCallBackQualityUp (delegate () {
						// 武器アイコン情報の変化
						WeaponIconSetter iconSetter = new WeaponIconSetter ();
						iconSetter.setup (iconParam.gameObject, iconParam, true);

						// ソートを行う
						setupSort ();
					});
				});
			}
		}

		/// <summary>
		/// A long press opens the detail window without touching isConnecting_. It is ignored while
		/// the scroll view is dragging. Duplicate windows are prevented by both the name lookup and
		/// UiWeaponDetailWindow.isOpen, and only the window's back callback resets isOpen.
		/// </summary>
		public void onWeaponIconButtonHoldPressed (GameObject obj)
		{
			if (this.isConnecting_ == false) {
				UIDragScrollView scrollView = obj.GetComponent <UIDragScrollView> ();
				if (scrollView.scrollView.isDragging == false) {
					// showing ポップアップ表示
					GameObject ngui_ = GameObject.Find (UiWeaponDetailWindow.moniker.name);
					if (ngui_ == null && UiWeaponDetailWindow.isOpen == false) {
						UiWeaponDetailWindow.isOpen = true;

						// シーンに値を送る
						WeaponIconParam iconParam = obj.GetComponent <WeaponIconParam> ();
						Parcels parcels = new Parcels ();
						parcels.add (Parcel.create ("selectWeapon", iconParam.weapon_));
						this.delivery (UiWeaponDetailWindow.moniker, parcels);

						// showing ポップアップ表示
						this.openDialog (UiWeaponDetailWindow.moniker, delegate () {
							GameObject ngui_2 = GameObject.Find (UiWeaponDetailWindow.moniker.name);
							UiWeaponDetailWindow uiDialog = ngui_2.GetComponent <UiWeaponDetailWindow> ();
							uiDialog.setCallbackBack (delegate () {
								UiWeaponDetailWindow.isOpen = false;
							});
						});
					}
				}
			}
		}

		////////////////////////////////////////////////////////////////
		private void init ()
		{
			// フラグ初期化
			this.isConnecting_ = false;

			// 武器アイコンの設定
			this.StartCoroutine (this.setupWeaponIconAll ());

			// The coroutine runs up to its first yield before this line, but the labels do not
			// depend on the icons being finished.
			this.setupWeaponHaveLabel ();

			this.setupSortName ();
		}

		private IEnumerator setupWeaponIconAll ()
		{
			// The connecting indicator stays up until Loading.destroy near the end of this
			// coroutine.
			Loading.showConnecting ();

			// アイコンの設定
			WeaponIconSetter iconSetter = new WeaponIconSetter ();
			iconSetter.setupIconMap (PlayerParam.instance ().GetWeapons (), this.createSceneTexture2d);

			// iconの取得
			String tag = GameObjectLoader.kTagWeapon;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent (tag);

			// 表示位置の指定
			Utility.setLayer (preItem.Parent_, this.scrollViewParent_.layer);
			// The pooled parent is moved under the scroll view, with its layer, position and scale
			// reset, so the icons render and clip inside that panel.
			preItem.Parent_.transform.parent = this.scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;

			yield return new WaitForEndOfFrame ();

			int weaponNum = PlayerParam.instance ().GetWeapons ().Count;

			// 新規にインスタンスするか、使いまわすかの選定
			this.weaponIconList_ = preItem.getUseList (weaponNum);

			// アイコンの作成と位置の設定
			int i = 0;
			while (i < weaponNum) {
				// マスター武器データを受け取る
				Weapon weapon = PlayerParam.instance ().GetWeapons () [i];

				// アイコン表示位置
				const int kInterval = 120;
				// Five columns 120 units apart; for example, i = 7 gives x = -136 + 2*120 = 104
				// and y = 48 - 1*120 = -72.
				int x = -136 + (i % 5) * kInterval;
				int y = 48 - (i / 5) * kInterval;
				Vector3 iconPos = new Vector3 (x, y, 0.0f);

				GameObject weaponIconObj = null;
				if (i < this.weaponIconList_.Count) {
					weaponIconObj = this.weaponIconList_ [i];
				} else {
					weaponIconObj = Instantiate (this.weaponIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					weaponIconObj.transform.parent = preItem.Parent_.transform;
					this.weaponIconList_.Add (weaponIconObj);
				}
				weaponIconObj.transform.localPosition = iconPos;
				weaponIconObj.transform.localScale = new Vector3 (0.9f, 0.9f, 0.9f);

				// アイコンにパラメータ設定
				WeaponIconParam iconParam = weaponIconObj.GetComponent <WeaponIconParam> ();
				if (iconParam == null) {
					iconParam = weaponIconObj.AddComponent <WeaponIconParam> ();
				}
				iconParam.id_ = i;
				iconParam.weapon_ = weapon;
				iconParam.equipDoll_ = PlayerParam.instance ().getEquipped (weapon);
				iconParam.isCheck_ = false;

				// ボタンイベント設定
				UIButton button = weaponIconObj.GetComponent <UIButton> ();
				if (button != null) {
					// Any existing button on a reused icon is replaced by a new one, so callbacks
					// from an earlier visit are not kept.
					Destroy (button);
				}
				button = weaponIconObj.AddComponent <UIButton> ();
				Color buttonColor = new Color (1.0f, 1.0f, 1.0f);
				button.defaultColor = buttonColor;
				button.hover = buttonColor;
				button.pressed = buttonColor;
				this.setButtonCallback (button, "onWeaponIconButtonPressed", iconParam, 1, 0);

				// ドラッグスクロールビューの設定
				UIDragScrollView dragScrollView = weaponIconObj.GetComponent <UIDragScrollView> ();
				if (dragScrollView == null) {
					dragScrollView = weaponIconObj.AddComponent <UIDragScrollView> ();
				}
				dragScrollView.scrollView = this.scrollViewParent_.GetComponent <UIScrollView> ();

				// 各部パーツの設定
				iconSetter.setup (weaponIconObj, iconParam, preItem.IsSetting_);

				// ボタンイベント設定
				iconSetter.setupHoldButton (weaponIconObj, this.onWeaponIconButtonHoldPressed);

				++i;
			}

			// NEWマークの削除
			if (iconSetter.IsClearNew_ == true) {
				NewContentSaveData newContent = ISingleton <NewContentSaveData>.instance ();
				newContent.save ();
			}

			// アイコン初回設定の終了
			preItem.IsSetting_ = true;

			// アイコンタイプに合わせて整列
			this.setupSort ();

			UIScrollView scrollView = this.scrollViewParent_.GetComponent <UIScrollView> ();
			scrollView.ResetPosition ();

			// With 20 icons or fewer (at most four full rows), scrolling is turned off after the
			// view is reset to its start.
			if (this.weaponIconList_.Count <= 20) {
				// アイコンが少ない場合はスクロールを無効にする
				scrollView = this.scrollViewParent_.GetComponent <UIScrollView> ();
				scrollView.enabled = false;
			}

			Loading.destroy ();

			// 指定された武器の強化画面を開く
			if (this.parcelWeapon_ != null) {
				// isConnecting_ was cleared by init, so the simulated press goes through; only the
				// first matching icon opens.
				foreach (GameObject iconObj in this.weaponIconList_) {
					WeaponIconParam iconParam = iconObj.GetComponent <WeaponIconParam> ();
					if (iconParam.weapon_.id == this.parcelWeapon_.id) {
						this.onWeaponIconButtonPressed (iconParam);
						break;
					}
				}
			}
		}

		private void setupWeaponHaveLabel ()
		{
			// Shows the owned count next to the maximum the player may hold.
			UILabel label_next = this.weaponHaveNumParent_.GetComponent <UILabel> ();
			label_next.text = PlayerParam.instance ().GetWeapons ().Count.ToString ();

			UILabel label_have_max = this.weaponHaveMaxParent_.GetComponent <UILabel> ();
			label_have_max.text = PlayerParam.instance ().getHaveMaxWeapon ().ToString ();
		}
		
		private void setupSortName ()
		{
			SortSupporter sortSupporter = new SortSupporter ();
			UILabel label = this.sortNameParent_.GetComponent <UILabel> ();
			// The sort type is read from shared static state, so it is the same across visits and
			// is the one the sort window changes.
			SortSupporter.SortType sortTYpe = SortSupporter.WeaponSortType_;
			label.text = sortSupporter.getSortTypeName (sortTYpe);
		}

		private void setupSort ()
		{
			SortSupporter sortSupporter = new SortSupporter ();
			// The reordered list gets fresh grid positions, and each id_ is rewritten to the
			// icon's new index.
			List <GameObject> sortIconList = sortSupporter.getSortWeaponIconObjectList (this.weaponIconList_);

			// アイコン表示位置
			for (int i = 0; i < sortIconList.Count; ++i) {
				const int kInterval = 120;
				int x = -136 + (i % 5) * kInterval;
				int y = 48 - (i / 5) * kInterval;
				sortIconList [i].transform.localPosition = new Vector3 (x, y, 0.0f);

				WeaponIconParam iconParam = sortIconList [i].GetComponent <WeaponIconParam> ();
				iconParam.id_ = i;
			}

			this.weaponIconList_ = sortIconList;
		}

		////////////////////////////////////////////////////////////////
		// チュートリアル
		private void setupConnectTutorial ()
		{
			// Waits one frame, then shows the connecting indicator and blocks input during the
			// call.
			this.StartCoroutine (this.waitSignal (new FrameSignal (1), delegate () {
					Loading.showConnecting ();
					this.isConnecting_ = true;
					this.connectTutorial (delegate () {
						// 非同期処理あり
						this.StartCoroutine (this.waitSignal (new WaitLoadLevelSignal (), delegate () {
								// 通信やめたら
								Loading.destroy ();
								this.isConnecting_ = false;

								ISingleton <TutorialSaveData>.instance ().updateNewTutorial (UiStudioWeaponListScene.moniker);
								ISingleton <TutorialSaveData>.instance ().save ();
								this.openDialog (OneButtonDialog.moniker, delegate () {
										// Texts
										string text = "所持している武器はすべて\n" +
												"このページで確認できます\n" +
												"\n" +
												"アイコンをタップして、それぞれの武器の\n" +
												"強化や品質向上ができます。";
										OneButtonDialog dialog = SceneBase <OneButtonDialog>.instance ();
										dialog.setTitle ("武器一覧");
										dialog.setText (text);
										dialog.setOKButtonLabel (Language.text (2));
									});
							}));
					}, delegate (string error) {
						// 非同期処理あり
						this.StartCoroutine (this.waitSignal (new WaitLoadLevelSignal (), delegate () {
								// 通信やめたら
								Loading.destroy ();
								this.isConnecting_ = false;

								this.openConnectErrorDialog (error, null);
							}));
					});
				}));
		}

		private void connectTutorial
		(Action resutlFunc,
		 Action <string> errorFunc)
		{
			WebAPI api = new WebAPI ();
			Tutorial tutorial = new Tutorial (api);
			// Queues a tutorial-view request for kTutorialId on the API object before it connects.
			tutorial.view (this.kTutorialId);
			api.connect (Constant.Net.kAPIURL, null,
				                                   delegate (int code, Dictionary <string, object> result, byte[] raw) {
				// 通信OK
				if (resutlFunc != null) {
					resutlFunc ();
				}
			},
				                                   delegate (int code, string error, Dictionary <string, object> result) {
				// 通信NG.エラー時の処理
				string errorText = String.Empty;
				// The error text comes from the tutorial's per-code table; for an unknown code,
				// the generic Language.text (8) is used.
				if (Tutorial.getErrorData.ContainsKey (code)) {
					errorText = Tutorial.getErrorData [code];
				} else {
					errorText = Language.text (8);
				}
				errorFunc (errorText);
			});
		}

		private void setupTutorial ()
		{
			// チュートリアルの設定
			TutorialSaveData tutorialSaveData = ISingleton <TutorialSaveData>.instance ();
			// The tutorial runs only while the save data still reports it as new for this scene.
			if (tutorialSaveData.getNewTutorial (UiStudioWeaponListScene.moniker) == true) {
				this.setupConnectTutorial ();
			}
		}

		private readonly int kTutorialId = 4;
	}
}
