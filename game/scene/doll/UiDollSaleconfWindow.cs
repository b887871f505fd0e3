/*
 * Confirmation dialog for a sale. It reads the isDoll, isR and coinNum parcels delivered by the
 * opener and builds the message and coin label. On Yes or No it runs the matching callback, then
 * destroys itself. The callbacks are set by the caller after the dialog opens, so either may still
 * be null.
 */
using System;
using UnityEngine;
using game.common;
using game.common.ngui;
using game.common.delivery;

namespace game.scene.doll
{
	public class UiDollSaleconfWindow : SceneBase<UiDollSaleconfWindow>
	{
		public readonly static SceneName moniker = (SceneName) "ui_doll_saleconf_win";

		[SerializeField] private GameObject messageLabelParent_;
		[SerializeField] private GameObject coinNumLabelParent_;

		private Action callbackYes_;
		private Action callbackNo_;

		private bool isDoll_;
		private bool isR_;
		private int coinNum_;

		protected override bool isRequireResident {
			get { return false; }
		}

		protected override void onStart (Parcels parcels)
		{
			Parcel isDollParcel = parcels.get ("isDoll");
			isDoll_ = isDollParcel.obtain<bool> (true);

			Parcel isRParcel = parcels.get ("isR");
			isR_ = isRParcel.obtain<bool> (true);

			Parcel coinParcel = parcels.get ("coinNum");
			coinNum_ = coinParcel.obtain<int> (0);

			init ();
		}
		
		protected override void onUpdate ()
		{
		}

		protected override void onLeave ()
		{
		}
		
		public void onYesButtonPressed()
		{
			if (callbackYes_ != null) {
				callbackYes_();
			}

			removeDestroySceneObject ();
			destroySceneObject ();
		}

		public void onNoButtonPressed()
		{
			if (callbackNo_ != null) {
				callbackNo_();
			}

			removeDestroySceneObject ();
			destroySceneObject ();
		}

		private void init()
		{
			DialogDepthSetter set = new DialogDepthSetter ();
			set.setup (ngui);

			setupWindow ();

			createButtonGuarderToBack ();
			createBlackFade ();
		}
		
		private void setupWindow()
		{
			// The warning line is added only when isR_ is set, and isDoll_ only picks which of the
			// two warning texts is used. The question line is always appended after it.
			string mesage = string.Empty;
			if (isR_) {
				if( isDoll_ )
				{
					mesage += "[ff0000]R以上のドールが含まれます！[-]\n";

				} else {

					mesage += "[ff0000]R以上の武器が含まれます！[-]\n";
				}
			}
			mesage += "本当に売却しますか？";

			UILabel messageLabel_ = messageLabelParent_.GetComponent<UILabel> ();
			messageLabel_.text = mesage;

			UILabel numLabel_ = coinNumLabelParent_.GetComponent<UILabel>();
			// The coin value is shown as passed in; this window does no price calculation of its
			// own.
			numLabel_.text = Number.makeCommaValue ( coinNum_ );
		}

		public void setCallBackYes( Action callback )
		{
			callbackYes_ = callback;
		}
		
		public void setCallBackNo( Action callback )
		{
			callbackNo_ = callback;
		}
	}
}
