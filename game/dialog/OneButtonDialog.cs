using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;

namespace game.dialog
{
	/// <summary>
	/// ダイアログ (OK ボタンのみ).
	/// Title, text and the OK label are set by the caller once the dialog is open.
	/// </summary>
	public class OneButtonDialog : Dialog<OneButtonDialog>
	{
		public static readonly SceneName moniker = "dialog_one_button";


		/// <summary>
		/// Nothing to read from the parcels; the caller fills the dialog in.
		/// </summary>
		protected override void onSetup(Parcels parcels)
		{
		}
	}
}
