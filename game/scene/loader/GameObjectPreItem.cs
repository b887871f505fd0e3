/*
 * Holds one pool: a parent with its active objects, and a second parent for objects set aside.
 * getUseList trims the active list down to a requested count by moving the surplus under the
 * second parent. resetUnusedList moves every set-aside object back, and destraction destroys both
 * parents together with their children.
 */
using System.Collections.Generic;
using game.common;
using game.data;
using UnityEngine;
using game.scene.miko;

namespace game.scene.loader {
	//ゲームオブジェクトの生成に使う値を保存するクラス
	public class GameObjectPreItem {
		//GameObjectの親となる物
		private GameObject parent_;
		//生成したGameObjectのリスト
		private List<GameObject> list_;
		//一時的に使わなくしたアイコンを親子関係から外す用のゲームオブジェクト
		private GameObject unusedParent_;
		//一時的に使わなくしたアイコン
		private List<GameObject> unusedList_;
		//セッティングしたかどうか
		private bool isSetting_;

		public GameObjectPreItem(GameObject parent,List<GameObject> list,GameObject unusedParent) {
			this.parent_ = parent;
			this.list_ = list;
			this.unusedParent_ = unusedParent;
			this.unusedList_ = new List<GameObject> ();
			this.isSetting_ = false;
		}
		//GameObject型のparent_
		public GameObject Parent_ {
			get { return this.parent_; }
		}
		//セッティングしたかどうか
		public bool IsSetting_ {
			get { return this.isSetting_; }
			set { this.isSetting_ = value; }
		}

		/**
		 * 配置するGameObjectのリストの取得
		 * @param num 配置するGameObjectの個数
		 * @return 配置するGameObjectのリスト
		 */
		public List<GameObject> getUseList(int num){
			//数調整
			if (num < this.list_.Count) {
				// setUnusedList removes the object from list_, so index i then holds the next
				// element and --i examines it again. With Count 5 and num 3, the items at 3 and 4
				// are moved and 3 remain.
				for (var i = 0; i < this.list_.Count; ++i) {
					if (i >= num) {
						var obj = this.list_ [i];
						if (obj != null) {
							this.setUnusedList (obj);
							--i;
						}
					}
				}

			}
			// When num is at least Count, nothing is created to make up the number. The caller
			// gets the live list itself.
			return this.list_;
		}
		//使っているリストから一時的に使わなくしたリストへ移行させる
		public void setUnusedList(GameObject obj){
			//親子関係から離してやる
			obj.transform.parent = this.unusedParent_.transform;
			//リストへ移行
			this.list_.Remove (obj);
			this.unusedList_.Add (obj);
			//falseにしてまた使われた時に更新できるようにしておく
			var iconParam = obj.GetComponent<IconParam> ();
			if (iconParam != null) {
				// Clearing the flag makes the icon be filled in again when it comes back into use.
				iconParam.isIconSet_ = false;
			}
		}
		//一時的に使わなくしたリストを使えるようにする
		public void resetUnusedList(){
			foreach (var obj in this.unusedList_) {
				// Each object is put back under the active parent, after any objects already in
				// list_.
				obj.transform.parent = this.parent_.transform;
				this.list_.Add (obj);
			}

			this.unusedList_.Clear ();

		}
		//解放
		public void destraction(){
			// Destroying the parents also destroys every pooled child, whether active or set
			// aside.
			GameObject.Destroy (this.parent_);
			GameObject.Destroy (this.unusedParent_);
		}
	}
}
