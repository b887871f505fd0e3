/*
 * Builds and runs the doll list screen: it takes an optional "selectDoll" parcel, lays out one
 * icon per owned doll in a five-column grid under a reusable icon parent from GameObjectLoader,
 * and shows the owned and maximum doll counts and the current sort name. The back, sale, sort and
 * icon-tap handlers set the shared isConnecting_ flag before acting, and the sort and equip
 * dialogs clear it once opened. On leave the icon parent is handed back to the loader. On the
 * first visit a tutorial view is sent to the server and an explanatory dialog is shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.character;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.dialog;
using game.data;
using game.net;
using game.net.api;
using game.save;
using game.scene.loader;
using game.scene.loading;
using game.util;
using game.common.language;

namespace game.scene.doll {
public class UiDollListScene : game.common.SceneBase<UiDollListScene>
{
    /// <summary>
    /// Used as this scene's name and as the key for its new-tutorial state in TutorialSaveData.
    /// </summary>
    public static readonly SceneName moniker = (SceneName)"ui_doll_list";

    /// <summary>コネクト中かどうか</summary>
    bool isConnecting_ = false;
	[SerializeField]
	private GameObject dollIconPrefab_ = null;
	[SerializeField]
	private GameObject scrollViewParent_ = null;
	[SerializeField]
	private GameObject dollHaveNumParent_ = null;
	[SerializeField]
	private GameObject dollHaveMaxParent_ = null;
	[SerializeField]
	private GameObject sortNameParent_ = null;
	[SerializeField]
	private GameObject scrollViewInPanelParent_ = null;

	/// <summary>
	/// Icon objects shown in the grid, reordered by setupSort so that list index, grid slot and
	/// each icon's id_ stay in step.
	/// </summary>
	private List<GameObject> dollIconList_ = null;
	/// <summary>
	/// Doll handed in on start; once the icons are laid out, its icon is tapped automatically so
	/// the equip dialog opens again.
	/// </summary>
	private Kajitama parcelDoll_ = null;
    
    private static Action atc = null;
    //チュートリアルID　ドール一覧
    private int kTutorialId = 2;

    /// <summary>リソース常駐が必要か</summary>
    protected override bool isRequireResident
    {
        get { return true; }
    }

    /// <summary>BGM</summary>
    protected override string bgm
    {
        get { return "coach"; }
    }
    
    protected override void onStart( Parcels parcels )
    {
        // A non-null parcel set is read for its "selectDoll" entry; with no parcels nothing is
        // auto-selected.
        if (parcels != null)
	    {
            Parcel parcel = parcels.get("selectDoll");
		    parcelDoll_ = parcel.obtain<Kajitama>();
	    }
	    else
	    {
		    parcelDoll_ = null;
	    }
        
        // init starts the icon layout as a coroutine, so icons appear at least a frame later,
        // while the tutorial check runs right away.
        init();
        setupTutorial();
    }
    
    protected override void onUpdate()
    {
		// Each frame the BoxCollider's center follows the panel's vertical clip offset so it stays
		// over the visible area while scrolling; a clip offset y of 120 gives a center of (156,
		// -101, 0).
		UIPanel scrollPanel = scrollViewParent_.GetComponent<UIPanel>();
		BoxCollider panelCollider = scrollViewInPanelParent_.GetComponent<BoxCollider>();
		float clipOffsetY = scrollPanel.clipOffset.y;
		Vector3 center = new Vector3(156f, -221f + clipOffsetY, 0f);
		panelCollider.center = center;
	}

    protected override void onLeave()
    {
		// Returns the icon parent to the loader under the doll tag so the next visit can reuse the
		// icons already created through getMasterParent.
		string tag = GameObjectLoader.kTagDoll;
		GameObjectLoader.saveMasterParent(tag);
    }
    
    public void onBackButtonPressed()
    {
        // The flag is not cleared here because the scene changes, so later presses are ignored.
        if (!isConnecting_)
        {
            isConnecting_ = true;
			changeScene(game.scene.coach.CoachTop.moniker, true);
        }
    }
    
    /// <summary>売却ボタンが押された</summary>
    public void onSaleButtonPressed()
    {
        if (!isConnecting_)
        {
            isConnecting_ = true;
			changeScene(UiDollSaleScene.moniker, true);
        }
    }
    
    /// <summary>並び替えボタンが押された</summary>
    public void onSortButtonPressed()
    {
        if (!isConnecting_)
        {
            isConnecting_ = true;
			// The flag is cleared as soon as the dialog opens; choosing a sort type plays two
			// sounds, then refreshes the sort label and reorders the icons.
			openDialog(UiDollSortWindow.moniker, () => {
				//---------------------------------------------
                //ウィンドウ
                isConnecting_ = false;
                GameObject windowObj = GameObject.Find(UiDollSortWindow.moniker.name);
                UiDollSortWindow dialog = windowObj.GetComponent<UiDollSortWindow>();
                dialog.setCallbackSetSortType(() => {
					playMetaSe("sse_0011");
					playMetaSe("sse_0032");

					setupSortName();
					setupSort();
                });
                //---------------------------------------------
            });
        }
    }

	/// <summary>ドールボタンが押された</summary>
	public void onDollIconButtonPressed( DollIconParam iconParam )
	{
	    if (!isConnecting_)
        {
            isConnecting_ = true;
			Parcels parcels = new Parcels();
			// The doll is passed to the equip window under the same "selectDoll" key this scene
			// reads in onStart.
			parcels.add( Parcel.create( "selectDoll", iconParam.doll_ ) );
			delivery(UiDollWeaponEquipWindow.moniker, parcels);
			openDialog(UiDollWeaponEquipWindow.moniker, ()=>{
				//-------------------------------------------
				isConnecting_ = false;
				GameObject windowObj = GameObject.Find( UiDollWeaponEquipWindow.moniker.name );
				UiDollWeaponEquipWindow dialog = windowObj.GetComponent<UiDollWeaponEquipWindow>();
				// After a favorite change only the tapped icon is redrawn, with the flag values
				// false and true instead of the layout's true and IsSetting_.
				dialog.setCallbackFavorite(()=>{
					DollIconSetter doll_icon_setter = new DollIconSetter();
					doll_icon_setter.setup(iconParam.gameObject, iconParam, false, true);
				});
				dialog.setCallbackRecommended(()=>{
				});
                dialog.setCallbackBack(()=>{
				});
                dialog.setCallbackUpgrad(()=>{
				});
                dialog.setCallbackEvolution(()=>{
				});
				//-------------------------------------------
			});
		}
	}

	/// <summary>ドールボタンが長押しされた</summary>
	public void onDollIconButtonHoldPressed( GameObject obj )
	{
		// A hold is ignored during a connection or while the scroll view is being dragged, so
		// starting a drag on an icon does not open the details.
		if (isConnecting_) return;
		
		UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
		if (dragScrollView.scrollView.isDragging) return;
		
		GameObject windowObj = GameObject.Find( UiDollDetailWindow.moniker.name );
		// The scene lookup and the static isOpen flag together block a second detail window;
		// isOpen is reset only through the window's back callback.
		if (windowObj == null && !UiDollDetailWindow.isOpen) {
			UiDollDetailWindow.isOpen = true;
			
			DollIconParam param = obj.GetComponent<DollIconParam>();
			openDialog( UiDollDetailWindow.moniker, ()=>{
				//-------------------------------------------
				// ドール表示
				windowObj = GameObject.Find( UiDollDetailWindow.moniker.name );
				UiDollDetailWindow dialog = windowObj.GetComponent<UiDollDetailWindow>();
				dialog.play(param.doll_);
				dialog.setCallbackBack(()=>{
					UiDollDetailWindow.isOpen = false;
				});
				//-------------------------------------------
			});
		}
	}

	private void init()
	{
		isConnecting_ = false;
		StartCoroutine(setupDollIconAll());
		setupDollHaveLabel();
		setupSortName();
	}

	private IEnumerator setupDollIconAll()
	{
		// The connecting indicator stays up until the whole layout is done.
		Loading.showConnecting();
		DollIconSetter dollIconSetter = new DollIconSetter();
		dollIconSetter.setupIconMap(createSceneTexture2d);
		string tag = GameObjectLoader.kTagDoll;
		// The reused parent is moved under the scroll view and given its layer, and its local
		// position and scale are reset so icon positions are relative to the scroll view.
		GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
		int layer = scrollViewParent_.layer;
		Utility.setLayer(preItem.Parent_, layer);
		preItem.Parent_.transform.parent = scrollViewParent_.transform;
		preItem.Parent_.transform.localPosition = Vector3.zero;
		preItem.Parent_.transform.localScale = Vector3.one;
		// Waits until the end of the frame after reparenting before the icons are fetched and
		// placed.
		yield return new WaitForEndOfFrame();
		
		int dollNum = PlayerParam.instance().GetDolls().Count;
		// Takes icons already held by the parent; any shortfall is instantiated below and added to
		// the list.
		dollIconList_ = preItem.getUseList( dollNum );
		//ドール表示
		for (int i=0; i<dollNum; i++)
		{
			Kajitama doll = PlayerParam.instance().GetDolls()[i];
			// Five columns 120 units apart; doll 7 lands in column 2, row 1, at x = 104, y = -72.
			int x = -136 + (i % 5) * 120;
			int y = 48 - (i / 5) * 120;
			Vector3 iconPos = new Vector3(x, y, 0);
			
			//ゲームオブジェクトを作成
			GameObject dollIconObj = null;
			if( i < dollIconList_.Count ){
				dollIconObj = dollIconList_[i];
			}
			else {
				dollIconObj = Instantiate( dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				dollIconObj.transform.parent = preItem.Parent_.transform;
				dollIconList_.Add(dollIconObj);
			}
			dollIconObj.transform.localPosition = iconPos;
			dollIconObj.transform.localScale = new Vector3( 0.9f, 0.9f, 0.9f );
			DollIconParam iconParam = dollIconObj.GetComponent<DollIconParam>();
			if (iconParam == null) {
				iconParam = dollIconObj.AddComponent<DollIconParam>();
			}
			
			//---------------------------------------
			// 値をセット
			iconParam.id_ = i;
			iconParam.doll_ = doll;
			iconParam.isEquip_ = PlayerParam.instance().getIsPartyMember(doll);
			iconParam.isCheck_ = false;
			//---------------------------------------
			// コールバックをセット
			UIButton button = dollIconObj.GetComponent<UIButton>();
			// Clearing first keeps a reused icon from stacking a second tap handler.
			button.onClick.Clear();
			setButtonCallback(button, "onDollIconButtonPressed", iconParam);
			//---------------------------------------
			// ドラッグ可能にする
			UIDragScrollView dragScrollView = dollIconObj.GetComponent<UIDragScrollView>();
			if (dragScrollView == null) {
				dragScrollView = dollIconObj.AddComponent<UIDragScrollView>();
			}
			dragScrollView.scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			//---------------------------------------
			// アイコン表示初期設定
			dollIconSetter.setup(dollIconObj, iconParam, true, preItem.IsSetting_);
			dollIconSetter.setupHoldButton(dollIconObj, onDollIconButtonHoldPressed);
			dollIconSetter.setupColor(dollIconObj, new Color(1, 1, 1));
			dollIconSetter.setupActive(dollIconObj, true);
			//---------------------------------------------------
		}
		
		// If the setter cleared any "new" marks while drawing, the new-content data is saved.
		if (dollIconSetter.IsClearNew_) {
			NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
			newContent.save();
		}
		preItem.IsSetting_ = true;
		
		//動きを合わせる
		setupSort();
		
		UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
		
		//ドールが２０体以下ならスクロールさせない
		if (dollIconList_.Count <= 20) {
			scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.enabled = false;
		}
		Loading.destroy();
		
		//表示し終わったら呼び出す部分
		if (parcelDoll_ != null)
		{
			// Matches by doll id; the direct call passes the isConnecting_ check because init
			// cleared the flag.
			foreach (GameObject obj in dollIconList_)
			{
				DollIconParam iconParam = obj.GetComponent<DollIconParam>();
				if (iconParam.doll_.id == parcelDoll_.id)
				{
					onDollIconButtonPressed(iconParam);
					break;
				}
			}
		}
	}

	/// <summary>アイコンアニメーション</summary>
	private IEnumerator setupDollIconAnimationAll()
	{
		// Starts one icon's grow animation per frame, giving a staggered pop-in.
		foreach (GameObject obj in dollIconList_)
		{
			StartCoroutine(setupDollIconAnimation(obj));
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>アイコンアニメーション</summary>
	private IEnumerator setupDollIconAnimation( GameObject obj )
	{
		obj.transform.localScale = Vector3.zero;
		obj.SetActive(true);
		
		float time = 0.4f;
		while (time > 0)
		{
			// t is taken before time is decreased, so the last step may fall short of full size;
			// the scale is set to 0.9 after the loop.
			float t = Easing.ease(Easing.time(time, 0.4f));
			
			time -= Time.deltaTime;
			obj.transform.localScale = new Vector3( 0.9f, 0.9f, 0.9f ) * t;
			yield return new WaitForEndOfFrame();
		}
		
		obj.transform.localScale = new Vector3( 0.9f, 0.9f, 0.9f );
	}

	private void setupDollHaveLabel()
	{
		UILabel label = dollHaveNumParent_.GetComponent<UILabel>();
		label.text = PlayerParam.instance().GetDolls().Count.ToString();
		
		UILabel labelMax = dollHaveMaxParent_.GetComponent<UILabel>();
		labelMax.text = PlayerParam.instance().getHaveMaxDoll().ToString();
	}

	/// <summary>ソート文字列の設定</summary>
	private void setupSortName()
	{
		// The sort type is a static on SortSupporter, the same one the sort window changes, so the
		// label shows the choice just made.
		SortSupporter sortSupporter = new SortSupporter();
		UILabel label = sortNameParent_.GetComponent<UILabel>();
		label.text = sortSupporter.getSortTypeName(SortSupporter.DollSortType_);
	}

	/// <summary>ドールソート</summary>	
	private void setupSort()
	{
		SortSupporter sortSupporter = new SortSupporter();
		List<GameObject> sortedList = sortSupporter.getSortDollIconObjectList(dollIconList_);
		//ドール表示
		for ( int i=0 ; i<sortedList.Count ; i++ )
		{
			int x = -136 + (i % 5) * 120;
			int y = 48 - (i / 5) * 120;
			sortedList[i].transform.localPosition = new Vector3(x, y, 0);
			DollIconParam iconParam = sortedList[i].GetComponent<DollIconParam>();
			// id_ is renumbered to the sorted slot so it matches the new grid order.
			iconParam.id_ = i;
		}
		dollIconList_ = sortedList;
	}
	
	private void setupConnectTutorial()
	{
		// Waits one frame before showing the connecting indicator and contacting the server.
		StartCoroutine( waitSignal( new FrameSignal(1), delegate{
			Loading.showConnecting();
			isConnecting_ = true;
			
			connectTutorial(()=>{
				// Success and failure both wait for WaitLoadLevelSignal before clearing the
				// indicator; on success the tutorial is marked seen and saved so the popup appears
				// only once.
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate{
					Loading.destroy();
					isConnecting_ = false;
					
					// 新規チュートリアルを更新
                    ISingleton<TutorialSaveData>.instance().updateNewTutorial( UiDollListScene.moniker );
					ISingleton<TutorialSaveData>.instance().save();
					
					// ポップアップさせる
					openDialog(OneButtonDialog.moniker, delegate() {
						 string text = 
							"所持しているドールはすべて\n" +
							"このページで確認できます。\n\n" +
							"アイコンをタップして、それぞれのドールの\n" +
							"強化や進化、装備変更ができます。";
						 
						 OneButtonDialog dialog = OneButtonDialog.instance();
						 dialog.setTitle( "ドール一覧" );
						 dialog.setText( text );
						 dialog.setOKButtonLabel( Language.text(2) );
					});
				}));
			}, (string error) => {
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate{
					Loading.destroy();
					isConnecting_ = false;
					openConnectErrorDialog(error);
				}));
			});
		}));
	}
	
	private void connectTutorial(Action resutlFunc, Action<string> errorFunc)
	{
		WebAPI webAPI = new WebAPI();
		Tutorial tutorial = new Tutorial(webAPI);
		
		// Queues the view request for tutorial 2 on webAPI; the connect call below sends it.
		tutorial.view(kTutorialId);
		
		webAPI.connect
		(
			Constant.Net.kAPIURL,
			null,
			(int code, Dictionary<string, object> result, byte[] raw) => {
				//------------------------------------------------------------
				//成功
				if (resutlFunc!=null) resutlFunc();
				//------------------------------------------------------------
			},
			(int code, string error, Dictionary<string, object> result) => {
				//------------------------------------------------------------
				//エラー
				string errorText = "";
				// Uses the message Tutorial maps to this error code, or the generic text 8 when
				// the code is unknown.
				if( Tutorial.getErrorData.ContainsKey(code) )
				{
					errorText = Tutorial.getErrorData[code];
				}
				else
				{
					errorText = Language.text(8);
				}
				//エラー
				errorFunc(errorText);
				//------------------------------------------------------------
			}
		);
	}
	
	//--------------------------------------------------------------
	//チュートリアル
	private void setupTutorial()
	{
		//新規のContentで無ければ終了
		if( ISingleton<TutorialSaveData>.instance().getNewTutorial(UiDollListScene.moniker) == false )
		{
			return;
		}
		
		// Reached only while this scene's tutorial is still marked new.
		setupConnectTutorial();
		return;
	}
}
}
