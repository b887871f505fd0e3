/*
 * Runs the title screen's start-up sequence: it reads the local caches, registers or authenticates
 * the player, downloads master and player data, and then picks the next scene. A begin press
 * starts loadProc, whose loadSaveData waits for the static flag that loadHeavySaveData sets, then
 * calls connectCreateUser when no user id is stored or handshake otherwise. handshake passes its
 * reply to handshake2, which calls connectGetDefine from its own success callback.
 * connectGetDefine queues many calls on one WebAPI and parses the reply on a worker thread, which
 * reports its state back through progress_, isError_, beginPreload_ and isConnectEnd_. onUpdate
 * polls those flags every frame on the main thread, raises error dialogs, runs payment and push
 * setup once, and routes to the tutorial, download, quest-resume or main menu path, with
 * isConnecting_ acting as the shared in-progress guard for the buttons, the movie and the routing.
 */
namespace game.scene.title
{
    using lib.net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading;
    using game.character;
    using game.common;
    using game.common.delivery;
    using game.common.language;
    using game.common.signal;
    using game.data;
    using game.data.friend;
    using game.data.types;
    using game.dialog;
    using game.net;
    using game.net.api;
    using game.payment;
    using game.save;
    using game.scene.adventure;
    using game.scene.battle2;
    using game.scene.download;
    using game.scene.loader;
    using game.scene.loading;
    using game.scene.menu;
    using game.scene.mainmenu;
    using game.scene.tuto;
    using game.util;
    using game.util.gzip;
    using game.util.json;
    using game.util.push;
    using daltalor;
    using UnityEngine;

    /// <summary>
    /// Scene component for the title screen. Its private flags carry the state of one start-up run
    /// from the button handlers and callbacks to the per-frame onUpdate.
    /// </summary>
    public class Title : SceneBase<Title>
    {
        /// <summary>
        /// Name of this scene, of the same kind as the monikers that are passed to changeScene,
        /// delivery and openDialog.
        /// </summary>
        public static readonly SceneName moniker = "title";
        /// <summary>
        /// Table names sent with both quest fragment requests in connectGetDefine, for the main and
        /// the sub quest fragments alike.
        /// </summary>
        static readonly string[] requestQuests = new string[]
        {
            "questworlds",
            "questareas",
            "quests",
        };

        /// <summary>
        /// In-progress guard. It is set by the begin button, connectCreateUserImpl and
        /// connectGetDefine, and cleared by onUpdate's one-time setup, by declining the terms, and
        /// by preload and onPreloadEnd. While it is true, the begin and cache-clear buttons do
        /// nothing, the movie waits and onUpdate picks no scene.
        /// </summary>
        private bool isConnecting_ = false;
        /// <summary>
        /// Session id from the handshake2 reply. It stays null until that reply arrives and is read
        /// by the login call that connectGetDefine queues.
        /// </summary>
        private string sessionToken_;
        /// <summary>
        /// Becomes true in loadSaveData when the content, message or tutorial save raises
        /// DataCorruptedException. It starts false and is not reset in this class.
        /// </summary>
        private bool requireContentsData = false;
        protected override bool isRequireResident
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Returns no track to the base class. The title loop is started by onStart through onBGM
        /// instead.
        /// </summary>
        protected override string bgm
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Sound port used by onBGM both to play the track and to set its volume, so the volume
        /// lands on the same channel that is playing.
        /// </summary>
        private int activeBGMPort_ = 1;

        /// <summary>
        /// When true, onUpdate switches to UnitCheck ahead of every other scene choice. It starts
        /// false.
        /// </summary>
        private bool isUnitCheck_ = false;
        /// <summary>
        /// When true, and isUnitCheck_ is false, onUpdate switches to UiDownloading. It starts
        /// false.
        /// </summary>
        private bool isResouceDl_ = false;
        /// <summary>
        /// One-shot signal from the worker thread in connectGetDefine that data is ready. onUpdate
        /// consumes it for payment and push setup, and while it is true the cache-clear button does
        /// nothing.
        /// </summary>
        private bool beginPreload_ = false;
        /// <summary>
        /// Set by the worker thread only after a successful parse. Once it is true,
        /// onBeginButtonPressed does nothing and onUpdate moves on to scene selection.
        /// </summary>
        private bool isConnectEnd_ = false;
        /// <summary>
        /// Keeps onUpdate, which runs every frame, from opening the resume or download dialog again
        /// on later frames.
        /// </summary>
        private bool isDialogOpen = false;

        /// <summary>
        /// Hidden by onStart until the save records a finished resource download.
        /// </summary>
        [SerializeField]
        GameObject cacheClearButton;

        /// <summary>
        /// Shows the current step. setStatusText shows it and clearStatusText hides it.
        /// </summary>
        [SerializeField]
        UILabel statusLabel;

        /// <summary>
        /// Made visible by onUpdate once progress_ rises above zero. Nothing in this class hides it
        /// again.
        /// </summary>
        [SerializeField]
        UILabel progressLabel;

        /// <summary>
        /// Parse progress from 0 to 1. The worker thread writes it, passing it by ref to
        /// masterConnect, which may change it during that call, and onUpdate reads it for the
        /// percentage label.
        /// </summary>
        private float progress_ = 0f;
        /// <summary>
        /// Frame counter for the dot animation. It advances only while statusText_ is not empty.
        /// </summary>
        private int progressTime_ = 0;
        /// <summary>
        /// Status text without the dots. onUpdate appends progressText_ to it, and an empty value
        /// stops the animation.
        /// </summary>
        private string statusText_ = string.Empty;
        /// <summary>
        /// Dot suffix that cycles through one, two and three dots.
        /// </summary>
        private string progressText_ = ".";

        /// <summary>
        /// Error signal from the worker thread or from a failed save. onUpdate clears it and opens
        /// a dialog that only lets the player quit.
        /// </summary>
        private bool isError_ = false;

        /// <summary>
        /// Static, so it is shared across every Title instance. loadHeavySaveData clears it before
        /// the cache loads and sets it after them, and loadSaveData polls it.
        /// </summary>
        private static bool isLoadedSaveData_ = false;

        /// <summary>
        /// Shows the label at once with the plain text, and records the text so that onUpdate
        /// starts adding dots from the next frame that is a multiple of three.
        /// </summary>
        private void setStatusText(string text)
        {
            this.statusLabel.gameObject.SetActive(true);
            this.statusLabel.text = text;
            this.statusText_ = text;
        }

        /// <summary>
        /// Emptying statusText_ stops the dot animation in onUpdate. progressTime_ and
        /// progressText_ are not reset, so the next status text continues the dot cycle from where
        /// it stopped.
        /// </summary>
        private void clearStatusText()
        {
            this.statusText_ = string.Empty;
            this.statusLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Prepares the title screen when the scene starts: textures, the save, the music and the
        /// cache-clear button. No network work begins until the begin button is pressed.
        /// </summary>
        protected override void onStart(Parcels parcels)
        {
            TextureHolder.build();

            // First launch: the save is initialized before anything reads from it.
            if (string.IsNullOrEmpty(ISingleton<SaveData>.instance().unique))
            {
                ISingleton<SaveData>.instance().initialize();
            }

            // Starts the title loop on activeBGMPort_ at the volume taken from the save setting.
            this.onBGM("title_loop.akb", 500);

            // Starting false lets the cache-clear button act, and keeps onUpdate's one-time setup
            // from running until the worker thread sets the flag.
            this.beginPreload_ = false;

            // Clearing the cache is offered only after a resource download has finished once.
            if (!ISingleton<SaveData>.instance().isEndDownLoad)
            {
                this.cacheClearButton.SetActive(false);
            }
        }

        /// <summary>
        /// Static loader for the large define caches. It has to complete before loadSaveData can
        /// get past its wait, because that coroutine loops until isLoadedSaveData_ is true.
        /// </summary>
        public static void loadHeavySaveData()
        {
            // The flag is reset before loading, so loadSaveData waits until every cache has been
            // read. A corrupted cache is skipped and its data will be fetched again.
            isLoadedSaveData_ = false;

            // Each index from 0 to saveDataCount - 1 is loaded in its own try block, so a
            // corrupted entry skips only that index. With a count of 0 the loop does nothing and
            // the flag is still set.
            var max = ISingleton<DefineCache>.instance().saveDataCount;
            for (int i = 0; i < max; i++)
            {
                try
                {
                    ISingleton<DefineCache>.instance().load(i);
                }
                catch (game.save.DataCorruptedException)
                {
                }
            }

            try
            {
                // The versions of the quest and sub-quest fragment caches loaded here are sent by
                // connectGetDefine with their fragment requests.
                ISingleton<DefineQuestFragmentCache>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
            }

            try
            {
                ISingleton<DefineSubQuestFragmentCache>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
            }

            // Set even when some loads failed, so corrupted data never blocks the title flow.
            isLoadedSaveData_ = true;
        }

        /// <summary>
        /// Plays a track on activeBGMPort_ and applies the volume from the save's BGM setting.
        /// </summary>
        public void onBGM(string file, int timeMillSec)
        {
            {
                SDSoundManager.PlayingParameter playingParameter = new SDSoundManager.PlayingParameter();
                playingParameter.setPriority(100);

                // Playback starts before the volume is set, and both use the same port.
                base.playBgm(file, this.activeBGMPort_);

                // The BGM setting is divided by 5 to give a volume, so a setting of 5 gives 1.0.
                var v = (float)ISingleton<SaveData>.instance().bgm / 5f;
                // For example, a setting of 3 gives 0.6 and a setting of 0 gives a volume of 0.
                this.sound_.setBGMVolume(activeBGMPort_, v, 0);
            }
        }

        /// <summary>
        /// Coroutine started by onBeginButtonPressed. It runs loadSaveData to completion.
        /// </summary>
        IEnumerator loadProc()
        {
            yield return this.StartCoroutine(this.loadSaveData());
        }

        /// <summary>
        /// Loads the smaller saves in a fixed order, then starts either registration or
        /// authentication. Corrupted saves never stop the sequence.
        /// </summary>
        IEnumerator loadSaveData()
        {
            // This status stays on screen, with its dots, for as long as the coroutine waits for
            // the heavy caches.
            this.setStatusText("データ読み込み中");
            
            // Blocks until loadHeavySaveData has finished on its own call path.
            while (!isLoadedSaveData_)
            {
                yield return new WaitForEndOfFrame();
            }

            try
            {
                ISingleton<NewContentSaveData>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
                // A corrupted content, message or tutorial save only sets this flag; loading
                // continues.
                this.requireContentsData = true;
            }

            try
            {
                ISingleton<MessageSaveData>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
                this.requireContentsData = true;
            }

            try
            {
                ISingleton<TutorialSaveData>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
                this.requireContentsData = true;
            }

            try
            {
                // Unlike the three saves above, a corrupted main menu progress cache is ignored
                // and does not set requireContentsData.
                ISingleton<MainMenuProgressCache>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
            }

            // Spreads the loads over at least two frames, so the status label can update in
            // between.
            yield return new WaitForEndOfFrame();

            try
            {
                ISingleton<QuestUserCache>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
            }
            try
            {
                // The interrupted-quest data loaded here is what onUpdate checks when it offers a
                // resume.
                ISingleton<QuestBattleCache>.instance().load();
            }
            catch (game.save.DataCorruptedException)
            {
            }

            // The status is cleared before the network step, which sets its own status text.
            this.clearStatusText();

            // No stored user id means a first launch, so the terms dialog and registration come
            // first. Otherwise the session is authenticated directly.
            if (string.IsNullOrEmpty(ISingleton<SaveData>.instance().unique))
            {
                this.connectCreateUser();
            }
            else
            {
                this.handshake();
            }

        }

        /// <summary>
        /// First step of authentication. It posts 24 random bytes to the handshake URL, and the
        /// reply body, read as UTF-8 text, becomes the token that handshake2 sends. It is called
        /// after loading, after registration, after the exists request, and from its own retry
        /// button.
        /// </summary>
        private void handshake()
        {
            // Sets the status shown while authentication runs.
            this.setStatusText("ユーザー情報認証中");

            Connector.ConnectionRequireData data = new Connector.ConnectionRequireData();
            data.url = Constant.Net.kHandshakeURL;

            // A fresh nonce is built on each call, so a retry never resends the same body.
            byte[] nonce = new byte[24];
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(nonce);
            foreach (var pair in game.Range.array<byte>(nonce))
            {
                // Each random byte is reduced modulo 128, so every nonce byte falls in 0..127.
                nonce[pair.index] = (byte)(nonce[pair.index] % 128);
            }
            data.body = nonce;

            // On success the whole reply body is passed on unparsed as the token string.
            data.onComplete =
            (UnityEngine.WWW www) =>
            {
                var v = Encoding.UTF8.GetString(www.bytes);
                this.handshake2(v);
            };

            // On failure a dialog offers a retry, which runs handshake again from the start, or
            // quitting the application.
            data.onError =
            (UnityEngine.WWW www) =>
            {
                openDialog(TwoButtonDialog.moniker, () =>
                    {
                        // Hides the connecting indicator shown below while the dialog is set up.
                        Loading.hide();
                        var dlg = SceneBase<TwoButtonDialog>.instance();

                        dlg.setTitle(Language.text("CONN_ERROR_TITLE"));
                        dlg.setText(Language.text("CONN_ERROR_MESSAGE"));
                        dlg.setOKButtonLabel("再通信");
                        dlg.setNGButtonLabel("終了");
                        dlg.onOK +=
                        (UnityEngine.MonoBehaviour button) =>
                        {
                            this.handshake();
                        };

                        dlg.onNG +=
                        (UnityEngine.MonoBehaviour button) =>
                        {
                            UnityEngine.Application.Quit();
                        };
                    }
                );
            };

            // The connecting indicator is shown before the request goes out. It is hidden by the
            // error dialog, or later by onUpdate once the data is ready.
            Loading.showConnecting();
            Connector connector = Connector.instance();
            connector.require(data);
        }

        /// <summary>
        /// Second step of authentication. It sends the full unique id and the handshake token as
        /// JSON, then stores the session id and the shared key from the reply and calls
        /// connectGetDefine. A failure here only offers quitting, with no retry.
        /// </summary>
        private void handshake2(string token)
        {
            Connector.ConnectionRequireData data = new Connector.ConnectionRequireData();
            data.url = Constant.Net.kSessionURL;

            JsonObject json = new JsonObject();
            // fullUnique is the long id written by connectCreateUserImpl or by a transfer commit,
            // not the short id.
            json.put("UUID", new StringObject(ISingleton<SaveData>.instance().fullUnique));
            json.put("nativeToken", new StringObject(token));
            json.put("deviceType", new NumberObject(2));

            data.body = Encoding.UTF8.GetBytes(json.ToString());

            data.onComplete =
            (UnityEngine.WWW www) =>
            {
                bool gzipFlag = false;
                // The header check trims and lowercases both key and value, so "Content-Encoding"
                // with the value "GZIP " still matches. The first match ends the scan.
                foreach (var header in www.responseHeaders)
                {
                    if (header.Key.Trim().ToLower() == "content-encoding" && header.Value.Trim().ToLower() == "gzip")
                    {
                        gzipFlag = true;
                        break;
                    }
                }

                byte[] raw = null;
                if (gzipFlag)
                {
                    // The header alone does not decide decompression. The body is inflated only
                    // when its first byte is 0x1f, the first byte of the gzip magic number;
                    // otherwise it is used as received.
                    if (www.bytes[0] == 0x1f)
                    {
                        raw = GZip.decompress(www.bytes);
                    }
                    else
                    {
                        raw = www.bytes;
                    }
                }
                else
                {
                    raw = www.bytes;
                }

                // The body, decompressed or as received, is read as UTF-8 JSON.
                Json data2 = Json.parse(Encoding.UTF8.GetString(raw));

                // The session id is sent by the login call in connectGetDefine.
                sessionToken_ = data2.findAtRoot("nativeSessionId").toStringType().value().Trim();
                // The shared key from the same reply, trimmed of surrounding whitespace.
                var secret = data2.findAtRoot("sharedSecurityKey").toStringType().value().Trim();

                // The shared key is kept both for the current run and in the save data.
                Constant.kWebCryptoKey = secret;
                SaveData.instance().key = secret;
                // This save also writes any user ids that connectCreateUserImpl set earlier in
                // memory.
                SaveData.instance().save();

                // Only a reply that parsed fully reaches this call, which begins the data
                // download.
                this.connectGetDefine();
            };

            data.onError =
            (UnityEngine.WWW www) =>
            {
                // The error dialog is opened one frame later, not from inside the network
                // callback.
                base.StartCoroutine(this.waitSignal(new FrameSignal(1), () =>
                    {
                        openDialog(OneButtonDialogS.moniker, () =>
                            {
                                var dlg = SceneBase<OneButtonDialogS>.instance();

                                dlg.setTitle("通信エラー");
                                dlg.setText("通信エラーが発生しました。\nしばらくしてから再度お試しください。");
                                dlg.setOKButtonLabel("終了");
                                dlg.onOK +=
                                (UnityEngine.MonoBehaviour o) =>
                                {
                                    UnityEngine.Application.Quit();
                                };
                            }
                        );
                    })
                );

                return;
            };

            Connector connector = Connector.instance();
            connector.require(data);
        }

        /// <summary>
        /// Prepares an exists request for the stored short id. The request carries the SP-UUID and
        /// SP-METHOD headers and a 24-byte random body built like the one in handshake. Its success
        /// callback calls handshake, and its error callback offers only quitting.
        /// </summary>
        private void connectIsExists()
        {
            Connector.ConnectionRequireData data = new Connector.ConnectionRequireData();
            data.url = Constant.Net.kAPIURL;

            byte[] nonce = new byte[24];
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(nonce);
            foreach (var pair in game.Range.array<byte>(nonce))
            {
                nonce[pair.index] = (byte)(nonce[pair.index] % 128);
            }
            data.body = nonce;
            // The short unique id is sent here, not fullUnique.
            data.headers.Add("SP-UUID", ISingleton<SaveData>.instance().unique);
            data.headers.Add("SP-METHOD", "exists");

            data.onComplete =
            (UnityEngine.WWW www) =>
            {
                this.handshake();
            };

            data.onError =
            (UnityEngine.WWW www) =>
            {
                base.StartCoroutine(this.waitSignal(new FrameSignal(1), () =>
                    {
                        openDialog(OneButtonDialogS.moniker, () =>
                            {
                                var uuid = ISingleton<SaveData>.instance().unique;
                                var dlg = SceneBase<OneButtonDialogS>.instance();

                                dlg.setTitle("通信エラー");
                                // The stored short id is appended to the message in brackets.
                                dlg.setText("通信エラーが発生しました。\nしばらくしてから再度お試しください。\n[user=" + uuid + "]");
                                dlg.setOKButtonLabel("終了");
                                dlg.onOK +=
                                (UnityEngine.MonoBehaviour o) =>
                                {
                                    UnityEngine.Application.Quit();
                                };
                            }
                        );
                    })
                );

                return;
            };
        }

        /// <summary>
        /// Rebuilds the texture holder, removes the loading indicator and clears the in-progress
        /// guard.
        /// </summary>
        private void preload()
        {
            TextureHolder.build();
            Loading.destroy();
            this.isConnecting_ = false;
        }

        /// <summary>
        /// Removes the loading indicator and clears the in-progress guard, like preload, but
        /// without rebuilding textures.
        /// </summary>
        private void onPreloadEnd()
        {
            Debug.Log("end preload...");
            Loading.destroy();
            this.isConnecting_ = false;
        }

        /// <summary>
        /// First-launch path. It runs a transition with the connecting indicator and, once
        /// WaitLoadLevelSignal fires, shows the terms dialog whose buttons decide whether
        /// registration goes ahead.
        /// </summary>
        private void connectCreateUser()
        {
            this.startTransition();
            Loading.showConnecting();

            // The indicator is hidden and the transition ended inside this callback, just before
            // the terms dialog opens.
            this.StartCoroutine(this.waitSignal(new WaitLoadLevelSignal(),
                () =>
                {
                    Loading.hide();
                    this.endTransition();
                    openDialog(ThreeButtonDialog.moniker, () =>
                        {
                            var dlg = SceneBase<ThreeButtonDialog>.instance();

                            dlg.setTitle("利用規約");
                            dlg.setText("[b][u]アルカディアの蒼き巫女[/u][/b]\r\n" +
                                    "\r\n" +
                                    "\r\n" +
                                    "利用規約及びプライバシーポリシー\r\n" +
                                    "（エンドユーザー使用許諾契約書）\r\n" +
                                    "\r\n" +
                                    "アルカディアの蒼き巫女を\r\n" +
                                    "ご利用いただくには\r\n" +
                                    "「利用規約」に同意していただく\r\n" +
                                    "必要があります。\r\n" +
                                    "\r\n" +
                                    "「利用規約」をご確認の上、\r\n" +
                                    "「同意する」ボタンを押して、\r\n" +
                                    "ゲームをお楽しみください。");
                            dlg.setLeftLabel("利用規約");
                            dlg.setCenterLabel("同意しない");
                            dlg.setRightLabel("同意する");

                            // autoClose is off so that viewing the terms leaves this dialog open.
                            // Each button below closes it explicitly where needed.
                            dlg.autoClose = false;

                            // Viewing the terms opens a web view dialog over this one, which stays
                            // open because autoClose is off.
                            dlg.onLeft +=
                            (UnityEngine.MonoBehaviour o) =>
                            {
                                this.openKiyaku();
                            };

                            dlg.onCenter +=
                            (UnityEngine.MonoBehaviour o) =>
                            {
                                // Declining the terms only closes the dialog. The begin button can
                                // then start the flow again.
                                this.isConnecting_ = false;
                                dlg.close();
                            };

                            // Agreeing shows the connecting indicator again and sends the
                            // registration, then closes the terms dialog.
                            dlg.onRight +=
                            (UnityEngine.MonoBehaviour o) =>
                            {
                                Loading.showConnecting();
                                this.connectCreateUserImpl();
                                dlg.close();
                            };
                        }
                    );
                }
            ));
        }

        /// <summary>
        /// Shows the terms page in a web view dialog, titled like the terms dialog beneath it.
        /// </summary>
        private void openKiyaku()
        {
            var pars = new global::game.common.delivery.Parcels();
            pars.add(global::game.common.delivery.Parcel.create("webviewHost", "http://terms.example/ingame/kiyaku.html"));
            // delivery is called before openDialog, so the webviewHost parcel is already addressed
            // to the dialog when it opens.
            this.delivery(game.dialog.OneButtonWebviewDialog.moniker, pars);

            openDialog(game.dialog.OneButtonWebviewDialog.moniker, () =>
                {
                    var dlg = SceneBase<OneButtonWebviewDialog>.instance();
                    dlg.setTitle("利用規約");
                }
            );
        }

        /// <summary>
        /// Registers a new user in one batched request. On success it stores the ids and the
        /// default name, then authenticates through handshake. Any error shows the quit-only dialog
        /// from fail.
        /// </summary>
        private void connectCreateUserImpl()
        {
            // No shared key exists yet for a user that is still being registered.
            Constant.kWebCryptoKey = null;

            this.isConnecting_ = true;

            // createUser only queues the call on webAPI and returns the nonce it sent. Nothing
            // goes out until connect.
            WebAPI webAPI = new WebAPI();
            global::game.net.api.User user = new game.net.api.User(webAPI);
            // Default player name, stored in the save on success. connectGetDefine later replaces
            // it with the name returned by login.
            var name = "名も無き冒険者";
            var nonce = user.createUser(new User.CreateUserParameter(name, "Android"));
            this.setStatusText("ユーザーデータ生成中");


            // A reply with code 200 goes to the first callback and a transport error to the
            // second. A non-200 reply in the first callback is also treated as a failure.
            webAPI.connect(Constant.Net.kAPIURL, null,
                (int code, Dictionary<string, object> result, byte[] raw) =>
                {
                    this.clearStatusText();

                    if (code == 200)
                    {
                        // The createUser result is read back by method name from the same User
                        // wrapper that queued the call.
                        var ret = user.result("createUser") as Dictionary<string, object>;
                        var resultNonce = ret["nonce"] as string;
                        // A reply whose nonce differs from the one sent is dropped. No user is
                        // stored and no retry is made.
                        if (resultNonce != nonce)
                        {
                            UnityEngine.Debug.LogWarning("Nonceが違う");
                            return;
                        }

                        // The short id and the full unique id are stored separately. The full one
                        // is what the session request sends.
                        ISingleton<SaveData>.instance().unique = ret["userid"] as string;
                        ISingleton<SaveData>.instance().fullUnique = ret["unique"] as string;
                        ISingleton<SaveData>.instance().name = name;

                        // Nothing is saved here. The save in handshake2's success path writes
                        // these ids to storage.
                        Debug.Log("ユーザー生成成功");

                        this.handshake();
                    }
                    else
                    {
                        // Logs the status field of the reply before showing the quit dialog.
                        UnityEngine.Debug.LogError("通信エラー:" + result["status"]);

                        this.fail();
                    }
                },
                (int code, string error, Dictionary<string, object> result) =>
                {
                    UnityEngine.Debug.LogError("通信エラー:" + error);

                    this.fail();
                }
            );
        }

        /// <summary>
        /// Shows a connection error dialog one frame later, whose only button quits the
        /// application. It is used by registration and by the data download.
        /// </summary>
        private void fail()
        {
            base.StartCoroutine(this.waitSignal(new FrameSignal(1), () =>
                {
                    openDialog(OneButtonDialogS.moniker, () =>
                        {
                            var dlg = SceneBase<OneButtonDialogS>.instance();

                            dlg.setTitle("通信エラー");
                            dlg.setText("通信エラーが発生しました。\nしばらくしてから再度お試しください。");
                            dlg.setOKButtonLabel("終了");
                            dlg.onOK += (UnityEngine.MonoBehaviour button) =>
                            {
                                UnityEngine.Application.Quit();
                            };
                        }
                    );
                })
            );
        }

        /// <summary>
        /// Same one-frame-delayed, quit-only dialog as fail, but saying that the account data was
        /// already transferred to another device. connectGetDefine uses it for error code 301.
        /// </summary>
        private void failAtAlreadyTransfer()
        {
            base.StartCoroutine(this.waitSignal(new FrameSignal(1), () =>
                {
                    openDialog(OneButtonDialogS.moniker, () =>
                        {
                            var dlg = SceneBase<OneButtonDialogS>.instance();

                            dlg.setTitle("エラー");
                            dlg.setText("このユーザーデータは既に別の端末で\n引継ぎ処理が行われています。");
                            dlg.setOKButtonLabel("終了");
                            dlg.onOK += (UnityEngine.MonoBehaviour button) =>
                            {
                                UnityEngine.Application.Quit();
                            };
                        }
                    );
                })
            );
        }

        /// <summary>
        /// Downloads master and player data in one batched request after authentication, then
        /// parses the reply on a low-priority worker thread. Results reach the scene only through
        /// the flags that onUpdate polls. A non-200 reply or a transport error opens a quit-only
        /// dialog.
        /// </summary>
        private void connectGetDefine()
        {
            this.isConnecting_ = true;

            // Every API wrapper shares this WebAPI, so all of their calls go out in one connect,
            // and each result is read back by method name from the wrapper that queued it.
            WebAPI webAPI = new WebAPI();
            global::game.net.api.User user = new game.net.api.User(webAPI);
            global::game.net.api.Define define = new game.net.api.Define(webAPI);
            global::game.net.api.Unit unit = new game.net.api.Unit(webAPI);
            global::game.net.api.Weapon weapon = new game.net.api.Weapon(webAPI);
            global::game.net.api.Material material = new game.net.api.Material(webAPI);
            global::game.net.api.Item item = new game.net.api.Item(webAPI);
            global::game.net.api.Deck deck = new game.net.api.Deck(webAPI);
            global::game.net.api.Quest quest = new game.net.api.Quest(webAPI);
            global::game.net.api.SummonBeast summon = new game.net.api.SummonBeast(webAPI);
            global::game.net.api.Gacha gacha = new game.net.api.Gacha(webAPI);

            // The locally cached table versions are sent, presumably so the server can tell which
            // tables are out of date.
            Dictionary<string, int> cacheVersions =
                new Dictionary<string, int>
                {
                    { "Weapons",         ISingleton<DefineCache>.instance().versions.weapons },
                    { "Units",           ISingleton<DefineCache>.instance().versions.units },
                    { "Enemies",         ISingleton<DefineCache>.instance().versions.enemies },
                    { "ActiveSkills",    ISingleton<DefineCache>.instance().versions.activeSkills },
                    { "PassiveSkills",   ISingleton<DefineCache>.instance().versions.passiveSkills },
                    { "SpecialBlows",    ISingleton<DefineCache>.instance().versions.specialBlows },
                    { "EnemyAIs",        ISingleton<DefineCache>.instance().versions.enemyAIs },
                    { "EnemysParts",     ISingleton<DefineCache>.instance().versions.enemysParts },
                    { "Items",           ISingleton<DefineCache>.instance().versions.items },
                    { "Materials",       ISingleton<DefineCache>.instance().versions.materials },
                    { "Summons",         ISingleton<DefineCache>.instance().versions.summons },
                    { "EnemyAnger",      ISingleton<DefineCache>.instance().versions.angers },
                    { "Backgrounds",     ISingleton<DefineCache>.instance().versions.background },
                    { "Gachas",     ISingleton<DefineCache>.instance().versions.gachas },
                };

            // All of these calls are queued on one WebAPI and sent together by the single connect
            // below.
            user.login(sessionToken_);
            // The energy result is applied on the calling thread right after connect, not inside
            // the worker thread.
            user.getEnergy();
            user.getExperience();
            user.getMoney();
            user.getFriendPoint();
            user.getBattlePoint();
            quest.getProgresses();

            // The answer to define.get is not read by name. The whole response dictionary is
            // passed to masterConnect instead.
            define.get(cacheVersions);
            // Experience table request, sent with 0 rather than a cached version.
            define.getExperienceTable(0);
            // Both fragment requests send their cache's own version together with the same three
            // table names.
            define.getQuestDataFragment(ISingleton<DefineQuestFragmentCache>.instance().version, requestQuests);
            define.getSubQuestDataFragment(ISingleton<DefineSubQuestFragmentCache>.instance().version, requestQuests);
            // Shrine, mission, banner and shop data each send their own cached version from
            // DefineCache.
            define.getShrineData(ISingleton<DefineCache>.instance().versions.shrines);
            define.getMissionData(ISingleton<DefineCache>.instance().versions.missions);
            define.getBannerData(ISingleton<DefineCache>.instance().versions.banners);
            define.getShopData(ISingleton<DefineCache>.instance().versions.shops);

            // Player-owned lists, which the worker thread later hands to PlayerParam.
            weapon.getList();
            unit.getList();
            deck.getDecks();
            summon.getList();
            material.getList();
            gacha.getList();
            item.getList();

            // This status and the next one stay animated until onUpdate switches the scene.
            this.setStatusText("データ通信中");

            // Single request carrying every call queued above. Success continues only when the
            // code is 200.
            webAPI.connect(Constant.Net.kAPIURL, null,
                (int code, Dictionary<string, object> result, byte[] raw) =>
                {
                    if (code == 200)
                    {
                        UnityEngine.Debug.Log("定義情報通信完了");
                        // Replaces the status text while the reply is parsed.
                        this.setStatusText("データ取得中");

                        // Master and player data are parsed on a worker thread. This thread only
                        // writes progress_, isError_, beginPreload_ and isConnectEnd_. onUpdate
                        // reads those flags on the main thread and does all dialog and scene work
                        // there.
                        System.Threading.Thread th = new System.Threading.Thread(() =>
                            {
                                try
                                {
                                // A login nonce that is present but null becomes an empty string.
                                // When the key is absent, Constant.k keeps its old value.
                                object nonce = null;
                                if (user.result("login").TryGetValue("nonce", out nonce))
                                {
                                    Constant.k  = (nonce ?? string.Empty).ToString();
                                }

                                var shops = define.result("getShopData");
                                // The shop tables are replaced only when the server version
                                // differs from the cached one.
                                var newVersion = (int)shops["v"];
                                // For example, with cached version 3 and server version 4 both
                                // tables are replaced and 4 is stored. When the versions match,
                                // the cached shop data is kept.
                                if (ISingleton<DefineCache>.instance().versions.shops != newVersion)
                                {
                                    var wa = shops["shd"];
                                    var wb = shops["psd"];
                                    var dic = new Dictionary<string, object>();

                                    dic.Add("shd", wa);
                                    dic.Add("psd", wb);

                                    ISingleton<DefineCache>.instance().defines.shops = dic;
                                    ISingleton<DefineCache>.instance().versions.shops = newVersion;
                                }

                                // progress_ moves through 0.1, 0.5, 0.8, 0.9 and 1.0 as the stages
                                // finish. Any value above zero makes onUpdate show the percentage.
                                progress_ = 0.1f;
                                // masterConnect gets the whole response and progress_ by
                                // reference, so the label can move during this call before it is
                                // set to 0.5.
                                game.data.MasterParam.instance().masterConnect(result, ref progress_);

                                progress_ = 0.5f;

                                // マスタデータのロード
                                game.data.ExperienceTables.build(
                                    define.result("getExperienceTable"));

                                game.data.MasterParam.instance().setQuestDataFragment(define.result("getQuestDataFragment"));
                                game.data.MasterParam.instance().setSubQuestDataFragment(define.result("getSubQuestDataFragment"));

                                progress_ = 0.8f;
                                game.data.MasterParam.instance().setShrineData(define.result("getShrineData"));
                                game.data.MasterParam.instance().setMissionData(define.result("getMissionData"));
                                game.data.MasterParam.instance().setBannerData(define.result("getBannerData"));

                                // Runs before every PlayerParam setter that follows, so new player
                                // data setters belong after it.
                                game.data.PlayerParam.instance().setup();

                                //ここでユーザー情報とか持った情報とかセット ナウローディング
                                progress_ = 0.9f;

                                var login = user.result("login");
                                // The login result is read again here. Its name from the server
                                // replaces the default name and is saved.
                                game.data.PlayerParam.instance().setupLoginData(login);
                                ISingleton<SaveData>.instance().name = (login ["name"] as string);
                                ISingleton<SaveData>.instance().save();

                                var result2 = weapon.result("getList");
                                game.data.PlayerParam.instance().setupWeapons(result2);

                                var result3 = unit.result("getList");

                                game.data.PlayerParam.instance().setupUnits(result3);

                                var result4 = deck.result("getDecks");
                                game.data.PlayerParam.instance().setupParties(result4);

                                var result5 = user.result("getExperience");
                                game.data.PlayerParam.instance().setExperience(result5);

                                var result6 = user.result("getMoney");
                                game.data.PlayerParam.instance().setMoney(result6);

                                var result7 = user.result("getFriendPoint");
                                game.data.PlayerParam.instance().setFriendPoint(result7);

                                game.data.PlayerParam.instance().setupSummonBeast(summon.result("getList"));
                                game.data.PlayerParam.instance().setupMaterials(material.result("getList"));

                                game.data.PlayerParam.instance().setupItems(item.result("getList"));

                                game.data.PlayerParam.instance().setupGachaItemData(gacha.result("getList"));

                                // Quest progress set here is what onUpdate's resume path reads
                                // through getProgress.
                                ISingleton<QuestProgress>.instance().setup(quest.result("getProgresses"));

                                progress_ = 1.0f;

                                UnityEngine.Debug.Log("end...");

                                // A failed save anywhere in the steps above leaves isConnectEnd_
                                // false, so the scene stays on the title and shows the storage
                                // message.
                                if (SaveSystem.isError)
                                {
                                    isError_ = true;
                                }
                                else
                                {
                                    // These two flags are set only when the whole parse succeeded
                                    // and no save error occurred. onUpdate waits on isConnectEnd_
                                    // before it leaves the title.
                                    this.beginPreload_ = true;
                                    this.isConnectEnd_ = true;
                                }

                                }
                                catch (System.Exception ex)
                                {
                                    // An exception at any step reports an error to onUpdate and
                                    // leaves isConnectEnd_ and beginPreload_ as they were, so the
                                    // title stays on screen.
                                    UnityEngine.Debug.LogWarning(ex.ToString());
                                    UnityEngine.Debug.LogError(ex.StackTrace);
                                    isError_ = true;
                                    return;
                                }
                            }
                        );

                        // The energy result is applied here, before the worker thread starts.
                        var energy = user.result("getEnergy");
                        // This runs on the callback's thread, while the parse itself runs on th.
                        game.data.PlayerParam.instance().setAP(energy);

                        // The lowest priority keeps the parse from competing with the main thread
                        // that draws the progress.
                        th.Priority = System.Threading.ThreadPriority.Lowest;
                        // Starting the thread is the last step of the success path. Its results
                        // are picked up by onUpdate in later frames.
                        th.Start();
                    }
                    else
                    {
                        // A non-200 reply logs its status field and shows the quit-only dialog.
                        UnityEngine.Debug.LogError("通信エラー:" + result["status"]);
                                        
                        this.fail();
                    }
                },
                (int code, string error, Dictionary<string, object> result) =>
                {
                    // Transport errors are logged first, then sent to one of two dialogs depending
                    // on the code.
                    UnityEngine.Debug.LogError("通信エラー:" + error);

                    // Code 301 means the account was already transferred to another device, and
                    // this device's id can no longer be used.
                    if (code == 301)
                    {
                        // アカウント引継ぎが終了している場合の特別番号
                        // 端末の識別ID（フルュユーザコード）が更新されているので、使えない
                        this.failAtAlreadyTransfer();
                    }
                    else
                    {
                        this.fail();
                    }
                }
            );
        }

        /// <summary>
        /// Per-frame loop on the main thread. It draws progress and the status dots, turns worker
        /// thread flags into dialogs, runs the one-time setup, and then routes to the next scene.
        /// The routing repeats every frame until changeScene takes effect or a dialog holds it
        /// back.
        /// </summary>
        protected override void onUpdate()
        {
            // Zero, the starting value, keeps the percentage hidden.
            if (this.progress_ > 0f)
            {
                this.progressLabel.gameObject.SetActive(true);
                // For example, progress_ 0.9 is shown as "90%".
                this.progressLabel.text = (this.progress_ * 100f).ToString() + "%";
            }

            // Runs only while a status text is set.
            if (this.statusText_ != string.Empty)
            {
                this.progressTime_++;

                // Every third frame a dot is added to the status text, cycling ".", "..", "..."
                // and back to ".".
                if (this.progressTime_ % 3 == 0)
                {
                    // Tracing from the start: at frame 3 one dot is shown, at 6 two dots, at 9
                    // three dots, and at 12 one dot again.
                    this.statusLabel.text = this.statusText_ + this.progressText_;

                    if (this.progressText_ == "...")
                    {
                        this.progressText_ = ".";
                    }
                    else
                    {
                        this.progressText_ += ".";
                    }
                }
            }

            // isError_ is cleared before the dialog opens, so the error dialog is raised once per
            // error, not every frame.
            if (this.isError_)
            {
                this.isError_ = false;
                openDialog(OneButtonDialogS.moniker, () =>
                    {
                        var dlg = SceneBase<OneButtonDialogS>.instance();

                        dlg.setTitle("エラー");

                        // SaveSystem.isError is the same flag that the worker thread checked, and
                        // it picks the storage message over the generic one.
                        if (SaveSystem.isError)
                        {
                            dlg.setText("データのセーブに失敗しました。\nストレージの空き容量を確認の上\n再度お試しください。");
                        }
                        else
                        {
                            dlg.setText("エラーが発生しました。");
                        }
                        dlg.setOKButtonLabel("終了");

                        dlg.onOK +=
                        (UnityEngine.MonoBehaviour o) =>
                        {
                            UnityEngine.Application.Quit();
                        };
                    }
                );

                // No progress or routing is done on the frame the error dialog opens.
                return;
            }

            // Nothing below runs until the data download has finished.
            if (!this.isConnectEnd_)
            {
                return;
            }

            // beginPreload_ is one-shot. It is cleared here, so payment setup and the push id
            // check run only once.
            if (this.beginPreload_)
            {
                // 課金初期化
                UnityEngine.Object.FindObjectOfType<PaymentSystem>().gameObject.AddComponent<PaymentObserver>();
                // Asks the payment observer attached to the PaymentSystem object for pending
                // receipts.
                PaymentObserver.instance().getReceipts();

                this.beginPreload_ = false;
                // Hides the connecting indicator that has been shown since the begin press or the
                // authentication request.
                Loading.hide();
                this.isConnecting_ = false;

                // The push id is fetched only when notices are enabled in the save.
                if (ISingleton<SaveData>.instance().notice)
                {
                    PushNotify.getId(id =>
                        {
                            // The id is sent only when it changed. It is stored only after the
                            // server accepted it, so a failed request is retried on a later run.
                            if (ISingleton<SaveData>.instance().noticeId != id)
                            {
                                WebAPI webAPI = new WebAPI();
                                global::game.net.api.User user = new game.net.api.User(webAPI);
                                user.setNotificationId(id);

                                webAPI.connect(Constant.Net.kAPIURL, null,
                                    (int code, Dictionary<string, object> result, byte[] raw) =>
                                    {
                                        UnityEngine.Debug.Log("notice id = " + id);
                                        // The id is stored from the success callback alone, and
                                        // the empty error callback leaves the stored id unchanged.
                                        ISingleton<SaveData>.instance().noticeId = id;
                                        ISingleton<SaveData>.instance().save();
                                    },
                                    (int code, string error, Dictionary<string, object> result) =>
                                    {
                                    }
                                );
                            }
                        }
                    );
                }
            }

            // Scene selection waits until no connection is marked in progress.
            if (this.isConnecting_) return;

            // Checked in priority order: unit check, resource download, then the normal routing
            // below.
            if (this.isUnitCheck_)
            {
                this.changeScene(UnitCheck.moniker, true);
            }
            else if (this.isResouceDl_)
            {
                this.changeScene(UiDownloading.moniker, true);
            }
            else
            {
                // Shared by the dialog callbacks below, and each assigns a new Parcels before
                // using it.
                global::game.common.delivery.Parcels parcels;

                // tuto
                if (global::game.data.PlayerParam.instance().GetParties().Count > 0)
                {

                    // Only a matching resource version enters the game. Any other value, including
                    // 0 after a cache clear, leads to the download dialog.
                    if (ISingleton<DefineCache>.instance().versions.resources == Constant.Net.KResourceVersion)
                    {
                        // Interrupted-quest cache loaded in loadSaveData.
                        var questCache = ISingleton<QuestBattleCache>.instance();
                        // Non-null data means a quest was interrupted, so the player is offered a
                        // resume.
                        if (questCache.datas != null)
                        {
                            // onUpdate runs every frame, so this flag keeps the dialog from
                            // opening more than once. It is not reset in this class.
                            if (!this.isDialogOpen)
                            {
                                this.isDialogOpen = true;
                                openDialog(TwoButtonDialog.moniker, () =>
                                    {
                                        var dlg = SceneBase<TwoButtonDialog>.instance();

                                        dlg.setTitle(Language.text("QUEST_RESUME_TITLE"));
                                        dlg.setText("クエストの中断データがあります。\n再開しますか？");
                                        dlg.setOKButtonLabel("はい");
                                        dlg.setNGButtonLabel("いいえ");
                                        dlg.onOK +=
                                        (UnityEngine.MonoBehaviour button) =>
                                        {
                                            // The cache stores the quest id under "i" and the
                                            // quest type under "q".
                                            var id = (int)questCache.datas["i"];
                                            var qt = (int)questCache.datas["q"];

                                            var questData = (Dictionary<string, object>)questCache.datas["qd"];

                                            // Builds the quest entry from the saved quest data,
                                            // which is put back into the master lists below.
                                            QuestData qd = new QuestData(questData, true);

                                            // Quest type 0 is a main quest, 1 an event quest and 3
                                            // a sub quest. The saved quest data replaces any entry
                                            // with the same id before the quest resumes.
                                            if (qt == 0)
                                                {
                                                    // Removing first keeps Add from finding an existing
                                                    // entry with the same id. Any quest type other than
                                                    // 0, 1 and 3 changes no list.
                                                    MasterParam.instance().GetMasterQuestList().Remove(id);
                                                    MasterParam.instance().GetMasterQuestList().Add(id, qd);
                                                }
                                                else if (qt == 1)
                                                {
                                                    // The event list is reinitialized before the saved
                                                    // quest is added to it.
                                                    MasterParam.instance().InitializeEventQuestData();
                                                    MasterParam.instance().GetMasterEventQuestList().Add(id, qd);
                                                }
                                                else if (qt == 3)
                                                {
                                                    MasterParam.instance().GetSubMasterQuestList().Remove(id);
                                                    MasterParam.instance().GetSubMasterQuestList().Add(id, qd);
                                                }

                                                parcels = new Parcels();

                                                // The friend character's id and experience are
                                                // stored under "di" and "de", and the main and sub
                                                // weapons use the pairs "wi"/"we" and "wsi"/"wse".
                                                var d1 = (int)questCache.datas["di"];
                                                var d1e = (long)questCache.datas["de"];

                                                var wi = (int)questCache.datas["wi"];
                                                var wie = (long)questCache.datas["we"];

                                                var wsi = (int)questCache.datas["wsi"];
                                                var wse = (long)questCache.datas["wse"];

                                                var ext = (int)questCache.datas["e"];

                                                // Rebuilds the friend character from the cached id,
                                                // experience and extend value.
                                                var m = new Kajitama(d1);
                                                m.level.setExperience(d1e);
                                                m.extend = ext;

                                                // A weapon id of 0 means no weapon was equipped in
                                                // that slot.
                                                if (wi != 0)
                                                {
                                                    var w = new game.character.Weapon((int)wi);
                                                    w.level.setExperience(wie);
                                                    m.equipWeapon(w);
                                                }

                                                if (wsi != 0)
                                                {
                                                    var w = new game.character.Weapon(wsi);
                                                    w.level.setExperience(wse);
                                                    m.equipWeaponSub(w);
                                                }

                                                // The rebuilt character, the quest type and the
                                                // cached nonce are handed to whichever scene comes
                                                // next.
                                                parcels.add(Parcel.create("friendDoll", m));

                                                parcels.add(Parcel.create("questType", qt));
                                                parcels.add(Parcel.create("nonce", (string)questCache.datas["n"]));

                                                // The active quest id set here is also used below to
                                                // compute the quest's position.
                                                PlayerParam.instance().activeQuest = id;

                                                var guest = (bool)questCache.datas["g"];
                                                var npc = (bool)questCache.datas["np"];
                                                var fid = (string)questCache.datas["fi"];
                                                var fname = (string)questCache.datas["fn"];
                                                var l = (int)questCache.datas["r"];

                                                // The friend record is rebuilt from the cached id,
                                                // name and level, with its guest and NPC flags.
                                                var fr = new game.data.friend.Friend(fid, fname, l, m);
                                                fr.isGuest = guest;
                                                fr.isNpc = npc;

                                                PlayerParam.instance().setFrined(fr);

                                                var pid = (int)questCache.datas["pid"];

                                                // Restores the party that was in use when the quest
                                                // was interrupted.
                                                PlayerParam.instance().SetUsePartyID(pid);

                                                // The interrupted quest data is cleared and saved
                                                // before the scene changes, so the resume offer
                                                // appears only once whichever path follows.
                                                ISingleton<QuestBattleCache>.instance().clearData();
                                                ISingleton<QuestBattleCache>.instance().save();

                                                // Position of the active quest within its group of
                                                // five, from 1 to 5. For example, id 7 gives (6 % 5)
                                                // + 1 = 2 and id 11 gives 1. Main quests at
                                                // positions 1, 3 and 5 that are not yet cleared
                                                // resume through the adventure scene first.
                                                var sc = (PlayerParam.instance().activeQuest - 1) % 5 + 1;
                                                // Progress is looked up by the same quest id to
                                                // decide whether the story scene plays first.
                                                var progress = ISingleton<QuestProgress>.instance().getProgress(id);

                                                // Uncleared main quests at those positions, and
                                                // uncleared sub quests, play their story scene
                                                // first. The loading scene follows through the
                                                // nextScene parcel.
                                                if (qt == 0 && progress != QuestStatus.kCleared && (sc == 1 || sc == 3 || sc == 5))
                                                {
                                                    parcels.add(Parcel.create("nextScene", UiLoadScene.moniker));
                                                    delivery(AdventureScene.moniker, parcels);
                                                    changeScene(AdventureScene.moniker, true);
                                                }
                                                else if (qt == 3 && progress != QuestStatus.kCleared)
                                                {
                                                    // subだけど
                                                    var qdata = MasterParam.instance().GetSubMasterQuestList()[id];
                                                    // mikoId is used as the chapter number.
                                                    var chapter = qdata.mikoId;
                                                    // Story number within the chapter, derived from the
                                                    // sub quest id. For example, id 30203 in chapter 2
                                                    // gives 30203 - 30100 - 100 = 3.
                                                    var story = qdata.id - 30100 - (chapter - 1) * 100;

                                                    parcels.add(Parcel.create("isSubScenario", true));
                                                    parcels.add(Parcel.create("chapter", chapter));
                                                    parcels.add(Parcel.create("story", story));
                                                    parcels.add(Parcel.create("part", 0));
                                                    parcels.add(Parcel.create("nextScene", UiLoadScene.moniker));
                                                    delivery(AdventureScene.moniker, parcels);
                                                    changeScene(AdventureScene.moniker, true);
                                                }
                                                else
                                                {
                                                    // Cleared quests, and main quests at positions 2 and
                                                    // 4, go straight to the loading scene with the
                                                    // parcels built above.
                                                    delivery(UiLoadScene.moniker, parcels);
                                                    changeScene(UiLoadScene.moniker, true);
                                                }
                                            }
                                        ;

                                        // The interrupted data is cleared and saved here too, so
                                        // the offer does not return on the next start.
                                        dlg.onNG +=
                                        (UnityEngine.MonoBehaviour button) =>
                                        {
                                            // Declining the resume discards the interrupted quest
                                            // for good and goes to the main menu.
                                            ISingleton<QuestBattleCache>.instance().clearData();
                                            ISingleton<QuestBattleCache>.instance().save();
                                            parcels = new Parcels();
                                            // The main menu is reached through the loader scene,
                                            // which is told by nextSceneName which scene to load.
                                            parcels.add(Parcel.create("nextSceneName", MainScene2.moniker));
                                            delivery(GameObjectLoader.moniker, parcels);
                                            changeScene(GameObjectLoader.moniker, false);
                                        };
                                    }
                                );
                            }
                        }
                        else
                        {
                            // With no interrupted quest, a player at the current resource version
                            // goes straight to the main menu through the loader.
                            parcels = new Parcels();
                            parcels.add(Parcel.create("nextSceneName", MainScene2.moniker));
                            delivery(GameObjectLoader.moniker, parcels);
                            changeScene(GameObjectLoader.moniker, false);
                        }
                    }
                    else
                    {
                        // A resource version mismatch opens the download dialog once, and its OK
                        // button switches to the download scene.
                        if (!this.isDialogOpen)
                        {
                            this.isDialogOpen = true;
                            openDialog(OneButtonDialog.moniker, () =>
                                {
                                    var dlg = SceneBase<OneButtonDialog>.instance();

                                    dlg.setTitle("更新データがあります。");
                                    dlg.setText("リソースのダウンロードを開始します。\n通信環境の良い場所で行ってください。");
                                    dlg.setOKButtonLabel("OK");
                                    dlg.onOK += button =>
                                    {
                                        this.changeScene(UiDownloading.moniker, true);
                                    };
                                }
                            );
                        }
                    }
                }
                else
                {
                    // A player with no parties has not finished setup, so the tutorial starts.
                    this.changeScene(UiTutoNameScene.moniker, true);
                }
            }
        }




        /// <summary>
        /// Entry point of the start-up flow. It marks a connection in progress, plays three sound
        /// effects, shows the connecting indicator and starts loadProc.
        /// </summary>
        public void onBeginButtonPressed()
        {
            // The begin button only starts loading when the data is not already loaded and no
            // connection is in progress.
            if (!this.isConnectEnd_)
            {
                if (!this.isConnecting_)
                {
                    this.isConnecting_ = true;

                    this.playMetaSe("se_0050", false);
                    this.playMetaSe("sse_0022", false);
                    this.playMetaSe("sse_0030", false);

                    Loading.showConnecting();
                    // loadProc can be started again only after isConnecting_ is cleared, for
                    // example by declining the terms.
                    this.StartCoroutine(this.loadProc());
                }
            }
        }

        protected override void onLeave()
        {
        }

        /// <summary>
        /// Runs a transition and starts the movie once no connection is in progress.
        /// </summary>
        public void onMovieButtonPressed()
        {
            this.startTransition();

            this.StartCoroutine(this.beginMovie());
        }

        IEnumerator beginMovie()
        {
            // The movie waits until any running connection has finished.
            while (this.isConnecting_)
            {
                yield return new WaitForEndOfFrame();
            }

            this.StartCoroutine(this.playMovie());
        }

        /// <summary>
        /// Waits one second, ends the transition and then plays the opening movie.
        /// </summary>
        IEnumerator playMovie()
        {
            yield return new WaitForSeconds(1f);

            this.endTransition();

            Utility.playMovie("opening.mp4");
        }
				
        /// <summary>
        /// Uuid from a successful first transfer press. A non-null value makes the next press
        /// commit it, and it is cleared before the commit is sent.
        /// </summary>
        string transferuuid_ = null;
        public void onTransferButtonPressed()
        {
            // Transfer takes two presses. The first registers a fresh uuid and opens the transfer
            // page in the browser. The next press commits that uuid.
            if (this.transferuuid_ != null)
            {
                var uuid = this.transferuuid_;
                this.transferuuid_ = null;

                this.transfer(uuid);
            }
            else
            {
                // A new uuid is made on each first press, and it is stored only if the server
                // accepts it.
                var uuid = Utility.uuidOf();

                WebAPI webAPI = new WebAPI();
                global::game.net.api.Transfer transfer = new game.net.api.Transfer(webAPI);
                // The start call is only queued here, and it is sent by the connect below.
                transfer.startTransfer(uuid);

                this.startTransition();
                Loading.showConnecting();

                // The user id is blanked and the crypto key cleared while this request is sent.
                // The id is put back in both callbacks.
                string oldUnique = ISingleton<SaveData>.instance().unique;

                ISingleton<SaveData>.instance().unique = string.Empty;
                Constant.kWebCryptoKey = null;

                webAPI.connect(Constant.Net.kAPIURL, null,
                    (int code, Dictionary<string, object> result, byte[] raw) =>
                    {
                        // The user id is put back before anything else in the callback.
                        ISingleton<SaveData>.instance().unique = oldUnique;

                        Loading.hide();
                        this.endTransition();

                        // The uuid is kept for the second press, which commits the transfer.
                        this.transferuuid_ = uuid;

                        // Opens the transfer page for this uuid in the external browser.
                        Application.OpenURL(Constant.Net.getTransferUrl(uuid));
                    },
                    (int code, string error, Dictionary<string, object> result) =>
                    {
                        // On failure no uuid is kept, so the next press starts the transfer again.
                        ISingleton<SaveData>.instance().unique = oldUnique;

                        Loading.hide();

                        openDialog(OneButtonDialog.moniker, () =>
                            {
                                this.endTransition();

                                var dlg = SceneBase<OneButtonDialog>.instance();
                                dlg.setText("引継ぎ処理に失敗しました。");
                                dlg.setTitle("エラー");
                                dlg.setOKButtonLabel("閉じる");
                            }
                        );
                    }
                );
            }
        }

        /// <summary>
        /// Second transfer step. It commits the uuid and, on success, rebuilds the save from the
        /// server's data and marks the owned content as seen. On failure it restores the old user
        /// id and leaves the save as it was.
        /// </summary>
        private void transfer(string uuid)
        {
            WebAPI webAPI = new WebAPI();
            global::game.net.api.Transfer transfer = new game.net.api.Transfer(webAPI);
            // Like startTransfer, the commit is only queued until connect.
            transfer.commit(uuid);

            Loading.showConnecting();

            string oldUnique = ISingleton<SaveData>.instance().unique;

            ISingleton<SaveData>.instance().unique = string.Empty;
            Constant.kWebCryptoKey = null;

            webAPI.connect(Constant.Net.kAPIURL, null,
                (int code, Dictionary<string, object> result, byte[] raw) =>
                {
                    // All of the transferred values below are read from this single commit result.
                    Dictionary<string, object> data = (Dictionary<string, object>)transfer.result("commit");

                    // The save is reset first, so only the transferred values and defaults remain
                    // before the new identity is written.
                    ISingleton<SaveData>.instance().initialize();
                    // The cached short id, the full id and the entered invite code come from the
                    // keys "i", "u" and "ii".
                    ISingleton<SaveData>.instance().unique = data["i"] as string;
                    ISingleton<SaveData>.instance().fullUnique = data["u"] as string;
                    ISingleton<SaveData>.instance().inputedInviteCode = data["ii"] as string;
                    // A transferred account counts as having finished the tutorial.
                    ISingleton<SaveData>.instance().isEndTutorial = true;

                    // The birthday is restored only when both the year and month keys are present.
                    if (data.ContainsKey("by") && data.ContainsKey("bm"))
                    {
                        ISingleton<SaveData>.instance().setBirthday((int)data["by"], (int)data["bm"]);
                    }

                    // Paid and free crystals, the extra unit and weapon slots, and the count are
                    // copied over as integers.
                    ISingleton<SaveData>.instance().crystal = (int)data["c"];
                    ISingleton<SaveData>.instance().freeCrystal = (int)data["fc"];
                    ISingleton<SaveData>.instance().maxAddCountUnit = (int)data["au"];
                    ISingleton<SaveData>.instance().maxAddCountWeapon = (int)data["wn"];

                    ISingleton<SaveData>.instance().count = (int)data["ct"];
                    ISingleton<SaveData>.instance().save();

                    // Content that already exists on the transferred account is not marked as new.
                    var weapons = (long[])data["ws"];
                    // Each owned weapon, unit and summon beast id clears its new-content mark.
                    foreach (var weapon in weapons)
                    {
                        ISingleton<NewContentSaveData>.instance().clearNewWeapon(weapon);
                    }

                    var units = (long[])data["us"];
                    foreach (var unit in units)
                    {
                        ISingleton<NewContentSaveData>.instance().clearNewUnit(unit);
                    }

                    var beats = (long[])data["bs"];
                    foreach (var beat in beats)
                    {
                        ISingleton<NewContentSaveData>.instance().clearNewSummonBeast(beat);
                    }

                    // The new-content marks are saved once, after all three loops.
                    ISingleton<NewContentSaveData>.instance().save();

                    Loading.hide();

                    openDialog(OneButtonDialogS.moniker, () =>
                        {
                            this.endTransition();

                            var dlg = SceneBase<OneButtonDialogS>.instance();
                            dlg.setTitle("引継ぎ");
                            dlg.setText("引継ぎ処理が完了しました。");
                            dlg.setOKButtonLabel("閉じる");
                        }
                    );
                },
                (int code, string error, Dictionary<string, object> result) =>
                {
                    // Logs the code and the error before the old user id is restored.
                    UnityEngine.Debug.Log(code + "/" + error);
                    ISingleton<SaveData>.instance().unique = oldUnique;

                    Loading.hide();

                    openDialog(OneButtonDialogS.moniker, () =>
                        {
                            this.endTransition();

                            var dlg = SceneBase<OneButtonDialogS>.instance();
                            dlg.setTitle("引継ぎ");
                            dlg.setText("引継ぎ処理に失敗しました。");
                            dlg.setOKButtonLabel("閉じる");
                        }
                    );
                }
            );
        }

        /// <summary>
        /// Clears the downloaded data and then starts the normal load, so the player goes through
        /// the full resource download before entering the game.
        /// </summary>
        public void onCacheClearButtonPressed()
        {
            // A cache clear is possible only for a registered user and when no connection or
            // preload is running.
            if (!string.IsNullOrEmpty(ISingleton<SaveData>.instance().unique))
            {
                if (!this.isConnecting_ && !this.beginPreload_)
                {
                    // Setting the resource version to 0 ensures it cannot match the current
                    // version. Together with clearing the caches, this sends the player through
                    // the full resource download on the next start.
                    ISingleton<DefineCache>.instance().versions.resources = 0;

                    // Clears the define caches and removes the external resources.
                    ISingleton<DefineCache>.instance().clearAll();
                    ISingleton<ExternalResources>.instance().remove();

                    // The guards in onBeginButtonPressed still apply, so this does nothing once
                    // the data download has finished.
                    this.onBeginButtonPressed();
                }
            }
        }
    }
}
