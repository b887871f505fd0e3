/*
 * Shows a horizontally paged detail view of every master shrine entry and lets the player make the
 * centred entry their partner. A coroutine builds one panel per entry. It also adds a dummy copy
 * of the last entry on the far left and of the first entry on the far right, so scrolling past
 * either end lands on a dummy and then jumps to the matching real panel, which makes the pages
 * loop. The arrow buttons and the drag-end callback all update selectMikoID_, centre a panel
 * through MoveToCenterScroll, and then refresh the page marks and the button state. isConnecting_
 * blocks all input while loading or while waiting on the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.language;
using game.scene;
using game.data;
using game.save;
using game.net;
using game.net.api;

using daltalor;
using game.scene.loading;
using game.dialog;
using game.util;

namespace game.scene.miko
{
	//巫女詳細シーン
	public class MikoDetailScene2 : SceneBase<MikoDetailScene2>
	{
		//! モニカ
		public static readonly SceneName moniker = "mikoDetailScene2";

		//! 通信中フラグ
		private bool isConnecting_ = false;
		
		//! 巫女詳細NGUIプレファブ
		[SerializeField]
		private GameObject mikoDetailWakuPrefab_;
		
		//! 巫女詳細NGUI親オブジェクト
		[SerializeField]
		private GameObject mikoDetailWakuParent_;
		
		//! 印プレファブ
		[SerializeField]
		private GameObject markPointPrefab_;
		
		//! 印の親オブジェクト
		[SerializeField]
		private GameObject markPointParent_;
		
		//! 印オブジェクトリスト
		private List<GameObject> markPointList_;
		
		//! 巫女詳細オブジェクトリスト
		private List<GameObject> mikoDetailWakuObjList_;

		//! 巫女ID
		private int selectMikoID_;

		//! 中央寄せ
		private MoveToCenterScroll moveToCenter;

		//! スクロール左（最右端巫女ループ用）
		private bool enableWarpRight_;

		//! スクロール右（最左端巫女ループ用）
		private bool enableWarpLeft_;

		//! パートナー変更フラグ (戻るボタンにて使用)
		private bool isPartnerChange_;
		
		//! 常駐必要か
		protected override bool isRequireResident {
			get { return true; }
		}

		//BGM
		protected override string bgm {
			get { return "coach"; }
		}

		/** 開始 */
		protected override void onStart (Parcels parcels)
		{
			// The received value is used both as the index into mikoDetailWakuObjList_ of the
			// panel to centre (0 is the left dummy, 1..N the real panels) and as the shrine key
			// compared with the partner ID and the mark keys.
			Parcel selectMikoID = parcels.get ("selectMikoID");
			selectMikoID_ = selectMikoID.obtain<int>(1);

			init();
		}
		
		/** 更新 */
		protected override void onUpdate ()
		{	
		}
		
		/** 終了 */
		protected override void onLeave ()
		{
		}
		
		//! もどる
		public void onBackButtonPressed ()
		{
			if( isConnecting_ == false )
			{
				Parcels parcels = new Parcels ();
				// isPartnerChange_ is true once a partner was set during this visit, so the list
				// scene can pass it on.
				parcels.add (Parcel.create ("isPartnerChange", isPartnerChange_));

				delivery(MikoListScene.moniker, parcels);
				changeScene(MikoListScene.moniker, false);
			}
		}

		//! パートナーにする
		public void onPartnerButtonPressed ()
		{
			if( isConnecting_ == false )
			{	
				setupConnectSetPartner ();
			}
		}

		//! 右へ切り替えボタン押下接続
		public void onChangeRightButtonPressed ()
		{
			if( isConnecting_ == false )
			{
				// A warp still pending from the last move is applied first, so the new scroll
				// starts from a real panel rather than from a dummy.
				if( enableWarpRight_ || enableWarpLeft_ )
				{
					onMoveCenterFinished ();
				}

				int selectID = selectMikoID_ + 1;
				// Count - 2 is the number of real panels N. With N = 5 and 5 selected, the target
				// is 6, the right dummy showing the first entry; selectMikoID_ becomes 1, and
				// enableWarpLeft_ makes onMoveCenterFinished jump to the real first panel when the
				// scroll ends.
				if( mikoDetailWakuObjList_.Count - 2 < selectID ) //ダミー含む
				{
					selectMikoID_ = 1;
					enableWarpLeft_ = true;
				}
				else
				{
					selectMikoID_ = selectID;
				}

				// Scrolls to selectID rather than selectMikoID_, so on a wrap the animation
				// reaches the dummy before the jump.
				moveToCenter.update( mikoDetailWakuObjList_[selectID] );
				// Refreshes the page marks and the partner button for the new selection.
				setupScrollDragEnd();
			}
		}
		
		//! 左へ切り替えボタン押下接続
		public void onChangeLeftButtonPressed ()
		{
			if( isConnecting_ == false )
			{
				if( enableWarpRight_ || enableWarpLeft_ )
				{
					onMoveCenterFinished ();
				}

				int selectID = selectMikoID_ - 1;
				// Going left from 1 targets index 0, the left dummy showing the last entry;
				// selectMikoID_ becomes N, and enableWarpRight_ schedules the jump to the real
				// last panel.
				if( 1 > selectID )
				{
					selectMikoID_ = mikoDetailWakuObjList_.Count - 2; //ダミー含む
					enableWarpRight_ = true;
				}
				else
				{
					selectMikoID_ = selectID;
				}

				moveToCenter.update( mikoDetailWakuObjList_[selectID] );
				setupScrollDragEnd();
			}
		}

		//スクロールドラッグ後コールバック
		private void onScrollDragFinished()
		{
			if( isConnecting_ == false )
			{
				if( enableWarpRight_ || enableWarpLeft_ )
				{
					onMoveCenterFinished ();
				}

				//移動処理の強制指定(位置ぶれ対策)
				float mikoDetailLocalPos_X = mikoDetailWakuParent_.transform.localPosition.x;

				//巫女ＩＤ

				int selectID = selectMikoID_;

				//値を弄っていいのは１ページ実装時のみ
				if( mikoDetailLocalPos_X < (-640*(selectID-1)) )
				{
					// Panel k rests near parent x = -640*(k-1), so a parent x left of that means
					// the drag headed for the next panel. With 3 selected the threshold is -1280,
					// and ending at -1400 advances to 4. Only one page moves per drag, however far
					// the drag went.
					selectID += 1;
					if( mikoDetailWakuObjList_.Count - 2 < selectID ) //ダミー含む
					{
						selectMikoID_ = 1;
						enableWarpLeft_ = true;
					}
					else
					{
						selectMikoID_ = selectID;
					}
					
					moveToCenter.update( mikoDetailWakuObjList_[selectID] );
					setupScrollDragEnd();
				}
				else if( mikoDetailLocalPos_X > (-640*(selectID-1)) )
				{
					// The drag ended right of the resting spot, so the selection steps back one
					// panel and wraps through the left dummy the same way the left button does.
					selectID -= 1;
					if( 1 > selectID )
					{
						selectMikoID_ = mikoDetailWakuObjList_.Count - 2; //ダミー含む
						enableWarpRight_ = true;
					}
					else
					{
						selectMikoID_ = selectID;
					}

					moveToCenter.update( mikoDetailWakuObjList_[selectID] );
					setupScrollDragEnd();
				}
			}
		}

		//中央移動完了後コールバック
		private void onMoveCenterFinished()
		{
			if( isConnecting_ == false )
			{
				//折り返し処理開始
				if( enableWarpRight_ == true )
				{
					enableWarpRight_ = false;

					Vector3 pos = mikoDetailWakuParent_.transform.localPosition;
					// Moves the parent and the panel clip offset onto the real last panel, which
					// sits at local x 640*(N-1) with N = Count - 2. With N = 5, x = -2560 + 29 =
					// -2531 and clipOffset = (2560, 0). Shifting both by the same amount keeps the
					// clipped area where it was on screen.
					pos.x = (-640) * ( mikoDetailWakuObjList_.Count - 3 ) + 29; //ダミー２＋０オリジン１
					mikoDetailWakuParent_.transform.localPosition = pos;

					UIPanel panel = mikoDetailWakuParent_.GetComponent<UIPanel>();
					panel.clipOffset = new Vector2( 640 * ( mikoDetailWakuObjList_.Count - 3 ), 0.0f ); //ダミー２＋０オリジン１
				}
				else if( enableWarpLeft_ == true )
				{
					enableWarpLeft_ = false;

					Vector3 pos = mikoDetailWakuParent_.transform.localPosition;
					// An x of 29 with a zero clip offset is the rest state for the real first
					// panel at local x 0; the right wrap adds the same 29.
					pos.x = 29; //０オリジン１
					mikoDetailWakuParent_.transform.localPosition = pos;

					UIPanel panel = mikoDetailWakuParent_.GetComponent<UIPanel>();
					panel.clipOffset = new Vector2( 0.0f, 0.0f );
				}
			}
		}

		/* カスタムメソッド */
		
		//初期化
		private void init ()
		{
			//通信フラグ初期化
			isConnecting_ = false;

			//パートナー変更フラグ初期化
			isPartnerChange_ = false;

			//全ての巫女詳細生成
			StartCoroutine (setupMikoDetailWakuObjAll());
		}

		//サーバーへ接続（パートナー設定）
		private void setupConnectSetPartner ()
		{
			//フレーム待機後接続開始
			StartCoroutine (waitSignal (new FrameSignal (1), () => {
				// 通信待機表示
				Loading.showConnecting();
				// Blocks buttons and drag handling until one of the two reply paths clears it.
				isConnecting_ = true;
				
				connectSetPartner( selectMikoID_
				, () => {
					//接続後画面解放
					StartCoroutine (waitSignal (new WaitLoadLevelSignal(), () => {
						
						Loading.destroy();
						isConnecting_ = false;
						
						// The partner is stored in PlayerParam only in the dialog's open callback,
						// after the server accepted it. The refresh then disables the partner
						// button because the selection now equals the partner.
						openDialog( OneButtonDialogS.moniker ,() => {

							//パートナー設定
							PlayerParam.instance().setPartnerMikoId(selectMikoID_);

							//パートナー変更フラグ
							isPartnerChange_ = true;

							//表示更新
							setupScrollDragEnd();

							int pID = PlayerParam.instance().getPartnerMikoId();
							OneButtonDialogS dialog = OneButtonDialogS.instance();
							dialog.setTitle("パートナー");
							// The stored partner ID, which was just set to selectMikoID_, is the
							// shrine key for the name.
							dialog.setText(MasterParam.instance().GetMasterShrineData().shrine[pID].mikoName + "をパートナーにしました。" );
							dialog.setOKButtonLabel(Language.text(2));
						} );
					}));
				} ,
				(string error) => {
					//接続後画面解放
					StartCoroutine (waitSignal (new WaitLoadLevelSignal(), () => {
						
						Loading.destroy();
						isConnecting_ = false;
						
						// On failure, the local partner and isPartnerChange_ stay unchanged.
						openConnectErrorDialog( error );
					}));
				} );
			}));
		}
		
		//パートナー巫女設定の接続処理
		private void connectSetPartner( int mikoID ,System.Action resultFunc, System.Action<string> errorFunc )
		{	
			WebAPI api = new WebAPI ();
			Shrine shrine = new Shrine (api);

			shrine.setPartner (mikoID);

			// The success reply body is not read; it only triggers resultFunc.
			api.connect (game.Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) => {
				if (resultFunc != null) {
					resultFunc ();
				}
			}, (int code, string error, Dictionary<string, object> result) => {
				string errorCode = string.Empty;
				// Error codes found in Shrine.getErrorData map to their message, and any other
				// code falls back to Language.text(8).
				if( Shrine.getErrorData.ContainsKey(code) ){
					errorCode = Shrine.getErrorData[code];
				}else{
					errorCode = Language.text(8);
				}
				errorFunc(errorCode);
			});
		}
		
		//全ての巫女詳細生成
		private IEnumerator setupMikoDetailWakuObjAll ()
		{
			// 通信待機表示
			Loading.showConnecting();
			// Input stays blocked until the end of this coroutine.
			isConnecting_ = true;

			enableWarpRight_ = false;
			enableWarpLeft_ = false;

			mikoDetailWakuObjList_ = new List<GameObject>();

			//巫女データの取得
			ShrineDataSet shrineSet = MasterParam.instance ().GetMasterShrineData ();

			//リスト作成
			List<int> mikoIDList = new List<int> ();
			// The key order of the shrine dictionary decides the panel order and the mark order,
			// and setupArrayMark walks the same keys. At least one entry is needed, because the
			// first and last IDs are read for the dummies.
			foreach( int key in shrineSet.shrine.Keys ){
				mikoIDList.Add (key);
			}
			
			yield return new WaitForEndOfFrame ();

			//ダミー（左）、本物巫女、ダミー（右）の順で生成
			//巫女一覧描画
			GameObject mikoDetailWakuObjDummy1 = Instantiate(mikoDetailWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
			mikoDetailWakuObjDummy1.transform.parent = mikoDetailWakuParent_.transform;
			// The left dummy sits one page before the first real panel at x 0 and shows the last
			// entry.
			mikoDetailWakuObjDummy1.transform.localPosition = new Vector3(-640, 0.0f, 0.0f); 
			mikoDetailWakuObjDummy1.transform.localScale = Vector3.one;
			mikoDetailWakuObjDummy1.setLayer(mikoDetailWakuParent_.layer);
			mikoDetailWakuObjList_.Add( mikoDetailWakuObjDummy1 );

			//ダミー設定
			setupMikoDetailWakuObj(mikoDetailWakuObjDummy1, mikoIDList[ mikoIDList.Count - 1 ] );

			//巫女一覧描画
			for (int i=0; i<mikoIDList.Count; i++) {
				GameObject mikoDetailWakuObj = Instantiate(mikoDetailWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				mikoDetailWakuObj.transform.parent = mikoDetailWakuParent_.transform;
				// Real entry i sits at x = 640*i and at list index i + 1; the offset of one comes
				// from the dummy at index 0.
				mikoDetailWakuObj.transform.localPosition = new Vector3(640*i, 0.0f, 0.0f); 
				mikoDetailWakuObj.transform.localScale = Vector3.one;
				mikoDetailWakuObj.setLayer(mikoDetailWakuParent_.layer);
				mikoDetailWakuObjList_.Add( mikoDetailWakuObj );
				
				//オブジェクト設定
				setupMikoDetailWakuObj(mikoDetailWakuObj, mikoIDList[i] );
			}

			//巫女一覧描画
			GameObject mikoDetailWakuObjDummy2 = Instantiate(mikoDetailWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
			mikoDetailWakuObjDummy2.transform.parent = mikoDetailWakuParent_.transform;
			// The right dummy follows the last real panel and shows the first entry.
			mikoDetailWakuObjDummy2.transform.localPosition = new Vector3(640 * mikoIDList.Count, 0.0f, 0.0f); 
			mikoDetailWakuObjDummy2.transform.localScale = Vector3.one;
			mikoDetailWakuObjDummy2.setLayer(mikoDetailWakuParent_.layer);
			mikoDetailWakuObjList_.Add( mikoDetailWakuObjDummy2 );

			//ダミー設定
			setupMikoDetailWakuObj(mikoDetailWakuObjDummy2, mikoIDList[ 0 ] );

			//ダミーコライダー無効化
			BoxCollider collider1 = mikoDetailWakuObjDummy1.GetComponent<BoxCollider>();
			// Disabling the dummy colliders keeps NGUI from sending touches to them.
			collider1.enabled = false;

			BoxCollider collider2 = mikoDetailWakuObjDummy2.GetComponent<BoxCollider>();
			collider2.enabled = false;
			
			//中央移動期
			moveToCenter = new MoveToCenterScroll( mikoDetailWakuParent_
			                                      , new UIScrollView.OnDragFinished(onScrollDragFinished)
			                                      , new System.Action(onMoveCenterFinished) );
			// moveToCenter needs the full list, so it is created only after every panel exists;
			// selectMikoID_ picks the panel centred first.
			moveToCenter.init( mikoDetailWakuObjList_[selectMikoID_] );
			
			//複数画像マーク作製
			initArrayMark ();

			//ドラッグ後処理
			setupScrollDragEnd ();
			
			// 通信待機表示の消去
			Loading.destroy();
			isConnecting_ = false;
			
			yield break;
		}
		
		//巫女詳細ウィンドウ生成
		private void setupMikoDetailWakuObj( GameObject obj, int mikoID )
		{
			// Both lookups index by mikoID, so that key must exist in the master shrine data and
			// in the love levels.
			ShrineData sData = MasterParam.instance().GetMasterShrineData ().shrine [mikoID];
			Level love = PlayerParam.instance().getMikoLove()[mikoID];

			MikoDetailItem mikoDetailItem = obj.GetComponent<MikoDetailItem> ();
			mikoDetailItem.setup (sData, love, createTexAndSprite);
		}
		
		//複数画像マーク作製
		private void initArrayMark()
		{
			// There is one mark per real panel; the two dummies get none.
			int mikoNum = mikoDetailWakuObjList_.Count - 2;
			markPointList_ = new List<GameObject>();
			
			for (int i = 0; i < mikoNum; i++) 
			{
				GameObject markPoint = Instantiate(markPointPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				markPoint.layer = markPointParent_.layer;
				markPoint.transform.parent = markPointParent_.transform;
				
				Vector3 pos = Vector3.zero;
				// Spaces the marks 24 apart and centres them on zero. With 5 marks, x is -48, -24,
				// 0, 24, 48.
				pos.x += i*24 - (mikoNum-1)*12;
				
				markPoint.transform.localPosition = pos;
				markPoint.transform.localScale = Vector3.one;
				markPointList_.Add( markPoint );
				
				GameObject markOn = markPoint.transform.FindChild("mark_on").gameObject;
				// Every mark starts off; setupArrayMark lights the current one.
				markOn.SetActive(false);
				UI2DSprite markOnSprite = markOn.GetComponent<UI2DSprite>();
				markOnSprite.depth = 6;
				
				GameObject markOff = markPoint.transform.FindChild("mark_off").gameObject;
				markOff.SetActive(true);
				UI2DSprite markOffSprite = markOff.GetComponent<UI2DSprite>();
				markOffSprite.depth = 6;
			}
		}

		//印切り替え処理
		private void setupArrayMark()
		{
			int markNum = 0;

			// markNum counts the keys before selectMikoID_, which gives its position in the key
			// order used for the marks. With keys 1, 2, 3 and 3 selected, markNum is 2.
			foreach( int key in MasterParam.instance().GetMasterShrineData().shrine.Keys ){
				if( selectMikoID_ == key ){
					break;
				}
				markNum ++;
			}

			//全ての印を非表示で
			GameObject markOn;
			GameObject markOff;

			// Every mark is reset first, so only the current mark stays lit.
			foreach( GameObject obj in markPointList_ ){
				markOn = obj.transform.FindChild("mark_on").gameObject;
				markOn.SetActive(false);
				
				markOff = obj.transform.FindChild("mark_off").gameObject;
				markOff.SetActive(true);
			}
			
			markOn = markPointList_[ markNum ].transform.FindChild("mark_on").gameObject;
			markOn.SetActive(true);
			
			markOff = markPointList_[ markNum ].transform.FindChild("mark_off").gameObject;
			markOff.SetActive(false);
		}

		//スクロール操作後の表示切り替え処理
		private void setupScrollDragEnd()
		{
			//印を切り替え
			setupArrayMark ();

			//パートナーボタンisEnableを更新
			GameObject leftTopObj = ngui.transform.FindChild("LeftTop").gameObject;
			// The button "btn_l" under "LeftTop" is disabled while the shown entry is already the
			// partner, so the same partner cannot be set again.
			GameObject backButtonObj = leftTopObj.transform.FindChild("btn_l").gameObject;
			UIButton uIButton = backButtonObj.GetComponent<UIButton>();

			int partnerMikoId = PlayerParam.instance().getPartnerMikoId();
			if( selectMikoID_== partnerMikoId )
			{
				uIButton.isEnabled = false;
			}
			else
			{
				uIButton.isEnabled = true;
			}
		}
	}
}
