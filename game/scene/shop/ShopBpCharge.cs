/*
 * Lists two charge options cloned from scrollItem_ with ids 1 and 2. Choosing one opens
 * ShopDollFrameCharge as a dialog for it.
 */
namespace game.scene.shop
{
	using game.common;
	using game.common.delivery;
	using game.util;
	using System;
	using UnityEngine;
	
	public class ShopBpCharge : SceneBase<ShopBpCharge>
	{
		[SerializeField]
		private UIPanel scrollView_;
		
		[SerializeField]
		private GameObject scrollItem_;
		
		public static readonly SceneName moniker = (SceneName)"ui_shop_bpcharge";
		
		protected override bool isRequireResident
		{
			get
			{
				return false;
			}
		}
		
		protected override void onStart(Parcels parcels)
		{
			int num = 2;
			for (int i = 0; i < num; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(this.scrollItem_) as GameObject;
				Utility.setLayer(gameObject, this.scrollView_.transform.gameObject.layer);
				gameObject.transform.parent = this.scrollView_.transform;
				gameObject.transform.localScale = Vector3.one;
				// Rows step 120 units down from y = 0, so item 1 sits at 0 and item 2 at -120.
				gameObject.transform.localPosition = new Vector3(-135f, (float)(0 + i * -120), 0f);
				ShopBpChargeItem component = gameObject.GetComponent<ShopBpChargeItem>();
				if (component != null)
				{
					// This id counts from 1, and onItemButtonPressed sends it on under the key
					// type.
					component.id = i + 1;
					component.setInfo(i + 1);
					component.setCallback(this, "onItemButtonPressed");
				}
			}
			NGUITools.UpdateWidgetCollider(this.scrollView_.gameObject);
			this.createButtonGuarderToBack();
			this.createBlackFade();
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}
		
		public void onBackButtonPressed()
		{
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		public void onItemButtonPressed(ShopBpChargeItem item)
		{
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<int>("type", item.id));
			// The parcels are delivered before openDialog, so the chosen id reaches
			// ShopDollFrameCharge under type.
			this.delivery(ShopDollFrameCharge.moniker, parcels);
			this.openDialog(ShopDollFrameCharge.moniker);
		}
	}
}
