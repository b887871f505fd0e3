/*
 * Shows a text notice taken from the "dialogText" parcel, with a raised depth, a back-button guard
 * and a dark fade. onBackButtonPressed runs an optional callback set through setCallBackBack and
 * then removes the window.
 */
using game.common;
using game.common.delivery;
using game.data;
using game.scene.loading;
using daltalor;
using System;
using UnityEngine;

namespace game.scene.miko
{
    public class UiMikoLaboAlertWindow : SceneBase<UiMikoLaboAlertWindow>
    {
        public static readonly SceneName moniker = "ui_miko_labo_alert";

        [SerializeField]
        private GameObject dialogTextParent_;

        private string dialogText_;

        private Action callbackBack_;

        protected override bool isRequireResident
        {
            get
            {
                return false;
            }
        }

        protected override void onStart(Parcels parcels)
        {
            // There is no null check here, unlike the item window, so parcels must be delivered
            // before this dialog opens. The empty string is the fallback passed to obtain.
            dialogText_ = parcels.get("dialogText").obtain<string>(string.Empty);

            init();
        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }

        public void onBackButtonPressed()
        {
            // The callback is optional; the window is removed whether or not one was set.
            if (callbackBack_ != null)
            {
                callbackBack_();
            }

            removeDestroySceneObject();
            destroySceneObject();
        }

        private void init()
        {
            // The label is filled before the depth setter, guard and fade are created.
            setupWindow();

            new DialogDepthSetter().setup(ngui, 30);

            createButtonGuarderToBack();
            createBlackFade();
        }

        private void setupWindow()
        {
            var dialogText = dialogTextParent_.GetComponent<UILabel>();
            dialogText.text = dialogText_;
        }

        public void setCallBackBack(Action callback)
        {
            callbackBack_ = callback;
        }
    }
}
