/*
 * Menu scene that resets its scroll view and slides in the list buttons on start, then sends each
 * press to the ID search, the nearby-player list, or back to the friends hub. Each handler only
 * calls changeScene with the target's moniker and false, passing no parcels.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.dialog;
using game.net.api;
using game.save;
using game.scene.menu;
using game.scene.raid;
using game.util;
using game.data;
using game.data.friend;

namespace game.scene.menu {
/// <summary>
/// Entry menu choosing between ID search and the nearby-player list.
/// </summary>
public class UiFriendSearchTopScene : SceneBase<UiFriendSearchTopScene> {

	/// <summary>
	/// Other scenes pass this moniker to changeScene to reach this menu, as the friends hub and
	/// both search scenes' back buttons do.
	/// </summary>
	public readonly static SceneName moniker = "ui_friend_search_top";
	protected override bool isRequireResident { get { return true; } }
	
	[SerializeField]
	private GameObject scrollViewParent_;
	
	protected override void onStart(Parcels parcels)
	{
		init();
		
		//ボタンフェードイン
		List<GameObject> buttonList = new List<GameObject>();
		// Only children whose name contains "ui_list_bg" fade in, sliding from a 200 offset with
		// 0.05 s between each.
		foreach(Transform child in scrollViewParent_.transform){
			if(child.name.Contains("ui_list_bg")){
				buttonList.Add(child.gameObject);
			}
		}
		// The fourth argument is the start delay, 0 here, where the item scene uses 0.5 when shown
		// as a dialog.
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
		// Back always goes to the friends hub, wherever that hub was itself entered from.
		changeScene(UiFriendTopScene.moniker, false);
	}
	
	public void onSearchIDButtonPressed()
	{
		changeScene(UiFriendSearchIDScene.moniker, false);
	}
	
	public void onSearchMatchingButtonPressed()
	{
		changeScene(UiFriendSearchListScene.moniker, false);
	}
	
	#endregion
	
	#region PRIVATE METHODS
	
	private void init()
	{
		UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
		scrollView.ResetPosition();
	}
	
	#endregion
}

}
