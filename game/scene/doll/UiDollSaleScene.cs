/*
 * Lets the player pick up to kSelectMax_ dolls and sell them. setupDollIconAll lays out one icon
 * per owned doll in a five-column grid, using pooled objects from GameObjectLoader. Each tap
 * toggles a doll in checkDollIconList_, which drives the count, coin and sale-button labels. The
 * sale button opens UiDollSaleconfWindow, and its Yes callback sends the sale; on success
 * resultSale updates money and saved data, releases the sold icons and calls init to rebuild.
 * isConnecting_ is the shared guard that blocks input while dialogs open, icons load or the
 * request runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.ngui;
using game.common.signal;
using game.data;
using game.dialog;
using game.net;
using game.net.api;
using game.util;
using game.save;
using game.character;
using game.scene.loader;
using game.scene.main;
using game.scene.loading;

namespace game.scene.doll
{
	public class UiDollSaleScene : SceneBase<UiDollSaleScene>
	{
		public readonly static SceneName moniker = (SceneName) "ui_doll_sale";

		/// <summary>
		/// Selection cap: reaching it greys every icon, and the count label shows it as the
		/// denominator.
		/// </summary>
		private const int kSelectMax_ = 10;

		[SerializeField] private GameObject dollIconPrefab_;
		[SerializeField] private GameObject scrollViewParent_;
		[SerializeField] private GameObject scrollViewInPanelParent_;
		[SerializeField] private GameObject dollHaveNumParent_;
		[SerializeField] private GameObject dollHaveMaxParent_;
		[SerializeField] private GameObject selectSozaiNumParent_;
		[SerializeField] private GameObject saleNumParent_;
		[SerializeField] private GameObject sortNameParent_;
		[SerializeField] private GameObject saleButtonParent_;
		[SerializeField] private GameObject corsolParent_;
		
		/// <summary>
		/// Set while a dialog is opening, icons are being built or the sale request is running; the
		/// handlers return early while it is true.
		/// </summary>
		private bool isConnecting_ = false;
		private List<GameObject> dollIconList_;
		private DollIconSetter dollIconSetter_;
		/// <summary>
		/// Selected dolls in tap order. It feeds the count label, the sale price and the server
		/// request, and is cleared only after a successful sale.
		/// </summary>
		private List<DollIconParam> checkDollIconList_;

		protected override bool	isRequireResident { get { return true; } }
		protected override string bgm { get { return "coach"; } }

		protected override void onStart(Parcels parcels)
		{
			checkDollIconList_ = new List<DollIconParam>();

			init ();
		}
		
		protected override void onUpdate()
		{
			UIPanel paneParent = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider collider = scrollViewInPanelParent_.GetComponent<BoxCollider>();

			float panelY = paneParent.clipOffset.y;
			// Keeps the scroll area's collider in step with scrolling, because its y follows the
			// panel's clipOffset. For example, a clipOffset.y of -240 moves the center to y =
			// -423.
			Vector3 center = new Vector3( 154.0f, -183.0f + panelY, 0.0f );

			collider.center = center;
		}

		protected override void onLeave()
		{
			string tag = GameObjectLoader.kTagDoll;
			GameObjectLoader.saveMasterParent (tag);
		}

		public void onBackButtonPressed()
		{
			// isConnecting_ stays set because the scene is being replaced, which also ignores a
			// second tap during the change.
			if (isConnecting_) return;
			isConnecting_ = true;
			
			changeScene (UiDollListScene.moniker, false);
		}

		public void onSaleButtonPressed()
		{
			if (isConnecting_) return;
			isConnecting_ = true;

			// isR becomes true if any selected doll has rare_ of 3 or more, which makes the
			// confirmation window add its warning line.
			bool isR = false;
			foreach( DollIconParam iconParam in checkDollIconList_ )
			{
				if( iconParam.doll_.data.rare_ >= 3 )
				{
					isR = true;
					break;
				}
			}

			int saleCoin = 0;
			{
				List<long> uidList = new List<long>();
				foreach( DollIconParam iconParam in checkDollIconList_ )
				{
					uidList.Add( iconParam.doll_.id );
				}
				saleCoin = Calculation.getSaleDollCoin( uidList );
			}

			UILabel coinLabel = saleNumParent_.GetComponent<UILabel>();
			// The parcels are delivered before openDialog so the window's onStart can read them.
			Parcels parcels = new Parcels();
			parcels.add( Parcel.create<bool> ("isDoll", true) );
			parcels.add( Parcel.create<bool> ("isR", isR) );
			parcels.add( Parcel.create<int> ("coinNum", saleCoin ) );
			delivery (UiDollSaleconfWindow.moniker, parcels);
			
			// The guard is cleared once the window has opened. Only Yes leads on to the sale; No
			// does nothing here.
			openDialog(UiDollSaleconfWindow.moniker, () => {
				isConnecting_ = false;
				
				GameObject obj = GameObject.Find(UiDollSaleconfWindow.moniker.name);
				UiDollSaleconfWindow window = obj.GetComponent<UiDollSaleconfWindow>();
				window.setCallBackYes( () => {
					setupConnectSale();
				});
				window.setCallBackNo( () => {
				});
			});
		}

		public void onDollIconButtonPressed(DollIconParam iconParam)
		{
			if( isConnecting_ == true ) return;

			// Unchecking is always allowed, but a new selection is refused once kSelectMax_ dolls
			// are checked.
			if( iconParam.isCheck_ == false && checkDollIconList_.Count >= kSelectMax_ ) {
				return;
			}

			playMetaSe( "sse_0011" , true );
			playMetaSe( "sse_0032" , true );

			iconParam.isCheck_ = !iconParam.isCheck_;

			// Searches by doll id rather than by reference, and only adds or removes when that
			// keeps the list free of duplicates.
			int delIndex = -1;
			{
				int count = 0;
				foreach( DollIconParam param in checkDollIconList_ )
				{
					if( param.doll_.id == iconParam.doll_.id )
					{
						delIndex = count;
						break;
					}
					count++;
				}
			}

			if( iconParam.isCheck_ == false ) {
				if( delIndex >= 0 ) {
					checkDollIconList_.RemoveAt( delIndex );
				}

			} else if( iconParam.isCheck_ == true ) {
				if( delIndex < 0 ) {
					checkDollIconList_.Add( iconParam );
				}
			}

			// Relies on id_ matching the icon's position in dollIconList_, which setupDollIconAll
			// and setupSort both maintain.
			GameObject dollIcon = dollIconList_[iconParam.id_];
			dollIconSetter_.setupCheck( dollIcon , iconParam.isCheck_ );

			if( iconParam.isCheck_ )
			{
				// Reaching the cap greys every icon; otherwise only the tapped icon is greyed to
				// mark it as checked.
				if( checkDollIconList_.Count >= kSelectMax_ ) {
					foreach( GameObject obj in dollIconList_ ) {
						dollIconSetter_.setupColor( obj , new Color(0.5f , 0.5f , 0.5f));
					}
				} else {
					dollIconSetter_.setupColor( dollIcon , new Color(0.5f , 0.5f , 0.5f));
				}
				
			} else {

				// A count of kSelectMax_-1 means the list was full before this uncheck, for
				// example 10 dropping to 9. In that case every icon greyed by the cap is restored,
				// except checked, favorite and equipped ones, which stay grey.
				if( checkDollIconList_.Count == kSelectMax_-1 ) {
					foreach( GameObject obj in dollIconList_ ) {
						DollIconParam param = obj.GetComponent<DollIconParam>();
						if( param.isCheck_ || param.doll_.isFavorite || param.isEquip_ ) continue;

						dollIconSetter_.setupColor( obj , new Color(1.0f , 1.0f , 1.0f));
					}
				} else {
					dollIconSetter_.setupColor( dollIcon , new Color(1.0f , 1.0f , 1.0f));
				}
			}
			
			setupDollIconSelectNum ();
			setupSaleCoin ();
			setupSaleButton ();
		}

		public void onDollIconButtonHoldPressed(GameObject obj)
		{
			if( isConnecting_ == true ) return;
			
			UIDragScrollView drag = obj.GetComponent<UIDragScrollView>();
			// Ignores holds that happen while the list is being dragged.
			if (!drag.scrollView.isDragging) {

				GameObject confirmObj = GameObject.Find (UiDollDetailWindow.moniker.name);
				// The static isOpen flag plus the Find check keep a second detail window from
				// opening. The flag is cleared from the window's back callback.
				if (confirmObj == null && !UiDollDetailWindow.isOpen) {
					UiDollDetailWindow.isOpen = true;

					var param = obj.GetComponent<DollIconParam> ();

					openDialog (UiDollDetailWindow.moniker, () => {
					
						GameObject window = GameObject.Find (UiDollDetailWindow.moniker.name);
						var dollWindow = window.GetComponent<UiDollDetailWindow> ();
						dollWindow.play (param.doll_);
						dollWindow.setCallbackBack (() => {
							UiDollDetailWindow.isOpen = false;
						});
					});
				}
			}
		}

		public void onSortButtonPressed()
		{
			if (isConnecting_) return;
			isConnecting_ = true;
			
			// After a new sort type is chosen, the sort label and the grid order are refreshed.
			openDialog(UiDollSortWindow.moniker, () => {
				isConnecting_ = false;
				
				GameObject obj = GameObject.Find(UiDollSortWindow.moniker.name);
				UiDollSortWindow window = obj.GetComponent<UiDollSortWindow>();
				window.setCallbackSetSortType( () => {
					
					playMetaSe( "sse_0011" , true );
					playMetaSe( "sse_0032" , true );

					setupSortName();
					setupSort();
				});
			});
		}
		
		/// <summary>
		/// Runs on start and again after each sale. The icon build is a coroutine that waits a
		/// frame, so the labels below are set before the icons exist. They read only PlayerParam
		/// and checkDollIconList_.
		/// </summary>
		private void init()
		{
			isConnecting_ = false;
			
			corsolParent_.SetActive (false);

			StartCoroutine (setupDollIconAll());

			setupDollHaveLabel ();
			setupDollIconSelectNum ();
			setupSaleCoin ();
			setupSortName ();
			setupSaleButton ();
		}

		private void setupConnectSale()
		{
			// Starts one frame later. isConnecting_ stays set until WaitLoadLevelSignal finishes,
			// on both the success and the error path, so no input is taken while the request is in
			// flight.
			StartCoroutine (waitSignal (new FrameSignal (1), () => {
				Loading.showConnecting ();
				isConnecting_ = true;

				connectSale (( Dictionary<string,object> result ) => {
					resultSale (result, () => {
						StartCoroutine (waitSignal (new WaitLoadLevelSignal(), () => {
							Loading.destroy ();
							isConnecting_ = false;

							openDialog (OneButtonDialogS.moniker, () => {
								OneButtonDialogS msgDialog = SceneBase<OneButtonDialogS>.instance ();
								msgDialog.setTitle (Language.text (3));
								msgDialog.setText ("ドールを売却しました");
								msgDialog.setOKButtonLabel (Language.text (2));
								msgDialog.onOK += (MonoBehaviour button) => {

								};
							});
						}));
					});

				}, ( string error ) => {
					StartCoroutine (waitSignal (new WaitLoadLevelSignal(), () => {
						Loading.destroy ();
						isConnecting_ = false;
						openConnectErrorDialog (error);
					}));
				});
			}));
		}

		/// <summary>
		/// Rebuilds the id list and price from the current selection, queues a buy call on the Unit
		/// object and sends it with web.connect. On success the buy result is passed on. On failure
		/// the status code is mapped to a message through getErrorData, falling back to
		/// Language.text(8) for unknown codes.
		/// </summary>
		private void connectSale( Action<Dictionary<string,object>> resutlFunc , Action<string> errorFunc )
		{
			/*売却処理*/
			var web = new WebAPI();
			var unit = new global::game.net.api.Unit(web);
			
			List<long> uidList = new List<long>();
			foreach( DollIconParam iconParam in checkDollIconList_ )
			{
				uidList.Add( iconParam.doll_.id );
			}

			int price = Calculation.getSaleDollCoin( uidList );
			
			unit.buy(
				uidList,
				price
			);
			
			web.connect(
				url: global::game.Constant.Net.kAPIURL,
				parameters: null, successFunc: ( int code , global::System.Collections.Generic.Dictionary<string, object> result, byte[] raw ) => {

					if(resutlFunc != null) 
					{
						resutlFunc (unit.result ("buy"));
					}
				},
				failureFunc: ( int code , string error, global::System.Collections.Generic.Dictionary<string, object> result ) => {
					string message = string.Empty;
					if(global::game.net.api.Unit.getErrorData.ContainsKey(code) ) {
						message = global::game.net.api.Unit.getErrorData[code];
					} else {
						message = Language.text(8);
					}

					errorFunc( message );
				}
			);
		}

		private void resultSale( Dictionary<string,object> result, Action finishFunc )
		{
			// The cast requires result to hold key m as a boxed long; a missing key or another
			// type throws before anything is updated.
			long money = (long)result["m"];
			
			Dictionary<string,object> dict = new Dictionary<string, object>();
					dict.Add("money" , money );
			PlayerParam.instance().setMoney (dict);

			UiResidentScene resident = SceneBase<UiResidentScene>.instance ();
			resident.updateMoneyNum ();

			///////////////////////
			// 所持ドールの更新
			NewContentSaveData save = ISingleton<NewContentSaveData>.instance();
				
			// Each sold doll is removed from the saved unit data and from the player's doll list
			// before the save, so the rebuild in init no longer sees it.
			foreach( DollIconParam iconParam in checkDollIconList_ )
			{
				save.removeUnit( iconParam.doll_.id );

				PlayerParam.instance().GetDolls().Remove( iconParam.doll_ );
			}
			save.save ();
			///////////////////////
			
			string tag = GameObjectLoader.kTagDoll;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent( tag );
			// Each sold doll's icon object is passed to setUnusedList, and then the pool parent is
			// saved back under the doll tag.
			foreach( DollIconParam iconParam in checkDollIconList_ )
			{
				preItem.setUnusedList( iconParam.gameObject );
			}
			GameObjectLoader.saveMasterParent (tag);
			
			// Clearing comes before init, so the rebuilt grid and labels start with nothing
			// selected.
			checkDollIconList_.Clear ();

			init ();
			
			if( finishFunc != null ) {
				finishFunc();
			}
		}

		IEnumerator setupDollIconAll()
		{
			Loading.showConnecting ();
			// Input stays blocked from here until the end of the coroutine, where the loading
			// indicator is removed.
			isConnecting_ = true;
			
			dollIconSetter_ = new DollIconSetter ();

			string tag = GameObjectLoader.kTagDoll;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent( tag );
			Utility.setLayer (preItem.Parent_, scrollViewParent_.layer);
			
			// Reparents the pool's parent under the scroll view, with the scroll view's layer,
			// zero position and unit scale, so icon positions are relative to the scroll view.
			preItem.Parent_.transform.parent = scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;
			
			yield return new WaitForEndOfFrame ();

			List<Kajitama> kajitamaList = PlayerParam.instance().GetDolls();
			
			int dollNum = kajitamaList.Count;
			// If getUseList returns fewer pooled icons than dollNum, the loop instantiates the
			// rest from dollIconPrefab_ and appends them.
			dollIconList_ = preItem.getUseList( dollNum );

			for (int i = 0; i < dollNum; i++) 
			{
				Kajitama doll = kajitamaList [i];

				// Five columns, 120 units apart. For i = 7, x = -136 + 2*120 = 104 and y = 48 -
				// 1*120 = -72.
				int x = -136 + ((i % 5) * 120);
				int y = 48 - ((i / 5) * 120);

				Vector3 iconPos = new Vector3 (x, y, 0.0f);

				GameObject dollIconObj = null;

				if( i < dollIconList_.Count )
				{
					dollIconObj = dollIconList_[i];

				} else {

					dollIconObj = GameObject.Instantiate(dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					dollIconObj.transform.parent = preItem.Parent_.transform;
					dollIconList_.Add( dollIconObj );
				}

				dollIconObj.transform.localPosition = iconPos;
				dollIconObj.transform.localScale = new Vector3( 0.9f , 0.9f , 0.9f );

				DollIconParam iconParam = dollIconObj.GetComponent<DollIconParam>();

				if( iconParam == null )
				{
					iconParam = dollIconObj.AddComponent<DollIconParam>();
				}

				iconParam.id_ = i;
				iconParam.doll_ = doll;
				iconParam.isEquip_ = PlayerParam.instance().getIsPartyMember (doll);
				iconParam.isCheck_ = false;
				
				UIButton button = dollIconObj.GetComponent<UIButton>();
				// Clears any click handler left on a reused icon, so one tap does not call
				// onDollIconButtonPressed more than once.
				button.onClick.Clear();
				setButtonCallback( button , "onDollIconButtonPressed", iconParam, 1, 0);
				
				UIDragScrollView dragScrollView = dollIconObj.GetComponent<UIDragScrollView>();
				if( dragScrollView == null ) {
					dragScrollView = dollIconObj.AddComponent<UIDragScrollView>();
				}
				dragScrollView.scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				
				dollIconSetter_.setup( dollIconObj , iconParam , true , preItem.IsSetting_);
				
				dollIconSetter_.setupHoldButton( dollIconObj , onDollIconButtonHoldPressed);

				// isCheck_ was just set to false, so only equipped or favorite dolls are greyed
				// here and have their button turned off.
				bool isDisable = false;
				if( iconParam.isEquip_ || iconParam.isCheck_ || iconParam.doll_.isFavorite )
				{
					isDisable = true;
				}
			
				if ( isDisable ) {
					dollIconSetter_.setupColor( dollIconObj, new Color( 0.5f, 0.5f, 0.5f ) );
					dollIconSetter_.setupButtonActive( dollIconObj , false );

				}
				else
				{
					dollIconSetter_.setupColor( dollIconObj, new Color( 1.0f, 1.0f, 1.0f ) );
					dollIconSetter_.setupActive( dollIconObj , true );
				}
			}
			
			// Saves NewContentSaveData only when the icon setter reports IsClearNew_.
			if (dollIconSetter_.IsClearNew_) {
				
				NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance ();
				newContent.save ();
			}

			preItem.IsSetting_ = true;

			setupSort();
			
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			// 20件以下の場合はスルール禁止
			if( dollIconList_.Count <= 20 )
			{
				scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}

			Loading.destroy ();
			isConnecting_ = false;
		}

		IEnumerator setupDollIconAnimationAll()
		{
			// Plays a pop-in on each icon in turn. Each icon starts at scale zero and grows to 0.9
			// over about kTime seconds, and the final assignment snaps it to exact size after the
			// eased loop.
			foreach (GameObject obj in dollIconList_) 
			{
				obj.transform.localScale = Vector3.zero;
				obj.SetActive (true);

				yield return new WaitForEndOfFrame ();
				
				const float kTime = 0.04f;
				float time = kTime;
				while( time > 0.0f )
				{
					float t = Easing.ease( Easing.time( time, kTime ));
					time -= Time.deltaTime;
					
					obj.transform.localScale = new Vector3( 0.9f, 0.9f, 0.9f ) * t;
					
					yield return new WaitForEndOfFrame ();
				}
				
				obj.transform.localScale = new Vector3( 0.9f, 0.9f, 0.9f );
			}
		}

		private void setupDollHaveLabel()
		{
			UILabel haveLabel = dollHaveNumParent_.GetComponent<UILabel> ();
			haveLabel.text = PlayerParam.instance().GetDolls().Count.ToString();

			UILabel maxLabel = dollHaveMaxParent_.GetComponent<UILabel> ();
			maxLabel.text = PlayerParam.instance().getHaveMaxDoll().ToString();
		}

		private void setupDollIconSelectNum()
		{
			UILabel numLabel = selectSozaiNumParent_.GetComponent<UILabel> ();
			numLabel.text = checkDollIconList_.Count + "/" + kSelectMax_;
		}

		private void setupSaleCoin()
		{
			int saleCoin = 0;
			{
				List<long> idList = new List<long>();
				foreach( DollIconParam doll in checkDollIconList_ )
				{
					idList.Add( doll.doll_.id );
				}
				
				saleCoin = Calculation.getSaleDollCoin( idList );
			}
			
			UILabel numLabel = saleNumParent_.GetComponent<UILabel> ();
			numLabel.text = Number.makeCommaValue( saleCoin );
		}

		private void setupSortName()
		{
			SortSupporter support = new SortSupporter ();

			UILabel sortText = sortNameParent_.GetComponent<UILabel> ();
			sortText.text = support.getSortTypeName (SortSupporter.DollSortType_);
		}

		/// <summary>
		/// The sale button's collider and colour follow the selection. It is enabled with a tinted
		/// sprite when at least one doll is checked; otherwise it is disabled and grey.
		/// </summary>
		private void setupSaleButton()
		{
			UIButton button = saleButtonParent_.GetComponent<UIButton> ();
			button.duration = 0.0f;

			if (checkDollIconList_.Count > 0) {
				var collider = saleButtonParent_.GetComponent<BoxCollider> ();
				collider.enabled = true;
				var sprite = saleButtonParent_.GetComponent<UI2DSprite> ();
				sprite.color = new Color (1.0f, 0.6156863f, 0.5882353f);
			}
			else
			{
				var collider = saleButtonParent_.GetComponent<BoxCollider> ();
				collider.enabled = false;

				var sprite = saleButtonParent_.GetComponent<UI2DSprite> ();
				sprite.color = new Color (0.5f, 0.5f, 0.5f);
			}
		}

		private void setupSort()
		{
			SortSupporter support = new SortSupporter ();
			// Puts icons back on the same five-column grid in sorted order and reassigns id_ to
			// each new position. It then replaces dollIconList_, so id_ keeps indexing it
			// correctly.
			List<GameObject> iconList = support.getSortDollIconObjectList (dollIconList_);
			
			for (int i = 0; i < iconList.Count; i++) {
				
				int x = -136 + ((i % 5) * 120);
				int y = 48 - ((i / 5) * 120);								
				iconList[i].transform.localPosition = new Vector3( x, y, 0.0f );
				
				DollIconParam iconParam = iconList[i].GetComponent<DollIconParam>();
				iconParam.id_ = i;
			}
			
			dollIconList_ = iconList;
		}
	}
}
