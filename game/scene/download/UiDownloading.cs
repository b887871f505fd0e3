/*
 * Shows the resource download screen: it fetches updated resources while cycling character tips,
 * then hands off to the loader scene. onStart starts two coroutines that run side by side. dlProc
 * waits three seconds, then builds the progress gauge and starts the download through connectGet,
 * whose progress callback writes percent_ for onUpdate to draw. tipsMikoProc loops without end,
 * loading one character at a time, stepping it in, holding it, stepping it out and freeing it.
 * Leaving the scene needs both isChangeScene_, set by the completion dialog's OK, and isPreload_,
 * which the tips loop holds true only while a character has finished stepping in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace game.scene.download
{
    public class UiDownloading : game.common.SceneBase<UiDownloading>
    {
        public static readonly game.common.SceneName moniker = "ui_downloading";

        protected override bool isRequireResident
        { get { return false; } }

        protected override string bgm
        { get { return "coach"; } }

        bool isConnecting_ = false;

        [SerializeField]
        GameObject percentParent_;
        [SerializeField]
        GameObject progressBarParent_;
        [SerializeField]
        GameObject tipsName_;
        [SerializeField]
        GameObject cutin_;
        [SerializeField]
        GameObject ssParent_;
        [SerializeField]
        GameObject tipsText_;

        
        /// <summary>
        /// Filled from percentParent_ in init, so it stays null during the first three seconds.
        /// </summary>
        private UILabel percentLavel_;

        /// <summary>
        /// Last values from the loader's progress callback: items done, item total, and the
        /// fraction of the current item; percent_ combines them.
        /// </summary>
        private int progressNow_;
        private int progressMax_;
        private float percent_;
        private float f_;

        /// <summary>
        /// Created in init after the three-second delay; onUpdate draws nothing while it is null.
        /// </summary>
        private game.common.Gauge progressGauge_;

        /// <summary>
        /// Set only by the OK button of the download-complete dialog.
        /// </summary>
        private bool isChangeScene_;
        
        /// <summary>
        /// Gate for leaving the scene: tipsMikoProc clears it at the start of each cycle and sets
        /// it once the character has finished stepping in.
        /// </summary>
        bool isPreload_ = true;

        /// <summary>
        /// Id of the character shown next; tipsMikoProc advances it from 181 through 192 and then
        /// wraps back to 181.
        /// </summary>
        private int kajitamaId=181;
        /// <summary>
        /// Character currently on screen, kept so onLeave can release its texture and motions if
        /// the scene ends mid-cycle.
        /// </summary>
        private game.character.Kajitama kajitama_;



        protected override void onStart(game.common.delivery.Parcels parcels)
        {
            StartCoroutine(dlProc());
            StartCoroutine(tipsMikoProc());
        }

        protected override void onUpdate()
        {
            if (progressGauge_ != null)
            {
                // The label below reads the gauge's own rate after update, not percent_ directly.
                progressGauge_.setRate(percent_);
                progressGauge_.update();
                if (percentLavel_ != null)
                {
                    // A rate of 0.45678 becomes 45.678, rounds to 45.68 and prints as "45.68%".
                    percentLavel_.text = String.Format("{0:N2}", System.Math.Round(progressGauge_.rate * 100, 2)) + "%";
                }
            }
            // The loader scene receives the main menu as its nextSceneName parcel before the
            // change is requested.
            if (isPreload_ && isChangeScene_)
            {
                game.common.delivery.Parcels para = new game.common.delivery.Parcels();
                para.add(game.common.delivery.Parcel.create("nextSceneName", game.scene.mainmenu.MainScene2.moniker));
                delivery(game.scene.loader.GameObjectLoader.moniker, para);
                changeScene(game.scene.loader.GameObjectLoader.moniker,true);
            }
        }

        protected override void onLeave()
        {
            if (kajitama_ != null)
            {
                // Frees the same resources the end of each tips cycle frees, covering a character
                // still on screen when the scene is left.
                game.common.TextureHolder.instance().remove(kajitama_.uid,true);
                spritestudio.unload(kajitama_.getWaitMotion());
                spritestudio.unload(kajitama_.getStepMotion());
            }
            Resources.UnloadUnusedAssets();
        }

        public IEnumerator dlProc()
        {
            yield return new WaitForSeconds(3f);
            init();
        }

        void init()
        {
            percentLavel_ = percentParent_.GetComponent<UILabel>();

            progressNow_=0;
            progressMax_ = 0;
            f_ = 0;
            percent_=0;

            UI2DSprite progGauge = progressBarParent_.GetComponent<UI2DSprite>();

            progressGauge_ = new game.common.Gauge(progGauge, 378, 1, 5, false, false);

            // Starts the gauge at zero so the first frames show an empty bar.
            progressGauge_.setRateInstantly(0);

            progGauge.enabled = true;

            // The download begins one frame after the gauge is ready.
            StartCoroutine(waitSignal(new game.common.signal.FrameSignal(1),
                ()=>
                {
                    connectGet(
                        ()=>
                        {
                            // The finished download is recorded and saved before the dialog opens.
                            game.common.ISingleton<game.save.SaveData>.instance().isEndDownLoad = true;
                            game.common.ISingleton<game.save.SaveData>.instance().save();
                            openDialog(game.dialog.OneButtonDialogS.moniker,
                                ()=>
                                {
                                    game.dialog.OneButtonDialogS oneButton = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
                                    oneButton.setTitle("更新ダウンロード完了");
                                    oneButton.setText("ダウンロードが完了しました。");
                                    oneButton.setOKButtonLabel("OK");
                                    oneButton.onOK += (button) =>
                                    {
                                        // Only requests the change; onUpdate performs it once
                                        // isPreload_ is also true.
                                        isChangeScene_ = true;
                                    };

                                });
                        },
                        ()=>
                        {
                            // The failure branch waits two frames before deciding which dialog to
                            // show.
                            StartCoroutine(waitSignal(new game.common.signal.FrameSignal(2),
                                ()=>
                                { 
                                    //	ここで保存エラーになる可能性がある為チェック
                                    if (game.save.SaveSystem.isError)
                                    {
                                        //	ストレージ空き容量がありません
                                        openDialog(game.dialog.OneButtonDialogS.moniker,
                                            ()=>
                                            {
                                                game.dialog.OneButtonDialogS d = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
                                                d.setTitle("エラー");
                                                d.setText("データの保存に失敗しました。\n" +  "ストレージの空き容量を確認して\n再度お試しください。");
                                                d.setOKButtonLabel("終了");
                                                d.onOK += (o) =>
                                                {
                                                    // A save failure ends the application instead of
                                                    // offering a retry.
                                                    Application.Quit();
                                                };
                                            }
                                        );
                                    }
                                    else {
                                        openDialog(game.dialog.TwoButtonDialog.moniker,
                                            ()=>
                                            {
                                                game.dialog.TwoButtonDialog twoButton = game.common.SceneBase<game.dialog.TwoButtonDialog>.instance();
                                                twoButton.setTitle("通信エラー");
                                                twoButton.setText("通信に失敗しました。\n電波状態の良い場所で" + "再度お試しください。");
                                                twoButton.setOKButtonLabel("再通信");
                                                twoButton.setNGButtonLabel("戻る");
                                                twoButton.onOK += (o) =>
                                                {
                                                    // Retry goes to the loader's reget rather than
                                                    // calling connectGet again.
                                                    game.common.MonoSingleton<game.net.ResourceLoader>.instance().reget();
                                                };
                                                twoButton.onNG += (o) =>
                                                {
                                                    changeScene(game.scene.title.Title.moniker);
                                                };
                                            });
                                    }
                                }));
                        });
                }));
        }


        /// <summary>
        /// Asks the resource loader to update from the cached resource version to
        /// Constant.Net.KResourceVersion with the given patch versions. On completion it stores the
        /// new version in DefineCache and saves it before calling resultFunc; on failure it calls
        /// errorFunc. Either callback may be null.
        /// </summary>
        void connectGet(Action resultFunc, Action errorFunc)
        {
            Debug.Log("connect");
            int sv = Constant.Net.KResourceVersion;

            Debug.Log("serverVersion:"+sv);
            game.common.MonoSingleton<game.net.ResourceLoader>.instance().get(game.common.ISingleton<game.save.DefineCache>.instance().versions.resources, sv, Constant.Net.KResourcePatchVersions,
                () =>
                {
                    Debug.Log("complete");
                    game.common.ISingleton<game.save.DefineCache>.instance().versions.resources = Constant.Net.KResourceVersion;
                    game.common.ISingleton<game.save.DefineCache>.instance().content.save();
                    if (resultFunc != null)
                    {
                        resultFunc();
                    }
                },
                () =>
                {
                    Debug.Log("error");
                    if (errorFunc != null)
                    {
                        errorFunc();
                    }
                },
                (int now, int max, float f) =>
                {
                    progressNow_ = now;
                    progressMax_ = max;
                    f_ = f;
                    // Progress is recorded only once at least one item is done and the total is
                    // known; before that percent_ keeps its last value.
                    if (progressNow_ > 0 && progressMax_ > 0)
                    {
                        float onediv = 1.0f / (float)progressMax_;
                        // Each item is worth 1/max plus the partial fraction of the current one:
                        // now 2, max 5, f 0.5 gives 0.4 + 0.1 = 0.5.
                        percent_ = (float)progressNow_ / (float)progressMax_ + (onediv * f_);
                    }
                });
        }


        public IEnumerator tipsMikoProc()
        {
            while (true)
            {
                // Blocks the scene change while the new character loads and steps in.
                isPreload_ = false;
                game.character.Kajitama k = new game.character.Kajitama(kajitamaId);
				kajitama_ = k;
                k.uid = kajitamaId.ToString();

                List<game.common.AsyncLoader.Information> infos = new List<game.common.AsyncLoader.Information>();

                List<game.common.AsyncLoader.TexturePack> packs = new List<game.common.AsyncLoader.TexturePack>();
                {
                    // Both the step and wait motions are preloaded because stepIn, stepOut and the
                    // idle pose switch between them.
                    infos.Add(new game.common.AsyncLoader.Information(game.common.spritestudio.CustomSsAssetDataBase.getPath(k.getStepMotion()), typeof(SsAnimation), true));
                    infos.Add(new game.common.AsyncLoader.Information(game.common.spritestudio.CustomSsAssetDataBase.getPath(k.getWaitMotion()), typeof(SsAnimation), true));


                    if(packs != null)
                    {
                        if (!game.common.TextureHolder.instance().isContain(k.uid))
                        {
                            // A default texture is registered under the character's uid if none is
                            // held yet, then the character's texture pack is queued.
                            game.common.TextureHolder.instance().add(k.uid, game.common.AsyncLoader.TexturePack.defaultTexture);
                        }
                        packs.Add(makePackedGachaTextureRule(k));
                    }
                }
			
                bool isPreloaded = false;
                loadAsync(infos, packs,
                    () =>
                    {
                        isPreloaded = true;
                    });

                // Polls once per frame until loadAsync's callback fires.
                while (!isPreloaded)
                {
                    yield return new WaitForEndOfFrame();
                }
                UI2DSprite cutin = cutin_.GetComponent<UI2DSprite>();
                cutin.gameObject.SetActive(true);
                cutin.enabled = true;
                // For a data id of 181 the path ends in doll_0181_real, the id padded to four
                // digits.
                string real = "textures/chara/doll_real/doll_" + string.Format("{0:0000}", k.data.id_) + "_real";
                UnityEngine.Object loadImageObjTask = Resources.Load(real);
                Texture2D texture = loadImageObjTask as Texture2D;
                // The sprite takes a fixed 1024 by 1024 rectangle of the texture with its pivot at
                // the corner.
                UnityEngine.Sprite cutinVertexColorSprite_ = createSprite(texture, new Rect(0f, 0f, 1024f, 1024f), Vector2.zero, 100f, 0, true);

                cutin.sprite2D = cutinVertexColorSprite_;
                List<GameObject> imgs = new List<GameObject>();
                imgs.Add(cutin.gameObject);
                StartCoroutine(fadeInObjects(imgs, new Vector2(-100f, 0f), 0.5f, 0f, 0f));

                tipsName_.GetComponent<UILabel>().enabled=true;
                tipsName_.GetComponent<UILabel>().text = k.data.name_;

                tipsText_.GetComponent<UILabel>().enabled = true;
                tipsText_.GetComponent<UILabel>().text = k.data.text_;


                string ssa = k.getWaitMotion();

                GameObject parent = ssParent_;
                // The parent is halved with y mirrored, and the sprite below is enlarged by 1.6
                // times the character's baseScale.
                parent.transform.localScale = new Vector3(0.5f, -0.5f, 1);
                SsSprite sprite = playEffect(parent, ssa, new Vector2(207f, 1520f), 0);
                sprite.transform.localScale = new Vector3(1.6f, 1.6f, 1) * k.baseScale;
                game.util.Utility.setTransformZ(sprite, -3000f);
                setupMaterial(sprite, k.uid);
                sprite.gameObject.layer = 30;
                // Kept alive after an animation ends so the same sprite can switch between step
                // and wait motions until the loop destroys it.
                sprite.DestroyAtEnd = false;

                // The gate for the scene change opens only after the full step-in.
                yield return StartCoroutine(stepIn(sprite, k));

                
                isPreload_ = true;

                // The character stays seven seconds; the scene may change on any frame of this
                // wait or the step-out.
                yield return new WaitForSeconds(7f);
                
                StartCoroutine(fadeOutObjects(imgs, new Vector2(100f, 0f), 0.5f, 0f, 0));

                yield return StartCoroutine(stepOut(sprite, k));

                // Closes the gate again before the sprite is destroyed and its resources freed.
                isPreload_ = false;
                yield return new WaitForSeconds(0.5f);
                DestroyObject(sprite.gameObject);
                
                game.common.TextureHolder.instance().remove(k.uid,true);
                spritestudio.unload(k.getWaitMotion());
                spritestudio.unload(k.getStepMotion());
                
                // Frees the cutin texture obtained from Resources.Load.
                Resources.UnloadAsset(texture);
                // 192 wraps to 181, so twelve characters repeat in order.
                if (kajitamaId == 192)
                {
                    kajitamaId = 181;
                }
                else { kajitamaId++; }
            }
        }



        /// <summary>
        /// Switches through the base overload and re-applies materials to the sprite once the
        /// switch completes.
        /// </summary>
        public void switchAnimation(SsSprite sprites, string name)
        {
            switchAnimation(sprites, name, (SsSprite sprite) =>
            {
                setupMaterial(sprites);
            });
        }


        /// <summary>
        /// Plays the step motion once while moving the sprite horizontally between a point 650
        /// units left of its current position and that position. Before the step_start user key it
        /// holds the start point; from step_end on it sits at the rest point; between them it is
        /// blended by the eased, clamped fraction of elapsed frames. Without those keys begin is 0
        /// and end is two frames before EndFrame. It ends at the rest point with the wait motion
        /// restored.
        /// </summary>
        public IEnumerator stepIn(SsSprite sprite, game.character.Kajitama kajitama)
        {
            //実際の大きさとは違う
            Vector3 startPosition = sprite.transform.localPosition + new Vector3(-650f, 0f, 0f);
            Vector3 endPosition = sprite.transform.localPosition;

            sprite.transform.localPosition = startPosition;
            switchAnimation(sprite, kajitama.getStepMotion());
            sprite.PlayCount = 1;

            int begin = 0;
            int end = Mathf.FloorToInt(sprite.EndFrame - 2);
            // Later keys with the same label overwrite earlier ones.
            for (int i = 0; i < sprite._rootPart._res.UserKeys.Count; i++)
            {
                int t = sprite._rootPart._res.UserKeys[i].Time;
                SsUserDataKeyValue v = sprite._rootPart._res.UserKeys[i].Value;
                if (v.String == "step_start")
                {
                    begin = t;
                }
                else if (v.String == "step_end")
                {
                    end = t;
                }
            }
            // Ends when the step motion stops playing or an animation whose name lacks "step"
            // replaces it.
            while (sprite.IsPlaying() && sprite.Animation.name.IndexOf("step") >= 0)
            {
                if (sprite.AnimFrame > begin)
                {
                    if (sprite.AnimFrame >= end)
                    {
                        sprite.transform.localPosition = endPosition;
                    }
                    else {
                        // With begin 10 and end 30, frame 20 passes 10 and 20 to Easing.time; the
                        // eased result is capped at 1.
                        float t = Mathf.Min(1f, game.util.Easing.ease(game.util.Easing.time(sprite.AnimFrame - begin, end - begin)));
                        sprite.transform.localPosition = Vector3.Lerp(
                            new Vector3(endPosition.x, endPosition.y, endPosition.z),
                            new Vector3(startPosition.x, startPosition.y, endPosition.z), t);
                    }
                }

                yield return new WaitForEndOfFrame();

            }
            // Snaps to the rest point in case the loop stopped before reaching end.
            sprite.transform.localPosition = endPosition;
            switchAnimation(sprite, kajitama.getWaitMotion());
            sprite.PlayCount = 0;
        }
        /// <summary>
        /// Same frame rules as stepIn, but the move runs from the current position to a point 650
        /// units left, and the sprite is left there with the wait motion playing until tipsMikoProc
        /// destroys it.
        /// </summary>
        public IEnumerator stepOut(SsSprite sprite, game.character.Kajitama kajitama)
        {
            //実際の大きさとは違う
            Vector3 startPosition = sprite.transform.localPosition;
            Vector3 endPosition = sprite.transform.localPosition + new Vector3(-650f, 0f, 0f);

            sprite.transform.localPosition = startPosition;
            switchAnimation(sprite, kajitama.getStepMotion());
            sprite.PlayCount = 1;

            int begin = 0;
            int end = Mathf.FloorToInt(sprite.EndFrame - 2);
            for (int i = 0; i < sprite._rootPart._res.UserKeys.Count; i++)
            {
                int t = sprite._rootPart._res.UserKeys[i].Time;
                SsUserDataKeyValue v = sprite._rootPart._res.UserKeys[i].Value;
                if (v.String == "step_start")
                {
                    begin = t;
                }
                else if (v.String == "step_end")
                {
                    end = t;
                }
            }
            while (sprite.IsPlaying() && sprite.Animation.name.IndexOf("step") >= 0)
            {
                if (sprite.AnimFrame > begin)
                {
                    if (sprite.AnimFrame >= end)
                    {
                        sprite.transform.localPosition = endPosition;
                    }
                    else {
                        float t = Mathf.Min(1f, game.util.Easing.ease(game.util.Easing.time(sprite.AnimFrame - begin, end - begin)));
                        sprite.transform.localPosition = Vector3.Lerp(
                            new Vector3(endPosition.x, endPosition.y, endPosition.z),
                            new Vector3(startPosition.x, startPosition.y, endPosition.z), t);
                    }
                }

                yield return new WaitForEndOfFrame();

            }
            sprite.transform.localPosition = endPosition;
            switchAnimation(sprite, kajitama.getWaitMotion());
            sprite.PlayCount = 0;
        }
    }
}
