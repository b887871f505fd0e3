/*
 * Closes the special boss window and decides what follows. wait fades the window and the top fade
 * overlay out over 0.3 s. If isBattle_ is true, it restores the speed button and main icons and
 * preloads the special boss without changing state. Otherwise it goes to FeverOut when fever is
 * done, or to ClearResult.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	/// <summary>
	/// 特異ボス確認ウインドウを閉じるステート
	/// </summary>
	public class CheckSpecialBossEnd : State
	{
		bool isBattle_;

		public CheckSpecialBossEnd(Battle system,bool isBattle)
			: base (system)
		{
			isBattle_ = isBattle;
		}
		protected override void onStart()
		{
			system.StartCoroutine( wait() );
		}

		protected override void onUpdate()
		{

		}

		protected override void onExit()
		{
			//ウインドウを閉じる
			system.StartCoroutine( windowOut() );
		}
		void initializeWindow()
		{
			Transform LeftTop = system.inspector.specialBossWindow.transform.FindChild("LeftTop");
		}
		IEnumerator windowOut()
		{
			UIPanel panel = system.inspector.specialBossWindow.GetComponent<UIPanel>();
			UI2DSprite fade = system.inspector.battleFadeTop;

			UIRoot root = panel.GetComponent<UIRoot>();

			float kTime = 0.3f;
			float time = kTime;
			// The overlay jumps to 0.5 alpha and fades with the window. At an eased t of 0.5, the
			// window is at 0.5 and the overlay at 0.25.
			float fadeMax = 0.5f;
			fade.alpha = fadeMax;

			while(time > 0) 
			{
				var t = game.util.Easing.ease( game.util.Easing.time( time, kTime ) );
				panel.alpha = 1f-1f*t; 
				fade.alpha = fadeMax*(1f-1f*t);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			
			panel.alpha = 0f;
			fade.alpha = 0f;
			fade.enabled = false;
			panel.gameObject.SetActive(false);
		}

		IEnumerator wait()
		{
			initializeWindow();
			yield return system.StartCoroutine( windowOut() );

			// This branch sets no new state here, unlike the other two.
			if (isBattle_)
			{
				//特異ボスが来ないのでゲージ類を復元してmainを返す
				system.setSppedBtnActive(true);
				system.inspector.mainIconRoot.SetActive(true);
				
				system.preloadSpecialBoss();

			}else if (system.doneFever) {
				system.changeState (new FeverOut (system));
			}else {
				system.changeState(new ClearResult(system));
			}
		}
	}
}
