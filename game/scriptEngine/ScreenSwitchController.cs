/*
 * Runs screen transitions on a full-screen fade sprite and on twenty curtain belt sprites, all
 * found under the parent passed to init. update only records the fade colour; the sprite takes
 * that colour when a transition coroutine starts. updateCoroutine starts the coroutine matching
 * the command on the caller's MonoBehaviour, waits for it, then calls onDone. If no update has set
 * a colour, reset's black is used. The fade and cut loops subtract Time.deltaTime once per frame,
 * and while IsCoroutineStop_ is set they yield without advancing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using game.util;

namespace game.scriptEngine
{
	public class ScreenSwitchController : ControllerBase
	{
		public const string kTag = "ScreenSwitch";
		/// <summary>
		/// Children named "belt1" to "belt20" must exist under "curtain"; a missing one makes
		/// .gameObject throw NullReferenceException in init.
		/// </summary>
		private const int kCurtainBeltMax = 20;
		
		private Color color_;
		private UI2DSprite fadeSprite_;
		private GameObject curtainParent_;
		private List<UI2DSprite> curtainBeltList_;

		/*****************************************************************/
		// MonoBehaviour
		/*****************************************************************/
		private void Start () {}
		private void Update() {}
		/*****************************************************************/
		
		public void init (GameObject parent)
		{
			// パラメータ
			GameObject fade = parent.transform.FindChild("fade").gameObject;
			fadeSprite_ = fade.GetComponent<UI2DSprite>();

			// カーテンパラメータ
			curtainParent_ = parent.transform.FindChild("curtain").gameObject;
			curtainBeltList_ = new List<UI2DSprite>();
			for (int i = 0; i < kCurtainBeltMax; i++) {
				GameObject belt = curtainParent_.transform.FindChild("belt" + (i + 1)).gameObject;
				UI2DSprite sprite = belt.GetComponent<UI2DSprite>();
				curtainBeltList_.Add(sprite);
			}

			// Debug用
			tag_ = kTag;

			// 各変数初期化
			reset();
		}

		public void update (ScreenSwitchData data)
		{
			float alpha = fadeSprite_.alpha;

			// フェードパラメータ
			if (data.ScreenSwitchColor_ == ScreenSwitchData.ScreenSwitchColorCategory.Black) {
				// Categories other than Black and White keep the colour set by the previous call.
				color_ = Color.black;
			} else if (data.ScreenSwitchColor_ == ScreenSwitchData.ScreenSwitchColorCategory.White) {
				color_ = Color.white;
			}

			fadeSprite_.alpha = alpha;
		}

		public IEnumerator updateCoroutine (ScreenSwitchData data, MonoBehaviour mono, Action onDone)
		{
			// A category that matches no branch yields nothing, so onDone runs within the first
			// step of this coroutine.
			if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.FadeIn) {
				yield return mono.StartCoroutine(updateFadeIn(data));
			} else if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.FadeOut) {
				yield return mono.StartCoroutine(updateFadeOut(data));
			} else if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.CurtainIn) {
				yield return mono.StartCoroutine(updateCurtainIn(data));
			} else if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.CurtainOut) {
				yield return mono.StartCoroutine(updateCurtainOut(data));
			} else if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.CutIn) {
				yield return mono.StartCoroutine(updateCutIn(data));
			} else if (data.ScreenSwitch_ == ScreenSwitchData.ScreenSwitchCategory.CutOut) {
				yield return mono.StartCoroutine(updateCutOut(data));
			}

			if (onDone != null) {
				onDone();
			}
		}

		public override void reset()
		{
			color_ = Color.black;

			IsCoroutineStop_ = false;
		}
		
		/*****************************************************************/
		// Coroutine
		/*****************************************************************/
		private IEnumerator updateFadeIn (ScreenSwitchData data)
		{
			// nowTime counts down from the configured duration toward 0.
			float nowTime = data.ScreenSwitchTime_;

			// フェードパラメータ
			fadeSprite_.color = color_;
			fadeSprite_.alpha = 1.0f;

			// 処理
			while(nowTime > 0.0f) {
				// A paused frame subtracts no time, so the fade resumes from the remaining time
				// once the flag clears.
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					float easingTime = Easing.time(nowTime, data.ScreenSwitchTime_);
					float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));

					fadeSprite_.alpha = 1.0f - t;

					nowTime -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
			}
			
			// The final alpha is written after the loop, so a zero or negative duration skips the
			// loop and still ends fully transparent, whatever the frame timing.
			fadeSprite_.alpha = 0.0f;
		}
		
		private IEnumerator updateFadeOut (ScreenSwitchData data)
		{
			float nowTime = data.ScreenSwitchTime_;
			
			// フェードパラメータ
			fadeSprite_.color = color_;
			fadeSprite_.alpha = 0.0f;
			
			// 処理
			while(nowTime > 0.0f) {
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					float easingTime = Easing.time(nowTime, data.ScreenSwitchTime_);
					float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));

					fadeSprite_.alpha = t;

					nowTime -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
			}
			
			// Ends fully opaque in color_, leaving the screen covered for the next transition.
			fadeSprite_.alpha = 1.0f;
		}
		
		private IEnumerator updateCurtainIn (ScreenSwitchData data)
		{
			fadeSprite_.alpha = 0.0f;
			float nowTime = data.ScreenSwitchTime_;
			// Every belt has the same full width of 33.
			float beltWidth = 33.0f;
			// Each belt gets an equal share of the duration: 2.0 / 20 gives 0.1 per belt. A
			// duration of 0 gives 0, so no belt loop yields and all twenty belts finish in the
			// same frame.
			float beltRimit = nowTime / kCurtainBeltMax;

			// The fade sprite is cleared first, so only the belts cover the screen while this
			// runs.
			curtainParent_.SetActive(true);

			// カーテンとなるスプライトを展開する
			foreach (UI2DSprite belt in curtainBeltList_) {
				belt.width = (int)beltWidth;
				belt.color = color_;
				belt.alpha = 1.0f;
			}

			// カーテンを閉じていく
			int curtainIndex = 0;
			while (curtainIndex < kCurtainBeltMax) {
				// The pause flag is checked only between belts, so a belt that has started
				// shrinking always finishes.
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					UI2DSprite belt = curtainBeltList_[curtainIndex];
					float nowBeltTime = beltRimit;
					
					while (nowBeltTime > 0.0f) {
						// The width shrinks linearly and is truncated to int: halfway through a
						// belt's share, 33 × 0.5 = 16.5 becomes 16.
						belt.width = (int)(beltWidth * (nowBeltTime / beltRimit));
						nowBeltTime -= Time.deltaTime;
						yield return new WaitForEndOfFrame();
					}

					belt.width = 0;
					// The belt is zeroed and hidden before the next one starts, so belts vanish
					// one at a time from belt1 to belt20.
					belt.alpha = 0.0f;
					curtainIndex++;
				}
			}

			// 現在見ている画面外に出して、見えなくする
			curtainParent_.SetActive(false);
		}
		
		private IEnumerator updateCurtainOut (ScreenSwitchData data)
		{
			fadeSprite_.alpha = 0.0f;
			float nowTime = data.ScreenSwitchTime_;
			float beltWidth = 33.0f;
			float beltRimit = nowTime / kCurtainBeltMax;

			curtainParent_.SetActive(true);

			// カーテンとなるスプライトを展開する
			foreach (UI2DSprite belt in curtainBeltList_) {
				belt.width = 0;
				belt.color = color_;
				belt.alpha = 0.0f;
			}

			// カーテンを開いていく
			int curtainIndex = 0;
			while (curtainIndex < kCurtainBeltMax) {
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					UI2DSprite belt = curtainBeltList_[curtainIndex];
					// A belt becomes visible only when its turn comes. It then grows from 0 toward
					// 33: at a quarter of its share, 33 × 0.25 truncates to 8.
					belt.alpha = 1.0f;
					float nowBeltTime = beltRimit;
					
					while (nowBeltTime > 0.0f) {
						belt.width = (int)(beltWidth * (1.0f - nowBeltTime / beltRimit));
						nowBeltTime -= Time.deltaTime;
						yield return new WaitForEndOfFrame();
					}

					belt.width = (int)beltWidth;
					curtainIndex++;
				}
			}

			// 現在見ている画面外に出して、見えなくする
			curtainParent_.SetActive(false);
			// Once every belt is full, the opaque fade sprite in color_ replaces the hidden
			// curtain, so the screen stays covered.
			fadeSprite_.alpha = 1.0f;
			fadeSprite_.color = color_;
		}

		private IEnumerator updateCutIn (ScreenSwitchData data)
		{
			float nowTime = data.ScreenSwitchTime_;

			fadeSprite_.alpha = 1.0f;
			fadeSprite_.color = color_;
			GameObject fadeSpriteObj = fadeSprite_.gameObject;
			// The sprite starts opaque at the origin.
			fadeSprite_.transform.localPosition = Vector3.zero;

			while(nowTime > 0.0f) {
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					float easingTime = Easing.time(nowTime, data.ScreenSwitchTime_);
					float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));
					// The offset grows from near 0 to 660 as t rises, sliding the sprite right: t
					// = 0.5 gives x = 330.
					float pos_x = 660.0f * t;

					fadeSprite_.transform.localPosition = new Vector3(pos_x, 0.0f, 0.0f);

					nowTime -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
			}

			// The sprite is made transparent before it is moved back to the origin, so the reset
			// position is never visible.
			fadeSprite_.alpha = 0.0f;
			fadeSprite_.transform.localPosition = Vector3.zero;
		}
		
		private IEnumerator updateCutOut (ScreenSwitchData data)
		{
			float nowTime = data.ScreenSwitchTime_;
			
			fadeSprite_.alpha = 1.0f;
			fadeSprite_.color = color_;
			GameObject fadeSpriteObj = fadeSprite_.gameObject;
			// The sprite starts at x = -660 and moves toward 0.
			fadeSprite_.transform.localPosition = new Vector3(-660.0f, 0.0f, 0.0f);
			
			while(nowTime > 0.0f) {
				if (IsCoroutineStop_) {
					yield return new WaitForEndOfFrame();
				} else {
					float easingTime = Easing.time(nowTime, data.ScreenSwitchTime_);
					float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));
					// At t = 0.25, x = -660 × 0.75 = -495. As t approaches 1, the sprite comes to
					// rest at the origin.
					float pos_x = -660.0f * (1.0f - t);

					fadeSprite_.transform.localPosition = new Vector3(pos_x, 0.0f, 0.0f);
					
					nowTime -= Time.deltaTime;
					yield return new WaitForEndOfFrame();
				}
			}

			// alpha stays 1, so the cut out ends with the screen covered.
			fadeSprite_.transform.localPosition = Vector3.zero;
		}
	}
}
