/*
 * Yes/no confirmation window. The caller registers actions with setCallBackYes and setCallBackNo,
 * and each button runs its action, if one is set, then tears the window down. On start it sets the
 * dialog depth and adds a back-button guard and a black fade behind it.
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
using game.data;
using game.scene.loading;
using game.scene.main;
using game.dialog;

namespace game.scene.studio
{
	public class UiWeaponMixconfWindow : SceneBase<UiWeaponMixconfWindow>
	{
		public static readonly SceneName moniker = (SceneName)"ui_weapon_mixconf_win";
		
		protected override bool isRequireResident { get { return false; } }
		
		private System.Action callbackYes_;
		private System.Action callbackNo_;
		
		protected override void onStart( Parcels parcels )
		{
			init();
		}

		protected override void onUpdate() {
		}
		
		protected override void onLeave() {
		}
		
		/// <summary>
		/// The callback runs before the window removes and destroys itself.
		/// </summary>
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
			//ダイアログの深度設定
			DialogDepthSetter ds = new DialogDepthSetter();
			ds.setup (ngui);
			
			createButtonGuarderToBack();
			createBlackFade();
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
