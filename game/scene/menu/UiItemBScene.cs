/*
 * Second item tab with no content of its own: onStart builds nothing and onItemPressed does
 * nothing. The tab button switches back to UiItemAScene, and the back button clears isDialog_ and
 * returns to the menu top.
 */
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.data;
using game.dialog;
using game.save;
using game.scene.raid;

namespace game.scene.menu {
public class UiItemBScene : SceneBase<UiItemBScene> {
	
	public readonly static SceneName moniker = "ui_item_b";

	protected override bool isRequireResident { get { return false; } }

	protected override void onStart(Parcels parcels)
	{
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
		isDialog_ = false;
		
		changeScene(UiMenuTopScene.moniker, false);
	}
	
	public void onItemTabPressed()
	{
		changeScene(UiItemAScene.moniker, false);
	}
	
	public void onItemPressed(ItemListItem item)
	{
		
	}
	
	#endregion
	
	private List<GameObject> objs_;
	
	[SerializeField]
	private UIPanel scrollView_;
	
	[SerializeField]
	private GameObject scrollItem_;
}

}
