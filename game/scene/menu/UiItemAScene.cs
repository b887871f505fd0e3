/*
 * Lists each owned item with a positive amount as a row in a scroll panel and fades the rows in,
 * with a tab button to UiItemBScene and a back button to the menu top. setupMaterialListAll
 * creates the rows and collects them in objs_, which onStart then hands to the fade.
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
using game.util;

namespace game.scene.menu {
public class UiItemAScene : SceneBase<UiItemAScene> {
	
	public readonly static SceneName moniker = "ui_item_a";

	protected override bool isRequireResident { get { return false; } }

	protected override void onStart(Parcels parcels)
	{
		objs_ = new List<GameObject>();
		
		isNotScaling = true;
		
		setupMaterialListAll();
		
		float fadeTime = 0f;
		// The fade's fourth argument is 0.5 when isDialog_ is set and 0 otherwise.
		if(isDialog_) fadeTime = 0.5f;
		Debug.Log("isDialog_:" + isDialog_);
		
		//ボタンフェードイン
		StartCoroutine(fadeInObjects(objs_, new Vector2(200.0f, 0f), 0.2f, fadeTime, 0.05f));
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
		changeScene(UiItemBScene.moniker, false);
	}
	
	public void onItemPressed(ItemListItem item)
	{
		
	}
	
	#endregion
	
	#region PRIVATE METHODS
	
	private void setupMaterialListAll()
	{
		// n counts only rows actually shown, so zero-amount items leave no gaps; the third shown
		// row lands at y 44 - 240 = -196.
		int n = 0;
		
		List<UserItemData> items = PlayerParam.instance().GetItems();
		
		foreach(var item in items){
			if(item.amount > 0){
				var obj = Instantiate(scrollItem_) as GameObject;
				Utility.setLayer(obj, scrollView_.transform.gameObject.layer);
				obj.transform.parent = scrollView_.transform;
				obj.transform.localScale = Vector3.one;
				obj.transform.localPosition = new Vector3(-120f, 44 + n * -120, 0f);
				
				ItemListItem itemLine = obj.GetComponent<ItemListItem>();
				if(itemLine != null){
					// The row id is its display index, not the item's id.
					itemLine.id = n;
					itemLine.setInfo(createTexAndSprite, false, item.itemId, item.amount);
					
					itemLine.setCallback(this, "onItemPressed");
				}
				
				objs_.Add(obj);
				n++;
			}
		}
		
		// Run after all rows are added, so the scroll view's widget collider is updated to the
		// rows now under it.
		NGUITools.UpdateWidgetCollider(scrollView_.gameObject);
	}
	#endregion
	
	[SerializeField]
	private UIPanel scrollView_;
	
	[SerializeField]
	private GameObject scrollItem_;
	
	private List<GameObject> objs_;
}

}
