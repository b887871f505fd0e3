/*
 * Shows up to ten suggested players fetched from the server, leaving out anyone already in the
 * local friend list, and lets the player open a profile or send a friend request from each row.
 * init draws the rows and friend count, then runs connectSearch and resultSearch under a button
 * guard; the update button clears matchingList_ and destroys the rows before running init again. A
 * request goes through connectRequest and resultRequest, which record the player in FriendList,
 * drop them from matchingList_, rebuild the rows and show a confirmation. matchingList_ is the
 * model the rows are built from, and friendItemList_ holds the row objects built from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.data.friend;
using game.dialog;
using game.net.api;
using game.save;
using game.scene.loading;
using game.scene.raid;
using game.util;
using game.data;
using game.net;
using Friend = game.data.friend.Friend;

namespace game.scene.menu {
public class UiFriendSearchListScene : SceneBase<UiFriendSearchListScene> {

	public readonly static SceneName moniker = "ui_friend_search_list";
	protected override bool isRequireResident { get { return true; } }
	protected override void onStart(Parcels parcels)
	{
		// Created before init because setupFriendListItem iterates it; on first start it is empty,
		// so no rows appear until the search reply arrives.
		matchingList_ = new List<Friend>();
		init();
	}
	
	/// <summary>
	/// Cap on shown rows. Example: a reply of 15 users with 2 current friends among the first 12
	/// stops at the 12th user with 10 rows.
	/// </summary>
	const int kMaxSearchFriend_ = 10;
	
	[SerializeField]
	private GameObject friendItemPrefab_;
	
	[SerializeField]
	private GameObject scrollViewParent_;
	
	[SerializeField]
	private GameObject friendNumParent_;

	[SerializeField]
	private GameObject friendMaxParent_;
	
	[SerializeField]
	private GameObject scrollViewInPanelParent_;
	
	/// <summary>
	/// Row objects matching matchingList_ in order; setupFriendListItem replaces this list each
	/// time it runs.
	/// </summary>
	List<GameObject> friendItemList_;
	List<Friend> matchingList_;
	/// <summary>
	/// Target of the request in progress, read by resultRequest after the server replies.
	/// </summary>
	Friend selectFriend_;
	
	
	protected override void onUpdate()
	{
		UIPanel scrollViewPanel = scrollViewParent_.GetComponent<UIPanel>();
		BoxCollider debugCollider = scrollViewInPanelParent_.GetComponent<BoxCollider>();
		float scrollViewPanelY = scrollViewPanel.clipOffset.y;
		// The collider's center y follows the panel's clip offset; for example, an offset y of
		// -120 gives a center of (156, -341, 0).
		Vector3 center = new Vector3(156.0f, -221.0f + scrollViewPanelY, 0.0f);
		debugCollider.center = center;
	}
	
	protected override void onLeave()
	{
	}
	

	#region BUTTON EVENT

	public void onBackButtonPressed()
	{
		changeScene(UiFriendSearchTopScene.moniker, false);
	}
	
	/// <summary>
	/// Clearing matchingList_ first matters because resultSearch appends; without it, old matches
	/// would stay and count toward the ten-row cap.
	/// </summary>
	public void onUpdateButtonPressed()
	{
		//マッチングリスト初期化
		matchingList_.Clear();
		foreach(GameObject friendItem in friendItemList_){
			UnityEngine.Object.Destroy(friendItem);
		}
		friendItemList_.Clear();
		
		init();
	}
	
	public void onFriendButtonPressed(FriendListItem2 friendListItem)
	{
		Parcels parcels = new Parcels();
		// The profile window reads the chosen player from the "selectFriend" parcel delivered
		// before it opens.
		parcels.add(Parcel.create<Friend>("selectFriend", friendListItem.friend));
		
		delivery(UiMenuPlayerProfileWindow.moniker, parcels);
		openDialog(UiMenuPlayerProfileWindow.moniker, ()=>{
			var friendWindow = GameObject.Find(UiMenuPlayerProfileWindow.moniker.name);
			var friendWindowComponent = friendWindow.GetComponent<UiMenuPlayerProfileWindow>();
			friendWindowComponent.setCallbackBack(()=>{
				//なにもしない
			});
		});
	}
	
	public void onRequestButtonPressed(FriendListItem2 friendListItem)
	{
		selectFriend_ = friendListItem.friend;
		createButtonGuarderToFront();
		// On success the guard is removed only when the confirmation dialog's OK is pressed,
		// because resultRequest hands finishFunc on to that dialog. On error it is removed at
		// once.
		connectRequest(selectFriend_.uniqueId,(result)=>{
			resultRequest(result, ()=>{
				removeButtonGuarder();
			});
		}, (error) =>{
			removeButtonGuarder();
			openConnectErrorDialog(error);
		});
	}
	#endregion
	
	#region PRIVATE METHODS
	
	private void init()
	{
		// Rows and count are drawn from current data before the request is sent, so the screen is
		// filled while the reply is awaited.
		setupFriendListItem();
		
		setupFriendNum();
		
		/* 送信APIと受信結果コールバック */
		createButtonGuarderToFront();
		connectSearch((result)=>{
			resultSearch(result, ()=>{
				removeButtonGuarder();
			});
			
		}, (error) =>{
			removeButtonGuarder();
			openConnectErrorDialog(error);
		});
	}
	
	//直近フレンド検索 通信
	private void connectSearch(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		// Here the overlay is shown inside the connect method. Both callbacks wait for
		// WaitLoadLevelSignal and destroy the overlay before handing the result or error message
		// to the caller.
		Loading.showConnecting();
		
		var webAPI = new WebAPI();
		var api = new game.net.api.Friend(webAPI);
		api.getNeighbors();
			
		webAPI.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			
			StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
				Loading.destroy();
				if(resultFunc != null) resultFunc(api.result("getNeighbors"));
			}));
			
		}, (code, error, result) => {
			StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
				Loading.destroy();
				string errorMessage = string.Empty;
				if(game.net.api.Friend.getErrorData.ContainsKey(code)){
					errorMessage = game.net.api.Friend.getErrorData[code];
				} else {
					errorMessage = Language.text(8);
				}
				if(errorFunc != null) errorFunc(errorMessage);
			}));
		});
	}
	
	//直近フレンド検索 結果
	private void resultSearch(Dictionary<string, object> result, Action finishFunc)
	{
		// "us" holds an array of raw user dictionaries. Each user is skipped when its uniqueId
		// matches any entry in FriendList.friends, and that list also holds players already
		// requested.
		var userListRaw = (Dictionary<string, object>[])result["us"];
		
		var data = ISingleton<FriendList>.instance();
		
		foreach(var userRaw in userListRaw){
			Friend friend = new Friend(userRaw);
			
			//表示フレンドより現在のフレンドを除外
			bool isSameFriend = false;
			foreach(Friend temp in data.friends){
				if(temp.uniqueId == friend.uniqueId){
					isSameFriend = true;
					break;
				}
			}
			if(!isSameFriend){
				matchingList_.Add(friend);
				// The cap counts only players actually added, so players who are already friends
				// do not use up slots.
				if(matchingList_.Count >= kMaxSearchFriend_)
					break;
			}
		}
		
		setupFriendListItem();
		setupFriendNum();
		
		if(finishFunc != null) finishFunc();
	}
	
	//フレンド申請 通信
	private void connectRequest(string id, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		// Unlike connectSearch, the overlay is destroyed in the callbacks straight away, with no
		// WaitLoadLevelSignal.
		Loading.showConnecting();
		
		var webAPI = new WebAPI();
		var api = new game.net.api.Friend(webAPI);
		api.request(id);
			
		webAPI.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			Loading.destroy();
			if(resultFunc != null) resultFunc(api.result("request"));
			
		}, (code, error, result) => {
			Loading.destroy();
			string errorMessage = string.Empty;
			if(game.net.api.Friend.getErrorData.ContainsKey(code)){
				errorMessage = game.net.api.Friend.getErrorData[code];
			} else {
				errorMessage = Language.text(8);
			}
			if(errorFunc != null) errorFunc(errorMessage);
		});

	}
	
	//フレンド申請 結果
	private void resultRequest(Dictionary<string, object> result, Action finishFunc)
	{
		var data = ISingleton<FriendList>.instance();
		data.addFriend(selectFriend_);
		data.addRequesting(selectFriend_.uniqueId);
		
		// Removes the first match only; the break also ends the foreach right after Remove, before
		// the changed list would be enumerated again.
		foreach(var temp in matchingList_){
			if(temp.uniqueId == selectFriend_.uniqueId){
				matchingList_.Remove(temp);
				break;
			}
		}
		// Old rows are destroyed before the rebuild so the requested player's row disappears.
		foreach(GameObject friendItem in friendItemList_){
			UnityEngine.Object.Destroy(friendItem);
		}
		friendItemList_.Clear();
		setupFriendListItem();
		
		setupFriendNum();
		
		setupFriendRequestDialog(selectFriend_.name, finishFunc);
	}
	
	//フレンド検索結果ダイアログ
	private void setupFriendRequestDialog(string name, Action callback)
	{
		openDialog(OneButtonDialogS.moniker, () => {
			//ウィンドウ内ボタンコールバック登録
			var dialog = SceneBase<OneButtonDialogS>.instance();
			dialog.setTitle("通知");
			dialog.setText(name + "さんに\nフレンド申請をしました！");
			dialog.setOKButtonLabel(Language.text(2));
			dialog.onOK += (button) => {
				if(callback != null) callback();
			};
		});
	}
	
	/// <summary>
	/// Each row's button calls onFriendButtonPressed and its release button calls
	/// onRequestButtonPressed, both by method name on this scene, passing the row's
	/// FriendListItem2.
	/// </summary>
	private void setupFriendListItem()
	{
		friendItemList_ = new List<GameObject>();
		for(int i = 0; i < matchingList_.Count; i++){
			var friendData = matchingList_[i];
			
			var friendListItemObj = Instantiate(friendItemPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
			var friendListItem = friendListItemObj.GetComponent<FriendListItem2>();
			friendListItem.setup(friendData, createSceneTexture2d);
			friendListItem.setupButtonCallback(this, "onFriendButtonPressed");
			friendListItem.setupReleaseButtonCallback(this, "onRequestButtonPressed");
			
			friendListItemObj.layer = scrollViewParent_.layer;
			friendListItemObj.transform.parent = scrollViewParent_.transform;
			// Rows stack downward 120 units apart from y 80: index 0 sits at (-124, 80) and index
			// 2 at (-124, -160).
			friendListItemObj.transform.localPosition = new Vector3(-124.0f, 80.0f - 120.0f*i, 0.0f);
			friendListItemObj.transform.localScale = Vector3.one;
			friendItemList_.Add(friendListItemObj);
		}
		
		//スクロールビュー初期化
		UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
	}
	
	//フレンド人数
	private void setupFriendNum()
	{
		var data = ISingleton<FriendList>.instance();
		
		UILabel friendNum = friendNumParent_.GetComponent<UILabel>();
		int rnum = data.friends.Count;
		int wnum = data.requesting.Count;
		// Players with pending requests are also stored in friends, so they are subtracted.
		// Example: 12 friends with 3 of them in requesting shows 9, next to the limit from
		// PlayerParam.
		friendNum.text = (rnum - wnum).ToString();
		
		UILabel friendMax = friendMaxParent_.GetComponent<UILabel>();
		friendMax.text = PlayerParam.instance().getHaveMaxFriend().ToString();
	}
	#endregion
}

}
