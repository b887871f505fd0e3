/*
 * Confirmation window for raising a weapon's quality. It shows the weapon and the weapon its
 * master data names as its evolution, the coin cost and a prompt, and it greys out Yes when money
 * is short. onStart requires a selectWeapon parcel. init builds the contents first, then sets the
 * dialog depth to 30 and adds the back guard and fade. Yes and No run the callbacks set through
 * setCallBackYes and setCallBackNo, then destroy the window.
 */
using System;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.sound;
using game.common.ngui;
using game.common.language;
using game.net;
using game.net.api;
using game.character;
using game.data;
using game.scene.loading;
using game.scene.main;
using game.dialog;

namespace game.scene.studio
{
	public class UiWeaponQualityUpWindow : SceneBase<UiWeaponQualityUpWindow>
	{
		public static readonly SceneName moniker = (SceneName)"ui_weapon_qualityup_win";
		
		[SerializeField]
		private GameObject weapon1NameParent_ = null;
		
		[SerializeField]
		private GameObject weapon1IconParent_ = null;
		
		[SerializeField]
		private GameObject weapon2NameParent_ = null;
		
		[SerializeField]
		private GameObject weapon2IconParent_ = null;
		
		[SerializeField]
		private GameObject needCoinParent_ = null;
		
		[SerializeField]
		private GameObject textInfo1Parent_ = null;
		
		[SerializeField]
		private GameObject textInfo2Parent_ = null;
		
		[SerializeField]
		private GameObject yesButtonParent_ = null;
		
		private game.character.Weapon selectWeapon_;
		private System.Action callbackYes_;
		private System.Action callbackNo_;
		
		protected override bool isRequireResident { get { return false; } }
		
		protected override void onStart( Parcels parcels )
		{
			// parcels must not be null and must carry a Weapon under selectWeapon, because
			// setupWindow dereferences it.
			Parcel selectWeaponParam = parcels.get("selectWeapon");
			selectWeapon_ = selectWeaponParam.obtain<game.character.Weapon>();
			init();
		}

		protected override void onUpdate() {
		}
		
		protected override void onLeave() {
		}
		
		public void onYesButtonPressed() 
		{
			if(callbackYes_ != null)
			{
				callbackYes_();
			}
		
			removeDestroySceneObject();
			destroySceneObject();
		}
		
		public void onNoButtonPressed() 
		{
			if(callbackNo_ != null)
			{
				callbackNo_();
			}
		
			removeDestroySceneObject();
			destroySceneObject();
		}
		
		private void init()
		{
			setupWindow();
			
			//ダイアログの深度設定
			DialogDepthSetter ds = new DialogDepthSetter();
			ds.setup (ngui, constDepth:30);
			
			createButtonGuarderToBack();
			createBlackFade();
		}
		
		private void setupWindow()
		{
			//1段階目
			int weaponID = selectWeapon_.data.id_;
			// Both lookups index the master table directly, so both the weapon's id and its
			// evolutionUnitId_ must be present in it.
			WeaponData weaponData = MasterParam.instance().GetMasterWeaponData()[weaponID];
			int nextID = weaponData.evolutionUnitId_;
			WeaponData nextWeaponData = MasterParam.instance().GetMasterWeaponData()[nextID];
			
			WeaponIconSetter iconSetter = new WeaponIconSetter();
			
			UILabel weapon1NameLabel = weapon1NameParent_.GetComponent<UILabel>(); 
			weapon1NameLabel.text = weaponData.name_;
			
			WeaponIconParam weapon1IconParam = weapon1IconParent_.AddComponent<WeaponIconParam>();
			weapon1IconParam.id_ = 0;
			weapon1IconParam.weapon_ = selectWeapon_;
			iconSetter.setup(weapon1IconParent_, weapon1IconParam, true);
			iconSetter.setupDepth(weapon1IconParent_, depth:2);
			
			UILabel weapon2NameLabel = weapon2NameParent_.GetComponent<UILabel>(); 
			weapon2NameLabel.text = nextWeaponData.name_;
			
			// The second icon is also built from selectWeapon_; only its name label shows the next
			// weapon.
			WeaponIconParam weapon2IconParam = weapon2IconParent_.AddComponent<WeaponIconParam>();
			weapon2IconParam.id_ = 0;
			weapon2IconParam.weapon_ = selectWeapon_;
			iconSetter.setup(weapon2IconParent_, weapon2IconParam, true);
			iconSetter.setupDepth(weapon2IconParent_, depth:2);
			
			
			UILabel needCoinLabel = needCoinParent_.GetComponent<UILabel>();
			// The cost comes from the current weapon's evolutionCost_; for example, 3000 shows as
			// 3,000.
			needCoinLabel.text = Number.makeCommaValue(weaponData.evolutionCost_);
			
			// コインが足りない
			if(PlayerParam.instance().GetMoney() < weaponData.evolutionCost_)
			{
				// When money is short, disabling the collider blocks Yes, and the sprite and label
				// are dimmed to half grey. With enough money, the prefab's look is left untouched.
				needCoinLabel.color = Color.red;
				needCoinLabel.effectColor = Color.black;
				
				BoxCollider bc = yesButtonParent_.GetComponent<BoxCollider>();
				bc.enabled = false;
				
				UI2DSprite sprite2d = yesButtonParent_.GetComponent<UI2DSprite>();
				sprite2d.color = new Color(0.5f,0.5f,0.5f);
				
				GameObject txtYes = yesButtonParent_.transform.FindChild("txt_yes").gameObject;
				UILabel txtYesLabel = txtYes.GetComponent<UILabel>();
				txtYesLabel.color = new Color(0.5f,0.5f,0.5f);
				
				
			}
			
			UILabel textInfo1Label = textInfo1Parent_.GetComponent<UILabel>();
			// The prompt uses the instance's own data.name_, while the top label uses the master
			// data name.
			textInfo1Label.text = weaponData.evolutionCost_ + "コインを使用して";
				
			UILabel textInfo2Label = textInfo2Parent_.GetComponent<UILabel>();
			textInfo2Label.text = "【" + selectWeapon_.data.name_ + "】の品質を向上させますか？";
		}
		
		public void setCallBackYes(System.Action callback) 
		{
			callbackYes_ = callback;
		}
		
		public void setCallBackNo(System.Action callback) 
		{
			callbackNo_ = callback;
		}
		
	}
	
}
