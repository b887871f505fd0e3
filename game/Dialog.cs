using System;
using UnityEngine;
using game.data;
using game.util;
using game.save;
using game.common.delivery;
using Color = UnityEngine.Color;
using TweenAlpha = UITweener;
using TweenRotation = UITweener;
using TweenColor = UITweener;
using TweenScale = UITweener;
using TweenPosition = UITweener;


namespace game {
	namespace common {
		namespace scene {
			/// <summary>
			/// ダイアログ.
			///
			/// 使用場所: あらゆる場所
			/// 依存: EventDelegate, DialogDepthSetter
			/// </summary>
			public abstract class Dialog<T> : SceneBase<T> where T : Dialog<T> {
				//=======================================================================================
				// imspector params.
				/// <summary>
				/// OK ボタン
				/// </summary>
				[SerializeField]
				private UIButton okButton_;


				/// <summary>
				/// NG ボタン
				/// </summary>
				[SerializeField]
				private UIButton ngButton_;


				/// <summary>
				/// テキスト表示エリア.
				/// </summary>
				[SerializeField]
				protected UILabel textArea_;


				/// <summary>
				/// タイトル表示エリア.
				/// </summary>
				[SerializeField]
				private UILabel titleArea_;


				//=======================================================================================
				// public variable.
				/// <summary>
				/// OKボタンが押された時に呼び出される
				/// </summary>
				public event Action<MonoBehaviour> onOK;


				/// <summary>
				/// NGボタンが押された時に呼び出される
				/// </summary>
				public event Action<MonoBehaviour> onNG;


				/// <summary>
				/// ダイアログのボタンが押された時に呼び出される
				/// </summary>
				public event Action<MonoBehaviour, UIButton, string> onPressed;


				//=======================================================================================
				// private variable.
				/// <summary>
				/// 自動でクローズする.
				/// </summary>
				private bool autoClose_;


				//=======================================================================================
				// public override:
				/// <summary>
				/// RequireResidentを求めないシーンにする
				/// </summary>
				protected override bool isRequireResident {
					get { return false; }
				}


				/// <summary>
				/// カメラの depth を調整するか.
				/// </summary>
				/// <value><c>true</c> if is adjust camera depth; otherwise, <c>false</c>.</value>
				protected virtual bool isAdjustCameraDepth {
					get { return true; }
				}


				//=======================================================================================
				// private override:
				/// <summary>
				///ダイアログ開始
				/// </summary>
				/// <param name='parcels'>
				/// Parcels.
				/// </param>
				protected sealed override void onStart(Parcels parcels) {
					// Auto close is reset each time the dialog starts. To keep the dialog open,
					// set it to false in onSetup or later.
					autoClose_ = true;

					if(ngui != null) {
						//-----------------------------------------------------------------------
						// ダイアログ専用のカメラ深度を生成.
						if(isAdjustCameraDepth) {
							// A depth setter is made only when there is an NGUI root and the
							// subclass has not turned depth adjustment off.
							var setter = new DialogDepthSetter();
							setter.setup(ngui);
						}

						// 背景ボタンガード生成.
						createButtonGuarderToBack();
						createBlackFade();
					}

					//-----------------------------------------------------------------------
					// OK/NG それぞれのボタンのイベントを設定.
					if(okButton_ != null) {
						// The OK and NG handlers are bound by method name, so renaming onOKPressed
						// or onNGPressed breaks these buttons.
						okButton_.onClick.Add(new EventDelegate(this, "onOKPressed"));
					}
					if(ngButton_ != null) {
						ngButton_.onClick.Add(new EventDelegate(this, "onNGPressed"));
					}

					// セットアップ.
					onSetup(parcels);
				}


				//=======================================================================================
				// public functions:
				/// <summary>
				/// シーン終了
				/// </summary>
				public void close() {
					destroySceneObject();
				}


				//=======================================================================================
				// protected functions:
				protected void setButton(UIButton button, string tag) {
					// The lambda captures this button and tag, so each setButton call reports its
					// own pair.
					var ed = new EventDelegate(() => {
						onButtonPressed(button, tag);
					});

					button.onClick.Add(ed);
				}


				/// <summary>
				/// OKボタンが押された
				/// </summary>
				public void onOKPressed() {
					playMetaSeYes();

					// The dialog is closed before the handlers run, so handlers see the scene
					// already being destroyed.
					if(autoClose_) {
						close();
					}

					if(onOK != null) {
						onOK(this);
					}
				}


				/// <summary>
				/// NGボタンが押された
				/// </summary>
				public void onNGPressed() {
					playMetaSeNo();

					if(autoClose_) {
						close();
					}

					if(onNG != null) {
						onNG(this);
					}
				}


				/// <summary>
				/// ダイアログのボタンが押された
				/// </summary>
				/// <param name="button">Button.</param>
				/// <param name="tag">Tag.</param>
				protected void onButtonPressed(UIButton button, string tag) {
					// Unlike OK and NG, this path plays no sound.
					if(autoClose_) {
						close();
					}

					if(onPressed != null) {
						onPressed(this, button, tag);
					}
				}


				/// <summary>
				/// 表示テキストをセットする.
				/// </summary>
				/// <param name="text">Text.</param>
				public void setText(string text) {
					textArea_.text = text;
				}


				/// <summary>
				/// 表示タイトルをセットする.
				/// </summary>
				/// <param name="title">Title.</param>
				public void setTitle(string title) {
					titleArea_.text = title;
				}


				/// <summary>
				/// OK ボタンのラベルをセットする.
				/// </summary>
				/// <param name='text'>
				/// Text.
				/// </param>
				public void setOKButtonLabel(string text) {
					setButtonLabel(okButton_, text);
				}


				/// <summary>
				/// NO ボタンのラベルをセットする.
				/// </summary>
				/// <param name='text'>
				/// Text.
				/// </param>
				public void setNGButtonLabel(string text) {
					setButtonLabel(ngButton_, text);
				}


				/// <summary>
				/// ボタンのラベルをセットする.
				/// </summary>
				/// <param name="button">Ok button.</param>
				/// <param name="text">Text.</param>
				public void setButtonLabel(UIButton button, string text) {
					// A missing button or label is ignored, so dialogs without an NG button can
					// still call this.
					if(button != null) {
                        var label = button.GetComponentInChildren<UILabel>();
						if(label != null) {
							label.text = text;
						}
					}
				}


				/// <summary>
				/// ボタンをクリックしたら自動でクローズするか.
				/// </summary>
				/// <value><c>true</c> if auto close; otherwise, <c>false</c>.</value>
				public bool autoClose {
					protected get { return autoClose_; }

					set {
						autoClose_ = value;
					}
				}


				//=======================================================================================
				// private override:
				protected override void onLeave() {
				}


				protected override void onUpdate() {
				}


				/// <summary>
				/// シーンが開いたら呼ばれるので、ここでセットアップを行う
				/// </summary>
				/// <param name='parcels'>
				/// Parcels.
				/// </param>
				protected abstract void onSetup(Parcels parcels);
			}
		}
	}
}
