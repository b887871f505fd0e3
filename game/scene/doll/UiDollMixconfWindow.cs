/*
 * A yes/no confirmation dialog scene. Callers register actions with the two setters, and either
 * button runs its action (if one is set) before removing and destroying the scene object; on start
 * it sets dialog depth, blocks input to what lies behind and adds a black fade.
 */
using System;
using game.common;
using game.common.delivery;
using UnityEngine;

namespace game.scene.doll
{
	public class UiDollMixconfWindow : SceneBase<UiDollMixconfWindow>
	{
		public UiDollMixconfWindow() : base()
		{
		}
		
		public static readonly SceneName moniker = "ui_doll_mixconf_win";
		
		protected override bool isRequireResident { get { return false; }}
		
		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			init();
		}
		protected override void onUpdate()
		{
		}
		protected override void onLeave()
		{
		}
		
		/// <summary>
		/// Both stay null until their setter is called, and the button then only closes the dialog.
		/// </summary>
		System.Action callbackYes_;
		System.Action callbackNo_;
		public void onYesButtonPressed()
		{
			if(callbackYes_ != null)
				callbackYes_();
			// The callback runs first, while the dialog still exists.
			removeDestroySceneObject();
			destroySceneObject();
		}
		public void onNoButtonPressed()
		{
			if(callbackNo_ != null)
				callbackNo_();
			removeDestroySceneObject();
			destroySceneObject();
		}
		void init()
		{
			new DialogDepthSetter().setup(ngui);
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
