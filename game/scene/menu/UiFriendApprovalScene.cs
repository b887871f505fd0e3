/*
 * Lists the entries in the shared FriendList's requested collection and lets the player accept or
 * decline each one. onStart builds a FriendListItem3 row per entry and fades them in. The OK
 * button checks the friend limit locally before calling connectAccept. The NO button calls
 * connectReject directly, with no confirmation. On success resultAccept or resultReject updates
 * FriendList, then destroys and rebuilds every row and the count labels. selectFriend_ holds the
 * friend between the button press and the result handler, so it must be set before either request
 * starts.
 */
namespace game.scene.menu
{
    public class UiFriendApprovalScene : game.common.SceneBase<game.scene.menu.UiFriendApprovalScene>
    {
        public UiFriendApprovalScene() : base()
        {
            return;
        }

        public static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_friend_approval";

        protected override bool isRequireResident { get { return true; } }

        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            this.init();
            // The fade animates the rows that init just placed in friendItemList_, so the two
            // calls cannot be swapped.
            this.StartCoroutine(this.fadeInObjects(this.friendItemList_, new UnityEngine.Vector2(200f, 0f), 0.2f, 0f, 0.05f));
            return;
        }

        protected override void onUpdate()
        {
            // Runs every frame and moves only the collider center's y, by the panel's clip offset.
            // A clipOffset.y of 30 gives (156, -191, 0).
            UIPanel panel = this.scrollViewParent_.GetComponent<UIPanel>();
            UnityEngine.BoxCollider collider = this.scrollViewInPanelParent_.GetComponent<UnityEngine.BoxCollider>();
            float offsetY = panel.clipOffset.y;
            UnityEngine.Vector3 center = new UnityEngine.Vector3(156f, -221f + offsetY, 0f);
            collider.center = center;
            return;
        }

        protected override void onLeave()
        {
            return;
        }

        public void onBackButtonPressed()
        {
            this.changeScene(game.scene.menu.UiFriendTopScene.moniker, false);
            return;
        }

        public void onFriendButtonPressed(FriendListItem3 friendListItem)
        {
            return;
        }

        /// <summary>
        /// The limit uses friends minus requesting, the same figure setupFriendNum shows. With 10
        /// friends, 2 requesting and a maximum of 8, 8 &gt;= 8 holds, so an error dialog opens and
        /// nothing is sent. With a maximum of 9 the accept goes ahead.
        /// </summary>
        public void onOKButtonPressed(FriendListItem3 friendListItem)
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            if ((friendList.friends.Count - friendList.requesting.Count) >= game.data.PlayerParam.instance().getHaveMaxFriend())
            {
                // Read with the indexer, so this path relies on getErrorData holding key 412.
                this.openConnectErrorDialog(game.net.api.Friend.getErrorData[412], null);
            }
            else
            {
                // Set before connectAccept because resultAccept finds the entry through
                // selectFriend_.
                this.selectFriend_ = friendListItem.friend;
                this.connectAccept(friendListItem.friend.uniqueId, new System.Action<System.Collections.Generic.Dictionary<string, object>>((System.Collections.Generic.Dictionary<string, object> result) =>
                    {
                        this.resultAccept(result, new System.Action(() =>
                            {
                            }));
                    }), new System.Action<string>((string error) =>
                    {
                        this.openConnectErrorDialog(error, null);
                    }));
            }
            return;
        }

        /// <summary>
        /// Declines at once, without a confirmation dialog. There is no limit check here, since
        /// declining adds nobody to friends.
        /// </summary>
        public void onNOButtonPressed(FriendListItem3 friendListItem)
        {
            this.selectFriend_ = friendListItem.friend;
            this.connectReject(friendListItem.friend.uniqueId, new System.Action<System.Collections.Generic.Dictionary<string, object>>((System.Collections.Generic.Dictionary<string, object> result) =>
                {
                    this.resultReject(result, new System.Action(() =>
                        {
                        }));
                }), new System.Action<string>((string error) =>
                {
                    this.openConnectErrorDialog(error, null);
                }));
            return;
        }

        private void init()
        {
            // Rows first, then the labels, then selectFriend_ is cleared until a button press sets
            // it.
            this.setupFriendListItem();
            this.setupFriendNum();
            this.selectFriend_ = null;
            return;
        }

        /// <summary>
        /// Sends an accept for the unique id and reports through resultFunc or errorFunc, both
        /// optional. The connecting indicator shows first. In both outcomes waitSignal waits on a
        /// WaitLoadLevelSignal before the indicator is removed and the callback runs.
        /// </summary>
        private void connectAccept(string id, System.Action<System.Collections.Generic.Dictionary<string, object>> resultFunc, System.Action<string> errorFunc)
        {
            game.scene.loading.Loading.showConnecting();
            game.net.WebAPI webApi = new game.net.WebAPI();
            game.net.api.Friend friendApi = new game.net.api.Friend(webApi);
            // The accept is set on friendApi before connect is issued. The success path reads the
            // same instance with result("accept").
            friendApi.accept(id);
            webApi.connect(Constant.Net.kAPIURL, null, new System.Action<int, System.Collections.Generic.Dictionary<string, object>, byte[]>((int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) =>
                {
                    this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), new System.Action(() =>
                        {
                            game.scene.loading.Loading.destroy();
                            if (resultFunc != null)
                            {
                                resultFunc(friendApi.result("accept"));
                            }
                            return;
                        })));
                    return;
                }), new System.Action<int, string, System.Collections.Generic.Dictionary<string, object>>((int code, string error, System.Collections.Generic.Dictionary<string, object> result) =>
                {
                    this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), new System.Action(() =>
                        {
                            game.scene.loading.Loading.destroy();
                            string message = string.Empty;
                            // Unknown codes fall back to language entry 8; known ones use the text
                            // in Friend.getErrorData.
                            if (!game.net.api.Friend.getErrorData.ContainsKey(code))
                            {
                                message = game.common.language.Language.text(8);
                            }
                            else
                            {
                                message = game.net.api.Friend.getErrorData[code];
                            }
                            if (errorFunc != null)
                            {
                                errorFunc(message);
                            }
                            return;
                        })));
                    return;
                }));
            return;
        }

        /// <summary>
        /// Moves the selected entry from requested into friends by matching uniqueId, then rebuilds
        /// the rows and labels. The break ends the loop right after the collection is changed, so
        /// the enumeration does not go on over it. If nothing matches, FriendList is left as is and
        /// only the rows are rebuilt.
        /// </summary>
        private void resultAccept(System.Collections.Generic.Dictionary<string, object> result, System.Action finishFunc)
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            foreach (game.data.friend.Friend friend in friendList.requested)
            {
                if (friend.uniqueId == this.selectFriend_.uniqueId)
                {
                    friendList.addFriend(friend);
                    friendList.removeRequested(friend);
                    break;
                }
            }
            foreach (UnityEngine.GameObject item in this.friendItemList_)
            {
                UnityEngine.Object.Destroy(item);
            }
            this.friendItemList_.Clear();
            this.setupFriendListItem();
            this.setupFriendNum();
            if (finishFunc != null)
            {
                finishFunc();
            }
            return;
        }

        /// <summary>
        /// Same request shape as connectAccept but with reject. Here the callbacks run straight
        /// from the connect handlers, without waiting on a WaitLoadLevelSignal.
        /// </summary>
        private void connectReject(string id, System.Action<System.Collections.Generic.Dictionary<string, object>> resultFunc, System.Action<string> errorFunc)
        {
            game.scene.loading.Loading.showConnecting();
            game.net.WebAPI webApi = new game.net.WebAPI();
            game.net.api.Friend friendApi = new game.net.api.Friend(webApi);
            friendApi.reject(id);
            webApi.connect(Constant.Net.kAPIURL, null, new System.Action<int, System.Collections.Generic.Dictionary<string, object>, byte[]>((int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) =>
                {
                    game.scene.loading.Loading.destroy();
                    if (resultFunc != null)
                    {
                        resultFunc(friendApi.result("reject"));
                    }
                    return;
                }), new System.Action<int, string, System.Collections.Generic.Dictionary<string, object>>((int code, string error, System.Collections.Generic.Dictionary<string, object> result) =>
                {
                    game.scene.loading.Loading.destroy();
                    string message = string.Empty;
                    // Codes missing from getErrorData fall back to language entry 8.
                    if (!game.net.api.Friend.getErrorData.ContainsKey(code))
                    {
                        message = game.common.language.Language.text(8);
                    }
                    else
                    {
                        message = game.net.api.Friend.getErrorData[code];
                    }
                    if (errorFunc != null)
                    {
                        errorFunc(message);
                    }
                    return;
                }));
            return;
        }

        /// <summary>
        /// Drops the matching entry from requested only. friends is untouched, so the count label
        /// keeps its value after a decline.
        /// </summary>
        private void resultReject(System.Collections.Generic.Dictionary<string, object> result, System.Action finishFunc)
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            foreach (game.data.friend.Friend friend in friendList.requested)
            {
                if (friend.uniqueId == this.selectFriend_.uniqueId)
                {
                    friendList.removeRequested(friend);
                    break;
                }
            }
            foreach (UnityEngine.GameObject item in this.friendItemList_)
            {
                UnityEngine.Object.Destroy(item);
            }
            this.friendItemList_.Clear();
            this.setupFriendListItem();
            this.setupFriendNum();
            if (finishFunc != null)
            {
                finishFunc();
            }
            return;
        }

        private void setupFriendListItem()
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            this.friendItemList_ = new System.Collections.Generic.List<UnityEngine.GameObject>();
            // An empty requested collection shows the absent message and leaves friendItemList_
            // empty, so the fade in onStart has nothing to animate.
            if (friendList.requested.Count <= 0)
            {
                this.absentMessageParent_.SetActive(true);
            }
            else
            {
                this.absentMessageParent_.SetActive(false);
                int index = 0;
                while (index < friendList.requested.Count)
                {
                    // Rows come straight from requested in its own order, with no filtering.
                    game.data.friend.Friend friend = friendList.requested[index];
                    UnityEngine.GameObject itemObject = UnityEngine.Object.Instantiate(this.friendItemPrefab_, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
                    FriendListItem3 item = itemObject.GetComponent<FriendListItem3>();
                    item.setup(friend, new System.Func<int, string, string, UnityEngine.Texture2D>(this.createSceneTexture2d));
                    item.setupButtonCallback(this, "onFriendButtonPressed");
                    // Each row gets three handlers bound by name: the row itself, OK and NO. The
                    // strings must match the public methods above.
                    item.setupOKButtonCallback(this, "onOKButtonPressed");
                    item.setupNOButtonCallback(this, "onNOButtonPressed");
                    itemObject.layer = this.scrollViewParent_.layer;
                    itemObject.transform.parent = this.scrollViewParent_.transform;
                    // Rows step down 120 units from y = 80, so the fourth entry (index 3) sits at
                    // 80 - 360 = -280.
                    itemObject.transform.localPosition = new UnityEngine.Vector3(-124f, ((float)(80 - (120 * index))), 0f);
                    itemObject.transform.localScale = UnityEngine.Vector3.one;
                    this.friendItemList_.Add(itemObject);
                    index++;
                }
                // Reset once, after all rows are parented under the scroll view.
                UIScrollView scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
                scrollView.ResetPosition();
            }
            return;
        }

        /// <summary>
        /// Shows friends minus requesting beside getHaveMaxFriend. With 5 friends and 1 in
        /// requesting the label reads 4. A successful accept adds to friends, so the label then
        /// rises by one.
        /// </summary>
        private void setupFriendNum()
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            UILabel numLabel = this.friendNumParent_.GetComponent<UILabel>();
            int friendCount = friendList.friends.Count;
            int requestingCount = friendList.requesting.Count;
            numLabel.text = (friendCount - requestingCount).ToString();
            UILabel maxLabel = this.friendMaxParent_.GetComponent<UILabel>();
            maxLabel.text = game.data.PlayerParam.instance().getHaveMaxFriend().ToString();
            return;
        }

        /// <summary>
        /// Inspector-assigned references: the row prefab, the scroll view parent with its UIPanel
        /// and UIScrollView, the two count labels, the empty-list message, and the object whose
        /// BoxCollider onUpdate moves.
        /// </summary>
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject friendItemPrefab_;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject scrollViewParent_;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject friendNumParent_;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject friendMaxParent_;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject absentMessageParent_;
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject scrollViewInPanelParent_;
        /// <summary>
        /// Row objects currently shown, in the order of requested. The fade and both result
        /// handlers use it.
        /// </summary>
        private System.Collections.Generic.List<UnityEngine.GameObject> friendItemList_;
        /// <summary>
        /// Entry chosen by the last OK or NO press. The matching result handler reads it.
        /// </summary>
        private game.data.friend.Friend selectFriend_;
    }
}
