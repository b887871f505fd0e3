/*
 * Drives the top menu. On start it resets the scroll view and sets the unread-message and
 * friend-request badges. When Constant.Net.IsApple_ is set it raises some entries and removes
 * others, and then it slides the menu entries in. Each button handler does one of four things:
 * changes scene; opens a webview dialog whose address is delivered as "webviewHost" and whose
 * title is set in the open callback; opens the profile window; or opens an address built from the
 * saved fullUnique with Application.OpenURL. Wherever parcels are used, they are delivered before
 * the scene or dialog they target is opened.
 */
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.character;
using game.data;
using game.data.friend;
using game.dialog;
using game.data.message;
using UnityEngine;

namespace game.scene.menu
{
	public class UiMenuTopScene : SceneBase<UiMenuTopScene> 
	{
		public static readonly SceneName moniker = "ui_menu_top";

		[SerializeField] GameObject scrollViewParent_ 	= null;
		[SerializeField] GameObject messageNumBadgeParent_ 	= null;
		[SerializeField] GameObject messageNumParent_ 	= null;
		[SerializeField] GameObject friendNumBadgeParent_ 	= null;
		[SerializeField]GameObject friendNumParent_ 	= null;
		[SerializeField] List<GameObject> menuParentList_ 	= null;

		protected override bool isRequireResident { get { return true; } }

		protected override void onStart(Parcels parcels)
		{
			init();


			// The list is copied, so fadeInObjects gets its own list rather than menuParentList_
			// itself.
			List<GameObject> withCatObjs = new List<GameObject>(menuParentList_);
			StartCoroutine(fadeInObjects(withCatObjs, new Vector2(200.0f, 0f), 0.2f, 0f, 0.05f));
		}
		

		protected override void onUpdate() {}
		protected override void onLeave() {}
		
		/**
		 * 各SNSメニューボタン押下時にコールされます
		 */
		public void onMessageButtonPressed()
		{
			var parcels = new Parcels();
			// This scene's moniker goes in as backSceneName for UiMessageScene.
			parcels.add(Parcel.create("backSceneName", moniker));
			
			// 遷移
			delivery(UiMessageScene.moniker, parcels);
			changeScene(UiMessageScene.moniker);
		}
		
		public void onFriendButtonPressed()
		{
			changeScene(UiFriendTopScene.moniker);
		}
		
		public void onNoticeButtonPressed()
		{
			var parcels = new Parcels();
			// The notice address comes from Constant.Net.kInformationURL. The title is not set
			// here but in the callback that openDialog runs after opening the dialog.
			parcels.add(Parcel.create("webviewHost", Constant.Net.kInformationURL));
			
			// 遷移
			delivery(OneButtonWebviewDialog.moniker, parcels);
			openDialog(OneButtonWebviewDialog.moniker, ()=> {
				OneButtonWebviewDialog.instance().setTitle("お知らせ");
			});
		}
		
		public void onItemButtonPressed()
		{
			changeScene(UiItemAScene.moniker);
		}
		
		public void onHelpButtonPressed()
		{
			var parcels = new Parcels();
			// Help, terms and credits pass fixed addresses written inline, each with its own
			// dialog title.
			parcels.add(Parcel.create("webviewHost", "http://app.example/ingame/help.html"));
			
			// 遷移
			delivery(OneButtonWebviewDialog.moniker, parcels);
			openDialog(OneButtonWebviewDialog.moniker, ()=> {
				OneButtonWebviewDialog.instance().setTitle("ヘルプ");
			});
		}
		
		public void onOptionButtonPressed()
		{
			changeScene(UiOptionScene.moniker);
		}
		
		public void onProfileButtonPressed()
		{
			// A new Friend filled by setupMyProfile is passed as selectFriend, the key
			// UiMenuPlayerProfileWindow reads, so the player is shown through the same window used
			// for friends.
			var selfProfile = new Friend();
			selfProfile.setupMyProfile();

			Parcels parcels = new Parcels();
			parcels.add(Parcel.create("selectFriend", selfProfile));
			
			// 遷移
			delivery(UiMenuPlayerProfileWindow.moniker, parcels);
			openDialog(UiMenuPlayerProfileWindow.moniker, ()=> {
				// The opened window is found with GameObject.Find by the moniker's name, and the
				// back callback it gets does nothing.
				var playerProfileWindow = GameObject.Find(UiMenuPlayerProfileWindow.moniker.name);
				var wplayerProfileWindow = playerProfileWindow.GetComponent<UiMenuPlayerProfileWindow>();

				// 戻るボタン押下時にコールされるコールバック
				wplayerProfileWindow.setCallbackBack( 
					() => {
					}
				);
			});
		}
		
		public void onCodeInputButtonPressed()
		{
			changeScene(UiCodeInput.moniker);
		}

		public void onShotaiCodeInputButtonPressed()
		{
			changeScene(UiShotaiCodeInput.moniker);
		}

		public void onTakeOverButtonPressed()
		{
			// The take-over and inquiry buttons both build their address from SaveData's
			// fullUnique and hand it to Application.OpenURL, which opens it outside the app.
			string uid = ISingleton<game.save.SaveData>.instance().fullUnique;

			Debug.Log("onTakeOverButtonPressed");
			Application.OpenURL(game.Constant.Net.getRegisterBridgeUrl(uid));
		}

		public void onInquiryButtonPressed()
		{
			Application.OpenURL(game.Constant.Net.getSupportURL(ISingleton<game.save.SaveData>.instance().fullUnique));
		}

		public void onContractButtonPressed()
		{
			var parcels = new Parcels();
			parcels.add(Parcel.create("webviewHost", "http://app.example/ingame/kiyaku.html"));
			
			// 遷移
			delivery(OneButtonWebviewDialog.moniker, parcels);
			openDialog(OneButtonWebviewDialog.moniker, ()=> {
				OneButtonWebviewDialog.instance().setTitle("利用規約");
			});
		}
		public void onCreditButtonPressed()
		{
			var parcels = new Parcels();
			parcels.add(Parcel.create("webviewHost", "http://app.example/ingame/credit.html"));
			
			// 遷移
			delivery(OneButtonWebviewDialog.moniker, parcels);
			openDialog(OneButtonWebviewDialog.moniker, ()=> {
				OneButtonWebviewDialog.instance().setTitle("クレジット");
			});
		}


		//=====================================================================
		//初期化
		void init()
		{
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			// The scroll view is put back at its start every time the menu starts.
			scrollView.ResetPosition();

			// メッセージ数のバッジ表示
			setupMessageNumBadge();

			// お友達の申請数のバッジ表示
			setupFriendNumBadge();

			if(Constant.Net.IsApple_)
			{
				setupIsApple();
			}
		}

		//=====================================================================
		// メッセージ数のバッジ表示
		void setupMessageNumBadge()
		{
			var messageList = ISingleton<PresentMessageList>.instance();
			
			int unReadMessage = 0;
			// Every message is scanned to count the unread ones. The badge shows only when the
			// count is above zero, so three unread out of ten shows "3".
			foreach (PresentMessageData m in messageList.MessageList_)
			{
				if ( ! m.IsAlreadyRead_ )
				{
					unReadMessage++;
				}
			}
			
			if ( unReadMessage > 0 )
			{
				messageNumBadgeParent_.SetActive(true);
				var unReadMessageNum = messageNumParent_.GetComponent<UILabel>();
				unReadMessageNum.text = unReadMessage.ToString();
			}
			else
			{
				messageNumBadgeParent_.SetActive(false);
			}
		}
		
		// お友達の申請数のバッジ表示
		void setupFriendNumBadge()
		{
			var friendList = ISingleton<FriendList>.instance();
			// The badge shows the number of pending requests and is hidden when there are none.
			if ( friendList.requested.Count > 0 )
			{
				friendNumBadgeParent_.SetActive(true);
				var friendRequestNum = friendNumParent_.GetComponent<UILabel>();
				friendRequestNum.text = friendList.requested.Count.ToString();
			}
			else
			{
				friendNumBadgeParent_.SetActive(false);
			}
		}

		void setupIsApple()
		{
			// 画面下に動かす
			var	i = 0;
			// Entries from index 8 onward have their local y raised by 240, so an entry at -500
			// ends at -260.
			foreach(var p in menuParentList_)
			{
				if(i > 7)
				{
					var	pos = p.transform.localPosition;
					pos.y += 240.0f;
					p.transform.localPosition = pos;
				}
				++i;
			}
			// 該当削除
			GameObject.Destroy(menuParentList_[7]);
			GameObject.Destroy(menuParentList_[8]);
		}
	}
}
