/*
 * Lists the player's present messages and lets them claim one unread message or all of them from
 * the server. It applies the granted totals to local player data, then shows one received-item
 * dialog per claimed message, one after another. onStart picks the return scene, builds one row
 * per message in PresentMessageList order and starts the rows' fade-in. A claim runs
 * setupConnectReceive, then connectReceive, then resultReceive, and finally markReceivedRead and
 * the setupReceivePresent dialog chain. isConnecting_ stays set for the whole request and turns
 * every button handler into a no-op, so no second claim or scene change can start meanwhile.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.common.language;
using game.common.signal;
using game.scene.loading;
using game.character;
using game.net;
using game.net.api;
using game.data;
using game.data.types;
using game.data.message;
using game.save;
using game.scene.main;
using game.scene.miko;

namespace game.scene.menu
{
	public class UiMessageScene : SceneBase<UiMessageScene>
	{
        public static readonly SceneName moniker = "ui_message";

        /// <summary>
        /// While true, back, claim and reread presses are ignored. It is set one frame after a
        /// claim starts and cleared only after the level-load wait, on success or on error.
        /// </summary>
        private bool isConnecting_ = false;

        [SerializeField]
        private UnityEngine.GameObject messageItemPrefab_;
        [SerializeField]
        private UnityEngine.GameObject scrollViewParent_;
        [SerializeField]
        private UnityEngine.GameObject messageNumParent_;
        [SerializeField]
        private UnityEngine.GameObject messageMaxParent_;

        /// <summary>
        /// Rows are kept in the same order as PresentMessageList.MessageList_, so row i shows
        /// message i. onAllKaifengButtonPressed indexes both lists with the same i because of this.
        /// </summary>
        private List<UnityEngine.GameObject> messageItemList_;

        /// <summary>
        /// Holds the message ids the server reports as received, in the same order as its "l" item
        /// list. setupReceivePresent consumes it from the front.
        /// </summary>
        private List<long> receiveMessageIdList_;

        /// <summary>
        /// Counted once in init from the unread messages, lowered by one for each row marked read,
        /// and shown by setupMessageNum.
        /// </summary>
        private int unreadNum_ = 0;

        private SceneName backSceneName_;

        /// <summary>
        /// Collects every row created by setupMessageListItem, for the fade-in coroutine started in
        /// onStart.
        /// </summary>
        private List<UnityEngine.GameObject> objs_;
        
		protected override bool isRequireResident{
			get{ return true; }
		}
        
        protected override void onStart( game.common.delivery.Parcels parcels )
        {
            // The menu-top moniker is passed to obtain and is also the target when no parcels
            // arrive at all.
            if (parcels != null)
            {
                var p = parcels.get("backSceneName");
                backSceneName_ = p.obtain<SceneName>(UiMenuTopScene.moniker);
            }
            else
            {
                backSceneName_ = UiMenuTopScene.moniker;
            }
            // objs_ must exist before init runs, because building each row adds it to this list.
            objs_ = new List<UnityEngine.GameObject>();

            init();
            StartCoroutine(fadeInObjects(objs_, new Vector2(200, 0), 0.2f, 0.5f, 0.05f));
        }
        
		protected override void onUpdate()
		{

		}
        
		protected override void onLeave()
		{
        }

        public void onBackButtonPressed()
        {
            if (isConnecting_ == false)
            {
                changeScene(this.backSceneName_, true);
            }
        }

        /// <summary>
        /// Collects the ids of all unread messages and sends them as a single claim. If nothing is
        /// unread, no request is made.
        /// </summary>
        public void onAllKaifengButtonPressed()
        {
            if (isConnecting_ == false)
            {
                var messageList = ISingleton<PresentMessageList>.instance();

                var ids = new List<long>();
                for (int i = 0; i < messageList.MessageList_.Count; i++)
                {
                    var message = messageList.MessageList_[i];
                    if (message.IsAlreadyRead_ == false)
                    {
                        var item = messageItemList_[i].GetComponent<MessageListItem>();
                        ids.Add(item.Message_.Id_);
                        // Items are marked read, and unreadNum_ decremented, only once the server
                        // reply has been handled.
                    }
                }
                if (ids.Count > 0)
                {
                    setupConnectReceive(ids);
                }
            }
        }

        public void onReceptionButtonPressed(MessageListItem messageListItem)
        {
            if (isConnecting_ == false)
            {
                messageOpen(messageListItem);
            }
        }

        /// <summary>
        /// Opens the message window for an already read message. Its back callback is empty, so
        /// closing it sends no claim and changes nothing in this scene.
        /// </summary>
        public void onRereadButtonPressed(MessageListItem messageListItem)
        {
            if (isConnecting_ == false)
            {
                var parcels = new game.common.delivery.Parcels();
                parcels.add(game.common.delivery.Parcel.create<PresentMessageData>("selectMessage", messageListItem.Message_));
                delivery(UiMessageWindow.moniker, parcels);

                openDialog(UiMessageWindow.moniker, delegate()
                {
                    var obj = UnityEngine.GameObject.Find(UiMessageWindow.moniker.name);
                    var window = obj.GetComponent<UiMessageWindow>();
                    window.setCallbackBack(delegate()
                    {
                    });
                });
            }
        }
            
        private void init()
        {
            var messageList = ISingleton<PresentMessageList>.instance();
            foreach (var message in messageList.MessageList_)
            {
                if (message.IsAlreadyRead_ == false)
                {
                    unreadNum_++;
                }
            }

            setupMessageListItem();
            setupMessageNum();
        }

        /// <summary>
        /// Runs one claim for ids: it waits one frame, shows the connecting overlay, locks input,
        /// then sends the request. On success the server totals are applied first; only after the
        /// level-load wait are rows marked read and the received-item dialogs started. On error the
        /// lock is lifted, an error dialog opens, and the rows stay unread.
        /// </summary>
        private void setupConnectReceive(List<long> ids)
        {
            StartCoroutine(waitSignal(new FrameSignal(1), delegate()
            {
                Loading.showConnecting();
                isConnecting_ = true;

                connectReceive(ids, delegate (Dictionary<string, object> result)
                {
                    resultReceive(result, delegate ()
                    {
                        StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate ()
                        {
                            Loading.destroy();
                            isConnecting_ = false;

                            markReceivedRead(ids);
                            setupReceivePresent();
                        }));
                    });
                }, delegate (string error)
                {
                    StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate()
                    {
                        Loading.destroy();
                        isConnecting_ = false;

                        openConnectErrorDialog(error, null);
                    }));
                }
                );
            }));
        }

        /// <summary>
        /// Queues a Present receive call for ids on a fresh WebAPI before connecting, and on
        /// success passes back the "receive" result. On failure the error code is looked up in
        /// Present.getErrorData, and an unknown code falls back to a fixed localized text. Either
        /// callback may be null.
        /// </summary>
        private void connectReceive(List<long> ids, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
        {
            var api = new WebAPI();
            var present = new game.net.api.Present(api);
            present.receive(ids);
            api.connect(Constant.Net.kAPIURL, null, (code, result, raw) =>
            {
                if (resultFunc != null)
                {
                    resultFunc(present.result("receive"));
                }
            }, (code, error, result) =>
            {
                string errorMessage = string.Empty;
                if (Present.getErrorData.ContainsKey(code))
                {
                    errorMessage = Present.getErrorData[code];
                }
                else
                {
                    errorMessage = Language.text(8);
                }
                if (errorFunc != null)
                {
                    errorFunc(errorMessage);
                }
            });
        }

        private void resultReceive(Dictionary<string, object> result, Action finishFunc)
        {
            Debug.Log("resultReceive result = " + WebAPI.dump(result));

            // "i" and "l" are parallel arrays: entry n of the item list is the grant for id n, and
            // the loop counter i tracks that position.
            receiveMessageIdList_ = new List<long>((long[])result["i"]);
            var itemList = (Dictionary<string, object>[])result["l"];

            var i = 0;
            foreach (var data in itemList)
            {
                int type = (int)data["t"];
                long amount = (long)data["_am"];

                // For counted types the server sends the new total, so the gain is the new total
                // minus the amount held before. The difference must be taken before
                // updateItemAmountTotal overwrites the held amount. Example: holding 3 of a
                // material with "_am" 5 gives addAmount 2, and the stored total becomes 5.
                long addAmount = 0;

                switch ((ItemType)type)
                {
                    case ItemType.kMaterial:
                        int iid = (int)data["iid"];
                        addAmount = amount - PlayerParam.instance().GetMaterialAmount(iid);
                        PlayerParam.instance().updateItemAmountTotal(iid, type, amount);
                        break;
                    case ItemType.kMoney:
                        // As for the other counted types, the entry's "_am" is the total after
                        // that gift; the top-level "my" is the total after all of them.
                        addAmount = amount - PlayerParam.instance().GetMoney();
                        PlayerParam.instance().updateItemAmountTotal(0, type, amount);
                        SceneBase<UiResidentScene>.instance().updateMoneyNum();
                        break;
                    case ItemType.kItem:
                        int iid2 = (int)data["iid"];
                        addAmount = amount - PlayerParam.instance().GetItemAmount(iid2);
                        PlayerParam.instance().updateItemAmountTotal(iid2, type, amount);
                        break;
                    case ItemType.kPresent:
                        int iid3 = (int)data["iid"];
                        addAmount = amount - PlayerParam.instance().GetPresentAmount(iid3);
                        PlayerParam.instance().updateItemAmountTotal(iid3, type, amount);
                        break;
                    case ItemType.kUnit:
                        addAmount = 1;
						
						// A new Kajitama is built from the server's id, "sid" and "e", with zero
						// exp, zero "ew1" and "ew2", and "fav" false. When "sid" equals "osid",
						// this happens only if "e" is 0.
						long uid = (long)data["id"];
						int elem = (int)data["e"];
						int sid = (int)data["sid"];
						int osid = (int)data["osid"];
						if(sid == osid){
							if( elem == 0){
                                var auData = new Dictionary<string, object>();
                                auData.Add("id", (object)uid);
								auData.Add("sid", (object)sid);
								auData.Add("e", (object)elem);
								auData.Add("fav", (object)false);
								auData.Add("ew1", (object)0L);
								auData.Add("ew2", (object)0L);
                                auData.Add("exp", (object)0L);
								var kajitama = new Kajitama(auData);
								PlayerParam.instance().GetDolls().Add(kajitama);
                            }else{
							}
						}else{
                            var auData = new Dictionary<string, object>();
                            auData.Add("id", (object)uid);
                            auData.Add("sid", (object)sid);
                            auData.Add("e", (object)elem);
                            auData.Add("fav", (object)false);
                            auData.Add("ew1", (object)0L);
                            auData.Add("ew2", (object)0L);
                            auData.Add("exp", (object)0L);
                            var kajitama = new Kajitama(auData);
                            PlayerParam.instance().GetDolls().Add(kajitama);
						}				
                        break;
                    case ItemType.kWeapon:
                        addAmount = 1;
					    // The weapon record has only id, type, "fav" false and zero exp; the count
					    // gain is fixed at 1.
					    long wid = (long)data["id"];
					    int wtype = (int)data["wid"];
					
                        var weaponData = new Dictionary<string, object>();
                        weaponData.Add("id", (object)wid);
                        weaponData.Add("wid", (object)wtype);
                        weaponData.Add("fav", (object)false);
                        weaponData.Add("exp", (object)0L);

                        var weapon = new game.character.Weapon(weaponData);
					    PlayerParam.instance().GetWeapons().Add(weapon);
                        break;
                    case ItemType.kSummon:
                        addAmount = 1;
                        // Summon records carry only the "i" and "bi" keys from the entry.
                        long sumId = (long)data["i"];
                        int sumType = (int)data["bi"];
                        
                        var summonData = new Dictionary<string, object>();
                        summonData.Add("i", (object)sumId);
                        summonData.Add("bi", (object)sumType);

                        var summon = new SummonBeastData(summonData);
                        PlayerParam.instance().GetSummons().Add(summon);
                        break;
                    case ItemType.kCrystal:
                        // Crystals live in SaveData rather than PlayerParam, are saved to storage
                        // at once, and the resident scene's crystal display is refreshed. The
                        // delta is read from freeCrystal before it is overwritten.
                        addAmount = amount - ISingleton<SaveData>.instance().freeCrystal;
                        ISingleton<SaveData>.instance().freeCrystal = (int)amount;
                        ISingleton<SaveData>.instance().save();
                        SceneBase<UiResidentScene>.instance().updateCrystal();
                        break;
                    case ItemType.kFriendPoint:
                        addAmount = amount - PlayerParam.instance().GetFreindPoint();
                        PlayerParam.instance().updateItemAmountTotal(0, type, amount);
                        break;
                    case ItemType.kRaidPoint:
                        // As for money, the entry's own total; "rr" is the total after all.
                        addAmount = amount - PlayerParam.instance().GetRaidPoint();
                        PlayerParam.instance().updateItemAmountTotal(0, type, amount);
                        break;
                }

                // The delta is stored on the matching message as Amount_, which
                // setupReceivePresentDialog later shows.
                var messageList = ISingleton<PresentMessageList>.instance();

                foreach (var message in messageList.MessageList_)
                {
                    if (message.Id_ == receiveMessageIdList_[i])
                    {
                        message.Amount_ = (int)addAmount;
                        break;
                    }
                }
                i++;
            }
            if (finishFunc != null)
            {
                finishFunc();
            }
        }

        /// <summary>
        /// Refreshes one row after its message is marked read. Rebuilding the row rebinds its
        /// button according to the message's read flag, and the unread label drops by one.
        /// </summary>
        private void setupAlreadyRead(MessageListItem messageItem)
        {
            var message = messageItem.Message_;
            message.setupAlreadyRead();
            messageItem.setup(message);
            setupMessageListItem(messageItem.gameObject, message);
            
			unreadNum_--;
			setupMessageNum();
        }

        /// <summary>
        /// Uses the ids that were requested, not the ones the server returned. Rows already read
        /// are skipped, so unreadNum_ is lowered at most once per message.
        /// </summary>
        private void markReceivedRead(List<long> ids)
        {
            foreach (var obj in messageItemList_)
            {
                var item = obj.GetComponent<MessageListItem>();
                if (item.Message_.IsAlreadyRead_ == false && ids.Contains(item.Message_.Id_))
                {
                    setupAlreadyRead(item);
                }
            }
        }

        private void messageOpen(MessageListItem messageItem)
        {
            // The message is marked read once the claim succeeds. The claim is sent only when the
            // window is closed.

            var parcels = new	game.common.delivery.Parcels();
            parcels.add(game.common.delivery.Parcel.create<PresentMessageData>("selectMessage", messageItem.Message_));
            delivery(UiMessageWindow.moniker, parcels);

            openDialog(UiMessageWindow.moniker, delegate ()
            {
                var obj = UnityEngine.GameObject.Find(UiMessageWindow.moniker.name);
                var window = obj.GetComponent<UiMessageWindow>();
                window.setCallbackBack(delegate ()
                {
                    var ids = new List<long>();
                    ids.Add(messageItem.Message_.Id_);
                    setupConnectReceive(ids);
                });
            });
        }

        /// <summary>
        /// Shows one dialog per received id, in server order. Each dialog's close callback removes
        /// the head id and calls this method again, and the chain ends when the list is empty.
        /// </summary>
        private void setupReceivePresent()
        {
            if( receiveMessageIdList_.Count > 0)
            {
                var messageList = ISingleton<PresentMessageList>.instance();

                foreach (var message in messageList.MessageList_)
                {
                    if (message.Id_ == receiveMessageIdList_[0])
                    {                        
                        StartCoroutine(setupReceivePresentDialog(message, delegate ()
                        {
                            receiveMessageIdList_.RemoveAt(0);
                            setupReceivePresent();
                        }));
                        break;
                    }
                }
            }
        }

        private IEnumerator setupReceivePresentDialog(PresentMessageData present, Action finishFunc)
        {
            // Waits until any earlier get-item window has been destroyed, so the next dialog does
            // not open while the previous one is still closing.
            while (SceneBase<UiMikoGetItemWindow>.instance() != null)
            {
                yield return new WaitForEndOfFrame();
            }

            var message = string.Empty;
            int itemId = present.ItemID_;
            int itemType = present.ItemType_;
            int amount = present.Amount_;
            message = string.Empty;
            // Amount_ holds the delta set in resultReceive. A gain of zero or less, meaning the
            // total did not rise, selects the second text.
            if (amount > 0)
            {
                message = MasterParam.instance().GetItemName(itemType, itemId) + "x" + amount + "を受け取りました";
            }
            else
            {
                message = MasterParam.instance().GetItemName(itemType, itemId) + "が最大所持数を超えてしまう為\n受け取ることができませんでした";
            }

            var parcels = new game.common.delivery.Parcels();
            parcels.add(game.common.delivery.Parcel.create<int>("itemId", present.ItemID_));
            parcels.add(game.common.delivery.Parcel.create<int>("type", present.ItemType_));
            parcels.add(game.common.delivery.Parcel.create<string>("message", message));
            delivery(UiMikoGetItemWindow.moniker, parcels);
            
            openDialog(UiMikoGetItemWindow.moniker, delegate ()
            {
                var obj = GameObject.Find(UiMikoGetItemWindow.moniker.name);
                var window = obj.GetComponent<UiMikoGetItemWindow>();
                window.setCallbackBack(delegate ()
                {
                    if( finishFunc != null)
                    {
                        finishFunc();
                        // Clearing the callback after its first run means the chain advances only
                        // once per window.
                        window.setCallbackBack(null);
                    }
                });
            });
        }
        
		/// <summary>
		/// Builds one row per message in list order and registers each row for the fade-in. Rows
		/// are stacked 120 units apart from y 80, all at x -124, so row 0 sits at 80 and row 2 at
		/// -160. ResetPosition runs after all rows are parented, so the scroll view includes every
		/// row.
		/// </summary>
		private void setupMessageListItem()
		{
            var messageList = ISingleton<PresentMessageList>.instance();

			messageItemList_ = new List<UnityEngine.GameObject>();
            for ( var i = 0; i < messageList.MessageList_.Count; i++)
            {
                var message = messageList.MessageList_[i];

                var obj = Instantiate(messageItemPrefab_, UnityEngine.Vector3.zero, Quaternion.identity) as UnityEngine.GameObject;
                setupMessageListItem(obj, message);

                obj.layer = scrollViewParent_.layer;

                obj.transform.parent = scrollViewParent_.transform;
                obj.transform.localPosition = new UnityEngine.Vector3(-124, 80 - 120 * i, 0);
                obj.transform.localScale = UnityEngine.Vector3.one;

                messageItemList_.Add(obj);
                objs_.Add(obj);
            }

            var scrollView = scrollViewParent_.GetComponent<UIScrollView>();
            scrollView.ResetPosition();
		}

        /// <summary>
        /// Unread messages get the reception button, which claims, and read ones get the reread
        /// button. Each callback is bound by method name on this scene.
        /// </summary>
        private void setupMessageListItem(UnityEngine.GameObject obj, PresentMessageData message)
        {
            var messageItem = obj.GetComponent<MessageListItem>();
            messageItem.setup(message);
            if (message.IsAlreadyRead_ == false)
            {
                messageItem.setupReceptionButtonCallback(this, "onReceptionButtonPressed");
            }
            else
            {
                messageItem.setupRereadButtonCallback(this, "onRereadButtonPressed");
            }
        }

        /// <summary>
        /// Shows the unread count next to the total number of messages.
        /// </summary>
        private void setupMessageNum()
		{
            var messageList = ISingleton<PresentMessageList>.instance();

			var unreadLabel = messageNumParent_.GetComponent<UILabel>();
			unreadLabel.text = unreadNum_.ToString();

			var maxLabel = messageMaxParent_.GetComponent<UILabel>();
			maxLabel.text = messageList.MessageList_.Count.ToString();
		}
	}
}
