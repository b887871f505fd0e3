using System;
using UnityEngine;
using game.util;
using game.scene.main;


namespace game {
	namespace common {
		namespace scene {
			/// <summary>
			/// 画面フェード.
			///
			/// 使用場所: あらゆる場所
			/// 依存: util.Easing
			/// </summary>
			public class Fader : MonoBehaviour {
				//=============================================================
				// private memberst variables.
				/// <summary>
				/// 実体.しーんの性質上、これはpublicにアクセスできるようにする必要があるため、ここでインスタンスを持つ。
				/// </summary>
				private static Fader instance_;


				//=============================================================
				// inspector params.
				/// <summary>
				/// 対象オブジェクト
				/// </summary>
				[SerializeField]
				private UIWidget widget_;


				/// <summary>
				/// フェードにかかる時間
				/// </summary>
				[SerializeField]
				private float fadeTime_ = 0.5f;


				/// <summary>
				/// フェードに使用するカメラの depth
				/// </summary>
				[SerializeField]
				private float cameraDepth_ = 100.0f;


				//=============================================================
				// public:
				/// <summary>
				/// インスタンスを返す.
				/// </summary>
				/// <returns>The instance.</returns>
				public static Fader instance() {
					return instance_;
				}


				//=============================================================
				// private:
				/// <summary>
				/// Start this instance.
				/// </summary>
				private void Start() {
					DontDestroyOnLoad(gameObject);
					gameObject.SetActive(false);
					// The instance exists only after Start, so instance() returns null before
					// that.
					instance_ = this;
				}


				/// <summary>
				/// フェードに使用するカメラの depth を指定する.
				/// </summary>
				/// <value>The camera depth.</value>
				public float cameraDepth {
					set {
						cameraDepth_ = value;
					}
				}


				//=============================================================
				// public:
				/// <summary>
				/// フェードアウト
				/// </summary>
				public void beginFadeOut(Action onDone) {
					var s = UiResidentScene.instance();
					if(s != null) {
						if(s.ngui.gameObject.activeSelf) {
							// When the resident UI root is active, depth 1 is used; otherwise
							// depth 100 is used. Both overwrite cameraDepth_ and any value set
							// through the setter.
							cameraDepth_ = 1.0f;
						}
						else {
							cameraDepth_ = 100.0f;
						}
					}
					else {
						cameraDepth_ = 100.0f;
					}

					gameObject.SetActive(true);
					gameObject.GetComponentInChildren<Camera>().depth = cameraDepth_;
					// A fade-in still running would hide the fader at its end and stop this fade-out.
					StopAllCoroutines();
					StartCoroutine(doFadeOut(onDone));
				}


				/// <summary>
				/// Dos the fade out.
				/// </summary>
				/// <returns>The fade out.</returns>
				/// <param name="onDone">On done.</param>
				private System.Collections.IEnumerator doFadeOut(Action onDone) {
					var time = fadeTime_;
					while(time > 0.0f) {
						// Alpha is kept above zero; NGUI may skip drawing a widget whose alpha is
						// exactly zero.
						var ea = Mathf.Max(float.Epsilon, Easing.ease(Easing.time(time, fadeTime_)));
						widget_.alpha = ea;

						yield return new WaitForEndOfFrame();

						// 時間減算.
						time -= Time.deltaTime;
					}

					if(onDone != null) {
						onDone();
					}
				}


				/// <summary>
				/// フェードイン
				/// </summary>
				public void beginFadeIn(Action onDone = null) {
					gameObject.SetActive(true);
					StartCoroutine(doFadeIn(onDone));
				}


				/// <summary>
				/// Dos the fade in.
				/// </summary>
				/// <returns>The fade in.</returns>
				private System.Collections.IEnumerator doFadeIn(Action onDone) {
					var time = fadeTime_;
					while(time > 0.0f) {
						var ea = 1.0f - Easing.ease(Easing.time(time, fadeTime_));
						widget_.alpha = ea;

						yield return new WaitForEndOfFrame();

						// 時間減算.
						time -= Time.deltaTime;
					}

					if(onDone != null) {
						onDone();
					}

					// 描画カメラを無効にするとRenderTextureがクリアされる不具合により、
					// StandbyManagerを使った画面から呼び出されると、上部に岩がチラつく。
					// なのでごく僅かな時差を入れる。
					yield return new WaitForEndOfFrame();

					// The fader hides itself only after fading in. After fading out it stays
					// active, keeping the screen covered.
					gameObject.SetActive(false);
				}
			}
		}
	}
}
