/*
 * Builds one choice button from a prefab for each text in a SelectButtonData. The buttons are
 * parented under the "selectButton" child and stacked downward from a fixed position. Every
 * button's click is wired to the single event given to init, and that event's first parameter is
 * pointed at the data. reset destroys the spawned buttons and empties the list, which also sets
 * stacking back to the first position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.scriptEngine
{
	public class SelectButtonController : ControllerBase
	{
		public const string kTag = "SelectButton";

		private GameObject selectButtonParent_;
		private List<GameObject> selectButtonList_;
		private GameObject selectButtonPrefab_;
		private EventDelegate onButtonPressEvent_;
		// 選択肢の座標間隔は定数として保持
		private static readonly int[] buttonDistance = new []{0, 200, 120};

		/*****************************************************************/
		// MonoBehaviour
		/*****************************************************************/
		private void Start () {}
		private void Update() {}
		/*****************************************************************/
		
		public void init (GameObject parent, GameObject selectButtonPrefab, EventDelegate buttonEvent)
		{
			// パラメータ
			selectButtonParent_ = parent.transform.FindChild("selectButton").gameObject;
			selectButtonList_ = new List<GameObject>();
			selectButtonPrefab_ = selectButtonPrefab;
			onButtonPressEvent_ = buttonEvent;
			
			// Debug用
			tag_ = kTag;
			
			// 各変数初期化
			reset();
		}

		public void update (SelectButtonData data)
		{
			foreach (string text in data.ButtonText_) {
				// プレハブ生成
				GameObject selectButtonObj = (GameObject)UnityEngine.Object.Instantiate(selectButtonPrefab_, Vector3.zero, Quaternion.identity);
				
				// 座標計算
				// X座標は固定値: 330
				// Y座標は選択肢の数毎に異なる
				int pos_x = 330;
				// The spacing is chosen by the number of choices, capped at the array length. Two
				// choices use 200, giving y = -540 and -740. Three or more use 120, and one choice
				// uses 0. The multiplier is the number of buttons already listed, so an update
				// without a reset in between continues the stack below the earlier buttons.
				int pos_y = -540 - buttonDistance[Math.Min(data.ButtonText_.Count, buttonDistance.Length) - 1] * selectButtonList_.Count;
				
				// 座標設定
				selectButtonObj.transform.parent = selectButtonParent_.transform;
				selectButtonObj.transform.localPosition = new Vector3(pos_x, pos_y, 0.0f);
				selectButtonObj.transform.localScale = Vector3.one;
				
				// 配列に登録
				selectButtonList_.Add(selectButtonObj);
				
				// リーダーライン(ボタン機能)登録
				GameObject leaderLineObj = selectButtonObj.transform.FindChild("leader_w").gameObject;
				UIButton uiButton = leaderLineObj.GetComponent<UIButton>();
				List<EventDelegate> eventList = new List<EventDelegate>();
				eventList.Add(onButtonPressEvent_);
				// All buttons share this one delegate and its parameter object, so param.obj
				// points at the most recent data for every button.
				EventDelegate.Parameter param = onButtonPressEvent_.parameters[0];
				param.obj = data;
				uiButton.onClick = eventList;
				uiButton.duration = 0.0f; // 押せる待機時間を0

				// ボタンテキスト登録
				GameObject buttonTextObj = selectButtonObj.transform.FindChild("Label").gameObject;
				UILabel uiLabel = buttonTextObj.GetComponent<UILabel>();
				uiLabel.text = text;
			}
		}
		
		public override void reset()
		{
			// reset needs init to have created the list first. Clearing the list puts the next
			// update's first button back at y = -540.
			foreach (GameObject button in selectButtonList_) {
				UnityEngine.Object.Destroy(button);
			}
			selectButtonList_.Clear();
		}
	}
}
