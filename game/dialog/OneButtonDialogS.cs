using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;

namespace game.dialog
{
	/// <summary>
	/// ダイアログ (OK ボタンのみ、システム用).
	/// Used for connection errors and notices; its camera depth can be set by the caller.
	/// </summary>
	public class OneButtonDialogS : Dialog<OneButtonDialogS>
	{
		public static readonly SceneName moniker = "dialog_one_button_s";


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
