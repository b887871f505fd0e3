/*
 * Lets the player type another player's nine-character ID, look that player up on the server, view
 * their details in a window and send them a friend request from it. onUpdate watches the input
 * label each frame, caches the text uppercased in inputID_, and enables the search button only for
 * a nine-character ID that differs from the player's own saved ID. A search press runs
 * setupConnectFindAtID, which waits a frame, shows the connecting overlay, calls connectFindAtID
 * and passes the reply to resultFindAtId; that opens the detail window, whose request button
 * starts the same pattern through connectRequest and resultRequest. isConnecting_ blocks the back
 * and search buttons while a request is in flight, and searchFriend_ carries the found player from
 * the search step to the request step.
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
public class UiFriendSearchIDScene : SceneBase<UiFriendSearchIDScene> {

	public readonly static SceneName moniker = "ui_friend_search_id";
	
	protected override bool isRequireResident { get { return true; } }
	
	/// <summary>
	/// Set true once the connecting overlay is shown and false only after the overlay is destroyed,
	/// on both the success and the error path.
	/// </summary>
	bool isConnecting_;
	
	[SerializeField]
	private GameObject myUniqueIDParent_;
	
	[SerializeField]
	private GameObject inputUniqueIDParent_;
	
	[SerializeField]
	private GameObject searchButtonParent_;
	
	/// <summary>
	/// Uppercased copy of the label text last seen by onUpdate; the search sends this value, not
	/// the raw label text.
	/// </summary>
	string inputID_;
	/// <summary>
	/// Player built from the last successful search; setupConnectRequest and resultRequest read it,
	/// so a request only makes sense after a search has filled it.
	/// </summary>
	Friend searchFriend_;
	
	protected override void onStart(Parcels parcels)
	{
		init();
	}
	
	protected override void onUpdate()
	{
		UILabel label = inputUniqueIDParent_.GetComponent<UILabel>();
		// The placeholder prompt is never treated as input. Lowercase text never equals its cached
		// uppercase copy, so it is reprocessed every frame, with the same outcome each time.
		if(label.text != inputID_ && label.text != "タップでIDを入力"){
			//現在の入力値を保持
			inputID_ = label.text.ToUpper();
			
			// Example: "ABCDE1234" enables the button, while an eight-character entry or the
			// player's own SaveData.unique value disables it.
			if(inputID_.Length == 9 && inputID_ != ISingleton<SaveData>.instance().unique){
				BoxCollider buttonCollider  = searchButtonParent_.GetComponent<BoxCollider>();
				buttonCollider.enabled = true;
				UI2DSprite buttonSprite = searchButtonParent_.GetComponent<UI2DSprite>();
				// Enabled look is a green-tinted sprite with a white caption; the else branch
				// greys both to 0.5, the same state init starts in.
				buttonSprite.color = new Color(148f/255f, 255f/255f, 198f/255f);
				GameObject buttonTextChild = searchButtonParent_.transform.FindChild("start_txt").gameObject;
				UILabel buttonLabel = buttonTextChild.GetComponent<UILabel>();
				buttonLabel.color = new Color(255f/255f, 255f/255f, 255f/255f);
			} else {
				BoxCollider buttonCollider  = searchButtonParent_.GetComponent<BoxCollider>();
				buttonCollider.enabled = false;
				UI2DSprite buttonSprite = searchButtonParent_.GetComponent<UI2DSprite>();
				buttonSprite.color = new Color(0.5f, 0.5f, 0.5f);
				GameObject buttonTextChild = searchButtonParent_.transform.FindChild("start_txt").gameObject;
				UILabel buttonLabel = buttonTextChild.GetComponent<UILabel>();
				buttonLabel.color = new Color(0.5f, 0.5f, 0.5f);
			}
		}
	}
	
	protected override void onLeave()
	{
	}
	

	#region BUTTON EVENT

	public void onBackButtonPressed()
	{
		// Ignored while a request is in flight, so the scene cannot be left before the overlay is
		// removed.
		if(!isConnecting_) changeScene(UiFriendSearchTopScene.moniker, false);
	}
	
	public void onSearchButtonPressed()
	{
		if(!isConnecting_) setupConnectFindAtID();
	}
	
	#endregion
	
	#region PRIVATE METHODS
	private void init()
	{
		isConnecting_ = false;
		
		UILabel label = myUniqueIDParent_.GetComponent<UILabel>();
		// The player's own ID is shown so it can be given to others; onUpdate also compares typed
		// input against this same value.
		label.text = ISingleton<SaveData>.instance().unique;
		
		BoxCollider buttonCollider  = searchButtonParent_.GetComponent<BoxCollider>();
		buttonCollider.enabled = false;
		UI2DSprite buttonSprite = searchButtonParent_.GetComponent<UI2DSprite>();
		buttonSprite.color = new Color(0.5f, 0.5f, 0.5f);
		GameObject buttonTextChild = searchButtonParent_.transform.FindChild("start_txt").gameObject;
		UILabel buttonLabel = buttonTextChild.GetComponent<UILabel>();
		buttonLabel.color = new Color(0.5f, 0.5f, 0.5f);
	}
	
	/// <summary>
	/// On success the window is opened before the cleanup waits on WaitLoadLevelSignal; on error
	/// the same cleanup runs first and then the error dialog shows the message built by
	/// connectFindAtID.
	/// </summary>
	private void setupConnectFindAtID()
	{
		//しばし待つ
		StartCoroutine(waitSignal(new FrameSignal(1), ()=>{
			//通信中ロード表示
			Loading.showConnecting();
			isConnecting_ = true;
			
			connectFindAtID(inputID_, (result)=>{
				resultFindAtId(result, ()=>{
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
						Loading.destroy();
						isConnecting_ = false;
					}));
				});
			}, (error) =>{
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
					Loading.destroy();
					isConnecting_ = false;
					
					openConnectErrorDialog(error);
				}));
			});
		}));
	}
	
	//指定IDフレンド検索 通信
	private void connectFindAtID(string id, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		// Each call builds its own WebAPI; findAtId is registered on the wrapper before connect,
		// and the success callback reads that call's reply back by the same name.
		var webAPI = new WebAPI();
		var api = new game.net.api.Friend(webAPI);
		api.findAtId(id);
			
		webAPI.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if(resultFunc != null) resultFunc(api.result("findAtId"));
			
		}, (code, error, result) => {
			string errorMessage = string.Empty;
			// Codes listed in Friend.getErrorData get their own message; any other code falls back
			// to Language.text(8). The caller receives only this string, never the code.
			if(game.net.api.Friend.getErrorData.ContainsKey(code)){
				errorMessage = game.net.api.Friend.getErrorData[code];
			} else {
				errorMessage = Language.text(8);
			}
			if(errorFunc != null) errorFunc(errorMessage);
		});
			
	}

	//指定IDフレンド検索 結果
	private void resultFindAtId(Dictionary<string, object> result, Action finishFunc)
	{
		// The reply's "u" entry must hold the found player's raw fields as a dictionary.
		var userRaw = (Dictionary<string, object>)result["u"];
		searchFriend_ = new Friend(userRaw);
		
		Parcels parcels = new Parcels();
		// The detail window reads the player from the "selectFriend" parcel, so it is delivered
		// before the window is opened.
		parcels.add(Parcel.create<Friend>("selectFriend", searchFriend_));
		
		delivery(UiPlayerDetailWindow.moniker,parcels);
		openDialog(UiPlayerDetailWindow.moniker, () => {
			//ウィンドウ内ボタンコールバック登録
			var detailWindow = GameObject.Find(UiPlayerDetailWindow.moniker.name);
			var detailWindowComponent = detailWindow.GetComponent<UiPlayerDetailWindow>();
			// The window's back button is given a no-op, while its request button starts the
			// friend request for searchFriend_.
			detailWindowComponent.setCallbackBack(()=>{
				//なにもしない
			});
			detailWindowComponent.setCallbackRequest(()=>{
				setupConnectRequest();
			});
		});
		
		// Runs as soon as openDialog returns, without waiting for any button in the window, so the
		// overlay cleanup goes ahead while the window is up.
		if(finishFunc != null) finishFunc();
		
	}
	
	//フレンド申請
	private void setupConnectRequest()
	{
		//しばし待つ
		StartCoroutine(waitSignal(new FrameSignal(1), ()=>{
			//通信中ロード表示
			Loading.showConnecting();
			isConnecting_ = true;
			
			// Same frame delay, overlay and flag handling as the search, with
			// searchFriend_.uniqueId as the target.
			connectRequest(searchFriend_.uniqueId,(result)=>{
				resultRequest(result,()=>{
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
						Loading.destroy();
						isConnecting_ = false;
					}));
				});
			}, (error) =>{
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), ()=>{
					Loading.destroy();
					isConnecting_ = false;
					
					openConnectErrorDialog(error);
				}));
			});
		}));
	}
	
	//フレンド申請 通信
	private void connectRequest(string id, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
	{
		// Same request and error-message mapping as connectFindAtID, using the request call and
		// its reply.
		var webAPI = new WebAPI();
		var api = new game.net.api.Friend(webAPI);
		api.request(id);
			
		webAPI.connect(Constant.Net.kAPIURL, null, (code, result, raw) => {
			if(resultFunc != null) resultFunc(api.result("request"));
			
		}, (code, error, result) => {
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
		// The player goes into FriendList both as a friend and in the requesting set;
		// UiFriendTopScene and UiFriendSearchListScene count pending requests from that pairing.
		var data = ISingleton<FriendList>.instance();
		data.addFriend(searchFriend_);
		data.addRequesting(searchFriend_.uniqueId);
		
		// No callback is passed, so pressing OK triggers nothing further in this scene.
		setupFriendRequestDialog(searchFriend_.name, null);
		
		if(finishFunc != null) finishFunc();
	}
	
	//フレンド検索結果ダイアログ
	private void setupFriendRequestDialog(string name, Action callback)
	{
		// The title, text and labels are set inside the openDialog callback, once the dialog
		// instance that SceneBase<OneButtonDialogS>.instance() returns exists.
		openDialog(OneButtonDialogS.moniker, () => {
			//ウィンドウ内ボタンコールバック登録
			var dialog = SceneBase<OneButtonDialogS>.instance();
			dialog.setTitle(Language.text(3));
			dialog.setText(name + "さんに\nフレンド申請をしました！");
			dialog.setOKButtonLabel(Language.text(2));
			dialog.onOK += (button) => {
				if(callback != null) callback();
			};
		});
	}
	#endregion
}

}
