/*
 * A reward slot of the login calendar. It shows an item icon, an "x" amount label and a check
 * mark, and keeps the type, id and amount for later lookups such as the item name.
 */
using System;
using UnityEngine;

namespace game.scene.login {
	public class LoginItemWaku : MonoBehaviour {
		[SerializeField]
		private UI2DSprite itemIcon_;
		[SerializeField]
		private GameObject itemCheck_;
		[SerializeField]
		private UILabel itemNum_;

		public int itemType_ { get; private set; }
		public int itemId_ { get; private set; }
		public int amount_ { get; private set; }

		private void setNum() {
			string text = "x" + amount_.ToString ();
			itemNum_.text = text;
			// The same text also goes to a label on the first child, which must exist or GetChild
			// throws.
			itemNum_.transform.GetChild (0).GetComponent<UILabel> ().text = text;
		}

		public void setInfo(int itemType, int itemId, int amount, bool check, Func<int, string, Rect, Sprite> createSpriteFunc) {
			itemType_ = itemType;
			itemId_ = itemId;
			amount_ = amount;
			var setter = new ItemIconSetter ();
			// アイコンテクスチャのセット
			setter.setup (createSpriteFunc, itemIcon_, itemId_, itemType_);

			setNum ();
			// The check mark is shown only when check is true.
			itemCheck_.SetActive (check);
		}

		public string getItemName() {
			return game.data.MasterParam.instance ().GetItemName (itemType_, itemId_);
		}
	}
}
