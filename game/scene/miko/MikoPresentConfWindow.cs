/*
 * Confirms a present the player does not own; the window is opened with the present item ID and
 * its shop entry. It fills the labels with the item name, icon and description, the shop entry's
 * "stone" cost, the current total crystal count and the amount left after paying. Yes hands the
 * shop entry's "id" to the callback set through setCallBackYes and closes the window. No runs the
 * no-callback and reopens the present list, passing it the same yes-callback, and closes only once
 * the list is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using game.common;
using game.common.delivery;
using game.common.signal;
using game.net;
using game.net.api;
using game.save;
using game.dialog;
using game.data;
using game.common.language;
using game.scene.loading;
using game.common.ngui;
using game.util;

using daltalor;

namespace game.scene.miko
{
	//シーン遷移確認ダイアログ(プレゼント確認窓)
	public class MikoPresentConfWindow : SceneBase<MikoPresentConfWindow>
	{
		//! モニカ
		public static readonly SceneName moniker = "mikoPresentConfWindow";

		//! 「プレゼントする品物の名前」
		[SerializeField]
		private GameObject itemNameObj_;

		//! 「プレゼントする品物のアイコン」
		[SerializeField]
		private GameObject itemIconObj_;

		//! 「プレゼントする品物の説明」
		[SerializeField]
		private GameObject itemInfoObj_;
		
		//! ウインドウテキスト
		[SerializeField]
		private GameObject windowTextObj_;
		
		//! 所持石（金貨）
		[SerializeField]
		private GameObject costLabelObj_;
		
		//! 現在の所持枚数
		[SerializeField]
		private GameObject nowNumLabelObj_;

		//! 購入後の残額
		[SerializeField]
		private GameObject afterNumLabelObj_;

		private int selectPresentItemId_;

		//選択購入商品情報
		private Dictionary<string, object> selectPresentShopData_;
		private Dictionary<string, object> selectPresentShopSetData_;

		//YESボタンのコールバック
		private Action<int> callbackYes_;

		//NOボタンのコールバック
		private Action callbackNo_;

		protected override bool isRequireResident {
			get { return false; }
		}

		//! 開始
		protected override void onStart (Parcels parcels)
		{
			//商品情報を引き継ぐ
			Parcel prItId = parcels.get ("selectPresentItemId");
			selectPresentItemId_ = prItId.obtain<int> (0);
			
			Parcel prShData = parcels.get ("selectPresentShopData");
			selectPresentShopData_ = prShData.obtain<Dictionary<string, object>> (new Dictionary<string, object> ());

			Parcel prShSetData = parcels.get ("selectPresentShopSetData");
			selectPresentShopSetData_ = prShSetData.obtain<Dictionary<string, object>> (new Dictionary<string, object> ());
			
			init ();
		}	
		
		//! 更新
		protected override void onUpdate ()
		{
		}
		
		//! 終了
		protected override void onLeave ()
		{
		}
		
		//! Yes
		public void onYesButtonPressed ()
		{
			if( callbackYes_ != null )
			{
				// Unboxing needs the stored "id" to be an int.
				callbackYes_((int)selectPresentShopData_ ["id"]);
			}

			//自身を削除
			removeDestroySceneObject ();
			// Both calls close this window after the callback has run.
			destroySceneObject ();
		}

		//! No
		public void onNoButtonPressed ()
		{
			if( callbackNo_ != null )
			{
				callbackNo_();
			}

			//プレゼントリストに戻す
			openDialog( MikoPresentListWindow.moniker, () => {
				// The list window is found by its scene name once it is open and receives
				// callbackYes_, so a later choice there still reaches the original caller; this
				// window closes only afterwards.
				GameObject presentListObj = GameObject.Find ( MikoPresentListWindow.moniker.name );
				MikoPresentListWindow presentListWindow = presentListObj.GetComponent<MikoPresentListWindow> ();
				presentListWindow.setCallBackPass(callbackYes_);
				
				//自身を削除
				removeDestroySceneObject ();
				destroySceneObject ();
			});
		}

		//! カスタムメソッド
		
		private void init ()
		{
			//プレゼント所持数不足用のウインドウ情報の作製
			setupWindow ();
			
			//NGUI最前面表示機構
			DialogDepthSetter depthSetter = new DialogDepthSetter ();
			// Raises this window's NGUI above other dialogs, then blocks the buttons behind it and
			// adds a dark backdrop.
			depthSetter.setup (ngui);
			createButtonGuarderToBack ();
			
			createBlackFade ();
		}

		//アイテム所持数不足用のウインドウ情報
		private void setupWindow ()
		{
			Dictionary<int, PresentItemData>itemData = MasterParam.instance().GetMasterPresentItemData();
			// An unknown item ID leaves every label unchanged.
			if( itemData.ContainsKey( selectPresentItemId_ ) ){
				PresentItemData dat = itemData [selectPresentItemId_];
				
				//<!-- プレゼントする品物の名前-->
				UILabel itemNameLabel = itemNameObj_.GetComponent<UILabel>();
				itemNameLabel.text = dat.name;
				
				//<!-- プレゼントする品物-->
				string atlasName = string.Format ("present_icon_{0:D2}", dat.id);
				// The icon texture name uses the two-digit ID, so 3 gives "present_icon_03", and
				// it is loaded as a 128x128 sprite. If the sprite is null, the icon keeps its
				// current sprite.
				Sprite iconSprite = createTexAndSprite (128, atlasName, new Rect (0, 0, 128, 128));
				if( iconSprite != null ){
					var mainSprite = itemIconObj_.GetComponent<UI2DSprite>();
					mainSprite.sprite2D = iconSprite;
				}
				
				//<!-- プレゼントする品物の説明 -->
				UILabel itemInfoLabel = itemInfoObj_.GetComponent<UILabel>();
				itemInfoLabel.text = dat.text;
				
				//<!-- ウインドウテキスト -->
				UILabel windowTextLabel = windowTextObj_.GetComponent<UILabel>();
				windowTextLabel.text = "「" + dat.name +"」をもっていません。";

				//<!-- 所持石 -->
				UILabel costLabel = costLabelObj_.GetComponent<UILabel> ();
				int cost = (int)selectPresentShopData_ ["stone"];
				costLabel.text = cost.ToString ();

				//<!--現在の所持枚数-->
				UILabel nowNumLabel = nowNumLabelObj_.GetComponent<UILabel>();
				int nowNum = ISingleton<SaveData>.instance().totalCrystal;
				nowNumLabel.text = Number.makeCommaValue(nowNum);
				
				//<!--購入後の残額-->
				UILabel afterNumLabel = afterNumLabelObj_.GetComponent<UILabel>();
				// The remaining amount can go negative: holding 100 with a cost of 150 shows -50.
				int afterNum = nowNum - cost;
				afterNumLabel.text = Number.makeCommaValue(afterNum);
			}
		}

		//Yesボタンのコールバック設定
		public void setCallBackYes (Action<int> onDone)
		{
			// Set these callbacks before a button is pressed; an unset callback is skipped.
			callbackYes_ = onDone;
		}
		
		public void setCallBackNo (Action onDone)
		{
			callbackNo_ = onDone;
		}
	}
}
