/*
 * Drives the weapon sale screen: it lays out one icon per owned weapon in a five-column scroll
 * grid, lets the player check up to kSelectMax_ of them, and keeps the selection count, sale price
 * and sale button in step with the checked list. Icon objects come from a cache held by
 * GameObjectLoader under the weapon tag and are handed back to it when the scene is left or
 * weapons are sold. A sale opens a confirmation window, then sends the request through WebAPI, and
 * on success applies the new money and weapon list and rebuilds the grid through init. The shared
 * isConnecting_ flag blocks input while a dialog, a load or a request is pending. Sorting is
 * chosen in UiWeaponSortWindow through the static SortSupporter.WeaponSortType_.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.character;
using game.scene.loader;
using game.scene.main;
using game.scene.doll;
using game.scene.loading;
using game.save;
using game.util;
using game.data;
using game.common.ngui;
using game.net;
using game.common.language;
using game.dialog;

namespace game.scene.studio {
	public class UiWeaponSaleScene : SceneBase<UiWeaponSaleScene> {
		public static readonly new SceneName moniker = "ui_weapon_sale";

		protected override bool isRequireResident { get { return true; } }
		protected override string bgm { get { return "coach"; }}

		// 選択最大数.
		private const int kSelectMax_ = 10;

		// 接続中か.
		private bool isConnecting_ = false;

		// 武器アイコン管理プレハブ.
		[SerializeField] private GameObject weaponIconPrefab_;
		// 武器アイコンをのせるスクロールバー.
		[SerializeField] private GameObject scrollViewParent_;
		// 武器所持数ラベルのオブジェ.
		[SerializeField] private GameObject weaponHaveNumParent_;
		// 武器所持上限数ラベルのオブジェ.
		[SerializeField] private GameObject weaponHaveMaxParent_;
		// 選択素材数ラベルのオブジェ.
		[SerializeField] private GameObject selectSozaiNumParent_;
		// 売却数ラベルのオブジェ.
		[SerializeField] private GameObject saleNumParent_;
		// ソート名ラベルのオブジェ.
		[SerializeField] private GameObject sortNameParent_;
		// 売却ボタン.
		[SerializeField] private GameObject saleButtonParent_;
		// カーソル.
		[SerializeField] private GameObject corsolParent_;
		// スクロールビューの中に配置して武器詳細画面を開くためのコライダー.
		[SerializeField] private GameObject scrollViewInPanelParent_;

		// 武器アイコンオブジェクトリスト.
		private List<GameObject> weaponIconList_;
		// 武器アイコンセッター.
		private WeaponIconSetter weaponIconSetter_;
		// チェックした武器リスト.
		private List<WeaponIconParam> checkWeaponIconList_;

		protected override void onStart(Parcels parcels) {
			checkWeaponIconList_ = new List<WeaponIconParam>();
			init();
		}
		protected override void onUpdate() {
			// Keeps the hold-detection collider lined up with the scrolled content: its y centre
			// follows the panel's clip offset, so with clipOffset.y = -240 the centre becomes y =
			// -183 + (-240) = -423.
			UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider collider = scrollViewInPanelParent_.GetComponent<BoxCollider>();
			float offsetY = panel.clipOffset.y;
			Vector3 pos = new Vector3(154f, -183+offsetY, 0f);
			collider.center = pos;
		}
		protected override void onLeave() {
			string tag = GameObjectLoader.kTagWeapon;
			// Hands the cached weapon icon parent back to the loader so the next scene that uses
			// this tag can reuse the icons.
			GameObjectLoader.saveMasterParent(tag);
		}

		// 戻るボタン通知.
		public void onBackButtonPressed() {
			if(isConnecting_) { return; }
			// Never cleared here, because the scene changes away; it only blocks further input
			// until then.
			isConnecting_ = true;
			changeScene(UiStudioWeaponListScene.moniker, false);
		}

		// 売却ボタン通知.
		public void onSaleButtonPressed() {
			if(isConnecting_) { return; }
			isConnecting_ = true;

			// レアリティ3以上が含まれているか.
			bool isHaveR3 = false;
			// Any checked weapon with rarity 3 or more sets isR, which the confirmation window
			// receives along with the coin total.
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				if(iconParam.weapon_.data.rare_ >= 3) {
					isHaveR3 = true;
					break;
				}
			}
			int saleNum = 0;
			List<long> weaponIdList = new List<long>();
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				weaponIdList.Add(iconParam.weapon_.id);
			}
			saleNum = Calculation.getSaleWeaponCoin(weaponIdList);
			UILabel lavel = saleNumParent_.GetComponent<UILabel>();
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<bool>("isDoll", false));
			parcels.add(Parcel.create<bool>("isR", isHaveR3));
			parcels.add(Parcel.create<int>("coinNum", saleNum));
			delivery(UiDollSaleconfWindow.moniker, parcels);
			// The flag is cleared once the window is open, so the window itself handles input;
			// only its Yes callback starts the sale and No does nothing.
			openDialog(UiDollSaleconfWindow.moniker, () => {
				isConnecting_ = false;
				GameObject window = GameObject.Find(UiDollSaleconfWindow.moniker.name);
				UiDollSaleconfWindow scene = window.GetComponent<UiDollSaleconfWindow>();
				scene.setCallBackYes(() => {
					setupConnectSale();
				});
				scene.setCallBackNo(() => {});
			});
		}

		// 武器アイコンタップ通知.
		public void onWeaponIconButtonPressed(WeaponIconParam iconParam) {
			if(isConnecting_) { return; }
			// The cap applies only to adding: unchecking is always allowed, even with kSelectMax_
			// weapons already checked.
			if(!iconParam.isCheck_) {
				if(checkWeaponIconList_.Count >= kSelectMax_) {
					return;
				}
			}
			playMetaSe("sse_0011", true);
			playMetaSe("sse_0032", true);

			// チェック更新.
			iconParam.isCheck_ = !iconParam.isCheck_;

			// 武器リスト更新.
			int id = -1;
			int count = 0;
			// Finds the icon's position in the checked list by weapon id; id stays -1 when it is
			// not there, which also stops the same weapon being added twice.
			foreach(WeaponIconParam param in checkWeaponIconList_) {
				if(param.weapon_.id == iconParam.weapon_.id) {
					id = count;
					break;
				}
				count++;
			}
			if(!iconParam.isCheck_) {
				if(id >= 0) {
					checkWeaponIconList_.RemoveAt(id);
				}
			} else if(iconParam.isCheck_ && id < 0) {
				checkWeaponIconList_.Add(iconParam);
			}

			// チェック描画更新.
			GameObject iconObj = weaponIconList_[iconParam.id_];
			weaponIconSetter_.setupCheck(iconObj, iconParam.isCheck_);

			// 選択不可をグレーで非表示.
			if(iconParam.isCheck_) {
				// Reaching the cap greys every icon, not only the checked ones, to show nothing
				// more can be picked.
				if(checkWeaponIconList_.Count >= kSelectMax_) {
					foreach(GameObject obj in weaponIconList_) {
						weaponIconSetter_.setupColor(obj, new Color(0.5f, 0.5f, 0.5f));
					}
				} else {
					weaponIconSetter_.setupColor(iconObj, new Color(0.5f, 0.5f, 0.5f));
				}
			} else {
				// 9 is one below kSelectMax_ (10): this branch runs only when an uncheck leaves
				// the list just under the cap, so every icon greyed by the cap is restored except
				// checked and equipped ones.
				if(checkWeaponIconList_.Count == 9) {
					foreach(GameObject obj in weaponIconList_) {
						WeaponIconParam param = obj.GetComponent<WeaponIconParam>();
						if(!param.isCheck_ && param.equipDoll_ == null) {
							weaponIconSetter_.setupColor(obj, new Color(1f, 1f, 1f));
						}
					}
				} else {
					weaponIconSetter_.setupColor(iconObj, new Color(1f, 1f, 1f));
				}
			}

			// 選択数更新.
			setupWeaponIconSelectNum();

			// 売却額更新.
			setupSaleCoin();

			// 売却ボタン.
			setupSaleButton();
		}

		// ソートボタン通知.
		public void onSortButtonPressed() {
			if(isConnecting_) { return; }
			isConnecting_ = true;
			openDialog(UiWeaponSortWindow.moniker, () => {
				isConnecting_ = false;
				GameObject window = GameObject.Find(UiWeaponSortWindow.moniker.name);
				UiWeaponSortWindow scene = window.GetComponent<UiWeaponSortWindow>();
				scene.setCallbackSetSortType(() => {
					playMetaSe("sse_0011", true);
					playMetaSe("sse_0032", true);
					setupSortName();
					setupSort();
				});
			});
		}

		// 武器アイコンホールド通知.
		public void onWeaponIconButtonHoldPressed(GameObject obj) {
			if(isConnecting_) { return; }
			UIDragScrollView dragCom = obj.GetComponent<UIDragScrollView>();
			if(dragCom.scrollView.isDragging) { return; }
			GameObject window = GameObject.Find(UiWeaponDetailWindow.moniker.name);
			if(window != null) { return; }

			if(UiWeaponDetailWindow.isOpen) { return; }
			UiWeaponDetailWindow.isOpen = true;

			// ウィンドウ表示用.
			WeaponIconParam iconParam = obj.GetComponent<WeaponIconParam>();
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<Weapon>("selectWeapon", iconParam.weapon_));
			delivery(UiWeaponDetailWindow.moniker, parcels);
			openDialog(UiWeaponDetailWindow.moniker, () => {
				GameObject windowObj = GameObject.Find(UiWeaponDetailWindow.moniker.name);
				UiWeaponDetailWindow windowStudio = windowObj.GetComponent<UiWeaponDetailWindow>();
				windowStudio.setCallbackBack(() => {
					UiWeaponDetailWindow.isOpen = false;
				});
			});

		}

		// 初期化.
		private void init() {
			// init also runs again after a sale, so every label and the grid are rebuilt from the
			// current weapon list and the emptied selection.
			corsolParent_.SetActive(false);

			// 武器アイコン表示.
			StartCoroutine(setupWeaponIconAll());

			// 武器所持数のラベルの設定.
			setupWeaponHaveLabel();

			// 武器アイコン選択数の表示.
			setupWeaponIconSelectNum();

			// 売却額の表示.
			setupSaleCoin();

			// ソート.
			setupSortName();

			// 売却ボタン.
			setupSaleButton();
		}

		// 売却接続設定.
		private void setupConnectSale() {
			// The connection is started through waitSignal with a FrameSignal(1), after the
			// confirmation window's Yes callback has returned.
			StartCoroutine(waitSignal(new FrameSignal(1), () => {
				Loading.showConnecting();
				isConnecting_ = true;
				// 売却接続.
				connectSale(
				(Dictionary<string, object> result) => {
					// 売却処理成功.
					resultSale(result, () => {
						// Both the success path and the error path wait for WaitLoadLevelSignal,
						// then close the loading indicator and clear isConnecting_ before showing
						// a dialog.
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
							Loading.destroy();
							isConnecting_ = false;
							// 売却成功表示.
							openDialog(OneButtonDialogS.moniker, () => {
								OneButtonDialogS scene = OneButtonDialogS.instance();
								scene.setTitle(Language.text(3));
								scene.setText("武器を売却しました");
								scene.setOKButtonLabel(Language.text(2));
								scene.onOK += (MonoBehaviour button) => {
								};
							});
						}));
					});
				},
				(string error) => {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		// 売却接続.
		private void connectSale(Action<Dictionary<string, object>> resutlFunc, Action<string> errorFunc) {
			// The weapon ids and the coin total are gathered again here from checkWeaponIconList_,
			// so they match the selection at the time the request is sent.
			WebAPI webAPI = new WebAPI();
			game.net.api.Weapon webWeapon = new game.net.api.Weapon(webAPI);
			List<long> weaponIdList = new List<long>();
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				weaponIdList.Add(iconParam.weapon_.id);
			}
			int saleNum = Calculation.getSaleWeaponCoin(weaponIdList);
			webWeapon.buy(weaponIdList, saleNum);
			webAPI.connect(Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) => {
				// On success the caller gets webWeapon.result("buy") rather than the raw result
				// dictionary; resutlFunc may be null, but errorFunc is called without a check and
				// must be given.
				if(resutlFunc != null) { resutlFunc(webWeapon.result("buy")); }
			}, (int code, string error, Dictionary<string, object> result) => {
				string errorStr = string.Empty;
				// A code listed in Weapon.getErrorData uses its own message; any other code falls
				// back to Language.text(8).
				if(game.net.api.Weapon.getErrorData.ContainsKey(code)) {
					errorStr = game.net.api.Weapon.getErrorData[code];
				} else {
					errorStr = Language.text(8);
				}
				errorFunc(errorStr);
			});
		}

		// 売却処理結果.
		private void resultSale(Dictionary<string, object> result, Action finishFunc) {
			// コイン更新.
			long money = (long)result["m"];
			Dictionary<string, object> moneyResultDict = new Dictionary<string, object>();
			moneyResultDict.Add("money", money);
			PlayerParam.instance().setMoney(moneyResultDict);
			UiResidentScene scene = UiResidentScene.instance();
			scene.updateMoneyNum();

			// NEWコンテンツクリア.
			NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
			// Each sold weapon loses its new-content mark and is removed from the player's weapon
			// list before the grid is rebuilt.
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				newContent.removeWeapon(iconParam.weapon_.id);
				PlayerParam.instance().GetWeapons().Remove(iconParam.weapon_);
			}
			newContent.save();

			// キャッシュされているビュー破棄.
			string tag = GameObjectLoader.kTagWeapon;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
			// Sold icons go back to the cache's unused list, so the rebuild in init will not reuse
			// them for the remaining weapons.
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				preItem.setUnusedList(iconParam.gameObject);
			}
			GameObjectLoader.saveMasterParent(tag);

			// リセット.
			checkWeaponIconList_.Clear();

			// 初期化.
			init();

			if(finishFunc != null) { finishFunc(); }
		}

		// 武器アイコン設定.
		private IEnumerator setupWeaponIconAll() {
			// Blocks input until the grid is built; the end of this coroutine clears the loading
			// indicator and the flag.
			Loading.showConnecting();
			isConnecting_ = true;

			// セッター.
			weaponIconSetter_ = new WeaponIconSetter();

			// キャッシュしているGameObjectProxy取得.
			string tag = GameObjectLoader.kTagWeapon;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
			// The cached parent is moved under the scroll view and given its layer, then the
			// coroutine waits for the end of the frame before icons are placed.
			Utility.setLayer(preItem.Parent_, scrollViewParent_.layer);
			preItem.Parent_.transform.parent = scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;
			yield return new WaitForEndOfFrame();

			// 必要数.
			int weaponNum = PlayerParam.instance().GetWeapons().Count;
			// Reuses cached icons first; any weapon past the end of that list gets a fresh icon
			// instantiated from the prefab under the cached parent.
			weaponIconList_ = preItem.getUseList(weaponNum);
			for(int i = 0; i < weaponNum; i++) {
				Weapon weapon = PlayerParam.instance().GetWeapons()[i];
				// Five columns 120 units apart: for i = 7, x = -136 + 2*120 = 104 and y = 48 -
				// 1*120 = -72.
				int x = -136 + ((i % 5) * 120);
				int y = 48 - ((i / 5) * 120);
				Vector3 iconPos = new Vector3(x, y, 0f);

				// 武器アイコン作成.
				GameObject weaponIconObj = null;
				if(i < weaponIconList_.Count) {
					weaponIconObj = weaponIconList_[i];
				} else {
					weaponIconObj = Instantiate(weaponIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					weaponIconObj.transform.parent = preItem.Parent_.transform;
					weaponIconList_.Add(weaponIconObj);
				}
				weaponIconObj.transform.localPosition = iconPos;
				weaponIconObj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
				WeaponIconParam iconParam = weaponIconObj.GetComponent<WeaponIconParam>();
				if(iconParam == null) {
					iconParam = weaponIconObj.AddComponent<WeaponIconParam>();
				}
				iconParam.id_ = i;
				iconParam.weapon_ = weapon;
				iconParam.equipDoll_ = PlayerParam.instance().getEquipped(weapon);
				iconParam.isCheck_ = false;
				UIButton button = weaponIconObj.GetComponent<UIButton>();
				// Cached icons keep the handlers of their earlier use, so the click list is
				// cleared before this scene's handler is bound.
				button.onClick.Clear();
				setButtonCallback(button, "onWeaponIconButtonPressed", iconParam, 1, 0);
				UIDragScrollView dragScrollView = weaponIconObj.GetComponent<UIDragScrollView>();
				if(dragScrollView == null) {
					dragScrollView = weaponIconObj.AddComponent<UIDragScrollView>();
				}
				dragScrollView.scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				// IsSetting_ is false only for a cache that has never been set up, and is set true
				// after the first icon.
				weaponIconSetter_.setup(weaponIconObj, iconParam, preItem.IsSetting_);
				weaponIconSetter_.setupHoldButton(weaponIconObj, onWeaponIconButtonHoldPressed);
				bool isDisable = false;
				// Weapons equipped to a doll or marked favorite are greyed and their button
				// disabled; isCheck_ has just been set false.
				if(iconParam.equipDoll_ != null || iconParam.isCheck_ || iconParam.weapon_.isFavorite) {
					isDisable = true;
				}
				if(isDisable) {
					weaponIconSetter_.setupColor(weaponIconObj, new Color(0.5f, 0.5f, 0.5f));
					weaponIconSetter_.setupButtonActive(weaponIconObj, false);
				} else {
					weaponIconSetter_.setupColor(weaponIconObj, new Color(1f, 1f, 1f));
					weaponIconSetter_.setupActive(weaponIconObj, true);
				}
				preItem.IsSetting_ = true;
			}

			// NEWコンテンツクリア.
			if(weaponIconSetter_.IsClearNew_) {
				NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
				newContent.save();
			}

			// ソート.
			setupSort();

			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			// With 20 or fewer icons (four rows of five) scrolling is switched off.
			if(weaponIconList_.Count <= 20) {
				scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}

			Loading.destroy();
			isConnecting_ = false;
		}

		// 武器所持数のラベル設定.
		private void setupWeaponHaveLabel() {
			UILabel weaponHaveNum = weaponHaveNumParent_.GetComponent<UILabel>();
			weaponHaveNum.text = PlayerParam.instance().GetWeapons().Count.ToString();
			UILabel weaponHaveMax = weaponHaveMaxParent_.GetComponent<UILabel>();
			weaponHaveMax.text = PlayerParam.instance().getHaveMaxWeapon().ToString();
		}

		// 武器アイコンの選択数.
		private void setupWeaponIconSelectNum() {
			UILabel sozaiNum = selectSozaiNumParent_.GetComponent<UILabel>();
			// Shows the count as "checked/max", e.g. "3/10".
			sozaiNum.text = checkWeaponIconList_.Count + "/" + kSelectMax_;
		}

		// 売却額の表示.
		private void setupSaleCoin() {
			int saleNum = 0;
			List<long> weaponIdList = new List<long>();
			foreach(WeaponIconParam iconParam in checkWeaponIconList_) {
				weaponIdList.Add(iconParam.weapon_.id);
			}
			// The total comes from Calculation.getSaleWeaponCoin over the checked ids and is shown
			// with comma grouping; an empty selection passes an empty list.
			saleNum = Calculation.getSaleWeaponCoin(weaponIdList);
			UILabel lavel = saleNumParent_.GetComponent<UILabel>();
			lavel.text = game.common.ngui.Number.makeCommaValue(saleNum);
		}

		// ソート名の設定.
		private void setupSortName() {
			SortSupporter supporter = new SortSupporter();
			UILabel label = sortNameParent_.GetComponent<UILabel>();
			label.text = supporter.getSortTypeName(SortSupporter.WeaponSortType_);
		}

		// 売却ボタンの設定.
		private void setupSaleButton() {
			UIButton button = saleButtonParent_.GetComponent<UIButton>();
			button.duration = 0f;
			// With at least one weapon checked the button gets its collider and a tinted colour;
			// with none it is greyed and its collider disabled so it cannot be pressed.
			if(checkWeaponIconList_.Count > 0) {
				BoxCollider collider = saleButtonParent_.GetComponent<BoxCollider>();
				collider.enabled = true;
				UI2DSprite image2d = saleButtonParent_.GetComponent<UI2DSprite>();
				image2d.color = new Color(1f, 157f/255f, 150f/255f);
			} else {
				BoxCollider collider = saleButtonParent_.GetComponent<BoxCollider>();
				collider.enabled = false;
				UI2DSprite image2d = saleButtonParent_.GetComponent<UI2DSprite>();
				image2d.color = new Color(0.5f, 0.5f, 0.5f);
			}
		}

		// ソート.
		private void setupSort() {
			SortSupporter supporter = new SortSupporter();
			// Reorders the icons by the current SortSupporter.WeaponSortType_, then repositions
			// them on the same five-column grid as setupWeaponIconAll.
			List<GameObject> sortList = supporter.getSortWeaponIconObjectList(weaponIconList_);

			// IDの再割り当て.
			for(int i = 0; i < sortList.Count; i++) {
				int x = -136 + ((i % 5) * 120);
				int y = 48 - ((i / 5) * 120);
				sortList[i].transform.localPosition = new Vector3(x, y, 0f);
				WeaponIconParam iconParam = sortList[i].GetComponent<WeaponIconParam>();
				iconParam.id_ = i;
			}

			// From here on weaponIconList_ is in sorted order, with each icon's id_ equal to its
			// index.
			weaponIconList_ = sortList;
		}
	}
}
