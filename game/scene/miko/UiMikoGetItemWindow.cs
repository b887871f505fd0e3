/*
 * Shows one received item in a dialog. onStart reads the item id, type and message from the
 * delivered parcels. init raises the dialog's depth, adds a back-button guard and a dark fade,
 * then fills the icon and the label. The opener registers a back callback through setCallbackBack
 * once the dialog is open. onBackButtonPressed runs that callback first and only then removes and
 * destroys the window.
 */
using game.common;
using game.common.delivery;
using daltalor;
using System;
using UnityEngine;

namespace game.scene.miko
{
    public class UiMikoGetItemWindow : SceneBase<UiMikoGetItemWindow>
    {
        public static readonly SceneName moniker = "ui_miko_getitem_win";

        [SerializeField]
        private GameObject iconParent_;

        [SerializeField]
        private GameObject messageParent_;

        [SerializeField]
        private GameObject backButtonParent_;

        private Action callbackBack_;

        private int itemId_;

        private int type_;

        private string message_;

        protected override bool isRequireResident
        {
            get
            {
                return false;
            }
        }

        protected override void onStart(Parcels parcels)
        {
            // With null parcels the fields keep their defaults: id and type 0 and a null message.
            if (parcels != null)
            {
                itemId_ = parcels.get("itemId").obtain<int>();
                type_ = parcels.get("type").obtain<int>();
                message_ = parcels.get("message").obtain<string>(string.Empty);
            }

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
            // The callback runs while this window's object still exists. Callers that wait for the
            // window to disappear must poll for it rather than assume it is gone.
            if (callbackBack_ != null)
            {
                callbackBack_();
            }

            var button = backButtonParent_.GetComponent<UIButton>();
            button.enabled = false;

            removeDestroySceneObject();
            destroySceneObject();
        }

        private void init()
        {
            // Depth 30 keeps the item dialog above the scene that opened it, together with the
            // guard and fade created next.
            new DialogDepthSetter().setup(ngui, 30);

            createButtonGuarderToBack();
            createBlackFade();

            setupWindow();
        }

        private void setupWindow()
        {
            new ItemIconSetter().setup(createTexAndSprite, iconParent_.GetComponent<UI2DSprite>(), itemId_, type_);

            var message = messageParent_.GetComponent<UILabel>();
            message.text = message_;
        }

        public void setCallbackBack(Action callback)
        {
            callbackBack_ = callback;
        }
    }
}
