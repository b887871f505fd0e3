/*
 * Generic pop-up window with a title, a body text and a list of buttons. Unity's Start calls init,
 * which resets it to a Normal window with no callbacks and empty text. A caller then sets the text
 * and calls one of the setCallback overloads, which pick the window type and which buttons are
 * visible. Each of the four button handlers runs its stored callback, if any, and then removes and
 * destroys the window, so a window answers once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace game.scene.window
{
	public class CommonWindow : game.common.SceneBase<CommonWindow>
	{
		/** シーン名. */
		public static readonly game.common.SceneName moniker = "ui_windw_l";

		private enum kWindowType {
			Normal = 0,		// OKボタン.
			YesNo,			// Yes/Noボタン.
		}

		[SerializeField]
		private List< UIButton >	button_	= null;

		[SerializeField]
		private UILabel				labelTitle_;

		[SerializeField]
		private UILabel				labelInfo_;


		private kWindowType windowType_ = kWindowType.Normal;
		private Action callbackYes_ = null;
		private Action callbackNo_ = null;

		protected override bool isRequireResident { get { return false; } }

		protected override void onStart( game.common.delivery.Parcels parcels )
		{
		}

		protected override void onUpdate( )
		{
		}

		protected override void onLeave( )
		{
		}

		// Use this for initialization
		public void Start()
		{
			// Runs from Unity's Start, not onStart, so callbacks or text set before the first
			// frame are cleared by init.
			this.init();
		}
		
		// Update is called once per frame
		public void Update () {
			
		}

		/// <summary>
		/// Close uses the No callback, which in Normal mode is the same action as OK.
		/// </summary>
		public void onCloseButtonPressed()
		{
			if (callbackNo_ != null)
			{
				this.callbackNo_();
			}
			
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		public void onOKButtonPressed()
		{
			if (callbackYes_ != null)
			{
				this.callbackYes_();
			}
			
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		public void onYesButtonPressed()
		{
			if (callbackYes_ != null)
			{
				this.callbackYes_();
			}

			this.removeDestroySceneObject();
			this.destroySceneObject();
		}
		
		public void onNoButtonPressed()
		{
			if (callbackNo_ != null)
			{
				this.callbackNo_();
			}

			this.removeDestroySceneObject();
			this.destroySceneObject();
		}

		private void init()
		{
			List< int > disableIndex = new List<int>( new int[]{0});
			CommonSceneFunc.uiButtonSetting(this.button_, disableIndex);

			windowType_ = kWindowType.Normal;
			callbackYes_ = null;
			callbackNo_ = null;
			setText( string.Empty, string.Empty );

		}


		public void setText( string title, string info)
		{
			labelTitle_.text = title;
			labelInfo_.text = info;
		}

		/// <summary>
		/// In Normal mode one action is stored for both Yes and No, so OK and close both invoke it.
		/// </summary>
		public void setCallback( Action callbackOK)
		{
			windowType_ = kWindowType.Normal;
			callbackYes_ = callbackOK;
			callbackNo_ = callbackOK;
			updateNormalWindow ();
		}

		public void setCallback( Action callbackYes, Action callbackNo)
		{
			windowType_ = kWindowType.YesNo;
			callbackYes_ = callbackYes;
			callbackNo_ = callbackNo;
			updateYesNoWindow ();
		}


		/// <summary>
		/// Normal shows buttons 0 and 1 and hides 2 and 3; button_ needs at least four entries, or
		/// the indexing throws.
		/// </summary>
		private void updateNormalWindow()
		{
			this.button_[0].gameObject.SetActive(true);
			this.button_[1].gameObject.SetActive(true);
			this.button_[2].gameObject.SetActive(false);
			this.button_[3].gameObject.SetActive(false);
		}
		
		/// <summary>
		/// YesNo shows buttons 0, 2 and 3 and hides 1; button 0 is visible in both layouts.
		/// </summary>
		private void updateYesNoWindow()
		{
			this.button_[0].gameObject.SetActive(true);
			this.button_[1].gameObject.SetActive(false);
			this.button_[2].gameObject.SetActive(true);
			this.button_[3].gameObject.SetActive(true);
		}
	}

}
