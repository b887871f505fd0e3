using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;

namespace game.dialog
{
	/// <summary>
	/// ダイアログ (OK / NG ボタン).
	/// </summary>
	public class TwoButtonDialog : Dialog<TwoButtonDialog>
	{
		public static readonly SceneName moniker = "dialog_two_button";


		protected override void onSetup(Parcels parcels)
		{
		}


		/// <summary>
		/// カメラの depth を指定する.
		/// </summary>
		/// <param name="depth">Depth.</param>
		public void setDepth(int depth)
		{
			new DialogDepthSetter().setup(ngui, depth);
		}
	}
}
