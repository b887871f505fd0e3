/*
 * A selectable daily-bonus tile. It keeps the item it shows and draws its icon through
 * ItemIconSetter. Its selection is read from whether the highlight object is active, and clicks
 * are sent to a named method on another behaviour, with the tile itself as the argument.
 */
using System;
using UnityEngine;

namespace game.scene.login {
	public class LoginItemDaily : MonoBehaviour {
		[SerializeField]
		private UI2DSprite icon_;
		[SerializeField]
		private GameObject select_;
		[SerializeField]
		private UIButton button_;

		public int id { get; set; }
		/// <summary>
		/// The highlight object's active flag is the only record of selection, so setSelect both
		/// shows and stores it.
		/// </summary>
		public bool selected { get { return this.select_.activeSelf; } }
		public int itemType_ { get; private set; }
		public int itemId_ { get; private set; }

		public void setItem(int itemType, int itemId, Func<int, string, Rect, Sprite> createSpriteFunc) {
			this.itemType_ = itemType;
			this.itemId_ = itemId;

			var setter = new ItemIconSetter ();
			// アイコンテクスチャのセット
			setter.setup (createSpriteFunc, this.icon_, this.itemId_, this.itemType_);
		}

		public void setSelect(bool select) {
			this.select_.SetActive (select);
		}

		public void setButtonActive(bool enable) {
			this.button_.enabled = enable;
		}
		public void setButtonEnable(bool enable) {
			this.button_.isEnabled = enable;
		}

		public void setCallback(MonoBehaviour o, string method) {
			var eventDelegate = new EventDelegate (o, method);
			// The tile is put into the first parameter of the named method, so that method must
			// take one argument, such as onItemPressed(LoginItemDaily).
			eventDelegate.parameters [0].obj = this;
			this.button_.onClick.Add (eventDelegate);
		}
	}
}
