/*
 * Shows an error dialog for an entered name. onStart displays the "name" parcel and remembers an
 * optional "nextScene" to return to. On Back, the shown name is delivered to that scene and the
 * dialog switches there; when there is no return scene, the dialog removes and destroys itself
 * instead.
 */
using UnityEngine;
using game.common;
using game.common.delivery;

namespace game.scene.tuto
{
	public class UiTutoNameError : game.common.SceneBase<UiTutoNameError>
	{
		/** シーン名. */
		public static readonly game.common.SceneName moniker = "ui_tuto_nameerror";

		[SerializeField]
		private UILabel			inputEnter_			= null;

        // 戻り先のシーン.
        SceneName nextScene_ = null;

		protected override bool isRequireResident { get { return false; } }

		protected override void onStart( Parcels parcels )
		{
            string str = string.Empty;
            if ( null != parcels )
            {
                str = parcels.get("name").obtain<string>(str);
                // Only set when parcels arrive; without them nextScene_ stays null and Back closes
                // the dialog.
                nextScene_ = parcels.get("nextScene").obtain<SceneName>();
            }
            inputEnter_.text = str;

			DialogDepthSetter ddp = new DialogDepthSetter();
			ddp.setup( this.ngui );
		}

		protected override void onUpdate( )
		{
		}

		protected override void onLeave( )
		{
		}

		public void onBackButtonPressed()
		{
            if ( null != nextScene_ )
            {
                Parcels parcels = new Parcels();
                // Passes the displayed name back under the same "name" key it arrived with.
                parcels.add( Parcel.create( "name", inputEnter_.text ));

                delivery(nextScene_, parcels);

                switchDialog(nextScene_);
            }
            else
            {
                // 戻り先が無いので終了.
                removeDestroySceneObject();
                destroySceneObject();
            }
		}
	}

}
