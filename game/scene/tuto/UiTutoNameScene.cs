/*
 * Tutorial naming scene playing the "coach" BGM; on start it opens the name-entry dialog and does
 * nothing else.
 */
using UnityEngine;
using game.common;
using System;

namespace game.scene.tuto
{
	public class UiTutoNameScene : game.common.SceneBase<UiTutoNameScene>
	{
		/** シーン名. */
		public static readonly game.common.SceneName moniker = "ui_tuto_name";

		/** ボタンを押した後のコールバック. */
		private static Action bop = null;

		protected override bool isRequireResident { get { return false; } }

        protected override string bgm { get { return "coach"; } }

		protected override void onStart( game.common.delivery.Parcels parcels)
		{
			this.init();
		}

		protected override void onUpdate( )
		{
		}

		protected override void onLeave( )
		{
		}

		private void init()
		{
            // The empty delegate means nothing is done here when the dialog finishes.
            this.openDialog(UiTutoNameEntry.moniker, delegate()
            {
            });
		}
	}

}
