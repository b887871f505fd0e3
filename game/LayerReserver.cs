/*
 * Lends a root GameObject one layer from a pool and moves its whole hierarchy onto that layer,
 * then takes the layer back later. The root's layer decides the pool: "common" draws from
 * common1–common4, and "dialog" draws from dialog1–dialog4. Each pool is a linked list held by
 * this instance. rental takes from the front and payOff appends to the back, so the layers are
 * reused in first-in, first-out order.
 */
using System.Collections.Generic;
using UnityEngine;
using game.util;


namespace game {
	namespace common {
		namespace scene {
			/// <summary>
			/// 画面レイヤー予約管理.
			///
			/// 使用場所: あらゆる場所
			/// </summary>
			public class LayerReserver : ISingleton<LayerReserver> {
				//===========================================================================
				// private:
				/// <summary>
				/// commonレイヤー.
				/// </summary>
				private LinkedList<LayerMask> commonLayers_ = new LinkedList<LayerMask>(new LayerMask[] {
					LayerMask.NameToLayer("common1"),
					LayerMask.NameToLayer("common2"),
					LayerMask.NameToLayer("common3"),
					LayerMask.NameToLayer("common4"),
				});


				/// <summary>
				/// dialogレイヤー.
				/// </summary>
				private LinkedList<LayerMask> dialogLayers_ = new LinkedList<LayerMask>(new LayerMask[] {
					LayerMask.NameToLayer("dialog1"),
					LayerMask.NameToLayer("dialog2"),
					LayerMask.NameToLayer("dialog3"),
					LayerMask.NameToLayer("dialog4"),
				});


				//===========================================================================
				// public:
				/// <summary>
				/// 借りる.
				/// </summary>
				/// <returns>The table.</returns>
				/// <param name="root">Root.</param>
				public LayerMask rental(GameObject root) {
					LayerMask layer;

					// 全部この中ですわい.
					if(LayerMask.NameToLayer("common") == root.gameObject.layer) {
						// common.
						layer = commonLayers_.First.Value;
						// Once all four common layers are lent out, First is null and reading its
						// Value throws before this line runs.
						commonLayers_.RemoveFirst();
					}
					else if(LayerMask.NameToLayer("dialog") == root.gameObject.layer) {
						// dialog.
						layer = dialogLayers_.First.Value;
						dialogLayers_.RemoveFirst();
					}
					else {
						// Any other root layer leaves the hierarchy untouched and returns a mask
						// built from the int 1.
						return 1;
					}

					setup(root, layer.value);
					return layer;
				}


				/// <summary>
				/// 返却.
				/// </summary>
				/// <param name="root">Root.</param>
				public void payOff(GameObject root) {
					var name = LayerMask.LayerToName(root.layer);
					// Only names ending in '1' to '8' pass. For example, "dialog3" yields '3', but
					// a root still on the plain "dialog" layer yields 'g' and is ignored.
					var no = name[name.Length - 1];
					if('1' <= no && no < '9') {
						if(name.Contains("common")) {
							// The Contains check stops a second payOff for the same root from
							// queuing its layer twice.
							if(!commonLayers_.Contains(root.layer)) {
								commonLayers_.AddLast(root.layer);
							}
						}
						else if(name.Contains("dialog")) {
							if(!dialogLayers_.Contains(root.layer)) {
								dialogLayers_.AddLast(root.layer);
							}
						}
					}
				}


				//===========================================================================
				// private:
				/// <summary>
				/// ゲームオブジェクト以下のTransformを対象にレイヤーを変更する
				/// </summary>
				/// <param name="go">Gameオブジェクト</param>
				/// <param name="layer">変更後レイヤー番号</param>
				private void setup(GameObject go, int layer) {
					// Sets the layer depth-first on this object and every descendant.
					go.layer = layer;
					var c = go.transform.childCount;
					for(var i = 0; i < c; ++i) {
						setup(go.transform.GetChild(i).gameObject, layer);
					}
				}
			}
		}
	}
}
