using System;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;

namespace game.dialog
{
	/// <summary>
	/// ダイアログ (左 / 中央 / 右 ボタン).
	/// </summary>
	public class ThreeButtonDialog : Dialog<ThreeButtonDialog>
	{
		public static readonly SceneName moniker = "dialog_three_button";


		[SerializeField]
		private UIButton leftButton_;

		[SerializeField]
		private UIButton centerButton_;

		[SerializeField]
		private UIButton rightButton_;


		/// <summary>
		/// 左ボタンが押された時に呼び出される
		/// </summary>
		public event Action<MonoBehaviour> onLeft;

		/// <summary>
		/// 中央ボタンが押された時に呼び出される
		/// </summary>
		public event Action<MonoBehaviour> onCenter;

		/// <summary>
		/// 右ボタンが押された時に呼び出される
		/// </summary>
		public event Action<MonoBehaviour> onRight;


		/// <summary>
		/// The three buttons are bound by method name, as the OK and NG buttons of the base are.
		/// </summary>
		protected override void onSetup(Parcels parcels)
		{
			if(leftButton_ != null) {
				leftButton_.onClick.Add(new EventDelegate(this, "onLeftPressed"));
			}
			if(centerButton_ != null) {
				centerButton_.onClick.Add(new EventDelegate(this, "onCenterPressed"));
			}
			if(rightButton_ != null) {
				rightButton_.onClick.Add(new EventDelegate(this, "onRightPressed"));
			}
		}


		public void setLeftLabel(string text)
		{
			setButtonLabel(leftButton_, text);
		}


		public void setCenterLabel(string text)
		{
			setButtonLabel(centerButton_, text);
		}


		public void setRightLabel(string text)
		{
			setButtonLabel(rightButton_, text);
		}


		/// <summary>
		/// 左ボタンが押された
		/// </summary>
		public void onLeftPressed()
		{
			pressed(onLeft);
		}


		/// <summary>
		/// 中央ボタンが押された
		/// </summary>
		public void onCenterPressed()
		{
			pressed(onCenter);
		}


		/// <summary>
		/// 右ボタンが押された
		/// </summary>
		public void onRightPressed()
		{
			pressed(onRight);
		}


		/// <summary>
		/// Same order as onOKPressed: sound, close if autoClose, then the handlers.
		/// </summary>
		private void pressed(Action<MonoBehaviour> handler)
		{
			playMetaSeYes();

			if(autoClose) {
				close();
			}

			if(handler != null) {
				handler(this);
			}
		}
	}
}
