/*
 * Runs the material facility screen. On start it asks the server for up to four collection points,
 * lights each slot, and plays one of two voice lines depending on whether any point is ready.
 * Tapping a ready slot sends a harvest request. The reply updates money, crystals and item counts,
 * re-requests the point list, and shows one UiMikoGetItemWindow per gained entry in turn. Tapping
 * a slot that is still waiting opens UiMikoLaboAlertWindow with the remaining time. isConnecting_
 * blocks the back and point buttons while a request is in flight. A first visit also sends a
 * tutorial-view request and shows an explanation dialog.
 */
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.signal;
using game.data;
using game.dialog;
using game.net;
using game.net.api;
using game.save;
using game.scene.loading;
using game.scene.main;
using daltalor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game.scene.miko
{
    public class UiMikoLaboScene : SceneBase<UiMikoLaboScene>
    {
        public static readonly SceneName moniker = "ui_miko_labo";

        /// <summary>
        /// Set when a request starts and cleared only after its loading indicator is removed. Both
        /// button handlers ignore input while it is true.
        /// </summary>
        private bool isConnecting_;

        /// <summary>
        /// Three parallel lists indexed by slot. resultGetFounts reads slots 0 to 3 from each, so
        /// every list needs at least four entries.
        /// </summary>
        [SerializeField]
        private List<GameObject> PointButtonParentList_;

        [SerializeField]
        private List<GameObject> PointLightParentList_;

        [SerializeField]
        private List<GameObject> PointMessageParentList_;

        /// <summary>
        /// Rebuilt from each getFounts reply in server order. A slot index doubles as the index
        /// into this list.
        /// </summary>
        private List<LaboratoryPointData> laboratoryPointDataList_;

        /// <summary>
        /// Played after a point-list reply: voiceName1_ when any point is ready, voiceName2_
        /// otherwise. Both are cleared once a voice plays, so later refreshes stay silent.
        /// </summary>
        private string voiceName1_;

        private string voiceName2_;

        protected override bool isRequireResident
        {
            get
            {
                return true;
            }
        }

        protected override string bgm
        {
            get
            {
                return "coach";
            }
        }

        protected override void onStart(Parcels parcels)
        {
            voiceName1_ = parcels.get("voiceName1").obtain<string>(string.Empty);
            voiceName2_ = parcels.get("voiceName2").obtain<string>(string.Empty);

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
            if (!isConnecting_)
            {
                changeScene(MikoTopScene.moniker, false);
            }
        }

        public void onPointButtonPressed(IconParam iconParam)
        {
            if (!isConnecting_)
            {
                // iconParam.id_ is the slot index assigned in setupMaterialPoint, not the server
                // point id.
                setupTapPoint(iconParam.id_);
            }
        }

        private void init()
        {
            isConnecting_ = false;

            // The first request passes true, as does the refresh after a harvest.
            setupConnectGetFounds(true);
        }

        private void setupConnectGetFounds(bool isNoGetItems)
        {
            // The whole request, including setting isConnecting_, runs one frame later.
            StartCoroutine(waitSignal(new FrameSignal(1), () =>
            {
                Loading.showConnecting();
                isConnecting_ = true;

                // On success the slots are rebuilt first. After WaitLoadLevelSignal the indicator
                // is removed, input is unblocked and the tutorial check runs. On failure the
                // indicator is removed and an error dialog opens instead.
                connectGetFounts(isNoGetItems, (result) =>
                {
                    resultGetFounts(result, () =>
                    {
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                        {
                            Loading.destroy();
                            isConnecting_ = false;

                            setupTutorial();
                        }));
                    });

                }, (error) =>
                {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                    {
                        Loading.destroy();
                        isConnecting_ = false;

                        openConnectErrorDialog(error);
                    }));
                });
            }));
        }

        /// <summary>
        /// Queues getFounts on a Fount wrapper, sends it, and on success passes on the "getFounts"
        /// section of the parsed reply. Failure codes listed in Fount.getErrorData get their own
        /// text; any other code gets the generic error text.
        /// </summary>
        private void connectGetFounts(bool isNoGetItems, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
        {
            var webAPI = new WebAPI();

            var api = new Fount(webAPI);
            api.getFounts(isNoGetItems);

            webAPI.connect(Constant.Net.kAPIURL, null,
            (code, result, raw) =>
            {
                if (resultFunc != null)
                {
                    resultFunc(api.result("getFounts"));
                }
            },
            (code, error, result) =>
            {
                string errorInfo = string.Empty;

                if (Fount.getErrorData.ContainsKey(code))
                {
                    errorInfo = Fount.getErrorData[code];
                }
                else
                {
                    errorInfo = Language.text(Language.Help.getError);
                }

                errorFunc(errorInfo);
            });
        }

        private void resultGetFounts(Dictionary<string, object> result, Action finishFunc)
        {
            // "ss" must hold an array of dictionaries, one per point, and each becomes a
            // LaboratoryPointData.
            var ss = (Dictionary<string, object>[])result["ss"];

            laboratoryPointDataList_ = new List<LaboratoryPointData>();

            foreach (var data in ss)
            {
                laboratoryPointDataList_.Add(new LaboratoryPointData(data));
            }

            bool isTimeOver = false;

            // Exactly four slots are laid out. Slots with no point data are switched off. Entries
            // past the fourth stay in the list but get no slot.
            for (int i = 0; i < 4; i++)
            {
                bool isRarestCheck = false;

                if (laboratoryPointDataList_.Count > i)
                {
                    var pointData = laboratoryPointDataList_[i];

                    // The difference is in milliseconds, since setupTapPoint divides it by 1000 to
                    // get seconds. A point is ready once its time is reached: time_ 5000 and
                    // current 5000 give a gap of 0, which counts as ready.
                    long gap = pointData.time_ - ServerTime.current;

                    if (gap <= 0)
                    {
                        isRarestCheck = true;

                        // Latches true as soon as any slot is ready.
                        if (isTimeOver == false)
                        {
                            isTimeOver = isRarestCheck;
                        }
                    }

                    setupMaterialPoint(i, true, isRarestCheck);
                }
                else
                {
                    setupMaterialPoint(i, false, false);
                }
            }

            if (finishFunc != null)
            {
                finishFunc();
            }

            string voiceName = string.Empty;

            if (isTimeOver == true)
            {
                voiceName = voiceName1_;
            }
            else
            {
                voiceName = voiceName2_;
            }

            // When the chosen name is empty nothing plays and neither name is cleared, so a later
            // reply can still play one.
            if (voiceName != string.Empty)
            {
                Debug.Log("voiceName = " + voiceName);

                // Volume is the saved voice setting divided by 5; for example, a setting of 3
                // plays at 0.6.
                var parameter = new SDSoundManager.PlayingParameter()
                    .setVolume(ISingleton<SaveData>.instance().voice / 5.0f)
                    .setTag(voiceName);

                playExternalSound(voiceName, parameter);

                voiceName1_ = string.Empty;
                voiceName2_ = string.Empty;
            }
        }

        /// <summary>
        /// Follows the same flow as setupConnectGetFounds but for one point. Success here only
        /// removes the indicator and unblocks input; resultHarvest starts the list refresh and the
        /// item dialogs.
        /// </summary>
        private void setupConnectHarvest(int pointId)
        {
            StartCoroutine(waitSignal(new FrameSignal(1), () =>
            {
                Loading.showConnecting();
                isConnecting_ = true;

                connectHarvest(pointId, (pointId2, result) =>
                {
                    resultHarvest(pointId2, result, () =>
                    {
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                        {
                            Loading.destroy();
                            isConnecting_ = false;
                        }));
                    });

                }, (error) =>
                {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                    {
                        Loading.destroy();
                        isConnecting_ = false;

                        openConnectErrorDialog(error);
                    }));
                });
            }));
        }

        /// <summary>
        /// Passes the requested point id back along with the "harvest" section of the reply. Errors
        /// are mapped the same way as in connectGetFounts.
        /// </summary>
        private void connectHarvest(int pointId, Action<int, Dictionary<string, object>> resultFunc, Action<string> errorFunc)
        {
            var webAPI = new WebAPI();

            var api = new Fount(webAPI);
            api.harvest(pointId);

            webAPI.connect(Constant.Net.kAPIURL, null,
            (code, result, raw) =>
            {
                if (resultFunc != null)
                {
                    resultFunc(pointId, api.result("harvest"));
                }
            },
            (code, error, result) =>
            {
                string errorInfo = string.Empty;

                if (Fount.getErrorData.ContainsKey(code))
                {
                    errorInfo = Fount.getErrorData[code];
                }
                else
                {
                    errorInfo = Language.text(Language.Help.getError);
                }

                errorFunc(errorInfo);
            });
        }

        private void resultHarvest(int pointId, Dictionary<string, object> result, Action finishFunc)
        {
            // Server point ids are treated as one-based slot positions: id 1 sets slot 0 back to
            // lit without the ready message.
            setupMaterialPoint((pointId - 1), true, false);

            // The resident scene's buttons stay off until the coroutine started below reaches the
            // end of its arrays.
            SceneBase<UiResidentScene>.instance().setEnableButton(false);

            var l = (Dictionary<string, object>[])result["l"];

            var types = new List<int>();
            var ids = new List<int>();
            var datas = new List<long>();

            // "mm" and "fc" carry new totals, so the gains are worked out before
            // setupPlayerHarvestItem stores them. For example, local money 1000 and mm 1500 give a
            // shown gain of 500. The money entry goes in as type 2 and the crystal entry as type
            // 8, both with id 0.
            if (result.ContainsKey("mm"))
            {
                types.Add(2);
                ids.Add(0);
                var datNum = (long)result["mm"] - PlayerParam.instance().GetMoney();
                datas.Add(datNum);
            }

            if (result.ContainsKey("fc"))
            {
                types.Add(8);
                ids.Add(0);
                var datNum = Convert.ToInt64(result["fc"]) - ISingleton<SaveData>.instance().freeCrystal;
                datas.Add(datNum);
            }

            foreach (var item in l)
            {
                var type = (int)item["it"];
                var id = (int)item["iid"];
                var amount = (int)item["am"];
                // The dialog shows the amount returned by getAddItemAmount, not the raw "am"
                // value. A result of 0 or less later selects the over-limit message.
                var amountTotal = (int)PlayerParam.instance().getAddItemAmount(id, type, amount);

                types.Add(type);
                ids.Add(id);
                datas.Add(amountTotal);
            }

            // Re-requests the point list one frame later, so the slots follow the server state
            // after the harvest.
            setupConnectGetFounds(true);

            setupPlayerHarvestItem(result);

            StartCoroutine(setupPresentReturnDialog(ids.ToArray(), types.ToArray(), datas.ToArray(), 0));

            if (finishFunc != null)
            {
                finishFunc();
            }
        }

        /// <summary>
        /// Opens one UiMikoGetItemWindow for entry count of the parallel arrays and chains to count
        /// + 1 from that window's back callback. Before opening, it yields every frame while an
        /// object with the window's name exists, because the back callback fires before the
        /// previous window is destroyed. With three entries it shows entries 0, 1 and 2, and at
        /// count 3 it turns the resident buttons back on. With no entries it turns them on at once.
        /// </summary>
        IEnumerator setupPresentReturnDialog(int[] itemIds, int[] types, long[] amounts, int count)
        {
            if (itemIds.Length > count)
            {
                while (true)
                {
                    if (GameObject.Find(UiMikoGetItemWindow.moniker.name))
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        break;
                    }
                }

                int id = itemIds[count];
                int type = types[count];
                string message = string.Empty;

                // A positive amount gives the received message with its count. Zero or less gives
                // the message that the item would exceed the maximum held and could not be
                // received.
                if (amounts[count] > 0)
                {
                    message = MasterParam.instance().GetItemName(type, id) + "x" + amounts[count] + "を手に入れました！";
                }
                else
                {
                    message = MasterParam.instance().GetItemName(type, id) + "が最大所持数を超えてしまう為\n受け取ることができませんでした";
                }

                setupPresentReturnDialog(id, type, message, () =>
                {
                    StartCoroutine(setupPresentReturnDialog(itemIds, types, amounts, count + 1));
                });
            }
            else
            {
                SceneBase<UiResidentScene>.instance().setEnableButton(true);
            }
        }

        /// <summary>
        /// Delivers id, type and message as parcels read by UiMikoGetItemWindow.onStart, opens the
        /// window, and once it is open finds it by name to register the back callback. The callback
        /// clears itself after its first run, so a later invocation does nothing.
        /// </summary>
        private void setupPresentReturnDialog(int itemId, int type, string message, Action finishFunc)
        {
            Parcels parcels = new Parcels();

            parcels.add(Parcel.create("itemId", itemId));
            parcels.add(Parcel.create("type", type));
            parcels.add(Parcel.create("message", message));

            delivery(UiMikoGetItemWindow.moniker, parcels);

            openDialog(UiMikoGetItemWindow.moniker, () =>
            {
                var window = GameObject.Find(UiMikoGetItemWindow.moniker.name).GetComponent<UiMikoGetItemWindow>();

                window.setCallbackBack(() =>
                {
                    Debug.Log("setCallBackBack");
                    if (finishFunc != null)
                    {
                        finishFunc();
                        window.setCallbackBack(null);
                    }
                });
            });
        }

        /// <summary>
        /// mm replaces the stored money, and fc replaces the free crystal count and is saved. Each
        /// listed item is applied through updateItemAmountTotal. The resident header is refreshed
        /// for money and crystals.
        /// </summary>
        private void setupPlayerHarvestItem(Dictionary<string, object> result)
        {
            if (result.ContainsKey("mm"))
            {
                long money = (long)result["mm"];

                PlayerParam.instance().setMoney(money);
                SceneBase<UiResidentScene>.instance().updateMoneyNum();
            }

            if (result.ContainsKey("fc"))
            {
                // The crystal count is converted to int here and to long when computing the gain
                // above. Both conversions accept whichever numeric type the server returns.
                int freeCrystal = Convert.ToInt32(result["fc"]);

                ISingleton<SaveData>.instance().freeCrystal = freeCrystal;
                ISingleton<SaveData>.instance().save();
                SceneBase<UiResidentScene>.instance().updateCrystal();
            }

            // Like resultHarvest, this casts "l" without checking for it, so every harvest reply
            // must contain it.
            var l = (Dictionary<string, object>[])result["l"];

            foreach (var item in l)
            {
                int type = (int)item["it"];
                int id = (int)item["iid"];
                int amount = (int)item["am"];
                bool isNew = (bool)item["n"];

                PlayerParam.instance().updateItemAmountTotal(id, type, amount);
            }
        }

        /// <summary>
        /// index is a slot position. Tapping a slot with no point data does nothing.
        /// </summary>
        private void setupTapPoint(int index)
        {
            if (laboratoryPointDataList_.Count > index)
            {
                var pointData = laboratoryPointDataList_[index];

                long gap = pointData.time_ - ServerTime.current;

                // A ready point plays the tap sound and sends the harvest request with the point's
                // server id, not the slot index.
                if (gap <= 0)
                {
                    playMetaSe("se_0113", true);

                    setupConnectHarvest(pointData.id_);
                }
                else
                {
                    // Shows the largest nonzero unit. For example, 5,400,000 ms is 1 h 30 min and
                    // shows hours and minutes, while 90,000 ms shows only 1 minute and drops the
                    // seconds.
                    var time = new TimeSpan(0, 0, (int)(gap / 1000));
                    string text = string.Empty;

                    if (time.Hours > 0)
                    {
                        text = "あと " + time.Hours + " 時間 " + time.Minutes + " 分後に\n入手できます";
                    }
                    else if (time.Minutes > 0)
                    {
                        text = "あと " + time.Minutes + " 分後に\n入手できます";
                    }
                    else
                    {
                        text = "あと " + time.Seconds + " 秒後に\n入手できます";
                    }

                    Parcels parcels = new Parcels();

                    parcels.add(Parcel.create("dialogText", text));

                    delivery(UiMikoLaboAlertWindow.moniker, parcels);

                    openDialog(UiMikoLaboAlertWindow.moniker, () =>
                    {
                    });
                }
            }
        }

        /// <summary>
        /// Returns false as soon as getIsItemAmountOver reports any of the point's items over its
        /// limit. Otherwise, including for a point with no items, it returns true.
        /// </summary>
        private bool getMaxCheck(LaboratoryPointData pointData)
        {
            foreach (var item in pointData.item_)
            {
                bool isOver = PlayerParam.instance().getIsItemAmountOver(item.itemId_, item.itemType_, item.amount_);

                if (isOver == true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on every point-list reply, so onClick is cleared first and holds only the handler
        /// added here. The light shows for any slot with data; the message shows only when that
        /// point is also ready. The IconParam is added on first use and carries the slot index to
        /// onPointButtonPressed.
        /// </summary>
        private void setupMaterialPoint(int index, bool enable, bool harvest)
        {
            PointLightParentList_[index].SetActive(enable);
            PointMessageParentList_[index].SetActive(enable && harvest);

            var iconParam = PointButtonParentList_[index].GetComponent<IconParam>();
            if (iconParam == null)
            {
                iconParam = PointButtonParentList_[index].AddComponent<IconParam>();
            }

            iconParam.id_ = index;

            var button = PointButtonParentList_[index].GetComponent<UIButton>();
            button.onClick.Clear();

            setButtonCallback(button, "onPointButtonPressed", iconParam);
        }

        /// <summary>
        /// Tutorial id sent with the view request.
        /// </summary>
        private int kTutorialId = 7;

        /// <summary>
        /// The tutorial is marked seen for this scene and saved only after the view request
        /// succeeds, and then the explanation dialog opens. On failure it stays unseen, so the next
        /// successful point-list reply tries again.
        /// </summary>
        private void setupConnectTutorial()
        {
            StartCoroutine(waitSignal(new FrameSignal(1), () =>
            {
                Loading.showConnecting();
                isConnecting_ = true;

                connectTutorial(() =>
                {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                    {
                        Loading.destroy();
                        isConnecting_ = false;

                        ISingleton<TutorialSaveData>.instance().updateNewTutorial(moniker);
                        ISingleton<TutorialSaveData>.instance().save();

                        openDialog(OneButtonDialog.moniker, () =>
                        {
                            string text = "武器素材を収集する施設です。\n\n光る場所をタップすると\n一定時間ごとに、素材を入手できます。";

                            var dialog = SceneBase<OneButtonDialog>.instance();
                            dialog.setTitle("武器研究所");
                            dialog.setText(text);
                            dialog.setOKButtonLabel(Language.text(Language.Help.kOk));
                        });
                    }));
                },
                (error) =>
                {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
                    {
                        Loading.destroy();
                        isConnecting_ = false;

                        openConnectErrorDialog(error);
                    }));
                });
            }));
        }

        private void connectTutorial(Action resutlFunc, Action<string> errorFunc)
        {
            var webAPI = new WebAPI();

            var api = new Tutorial(webAPI);
            api.view(kTutorialId);

            webAPI.connect(Constant.Net.kAPIURL, null,
            (code, result, raw) =>
            {
                if (resutlFunc != null)
                {
                    resutlFunc();
                }
            },
            (code, error, result) =>
            {
                string errorInfo = string.Empty;

                if (Tutorial.getErrorData.ContainsKey(code))
                {
                    errorInfo = Tutorial.getErrorData[code];
                }
                else
                {
                    errorInfo = Language.text(Language.Help.getError);
                }

                errorFunc(errorInfo);
            });
        }

        /// <summary>
        /// Runs after each successful point-list reply and sends a request only while the tutorial
        /// is still unseen.
        /// </summary>
        private void setupTutorial()
        {
            var tutorial = ISingleton<TutorialSaveData>.instance();

            if (tutorial.getNewTutorial(moniker) == true)
            {
                setupConnectTutorial();
            }
        }
    }
}
