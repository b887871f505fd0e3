/*
 * Checks which raid events are running, then loads the player's raids and opens the map in boss
 * mode. The wait coroutine shows the connecting indicator, loads the raid cache (wiping and saving
 * it if it is corrupted) and calls connectGetRaid. That method fetches raid quest definitions and
 * stores in PlayerParam only the areas open at the current server time. It then either reports
 * that no event is running or calls connectRaidList. connectRaidList turns the response into
 * RaidBoss entries and hands them, with the first open area's world, to UiMapArea. The static
 * isRaidCheck flag decides whether the definition fetch runs again on the next visit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.language;
using game.dialog;
using game.net;
using game.net.api;
using game.scene.loading;
using game.scene.map;
using game.data;
using game.save;
using game.scene.mainmenu;

namespace game.scene.raid
{
    public class RaidCheck : SceneBase<RaidCheck>
    {
        public static readonly SceneName moniker = "ui_raid_check";

        protected override bool isRequireResident
        {
            get { return false; }
        }
        /// <summary>
        /// Static, so it outlives this scene. When it is false, the next visit skips the event
        /// fetch and reuses the raid areas already stored in PlayerParam.
        /// </summary>
        public static bool isRaidCheck = true;

        //Map用.
        private List<RaidBoss> raidList_;

        protected override void onStart(Parcels parcels)
        {
            StartCoroutine(wait());
        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }

        public IEnumerator wait()
        {
            Loading.showConnecting();
            yield return new WaitForSeconds(1.0f);
        
            try
            {
                // A corrupted cache is cleared and written back, so the flow continues to the
                // request either way.
                RaidCacheSaveData.instance().load();
            }
            catch (DataCorruptedException)
            {
                RaidCacheSaveData.instance().clearHistory();
                RaidCacheSaveData.instance().save();
            }
        
            connectGetRaid();
        }

        /// <summary>
        /// The flag is cleared before the request is sent and set again on a retry from the error
        /// dialog or when no event runs, so the next try repeats the event fetch.
        /// </summary>
        private void connectGetRaid()
        {
            if (!isRaidCheck)
            {
                connectRaidList();
                return;
            }

            // Cleared before the request, so after a successful run with open events, later visits
            // go straight to connectRaidList.
            isRaidCheck = false;

            //通信開始
            WebAPI webAPI = new WebAPI();
            Define define = new Define(webAPI);
            Raid raid = new Raid(webAPI);
            // The cached raids version is sent with the request. setRaidQuestData then stores the
            // response in MasterParam before the area list is read back from it.
            define.getRaidQuestData(DefineCache.instance().versions.raids);
            webAPI.connect(
                Constant.Net.kAPIURL, null, 
                (code, result, raw) => {
                    MasterParam.instance().setRaidQuestData(define.result("getRaidQuestData"));


                    Dictionary<int, QuestAreaData> areaList = MasterParam.instance().GetMasterRaidQuestAreaList();
                    // The player's raid area list is rebuilt from scratch on every successful
                    // fetch, so areas that have closed drop out.
                    PlayerParam.instance().ClearRaidAreas();
                    foreach(KeyValuePair<int, QuestAreaData> item in areaList)
                    {
                        long start = item.Value.start;
                        long end = item.Value.end;
                        long now = ServerTime.current;
                        Debug.Log("start:" + start);
                        Debug.Log("end:" + end);
                        Debug.Log("current:" + now);
                        //開催中ならリストに追加.
                        if (start <= ServerTime.current && ServerTime.current < end)
                        {
                            PlayerParam.instance().AddRaidAreas(item.Value);
                        }
                    }

                    // With no open area, the flag is set back to true so the next visit fetches
                    // definitions again. OK then leaves for the main menu instead of the map.
                    if (PlayerParam.instance().GetRaidAreas().Count <= 0)
                    {
                        //リストが空だったらダイアログで通知.
                        isRaidCheck = true;
                        openDialog(OneButtonDialogS.moniker, () => {
                            OneButtonDialogS dialog = OneButtonDialogS.instance();
                            dialog.setDepth(1);
                            dialog.setTitle(Language.text(3));
                            dialog.setText("現在開催中のレイドイベントは\nありません。");
                            dialog.setOKButtonLabel(Language.text(2));
                            dialog.onOK += button => { changeScene(MainScene2.moniker, true); };
                        }); 
                    }
                    else
                    {                                      
                        connectRaidList();
                    }
                },
                (code, error, result) => {
                    Loading.destroy();
                    Debug.LogWarning("エラー:" + code);
                    openDialog(OneButtonDialog.moniker, () => {
                        OneButtonDialog dialog = OneButtonDialog.instance();
                        dialog.setTitle(Language.text(7));
                        dialog.setText(Language.text(8));
                        // Retry sets the flag first. Otherwise connectGetRaid would skip the fetch
                        // and go straight to the raid list.
                        dialog.onOK += w => { isRaidCheck = true; connectGetRaid();};
                    });
                });

        }

        private void connectRaidList()
        {
            WebAPI webAPI = new WebAPI();
            Raid raid = new Raid(webAPI);
            raid.get();
            Loading.showConnecting();

            webAPI.connect(
                Constant.Net.kAPIURL, null,
                (code, result, raw) => {
                    // The indicator and the transition are ended before the status check, so both
                    // the success and the non-200 branches start with them closed.
                    Loading.destroy();
                    endTransition();
                    if (code == 200)
                    {

                        // Every value is unboxed with a direct cast. The response must therefore
                        // hold exactly long for ri and et, int for the other counters and int[]
                        // for rph, or the cast throws InvalidCastException.
                        Dictionary<string, object> data = raid.result("get");

                        List<RaidBoss> list = new List<RaidBoss>();

                        RaidBoss boss = new RaidBoss();
                        // The top-level fields describe the player's own raid, which is marked
                        // raidOwn. An entry with raidID 0 is left out of the list.
                        boss.raidOwn = true;
                        boss.raidID = (long)data["ri"];
                        boss.questID = (int)data["qi"];
                        boss.bossID = (int)data["bi"];
                        boss.level = (int)data["lv"];
                        boss.remainHP = (int)data["rh"];
                        boss.remainPartsHP = (int[]) data["rph"];
                        boss.escapeTime = (long)data["et"];
                        boss.attackCount = (int)data["ac"];
                        Debug.Log("boss.questID:" + boss.questID);
                        Debug.Log("boss.raidID:" + boss.raidID);
                        if (boss.raidID != 0)
                        {
                            list.Add(boss);
                        }
                        // Each hs entry becomes a non-owned boss appended after the own raid, in
                        // response order. Entries with raidID 0 are skipped here too.
                        Dictionary<string, object>[] histories = (Dictionary<string, object>[])data["hs"];
                        foreach (Dictionary<string, object> history in histories)
                        {
                            RaidBoss h_boss = new RaidBoss();
                            h_boss.raidOwn = false;
                            h_boss.raidID = (long)history["ri"];
                            h_boss.questID = (int)history["qi"];
                            h_boss.bossID = (int)history["bi"];
                            h_boss.level = (int)history["lv"];
                            h_boss.remainHP = (int)history["rh"];
                            h_boss.remainPartsHP = (int[])history["rph"];
                            h_boss.escapeTime = (long)history["et"];
                            h_boss.attackCount = (int)history["ac"];
                            if (h_boss.raidID != 0)
                            {
                                list.Add(h_boss);
                            }
                            Debug.Log("h_boss.questID:" + h_boss.questID);

                        }

                        raidList_ = list;
                        Debug.Log("raidList_Max" + raidList_.Count);
                        //次のシーンに向けてデータを集める
                        QuestAreaData data2 = PlayerParam.instance().GetRaidAreas()[0];
                        Parcels parcels = new Parcels();
                        parcels.add(Parcel.create<int>("worldID", data2.worldId));
                        parcels.add(Parcel.create<UiMapArea.AreaStatus>("areaStatus", UiMapArea.AreaStatus.kBoss));
                        parcels.add(Parcel.create<List<RaidBoss>>("raidList", raidList_));
                        delivery(UiMapArea.moniker, parcels);
                        changeScene(UiMapArea.moniker, true);
                    }
                    else
                    {
                        // A non-200 status is handled like a transport error.
                        connectErrorDialog();
                    }
                    
                },
                (code, error, result) => {
                    endTransition();
                    Loading.destroy();
                    connectErrorDialog();
                }
                );
        }

        /// <summary>
        /// Unlike the error dialog in connectGetRaid, this one gets no OK handler, so pressing OK
        /// triggers no retry and no scene change.
        /// </summary>
        private void connectErrorDialog()
        {
            openDialog(OneButtonDialogS.moniker, () => {
                OneButtonDialogS dialog = OneButtonDialogS.instance();
                dialog.setTitle(Language.text(7));
                dialog.setText(Language.text(8));
                dialog.setOKButtonLabel(Language.text(2));
            });
        }

    }
}
