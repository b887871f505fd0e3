using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;

namespace game.dialog
{
	/// <summary>
	/// ダイアログ (Web ページ表示、OK ボタンのみ).
	/// The page address comes in the "webviewHost" parcel delivered before the dialog opens.
	/// </summary>
	public class OneButtonWebviewDialog : Dialog<OneButtonWebviewDialog>
	{
		public static readonly SceneName moniker = "dialog_one_button_webview";


		/// <summary>
		/// 表示するページのアドレス.
		/// </summary>
		private string host_ = string.Empty;


		/// <summary>
		/// No web view plug-in is in this tree: the text area, where the page is shown, gives the
		/// page's address instead.
		/// </summary>
		protected override void onSetup(Parcels parcels)
		{
			if(parcels != null) {
				host_ = parcels.get("webviewHost").obtain<string>(string.Empty);
			}
			Debug.Log("webview: " + host_);
			setText(host_);
		}
	}
}
