/*
 * Shows the player's crystal balance from SaveData in a modal window, as three labels: free, paid
 * and their sum. It reads nothing from its parcels. init sets up the dialog layers, then fills the
 * labels once, so changes made while the window is open are not shown. Pressing back runs the
 * opener's optional callback, then destroys the window.
 */
using UnityEngine;
using game.common;
using game.common.language;
using game.save;

namespace game.scene.menu
{
    public class UiOptionJewelWindow : SceneBase<UiOptionJewelWindow>
    {
        public static readonly SceneName moniker = "ui_option_jewel_win";

        [SerializeField]
        private UnityEngine.GameObject totalJewelParent_;
        [SerializeField]
        private UnityEngine.GameObject freeJewelParent_;
        [SerializeField]
        private UnityEngine.GameObject payJewelParent_;

        System.Action callbackBack_;

        protected override bool isRequireResident
        {
            get { return false; }
        }

        protected override void onStart(game.common.delivery.Parcels parcels)
        {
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
            if (callbackBack_ != null)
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
            int freeCrystal = ISingleton<SaveData>.instance().freeCrystal;
            int paidCrystal = ISingleton<SaveData>.instance().crystal;

            var totalLabel = totalJewelParent_.GetComponent<UILabel>();
            // The total is computed here rather than stored: 30 free and 70 paid show 100.
            totalLabel.text = (freeCrystal + paidCrystal).ToString();

            var freeLabel = freeJewelParent_.GetComponent<UILabel>();
            freeLabel.text = freeCrystal.ToString();

            var payLabel = payJewelParent_.GetComponent<UILabel>();
            payLabel.text = paidCrystal.ToString();
        }

        /// <summary>
        /// Replaces any earlier callback. Null leaves only the close itself.
        /// </summary>
        public void setCallbackBack(System.Action callback)
        {
            callbackBack_ = callback;
        }
    }
}
