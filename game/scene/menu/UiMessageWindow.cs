/*
 * Shows the title and body of one present message in a modal window. The opener delivers the
 * message under "selectMessage" before opening; onStart reads it, falling back to a
 * PresentMessageData built from null, and init fills both labels. Pressing back runs whatever
 * callback the opener set with setCallbackBack and then destroys the window, so the opener's
 * follow-up runs on close.
 */
using UnityEngine;
using game.common;
using game.common.language;
using game.data.message;

namespace game.scene.menu
{
    public class UiMessageWindow : SceneBase<UiMessageWindow>
    {
        public static readonly SceneName moniker = "ui_message_win";

        [SerializeField]
        private UnityEngine.GameObject titleParent_;
        [SerializeField]
        private UnityEngine.GameObject textParent_;

        private PresentMessageData selectMessage_;

        System.Action callbackBack_;

        protected override bool isRequireResident
        {
            get { return false; }
        }
        
        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            var p = parcels.get("selectMessage");
            selectMessage_ = p.obtain<PresentMessageData>(new PresentMessageData(null));

            init();
        }

        protected override void onUpdate()
        {

        }

        protected override void onLeave()
        {

        }

        /// <summary>
        /// The callback runs before the window object is removed and destroyed.
        /// </summary>
        public void onBackButtonPressed()
        {
            if( callbackBack_ != null)
            {
                callbackBack_();
            }

            removeDestroySceneObject();
            destroySceneObject();
        }

        private void init()
        {
            var dialogDepthSetter = new DialogDepthSetter();
            dialogDepthSetter.setup(ngui);
            createButtonGuarderToBack();
            createBlackFade();

            setupWindow();
        }

        private void setupWindow()
        {
            var title = titleParent_.GetComponent<UILabel>();
            title.text = selectMessage_.Title_;

            var text = textParent_.GetComponent<UILabel>();
            text.text = selectMessage_.Text_;
        }

        /// <summary>
        /// Replaces any earlier callback. Null means closing does nothing extra.
        /// </summary>
        public void setCallbackBack(System.Action callback)
        {
            callbackBack_ = callback;
        }
    }
}
