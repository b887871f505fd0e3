/*
 * Runs the retire window during a battle. onStart starts a coroutine that fills the window with
 * the current drop-item counts and drop money, fades it in over the battle, and only then enables
 * its two buttons. onExit disables the buttons again, and the state does nothing per frame.
 */
using UnityEngine;
using System.Collections;
using game.save;
using game.common;
using game.common.ngui;
using game.util;
using game.scene.battle2.state;

namespace game.scene.battle2.state{
    /*
     * ゲームの一時停止時の動作
     * */
    public class PauseRetire : State
    {
        private GameObject okBtn_;
        private GameObject backBtn_;
        
		public PauseRetire(Battle system):base(system)
		{

		}
		
		protected override void onStart()
		{
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate()
		{

		}
		
		protected override void onExit()
		{
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			backBtn_.GetComponent<UIButton>().enabled = false;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			backBtn_.GetComponent<UIButton>().enabled = false;
		}
		
		/// <summary>
		/// The buttons are enabled only after windowIn finishes, so they cannot be pressed
		/// mid-fade.
		/// </summary>
		public IEnumerator wait()
		{
			initializeWindow();
			yield return system.StartCoroutine(windowIn());
			
			okBtn_.GetComponent<BoxCollider>().enabled = true;
			backBtn_.GetComponent<UIButton>().enabled = true;
			
			okBtn_.GetComponent<BoxCollider>().enabled = true;
			backBtn_.GetComponent<UIButton>().enabled = true;
		}
		
		void initializeWindow()
		{
			Transform topTransform = system.inspector.retireWindow.transform.FindChild("LeftTop");
			
			okBtn_ = topTransform.FindChild("btn_ok").gameObject;
			backBtn_ = topTransform.FindChild("btn_back").gameObject;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			backBtn_.GetComponent<UIButton>().enabled = false;
			
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			backBtn_.GetComponent<UIButton>().enabled = false;

			// ドロップアイテムの個数を表示
			Transform items = topTransform.FindChild("ui_txt_underline_center").FindChild("ui_white_100");
			// The drop boxes are named with the suffixes 1 to 3 while dropItemNums is read at
			// indices 0 to 2, so it must hold at least three labels. Each count is copied from
			// that label's text as it is.
			for(int i = 1; i <= 3; i++ ){
				Transform dropItemTransform = items.FindChild("ui_b_drop_box_"+i);
				UILabel itemNum = dropItemTransform.FindChild("txt_x").FindChild("box_num").GetComponent<UILabel>() ;
				itemNum.text = system.inspector.dropItemNums[i-1].text;
			}
			
			// The coin number shows getDropMoney() as of the moment the window opens; it is set at
			// once rather than animated.
			SystemFontNumber dropMoneyNumber = items.FindChild("ui_header_barline_sl").FindChild("coin_num").GetComponent<SystemFontNumber>();
			dropMoneyNumber.setValueImmidiate(system.getDropMoney());
		}
		
		/// <summary>
		/// Uses the same 0.3 s fade as the pause window, with the panel going to alpha 1 and
		/// battleFadeTop to 0.5, and both pinned to those values after the loop.
		/// </summary>
		IEnumerator windowIn()
		{
			UIPanel panel = system.inspector.retireWindow.GetComponent<UIPanel>();
			panel.gameObject.SetActive(true);
			
			UI2DSprite fade = system.inspector.battleFadeTop;
			fade.enabled = true ;
			
			const float kTime = 0.3f;
			float time = kTime;
			float fadeMax = 0.5f ;
			
			panel.alpha = 0 ;
			float max = 1f ;
			fade.alpha = 0 ;
			while(time > 0)
			{
				float t = Easing.ease(Easing.time(time,kTime));
				panel.alpha = max * t ;
				fade.alpha = fadeMax * t ;
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			
			panel.alpha = 1 ;
			fade.alpha = fadeMax ;
		}
	}
}
