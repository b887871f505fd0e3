/*
 * Shows the player's friends whose ids are not in the shared FriendList's requesting collection.
 * The player can open a profile window for one of them or remove one. onStart first calls
 * clearMachingList on PlayerParam, then builds a FriendListItem2 row per qualifying friend and
 * fades them in. The release button asks for confirmation and sends a reject through
 * connectReject. On success resultReject removes the friend locally and rebuilds rows and labels,
 * then a one-button completion dialog opens. selectFriend_ carries the chosen friend from the OK
 * handler to resultReject.
 */
namespace game.scene.menu
{
    public class UiFriendListScene : game.common.SceneBase<game.scene.menu.UiFriendListScene>
    {
        public UiFriendListScene() : base()
        {
            return;
        }

        public static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_friend_list";

        protected override bool isRequireResident { get { return true; } }

        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            // Runs before the rows are built, on every start of this scene.
            game.data.PlayerParam.instance().clearMachingList();
            this.init();
            // The rows in friendItemList_ must exist before the fade starts, each from a (200, 0)
            // offset.
            this.StartCoroutine(this.fadeInObjects(this.friendItemList_, new UnityEngine.Vector2(200f, 0f), 0.2f, 0f, 0.05f));
            return;
        }

        protected override void onUpdate()
        {
            // Runs every frame. The collider center's y tracks the panel's clip offset, so a
            // clipOffset.y of -120 gives (156, -341, 0).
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

        /// <summary>
        /// The friend is delivered to the profile window in a Parcels entry keyed "selectFriend",
        /// before the window is opened. The open callback then sets an empty back action on the
        /// window.
        /// </summary>
        public void onFriendButtonPressed(FriendListItem2 friendListItem)
        {
            game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
            parcels.add(game.common.delivery.Parcel.create<game.data.friend.Friend>("selectFriend", friendListItem.friend));
            this.delivery(game.scene.menu.UiMenuPlayerProfileWindow.moniker, parcels);
            this.openDialog(game.scene.menu.UiMenuPlayerProfileWindow.moniker, new System.Action(() =>
                {
                    // GameObject.Find only returns an active object with exactly this name. If
                    // there is none, windowObject is null and the next line fails.
                    UnityEngine.GameObject windowObject = UnityEngine.GameObject.Find(game.scene.menu.UiMenuPlayerProfileWindow.moniker.name);
                    game.scene.menu.UiMenuPlayerProfileWindow window = windowObject.GetComponent<game.scene.menu.UiMenuPlayerProfileWindow>();
                    window.setCallbackBack(new System.Action(() =>
                        {
                        }));
                }));
            return;
        }

        /// <summary>
        /// Nothing is sent until the player confirms. The friend is stored and connectReject
        /// started only inside the OK handler.
        /// </summary>
        public void onReleaseButtonPressed(FriendListItem2 friendListItem)
        {
            System.Action onOpen = new System.Action(() =>
                {
                    game.dialog.TwoButtonDialog dialog = game.common.SceneBase<game.dialog.TwoButtonDialog>.instance();
                    dialog.setTitle(game.common.language.Language.text(3));
                    dialog.setText("フレンドを解除しますか？");
                    dialog.setOKButtonLabel(game.common.language.Language.text(0));
                    dialog.setNGButtonLabel(game.common.language.Language.text(2));
                    dialog.onOK += new System.Action<UnityEngine.MonoBehaviour>((UnityEngine.MonoBehaviour button) =>
                        {
                            // Stored before the request because resultReject matches against
                            // selectFriend_.
                            this.selectFriend_ = friendListItem.friend;
                            this.connectReject(friendListItem.friend.uniqueId, new System.Action<System.Collections.Generic.Dictionary<string, object>>((System.Collections.Generic.Dictionary<string, object> result) =>
                                {
                                    this.resultReject(result, new System.Action(() =>
                                        {
                                            // The completion dialog opens only after FriendList
                                            // and the rows are updated. On an error path it never
                                            // appears.
                                            this.openDialog(game.dialog.OneButtonDialogS.moniker, new System.Action(() =>
                                                {
                                                    game.dialog.OneButtonDialogS doneDialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
                                                    doneDialog.setTitle(game.common.language.Language.text(3));
                                                    doneDialog.setText("フレンドを解除しました");
                                                    doneDialog.setOKButtonLabel(game.common.language.Language.text(0));
                                                }));
                                        }));
                                }), new System.Action<string>((string error) =>
                                {
                                    this.openConnectErrorDialog(error, null);
                                }));
                        });
                });
            this.openDialog(game.dialog.TwoButtonDialog.moniker, onOpen);
            return;
        }

        private void init()
        {
            // Rows, then labels, then selectFriend_ is cleared until a confirmation is accepted.
            this.setupFriendListItem();
            this.setupFriendNum();
            this.selectFriend_ = null;
            return;
        }

        /// <summary>
        /// Sends a reject for the unique id, showing the connecting indicator first. Both outcomes
        /// remove the indicator and call back directly from the connect handlers, and either
        /// callback may be null.
        /// </summary>
        private void connectReject(string id, System.Action<System.Collections.Generic.Dictionary<string, object>> resultFunc, System.Action<string> errorFunc)
        {
            game.scene.loading.Loading.showConnecting();
            game.net.WebAPI webApi = new game.net.WebAPI();
            game.net.api.Friend friendApi = new game.net.api.Friend(webApi);
            // The request is set on friendApi before connect is issued. The success path reads the
            // same instance with result("reject").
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
                    // Unknown codes fall back to language entry 8, so errorFunc gets a message for
                    // any code.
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
        /// Removes the first friend whose uniqueId matches selectFriend_, and the break ends the
        /// loop right after the removal. The rows and labels are then rebuilt, so the removed
        /// friend's row disappears and the count drops by one.
        /// </summary>
        private void resultReject(System.Collections.Generic.Dictionary<string, object> result, System.Action finishFunc)
        {
            game.data.friend.FriendList friendList = game.common.ISingleton<game.data.friend.FriendList>.instance();
            foreach (game.data.friend.Friend friend in friendList.friends)
            {
                if (friend.uniqueId == this.selectFriend_.uniqueId)
                {
                    friendList.removeFriend(friend);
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
            this.friendList_ = new System.Collections.Generic.List<game.data.friend.Friend>();
            foreach (game.data.friend.Friend friend in friendList.friends)
            {
                // Friends whose id is in requesting are left out here and are the ones
                // UiFriendApprovalCancelScene lists. Each friends entry appears on exactly one of
                // the two screens.
                if (!friendList.requesting.Contains(friend.uniqueId))
                {
                    this.friendList_.Add(friend);
                }
            }
            if (this.friendList_.Count > 0)
            {
                this.absentMessageParent_.SetActive(false);
                int index = 0;
                while (index < this.friendList_.Count)
                {
                    game.data.friend.Friend friend = this.friendList_[index];
                    UnityEngine.GameObject itemObject = UnityEngine.Object.Instantiate(this.friendItemPrefab_, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
                    FriendListItem2 item = itemObject.GetComponent<FriendListItem2>();
                    item.setup(friend, new System.Func<int, string, string, UnityEngine.Texture2D>(this.createSceneTexture2d));
                    item.setupButtonCallback(this, "onFriendButtonPressed");
                    item.setupReleaseButtonCallback(this, "onReleaseButtonPressed");
                    itemObject.layer = this.scrollViewParent_.layer;
                    itemObject.transform.parent = this.scrollViewParent_.transform;
                    // Rows step down 120 units from y = 80 with x fixed at -124. Index 1 sits at
                    // -40, and index 3 at -280.
                    itemObject.transform.localPosition = new UnityEngine.Vector3(-124f, ((float)(80 - (120 * index))), 0f);
                    itemObject.transform.localScale = UnityEngine.Vector3.one;
                    this.friendItemList_.Add(itemObject);
                    index++;
                }
                UIScrollView scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
                // Reset once, after every row is parented under the scroll view.
                scrollView.ResetPosition();
            }
            else
            {
                this.absentMessageParent_.SetActive(true);
            }
            return;
        }

        /// <summary>
        /// With 7 friends of which 2 are in requesting, the label reads 5. This matches the 5 rows
        /// built above when every requesting id names a friend. The second label shows
        /// getHaveMaxFriend.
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
        /// Inspector-assigned references: the row prefab, the scroll view parent with UIPanel and
        /// UIScrollView, the two count labels, the empty-list message, and the object whose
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
        /// Row objects currently shown, in the order of friendList_. The fade and resultReject both
        /// use it.
        /// </summary>
        private System.Collections.Generic.List<UnityEngine.GameObject> friendItemList_;
        private System.Collections.Generic.List<game.data.friend.Friend> friendList_;
        /// <summary>
        /// Friend the player confirmed for removal. It is set in the OK handler and read by
        /// resultReject.
        /// </summary>
        private game.data.friend.Friend selectFriend_;
    }
}
