using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using game.data;
using game.util;


namespace game {
	namespace common {
		namespace scene {
			/// <summary>
			/// ボタンとメソッドのフォーマット情報の単体
			/// </summary>
			[System.Serializable]
			public class Mapping {
				//===================================================
				// public variable:
				/// <summary>
				/// メソッド名
				/// </summary>
				[SerializeField]
				private string method_;


				/// <summary>
				/// ボタン
				/// </summary>
				[SerializeField]
				private UIButton button_;


				/// <summary>
				/// SE.
				/// </summary>
				[SerializeField]
				private int se_ = 1;


				/// <summary>
				/// ボタンが disable 時の SE.
				/// </summary>
				[SerializeField]
				private int invalidSe_;


				/// <summary>
				/// 引数.
				/// </summary>
				[SerializeField]
				private Object argument_;


				/// <summary>
				/// 有効である.
				/// </summary>
				private bool isValid_;


				//=========================================
				/// <summary>
				///  コンストラクタ.
				/// </summary>
				/// <param name="method">Method.</param>
				/// <param name="button">Button.</param>
				public Mapping(string method, UIButton button, Object argument, int se, int invalidSe) {
					method_ = method;
					button_ = button;
					argument_ = argument;
					se_ = se;
					invalidSe_ = invalidSe;
					isValid_ = true;
				}


				//=========================================
				// public:
				/// <summary>
				/// メソッド名
				/// </summary>
				public string method {
					get {
						return method_;
					}

					set {
						method_ = value;
					}
				}


				/// <summary>
				/// ボタン
				/// </summary>
				public UIButton button {
					get {
						return button_;
					}

					set {
						button_ = value;
					}
				}


				/// <summary>
				/// 引数.
				/// </summary>
				public Object argument {
					get {
						return argument_;
					}

					set {
						argument_ = value;
					}
				}


				/// <summary>
				/// SE.
				/// </summary>
				public string se {
					// The stored SE number indexes kSeTable directly, so it must be 0, 1 or 2, or
					// this getter throws. Index 0 is the empty entry.
					get {
						return ButtonMapper.kSeTable[se_];
					}
				}


				/// <summary>
				/// SE.
				/// </summary>
				public int selectedSe {
					get { return se_; }
				}


				/// <summary>
				/// ボタンが disable 時の SE.
				/// </summary>
				public string invalidSe {
					get {
						return ButtonMapper.kSeTable[invalidSe_];
					}
				}


				/// <summary>
				/// ボタンが disable 時の SE.
				/// </summary>
				public int selectedInvalidSe {
					get { return invalidSe_; }
				}


				/// <summary>
				/// SE を設定する.
				/// </summary>
				/// <param name="se">Se.</param>
				public void setSe(int se) {
					se_ = se;
				}


				/// <summary>
				/// ボタンが disable 時の SE を設定する.
				/// </summary>
				/// <param name="se">Se.</param>
				public void setInvalidSe(int se) {
					invalidSe_ = se;
				}


				/// <summary>
				/// 有効であるか.
				/// </summary>
				/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
				public bool isValid {
					get {
						// 無効なマッピングを明示的に無視.
						return isValid_
							&& !string.IsNullOrEmpty(method)
							&& button != null;
					}
				}


				/// <summary>
				/// メッピングの有効・無効を設定する.
				/// スクリプト上から設定する場合はなるべき呼び出し元毎に1回のみ呼び出すこと.
				/// </summary>
				/// <param name="isValid">If set to <c>true</c> is valid.</param>
				public void setValid(bool isValid) {
					// Nothing here counts calls, so repeated calls from different places simply
					// overwrite one another; the last one wins.
					isValid_ = isValid;
				}
			}


			/// <summary>
			/// マッピング情報.
			/// </summary>
			public class ButtonMapper : MonoBehaviour {
				//========================================================
				// public readonly static:
				/// <summary>
				/// SE テーブル
				/// </summary>
				public static readonly ReadOnlyCollection<string> kSeTable = System.Array.AsReadOnly(new [] {
					string.Empty, "yes", "no"
				});


				//========================================================
				// inspecttor params:
				/// <summary>
				/// ターゲット
				/// </summary>
				[SerializeField]
				private MonoBehaviour target_;


				/// <summary>
				/// ボタンとメソッドのフォーマット情報
				/// </summary>
				[SerializeField]
				private List<Mapping> mappings_;


				/// <summary>
				/// Start が実行済みである.
				/// </summary>
				private bool started_;


				//========================================================
				// monobehaviour:
				/// <summary>
				/// Start this instance.
				/// </summary>
				private void Start() {
					started_ = true;
					foreach(var mapping in mappings_) {
						// Null entries, and entries without a button, are skipped and keep their
						// current valid flag.
						if(mapping != null && mapping.button != null) {
							var ed = new EventDelegate(curry(mapping));
							mapping.button.onClick.Add(ed);
							mapping.setValid(true);
						}
					}

					// The target is told only after all serialized mappings are wired. target_
					// must be set before Start, or this throws.
					target_.SendMessage("notifyButtonMapper", this);
				}


				//========================================================
				// public:
				/// <summary>
				/// マッピングを追加する.
				/// </summary>
				/// <param name="mapping">Mapping.</param>
				public void addMap(Mapping mapping) {
					if(mapping != null) {
						// Unlike Start, this does not check for a button, and it assumes mappings_
						// is not null.
						if(started_) {
							var callback = new EventDelegate(curry(mapping));
							mapping.button.onClick.Add(callback);
						}
						mappings_.Add(mapping);
					}
				}


				//========================================================
				// private:
				/// <summary>
				/// デリゲートに含めた時には参照の方が入ってしまうので関数で柔軟性を確保する.
				/// </summary>
				EventDelegate.Callback curry(Mapping mapping) {
					// Each click sends the whole Mapping to the target, so changes made to the
					// mapping after wiring are seen when the button is clicked.
					return new EventDelegate.Callback(() => {
						target_.SendMessage("internal_OnButtonPressed", mapping);
					});
				}


				//========================================================
				// public accessor:
				/// <summary>
				/// ターゲット.
				/// </summary>
				/// <value>The target.</value>
				public MonoBehaviour target {
					get {
						return target_;
					}

					set {
						target_ = value;
					}
				}


				/// <summary>
				/// マッピング情報.
				/// </summary>
				/// <value>The mappings.</value>
				public List<Mapping> mappings {
					get {
						// A missing serialized list is replaced by an empty one on first access.
						mappings_ = mappings_ ?? new List<Mapping>();
						return mappings_;
					}
				}


				/// <summary>
				/// 名前からマッピング情報を取得する
				/// </summary>
				/// <returns>The find.</returns>
				/// <param name="name">Name.</param>
				public Mapping find(string name) {
					// This returns the first mapping whose button has the given name, or null if
					// there is none.
					return mappings.Find(o => o.button == null ? false : o.button.name == name);
				}


				/// <summary>
				/// ボタンからマッピング情報を取得する
				/// </summary>
				/// <returns>The find.</returns>
				/// <param name="button">Button.</param>
				public Mapping find(UIButton button) {
					return mappings.Find(o => o.button == button);
				}


				/// <summary>
				/// メソッドからマッピング情報を返す.
				/// </summary>
				/// <returns>The at method.</returns>
				/// <param name="method">Method.</param>
				public List<Mapping> findAtMethod(string method) {
					return mappings.FindAll(o => o.method == null ? false : o.method == method);
				}
			}
		}
	}
}
