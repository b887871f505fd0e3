/*
 * Shows a window for restoring battle points with a small or a large recovery item. onStart sets
 * both item counts, writes them to the labels, and enables each button only when its count is
 * above 0. A press asks the server to recover 1 or 5 BP. On success, the new BP is stored in
 * PlayerParam, UiRaidBpSelect refreshes, and this window closes. Any failure shows an error dialog
 * without closing the window.
 */
using UnityEngine;

using game.common;
using game.common.delivery;
using game.common.language;
using game.data;
using game.dialog;
using game.net;
using game.net.api;
using game.scene.loading;
using game.util;
using game.scene.quest;

namespace game.scene.raid
{
    public class UiRaidBpCharge : SceneBase<UiRaidBpCharge>
    {
        [SerializeField] private UILabel smallItemNumLabel_;
        [SerializeField] private UILabel largeItemNumLabel_;
        [SerializeField] private UIButton smallItemButton_;
        [SerializeField] private UIButton largeItemButton_;

        private int smallItemCount_;
        private int largeItemCount_;

        //--------------------------------
        // 初期化処理
        //--------------------------------

        public static readonly SceneName moniker = "ui_raid_bp_charge";

        protected override bool isRequireResident
        {
            get { return false; }
        }

        protected override void onStart(Parcels parcels)
        {
            smallItemCount_ = 123;
            largeItemCount_ = 1;
            smallItemNumLabel_.text = smallItemCount_.ToString();
            largeItemNumLabel_.text = largeItemCount_.ToString();
            // The button state follows the counts set just above, so a count of 0 leaves that
            // button disabled.
            smallItemButton_.isEnabled = (smallItemCount_ > 0);
            largeItemButton_.isEnabled = (largeItemCount_ > 0);

            //背中のボタンガードを作成
            createButtonGuarderToBack();

            //ブラックフェードを作る
            createBlackFade();

        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }

        //戻るボタンが押されたとき
        public void onBackButtonPressed()
        {
            removeDestroySceneObject();
            destroySceneObject();

        }

        //選択したアイテムでの回復、小回復
        public void onRestoreOneButtonPressed()
        {
            // This check repeats the button state, so a press with a count of 0 sends no request.
            if(smallItemCount_ == 0) {
                return;
            }
            
            startRecover(1);
        }

        //選択したアイテムでの回復、大回復

        public void onRestoreFiveButtonPressed()
        {
            if(largeItemCount_ == 0) {
                return;
            }
            
            startRecover(5);
        }

        private void startRecover(int recoverBP)
        {      
            //通信開始
            WebAPI webAPI = new WebAPI();
            User user = new User(webAPI);
            // The recoverBP value is the amount passed to the server, 1 from the small item and 5
            // from the large one.
            user.recoverBattlePoint(recoverBP);

            Loading.showConnecting();

            webAPI.connect(
                Constant.Net.kAPIURL, null,
                (code, result, raw) => {
                    // Loading is removed on every response, before the status is checked.
                    Loading.destroy();

                    if (code == 200)
                    {
                        // BP is stored first, then UiRaidBpSelect is refreshed, and then this
                        // window closes through the same path as the back button.
                        PlayerParam.instance().setBP(user.result("recoverBattlePoint"));
                        UiRaidBpSelect.instance().refreshBP();
                        onBackButtonPressed();
                    }
                    else
                    {
                        openErrorDialog();
                    }

                },
                (code, error, result) => {
                    Loading.destroy();
                    openErrorDialog();
                });


        }




        /// <summary>
        /// Shared by the non-200 path and the transport error path. The dialog has no OK handler,
        /// so no retry is made.
        /// </summary>
        private void openErrorDialog()
        {
            openDialog(OneButtonDialog.moniker, () => {
                OneButtonDialog dialog = OneButtonDialog.instance();
                dialog.setTitle(Language.text(7));
                dialog.setText(Language.text(8));
                dialog.setOKButtonLabel(Language.text(2));
            });
        }
    }
}
