/*
 * Friend menu hub that switches to the list, approval, pending and search scenes and shows a badge
 * with the count of FriendList.requested. onStart takes the back destination from the
 * "backSceneName" parcel, falling back to the menu top, resets the scroll view and badge, then
 * fades in the list buttons. The approval and pending buttons check FriendList first, and show a
 * notice dialog instead of switching when there is nothing to list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.common.language;
using game.dialog;
using game.net;
using game.net.api;
using game.save;
using game.scene.menu;
using game.scene.raid;
using game.util;
using game.data;
using game.data.friend;
using Friend = game.data.friend.Friend;

namespace game.scene.menu {
public class UiFriendTopScene : SceneBase<UiFriendTopScene> {

	public readonly static SceneName moniker = "ui_friend_top";
	protected override bool isRequireResident { get { return true; } }
	
	/// <summary>
	/// Destination of the back button, set once in onStart.
	/// </summary>
	SceneName backSceneName_;
	
	[SerializeField]
	private GameObject scrollViewParent_;
	
	[SerializeField]
	private GameObject approvalNumBadgeParent_;
	
	[SerializeField]
	private GameObject approvalNumParent_;
	
	protected override void onStart(Parcels parcels)
	{
		// With no parcels the back target is the menu top; otherwise it comes from the
		// "backSceneName" parcel, with the menu top passed to obtain.
		if(parcels != null){
			Parcel parcel = parcels.get("backSceneName");
			backSceneName_ = parcel.obtain<SceneName>(UiMenuTopScene.moniker);
		} else {
			backSceneName_ = UiMenuTopScene.moniker;
		}
		
		init();
		
		//ボタンフェードイン
		List<GameObject> buttonList = new List<GameObject>();
		// Only direct children named ui_list_bg are collected for the fade-in; other children are
		// not animated.
		foreach(Transform child in scrollViewParent_.transform){
			if(child.name.Equals("ui_list_bg")){
				buttonList.Add(child.gameObject);
			}
		}
		StartCoroutine(fadeInObjects(buttonList, new Vector2(200.0f, 0f), 0.2f, 0f, 0.05f));
	}
	
	protected override void onUpdate()
	{
	}
	
	protected override void onLeave()
	{
	}
	
	#region BUTTON EVENT

	public void onBackButtonPressed()
	{
		changeScene(backSceneName_, false);
	}
	
	public void onListButtonPressed()
	{
		Parcels parcels = new Parcels();
		// Passes this scene's moniker as the list scene's back target, so its back button returns
		// here.
		parcels.add(Parcel.create<SceneName>("backSceneName", moniker));
		
		delivery(UiFriendListScene.moniker, parcels);
		changeScene(UiFriendListScene.moniker, false);
	}
	
	public void onApprovalButtonPressed()
	{
		var data = ISingleton<FriendList>.instance();
		// Switches only when requested has entries; otherwise shows a notice dialog with no OK
		// handler attached.
		if(data.requested.Count > 0){
			changeScene(UiFriendApprovalScene.moniker, false);
		} else {
			openDialog(OneButtonDialogS.moniker, () => {
				//ウィンドウ内ボタンコールバック登録
				OneButtonDialogS button = SceneBase<OneButtonDialogS>.instance();
				button.setTitle(Language.text(3));
				button.setText("現在承認待ちの\nフレンド申請は\nありません");
				button.setOKButtonLabel(Language.text(0));
			});
		}
		
		
	}
	
	public void onPendingButtonPressed()
	{
		var data = ISingleton<FriendList>.instance();
		int requestingNum = 0;
		// Counts requesting ids that also belong to an entry in friends; an id in requesting with
		// no matching Friend is not counted.
		foreach(Friend friend in data.friends){
			if(data.requesting.Contains(friend.uniqueId)){
				requestingNum++;
			}
		}
		if(requestingNum > 0){
			changeScene(UiFriendApprovalCancelScene.moniker, false);
		} else {
			openDialog(OneButtonDialogS.moniker, () => {
				//ウィンドウ内ボタンコールバック登録
				OneButtonDialogS button = SceneBase<OneButtonDialogS>.instance();
				button.setTitle(Language.text(3));
				button.setText("現在申請中の\nユーザー情報が\nありません");
				button.setOKButtonLabel(Language.text(0));
			});
		}
	}
	
	public void onSearchButtonPressed()
	{
		changeScene(UiFriendSearchTopScene.moniker, false);
	}
	
	#endregion
	
	#region PRIVATE METHODS
	
	private void init()
	{
		UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
		
		setupRequestedNumBadge();
	}
	
	private void setupRequestedNumBadge()
	{
		var data = ISingleton<FriendList>.instance();
		
		// The badge is hidden at zero and otherwise shows the count as text, for example "3".
		if(data.requested.Count > 0){
			approvalNumBadgeParent_.SetActive(true);
			
			UILabel approvalNum = approvalNumParent_.GetComponent<UILabel>();
			approvalNum.text = data.requested.Count + "";
		} else {
			approvalNumBadgeParent_.SetActive(false);
		}
	}
	#endregion
}

}
