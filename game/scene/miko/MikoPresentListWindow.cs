/*
 * Shows a scrollable list of present items and lets the player pass an owned present, buy a
 * missing one, or go back. On start it fetches the player's present holdings from the server,
 * stores them in PlayerParam, then builds one row per master present item by matching it against
 * the cached shop definitions. The isConnecting_ flag is shared by every request path and makes
 * all three button handlers ignore presses while a request is in flight. The choice reaches the
 * caller through the callbacks set with setCallBackBuy, setCallBackPass and setCallBackBack, and
 * the scene then destroys itself. After the list loads, a first visit also calls the tutorial view
 * API and shows an explanatory dialog.
 */
using UnityEngine;

using System.Collections.Generic;

using TutorialSaveData	= game.save.TutorialSaveData;

using DefineCache	= game.save.DefineCache;

using PlayerParam = game.data.PlayerParam;
using MasterParam = game.data.MasterParam;

namespace game.scene.miko {
public class MikoPresentListWindow: game.common.SceneBase<MikoPresentListWindow> {
	/// <summary>
	/// Set to true when the loading indicator is shown, and cleared again on both the success and
	/// the error path, so buttons come back to life either way.
	/// </summary>
	private bool isConnecting_ = false;
	[SerializeField] private GameObject scrollViewParent_ = null;
	[SerializeField] private GameObject presentListWakuPrefab_ = null;
	[SerializeField] private GameObject scrollViewInPanelParent_ = null;
	/// <summary>
	/// Local position of the first row; each later row is placed 120 units lower.
	/// </summary>
	private readonly Vector3 kWakuObjStart = new Vector3 (-280.0f, 320.0f, 0.0f);
	private List<GameObject> presentWakuList_ = null;
	private System.Action<int> callbackBuy_ = null;
	private System.Action<int> callbackPass_ = null;
	private System.Action callbackBack_ = null;
	/// <summary>
	/// Id sent to the tutorial view API the first time this scene is seen.
	/// </summary>
	private int	kTutorialId = 8;

#region Scene
	public static readonly game.common.SceneName	moniker = "mikoPresentListWindow";
	protected override bool isRequireResident { get { return false; } }

	protected override void onStart(game.common.delivery.Parcels parcels) {
		init();
	}

	/// <summary>
	/// Each frame the box collider's center follows the panel's vertical clip offset plus 30, e.g.
	/// clipOffset.y -240 gives center y -210, so the collider tracks the scrolled content.
	/// </summary>
	protected override void onUpdate() {
		UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
		BoxCollider box = scrollViewInPanelParent_.GetComponent<BoxCollider>();
		float clipOfsY = panel.clipOffset.y;
		Vector3 center = new Vector3(0.0f, (30.0f + clipOfsY), 0.0f);
		box.center = center;
	}

	protected override void onLeave() {
	}
#endregion Scene

#region NGUI Callback Response
	/// <summary>
	/// Only wired on rows whose held count is nonzero; forwards that row's item id and then closes
	/// the scene.
	/// </summary>
	public void onPassButtonPressed(PresentIconParam iconParam) {
		if(false == isConnecting_) {
			if(null != callbackPass_) {
				callbackPass_(iconParam.id_);
			}

			// ウインドウを閉じる処理に置き換える
			removeDestroySceneObject();
			destroySceneObject();
		}
	}

	public void onBuyButtonPressed(PresentIconParam iconParam) {
		if(false == isConnecting_) {
			// shopData_ holds the shop-set entry whose "items" list contained this present, and
			// its "stone" value is the price. Equal counts as affordable: price 50 with 50
			// crystals opens the confirmation.
			int pointNum = (int)iconParam.shopData_ ["stone"];
			var crystalNum = game.common.ISingleton<game.save.SaveData>.instance().totalCrystal;
			if(pointNum <= crystalNum) {
				// 購入ダイアログ表示
				game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
				// The item id and both shop dictionaries are handed to the confirmation scene
				// through parcels before it is opened.
				parcels.add(game.common.delivery.Parcel.create("selectPresentItemId", iconParam.id_));
				parcels.add(game.common.delivery.Parcel.create("selectPresentShopData", iconParam.shopData_));
				parcels.add(game.common.delivery.Parcel.create("selectPresentShopSetData", iconParam.shopSetData_));
				delivery(MikoPresentConfWindow.moniker, parcels);
				openDialog(MikoPresentConfWindow.moniker, ()=>{ 
					// Once the confirmation dialog is open, its window is looked up by scene name;
					// Yes forwards the chosen item id to callbackBuy_ and No does nothing, and
					// this list scene is destroyed immediately.
					GameObject obj = UnityEngine.GameObject.Find(MikoPresentConfWindow.moniker.name);
					// プレゼント購入ダイアログ設定
					MikoPresentConfWindow mikoPresentConfWin = obj.GetComponent<MikoPresentConfWindow>();
					mikoPresentConfWin.setCallBackYes((itemID)=>{
						if(null != callbackBuy_) {
							callbackBuy_(itemID);
						}
					});
					mikoPresentConfWin.setCallBackNo(()=>{
					});

					// ウインドウを閉じる処理に置き換える
					removeDestroySceneObject();
					destroySceneObject();
				});
			} else {
				// Not enough crystals: the shop dialog opens instead and this list stays open.
				openShopDialog();
			}
		}
	}

	public void onBackButtonPressed() {
		if(false == isConnecting_) {
			if(null != callbackBack_) {
				callbackBack_();
			}

			// ウインドウを閉じる処理に置き換える
			removeDestroySceneObject();
			destroySceneObject();
		}
	}
#endregion NGUI Callback Response

#region Main Routine
	/// <summary>
	/// setupConnectPresentItem only schedules the request one frame later, so the depth setter,
	/// button guard and fade below are in place before the indicator appears.
	/// </summary>
	private void init() {
		isConnecting_ = false;

		// プレゼントアイテム取得
		setupConnectPresentItem();

		// ダイアログ描画順番セッティングスクリプトをアタッチ
		DialogDepthSetter dialogDepthSetter = new DialogDepthSetter();
		dialogDepthSetter.setup(this.ngui);

		// ボタンガードを設定する
		createButtonGuarderToBack();

		// フェードを設定する
		createBlackFade();
	}
#endregion Main Routine

#region Event Routine
	/// <summary>
	/// On success the list is built inside resultPresentItem; only after WaitLoadLevelSignal fires
	/// is the indicator removed, the flag cleared and the tutorial checked. On error the same
	/// cleanup runs, then an error dialog opens.
	/// </summary>
	private void setupConnectPresentItem() {
		// 現在所持プレゼントアイテム数取得 API
		StartCoroutine(waitSignal(new game.common.signal.FrameSignal(1), () => {
			// ［通信中……］表示
			game.scene.loading.Loading.showConnecting();
			isConnecting_ = true;
			connectPresentItem((result)=>{
				resultPresentItem(result, ()=>{
					StartCoroutine(waitSignal(new game.common.signal.WaitLoadLevelSignal(), ()=>{
						// ［通信中……］を消す
						game.scene.loading.Loading.destroy();
						isConnecting_ = false;

						// チュートリアルセットアップ
						setupTutorial();
					}));
				});
			}, (error)=>{
				StartCoroutine(waitSignal(new game.common.signal.WaitLoadLevelSignal(), ()=>{
					// ［通信中……］を消す
					game.scene.loading.Loading.destroy();
					isConnecting_ = false;

					openConnectErrorDialog(error, null);
				}));
			});
		}));
	}

	/// <summary>
	/// Queues getList on a fresh WebAPI and sends it. Success passes the "getList" result to
	/// resultFunc; an error code is mapped through PresentItem.getErrorData, falling back to
	/// language text 8. errorFunc is called without a null check, so callers must supply it.
	/// </summary>
	private void connectPresentItem(System.Action<Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
		game.net.WebAPI	api = new game.net.WebAPI();
		game.net.api.PresentItem  presentItemApi = new game.net.api.PresentItem(api);
		presentItemApi.getList();
		
		api.connect(
			Constant.Net.kAPIURL,
			null,
			// 通信成功
			(code, result, raw)=>{
				if ( null != resultFunc ) {
					resultFunc(presentItemApi.result("getList"));
				}
			},
			// 通信エラー
			(code, error, result)=> {
				string errorStr = string.Empty;
				if ( game.net.api.PresentItem.getErrorData.ContainsKey( code ) ) {
					errorStr = game.net.api.PresentItem.getErrorData[ code ];
				}
				else {
					errorStr = game.common.language.Language.text( 8 );
				}
				errorFunc( errorStr );
			}
		);
	}

	/// <summary>
	/// Holdings are stored first because setupPresentList reads the held counts back from
	/// PlayerParam.
	/// </summary>
	private void resultPresentItem(Dictionary<string, object> result, System.Action finishFunc) {
		PlayerParam.instance().setupPresentItems(result);

		// プレゼントリストを作成
		setupPresentListAll();

		if ( null != finishFunc ) {
			finishFunc();
		}
	}

	/// <summary>
	/// For each master item, the shop sets under "shd" are scanned for an item entry with itemtype
	/// 4 and a matching itemid. The first match wins and ends both loops. An item found in no set
	/// still gets a row with null shop data. Example: master ids 1 and 2, with id 2 only in the
	/// second set, gives a plain row for 1 and a shop-backed row for 2.
	/// </summary>
	private void setupPresentListAll() {
		// プレゼントウインドウを作成
		presentWakuList_ = new List<GameObject>();

		// プレゼントアイテム表示
		Dictionary<int, game.data.PresentItemData> presentMaster = MasterParam.instance().GetMasterPresentItemData();
		// The cast requires "shd" to hold an array of dictionaries.
		Dictionary<string, object>[] shopDatas = (Dictionary<string, object>[]) game.common.ISingleton<DefineCache>.instance().defines.shops["shd"];
		foreach ( int id in presentMaster.Keys ) {
			game.data.PresentItemData itemData = presentMaster[ id ];

			bool isFind = false;
			foreach ( Dictionary<string, object> shopSetData in shopDatas ) {
				Dictionary<string, object>[] items = (Dictionary<string, object>[]) shopSetData[ "items" ];
				if ( null != items ) {
					foreach ( Dictionary<string, object> itemData2 in items ) {
						if ( true == itemData2.ContainsKey( "itemtype" ) && true == itemData2.ContainsKey( "itemid" ) ) {
							if ( (int)itemData2[ "itemtype" ] == 4 && (int)itemData2[ "itemid" ] == itemData.id ) {
								// アイテムリストの作成タスクを発行
								setupPresentList(itemData, shopSetData, itemData2);

								// 最初の要素を追加したら位置をリセットする
								if ( presentWakuList_.Count == 1 ) {
									UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
									scrollView.ResetPosition();
								}

								// 該プレゼントを発見した
								isFind = true;
								break;
							}
						}
					}
				}

				// もし検索が終了していたらループを抜ける
				if ( true == isFind ) {
					break;
				}
			}

			if ( false == isFind ) {
				// アイテムリストの作成タスクを発行
				setupPresentList(itemData, null, null);

				// 最初の要素を追加したら位置をリセットする
				if ( presentWakuList_.Count == 1 ) {
					UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
					scrollView.ResetPosition();
				}
			}
		}
	}

	private void setupPresentList(game.data.PresentItemData itemData, Dictionary<string, object> shopData, Dictionary<string, object> shopSetData) {
		// Row n (0-based, taken from the list count before adding) sits at y = 320 - 120n, so the
		// third row lands at y 80.
		GameObject obj = Instantiate(presentListWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
		obj.transform.parent = scrollViewParent_.transform;
		Vector3 pos = kWakuObjStart;
		pos.y -= (presentWakuList_.Count * 120);
		obj.transform.localPosition = pos;
		obj.transform.localScale = Vector3.one;
		presentWakuList_.Add(obj);

		// レイヤーを合わせる
		game.util.Utility.setLayer(obj, scrollViewParent_.layer);

		// The held count is the amount of the first user entry with the same id, or 0 when the
		// player holds none.
		int itemHaveNum = 0;
		foreach ( game.data.UserPresentItemData itemData2 in game.data.PlayerParam.instance().getPresentItem() ) {
			if ( itemData2.itemId == itemData.id ) {
				itemHaveNum = itemData2.amount;
				break;
			}
		}

		setupPresentListWaku(obj, itemData, shopData, shopSetData, itemHaveNum);
	}

	private void setupPresentListWaku(GameObject obj, game.data.PresentItemData itemData, Dictionary<string, object> shopData, Dictionary<string, object> shopSetData, int itemHaveNum) {
		// アイコン画像
		string assetName = string.Format("present_icon_{0:D2}", itemData.id);
		Sprite sprite = createTexAndSprite(128, assetName, new Rect(0.0f, 0.0f, 128.0f, 128.0f));
		if ( null != sprite ) {
			GameObject spriteBase = obj.transform.FindChild("icon").gameObject;
			UI2DSprite sprite2d = spriteBase.GetComponent<UI2DSprite>();
			sprite2d.sprite2D = sprite;
		}

		// プレゼント名
		GameObject objText = obj.transform.FindChild("itemName").gameObject;
		UILabel label1 = objText.GetComponent<UILabel>();
		label1.text = itemData.name;

		// プレゼント所持数
		GameObject objHaveNum = obj.transform.FindChild("sl").gameObject;
		GameObject objHaveNum2 = objHaveNum.transform.FindChild("have_num").gameObject;
		UILabel labelHaveNum = objHaveNum2.GetComponent<UILabel>();
		labelHaveNum.text = itemHaveNum.ToString();

		// プレゼントID保持
		PresentIconParam presentIconParam = obj.AddComponent<PresentIconParam>();
		presentIconParam.id_ = itemData.id;
		presentIconParam.shopSetData_ = shopSetData;
		presentIconParam.shopData_ = shopData;

		// ボタンイベント設定
		GameObject btnObj1 = obj.transform.FindChild("btn_nopass").gameObject;
		GameObject btnObj2 = obj.transform.FindChild("btn_pass").gameObject;
		GameObject btnObj3 = obj.transform.FindChild("btn_buy").gameObject;
		GameObject activeBtnObj = null;
		string eventFuncName = string.Empty;
		// Held count zero with both shop dictionaries present shows the buy button; zero without
		// shop data shows only btn_nopass with no callback; any nonzero count shows the pass
		// button.
		if ( 0 == itemHaveNum ) {
			if ( null != shopData && null != shopSetData ) {
				// プレゼントが所持数ゼロで商品データが存在している場合は購入ボタンを表示
				btnObj1.SetActive(false);
				btnObj2.SetActive(false);
				btnObj3.SetActive(true);
				activeBtnObj = btnObj3;
				eventFuncName = "onBuyButtonPressed";
			} else {
				// プレゼントが所持数ゼロで商品データが存在していない場合は閲覧のみボタンを表示
				btnObj1.SetActive(true);
				btnObj2.SetActive(false);
				btnObj3.SetActive(false);
			}
		} else {
			// プレゼントがあればタッチして渡せる状態にする
			btnObj1.SetActive(false);
			btnObj2.SetActive(true);
			btnObj3.SetActive(false);
			activeBtnObj = btnObj2;
			eventFuncName = "onPassButtonPressed";
		}
		if ( null != activeBtnObj ) {
			UIButton btn = activeBtnObj.GetComponent<UIButton>();
			// The row's PresentIconParam is bound to the handler, so each press delivers that
			// row's id and shop data.
			setButtonCallback(btn, eventFuncName, presentIconParam, 1, 0);
		}
	}
#endregion Event Routine

	/// <summary>
	/// Stored callbacks are read at press time; if one is still null, the handler skips it and only
	/// closes the scene.
	/// </summary>
	public void setCallBackBuy(System.Action<int> onDone) {
		callbackBuy_ = onDone;
	}

	public void setCallBackPass(System.Action<int> onDone) {
		callbackPass_ = onDone;
	}

	public void setCallBackBack(System.Action onDone) {
		callbackBack_ = onDone;
	}

#region generic
	/// <summary>
	/// Same indicator and flag handling as the present request. On success the tutorial's new flag
	/// for this scene is updated and saved before the one-button explanation dialog opens.
	/// </summary>
	private void setupConnectTutorial() {
		// チュートリアル閲覧 API
		StartCoroutine(waitSignal(new game.common.signal.FrameSignal(1), () => {
			// ［通信中……］表示
			game.scene.loading.Loading.showConnecting();
			isConnecting_ = true;
			connectTutorial(()=>{
				StartCoroutine(waitSignal(new game.common.signal.WaitLoadLevelSignal(), ()=>{
					// ［通信中……］を消す
					game.scene.loading.Loading.destroy();
					isConnecting_ = false;

					// NewOld判定を更新
					game.common.ISingleton<TutorialSaveData>.instance().updateNewTutorial(moniker);
					// オンメモリ情報をセーブ
					game.common.ISingleton<TutorialSaveData>.instance().save();

					openDialog(game.dialog.OneButtonDialog.moniker, ()=>{ 
						string text = "パートナーにプレゼントを渡して\n信愛レベルを上げることができます。\n\n一部のプレゼントは\nクエストなどで入手できます。";
						game.dialog.OneButtonDialog	dialog = game.common.SceneBase<game.dialog.OneButtonDialog>.instance();
						dialog.setTitle("プレゼント");
						dialog.setText(text);
						dialog.setOKButtonLabel(game.common.language.Language.text(2));
					});
				}));
			}, (error)=>{
				StartCoroutine(waitSignal(new game.common.signal.WaitLoadLevelSignal(), ()=>{
					// ［通信中……］を消す
					game.scene.loading.Loading.destroy();
					isConnecting_ = false;

					openConnectErrorDialog(error, null);
				}));
			});
		}));
	}

	/// <summary>
	/// Success and error are handled as in connectPresentItem, but the error codes are mapped
	/// through Tutorial.getErrorData.
	/// </summary>
	private void connectTutorial(System.Action resutlFunc, System.Action<string> errorFunc) {
		game.net.WebAPI	api = new game.net.WebAPI();
		game.net.api.Tutorial  tutorialApi = new game.net.api.Tutorial(api);
		tutorialApi.view(this.kTutorialId);
		
		api.connect(
			Constant.Net.kAPIURL,
			null,
			// 通信成功
			(code, result, raw)=>{
				if ( null != resutlFunc ) {
					resutlFunc();
				}
			},
			// 通信エラー
			(code, error, result)=> {
				string errorStr = string.Empty;
				if ( game.net.api.Tutorial.getErrorData.ContainsKey( code ) ) {
					errorStr = game.net.api.Tutorial.getErrorData[ code ];
				}
				else {
					errorStr = game.common.language.Language.text( 8 );
				}
				errorFunc( errorStr );
			}
		);
	}

	/// <summary>
	/// The tutorial request runs only while the tutorial save data still marks this scene as new.
	/// </summary>
	private void setupTutorial() {
		// チュートリアル判定
		bool isNew = game.common.ISingleton<TutorialSaveData>.instance().getNewTutorial(moniker);
		if ( isNew ) {
			setupConnectTutorial();
		}
	}
#endregion generic
}
}
