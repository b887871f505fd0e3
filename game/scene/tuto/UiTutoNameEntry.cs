/*
 * Runs the tutorial name-entry dialog. onStart reads an optional "name" parcel and calls init,
 * which installs the input filter and limits, then shows that name in the field. Each frame,
 * onUpdate enables the OK button and whitens or greys its "txt_yes" label according to whether the
 * trimmed input is empty. Pressing OK packs the current input into a "name" parcel and delivers it
 * to the next dialog before switching to it.
 */
using UnityEngine;
using System;
using game.common;
using game.common.delivery;

namespace game.scene.tuto
{
	public class UiTutoNameEntry : game.common.SceneBase<UiTutoNameEntry>
	{
		/** シーン名. */
		public static readonly game.common.SceneName moniker = "ui_tuto_nameentry";

		[SerializeField]
		private UIInput			inputField_			= null;

		[SerializeField]
		private UIButton		okButton_			= null;

		protected override bool isRequireResident { get { return false; } }

		protected override void onStart( Parcels parcels )
		{
		    // Stays empty when no parcels arrive, so the field then starts blank.
		    string str = string.Empty;
		    if ( null != parcels )
		    {
		        str = parcels.get("name").obtain<string>(str);
		    }

			// init runs before the value is assigned because init clears the field; in the other
			// order the incoming name would be wiped.
			this.init();

			inputField_.value = str;
		}

		protected override void onUpdate( )
		{
			// Trimming makes a name of only whitespace count as empty, which disables OK and greys
			// its label.
			string name = inputField_.value.Trim();

			GameObject obj = (this.okButton_).gameObject.transform.FindChild("txt_yes").gameObject;
			UILabel label = obj.GetComponent< UILabel >();
			if ( string.IsNullOrEmpty( name ) )
			{
				this.okButton_.isEnabled  = false;
				label.color = new Color( 0.5f, 0.5f, 0.5f );
			}
			else
			{
				this.okButton_.isEnabled = true;
				label.color = new Color( 1.0f, 1.0f, 1.0f );
			}
		}

		protected override void onLeave( )
		{
		}

		public void onOKButtonPressed()
		{
		    {
                bool err = false;

                SceneName nextScene = !err ? UiTutoNameConfirm.moniker
                                           : UiTutoNameError.moniker;

                Parcels parcels = new Parcels();
                // The field value is sent as typed, without trimming, under the "name" key, and it
                // is delivered before the dialog switch.
                parcels.add(Parcel.create("name", inputField_.value ));

                delivery(nextScene, parcels);

                switchDialog(nextScene);
		    }
		}

		private void init()
		{
			// テキストに改行が入らないようにする.
			// コールバック（入力途中に文字列を変更する）.
			EventDelegate ev = new EventDelegate( delegate(){
				// Removes line breaks, half-width spaces and full-width spaces, so "ab c" becomes
				// "abc"; the same delegate runs on every change and on submit.
				string text = inputField_.value;
				text = text.Replace ("\n", string.Empty);
				text = text.Replace (" ", string.Empty);
				text = text.Replace ("　", string.Empty);			// 全角
				inputField_.value = text;
			});
			inputField_.onChange.Add( ev );

			// コールバック（実際の入力操作を完了したとき）.
			inputField_.onSubmit.Add( ev );

			// Input is capped at 8 characters.
			inputField_.characterLimit = 8;

			// onStart assigns the incoming name after this; savedAs is emptied, so nothing is
			// restored from saved input.
			inputField_.value = string.Empty;
			inputField_.savedAs = string.Empty;

			DialogDepthSetter ddp = new DialogDepthSetter();
			ddp.setup( this.ngui );
		}
	}

}
