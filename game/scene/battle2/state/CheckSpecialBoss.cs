/*
 * Shows the special boss choice window with a battle button and a clear button. Starting the state
 * runs wait, which finds both buttons through initializeWindow, enables them and brings in the
 * window. Nothing in this class changes state. onExit disables the buttons again so they cannot be
 * pressed after the state is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{
	/// <summary>
	/// 特異クエスト1戦のステート
	/// </summary>
	public class CheckSpecialBoss : State
	{
		GameObject okBtn_;
		GameObject noBtn_;

		public CheckSpecialBoss(Battle system)
			: base (system)
		{

		}
		protected override void onStart()
		{
			system.StartCoroutine( wait() );
		}

		protected override void onUpdate()
		{

		}

		/// <summary>
		/// Relies on okBtn_ and noBtn_ having been set by initializeWindow, which runs inside
		/// onStart's StartCoroutine call before its first yield.
		/// </summary>
		protected override void onExit()
		{
			
			//ボタンを押せないようにする
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			okBtn_.GetComponent<UIButton>().enabled = false;

			noBtn_.GetComponent<BoxCollider>().enabled = false;
			noBtn_.GetComponent<UIButton>().enabled = false;

		}
		void initializeWindow()
		{
			UIPanel panel = system.inspector.specialBossWindow.GetComponent<UIPanel>();
			Transform LeftTop = system.inspector.specialBossWindow.transform.FindChild("LeftTop");
			
			okBtn_ = LeftTop.FindChild("select").FindChild("btn_battle").FindChild("btn").gameObject;
			noBtn_ = LeftTop.FindChild("select").FindChild("btn_clear").FindChild("btn").gameObject;
			
			//ボタンを押せないようにする
			okBtn_.GetComponent<BoxCollider>().enabled = false;
			okBtn_.GetComponent<UIButton>().enabled = false;
			
			noBtn_.GetComponent<BoxCollider>().enabled = false;
			noBtn_.GetComponent<UIButton>().enabled = false;
		}
		IEnumerator windowIn()
		{
			UIPanel panel = system.inspector.specialBossWindow.GetComponent<UIPanel>();
			panel.gameObject.SetActive(true);
			//!!勝利！！を表示する、猶予時間を入れて他の画像と見栄え反応を同期させる
			yield return new WaitForSeconds(0.5f);
			Transform LeftTop = system.inspector.specialBossWindow.transform.FindChild("LeftTop");
			var obj = LeftTop.FindChild("select").FindChild("ui_b_panel_bg").gameObject;
			obj.gameObject.SetActive(false);
			// After a 0.5 s delay, the panel background is switched off and on so it starts again.
			obj.gameObject.SetActive(true);
		}

		IEnumerator wait()
		{
			initializeWindow();
			
			//ボタンを押せるようにする
			okBtn_.GetComponent<BoxCollider>().enabled = true;
			okBtn_.GetComponent<UIButton>().enabled = true;
			
			noBtn_.GetComponent<BoxCollider>().enabled = true;
			noBtn_.GetComponent<UIButton>().enabled = true;
			
			yield return system.StartCoroutine(windowIn());
		}
	}
}
