/*
 * Ends a normal battle after a defeat. After 0.5 s it sends a retire request for the active
 * quest's log id. On code 200 it clears and saves QuestBattleCache and ends the battle toward the
 * map area. A failed connection or any other code opens a one-button error dialog, whose OK
 * retries after another 0.5 s, with no limit on retries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using game.character;
using game.data;
using game.dialog;
using game.save;
using game.util;
using UnityEngine;
using lib;
using game.scene.loading;

using game.common.language;
using game.common;
using game.scene.map;
using game.net.api;
using game.net;


namespace game.scene.battle2.state
{
    /// <summary>
    /// 通常バトル時敗北終了ステート。
    /// </summary>
    public class QuestLoseEnd : State
    {

        /// <summary>
        /// ステートを初期化します。
        /// </summary>
        /// <param name="system">システム。</param>
        public QuestLoseEnd( Battle system )
            : base( system )
        {
        }


        /// <summary>
        /// ステート開始時。
        /// </summary>
        protected override void onStart()
        {
            system.StartCoroutine(wait());
        }


        protected override void onUpdate()
        {
        }


        /// <summary>
        /// ステート終了時。
        /// </summary>
        protected override void onExit()
        {
        }

        private void beginConnect()
        {
            // The connecting indicator shown here is destroyed on every result path.
            Loading.showConnecting();

            WebAPI api = new WebAPI();
            game.net.api.Quest quest_api = new game.net.api.Quest(api);
            int logid = PlayerParam.instance().activeQuest;
            // retire is called on the Quest wrapper before api.connect, so the request is set up
            // before the connection is made.
            quest_api.retire(logid);

            api.connect(Constant.Net.kAPIURL, null,
                           new System.Action<int, Dictionary<string, object>, byte[]>(onConnectionSuccessed),
                           new System.Action<int, string, Dictionary<string, object>>(onConnectionFailed));
        }
        private void onConnectionSuccessed(int code, Dictionary<string, object> result, byte[] raw)
        {
            Loading.destroy();

            // Only 200 counts as success; any other code goes to the same error dialog as a failed
            // connection.
            if (code == 200)
            {
                //字のほうのセーブデータ削除を統括するこのセーブデータを消す
                ISingleton<QuestBattleCache>.instance().clearData();
                // The cache is saved right after clearing so the cleared state persists.
                ISingleton<QuestBattleCache>.instance().save();

                system.BattleEnd(UiMapArea.moniker, system.inspector.battleContinueWindow);
            }
            else
            {
                notifyError();
            }
        }

        private void onConnectionFailed(int code, string error, Dictionary<string, object> result)
        {
            notifyError();
        }
        void notifyError()
        {
            Loading.destroy();
            // Each OK press schedules one reconnect, which calls beginConnect again after 0.5 s.
            system.openDialog(OneButtonDialogS.moniker, () =>
            {
                OneButtonDialogS dialog = SceneBase<OneButtonDialogS>.instance();
                dialog.setDepth(1);
                dialog.setTitle(Language.text(7));
                dialog.setText(Language.text(8));
                dialog.setOKButtonLabel(Language.text(2));
                dialog.onOK += (button) =>
                {
                    system.StartCoroutine(reconnect());
                };
            });
        }

        private IEnumerator reconnect()
        {
            yield return new WaitForSeconds(0.5f);
            beginConnect();
        }
        public IEnumerator wait()
        {
            yield return new WaitForSeconds(0.5f);
            beginConnect();
        }
    }
}
