/*
 * Keeps a stack of up to three message boxes under the message object and animates it like a log.
 * Each updateCoroutine call eases every box up one slot while shrinking it, drops the oldest box,
 * adds a fresh hidden box at the bottom, and fills in the speaker name and icon on the box now
 * named message1. Boxes are renamed after every change, so message0 is the newest and message2 the
 * oldest; message1 is also the name MessageDataController.setupMessageMember looks up. The icon is
 * cut from the speaker's standing texture, so initDefine must run before the first scroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.scene.adventure;
using game.common;
using game.common.scene;
using game.util;

namespace game
{
    namespace scriptEngine
    {
        /// <summary>
        /// アドベンチャー用のメッセージ管理コントローラー
        /// </summary>
        public class MessageBoxScrollController : ControllerBase
        {
            /// <summary>
            /// タグ
            /// </summary>
            public const string kTag = "MessageBoxScroll";

            /// <summary>
            /// スクロール速度
            /// </summary>
            const float kScrollSpeed = 0.3f;

            /// <summary>
            /// キャラ情報
            /// </summary>
            private Dictionary<string, DefineCharaData.Param> defineChara_;

            /// <summary>
            /// メッセージボックスプレハブ
            /// </summary>
            private GameObject messageBoxPrefab_;

            /// <summary>
            /// メッセージボックスリスト
            /// </summary>
            private List<GameObject> messageBoxList_;

            /// <summary>
            /// メッセージ
            /// </summary>
            private GameObject messageObj_;

            /// <summary>
            /// キャラクター名
            /// </summary>
            private UILabel charaNameLabel_;

            /// <summary>
            /// キャラアイコン
            /// </summary>
            private UI2DSprite charaIcon_;

            /// <summary>
            /// 吹き出し
            /// </summary>
            private UI2DSprite balloon_;

            /// <summary>
            /// Sprite作成関数(立ち絵差し替え用)
            /// </summary>
            private Func<int, string, Rect, Sprite> createSpriteFunc_;

            /// <summary>
            /// 更新
            /// </summary>
            void Start() { }

            /// <summary>
            /// 更新
            /// </summary>
            void Update() { }

            /// <summary>
            /// 初期化
            /// </summary>
            /// <param name="parent">親オブジェクト</param>
            /// <param name="messageBoxPrefab">メッセージボックスプレハブ</param>
            public void init(GameObject parent, GameObject messageBoxPrefab, Func<int, string, Rect, Sprite> createSpriteFunc)
            {
                messageBoxPrefab_ = messageBoxPrefab;
                // The list is ordered oldest first, so index 0 is the next box to be removed.
                messageBoxList_ = new List<GameObject>();
                messageObj_ = parent.transform.FindChild("message").gameObject;
                createSpriteFunc_ = createSpriteFunc;
                tag_ = kTag;
                // reset destroys nothing on the first call and creates one hidden box, so after
                // init the list holds a single box named message0.
                reset();
            }

            /// <summary>
            /// キャラ情報初期化
            /// </summary>
            /// <param name="define">キャラ情報</param>
            public void initDefine(Dictionary<string, DefineCharaData.Param> define)
            {
                defineChara_ = define;
            }

            /// <summary>
            /// 再初期化
            /// </summary>
            public override void reset()
            {
                // Every box is destroyed and a single new hidden one is created, the same state as
                // right after init.
                foreach (GameObject messageBoxObj in messageBoxList_)
                {
                    GameObject.Destroy(messageBoxObj);
                }
                messageBoxList_.Clear();

                setupMessageBoxList();

                IsCoroutineStop_ = false;
            }

            /// <summary>
            /// 更新(コルーチン)
            /// </summary>
            /// <param name="data">メッセージデータ</param>
            /// <param name="posCategory">ミニキャラ位置</param>
            /// <param name="onDone">終了コールバック</param>
            /// <returns></returns>
            public IEnumerator updateCoroutine(MessageData data, MiniCharaData.MiniCharaPositionCategory posCategory, Action onDone=null)
            {
                // The scroll lasts kScrollSpeed seconds (0.3). While paused, the loop idles per
                // frame without using up time.
                float nowTime = kScrollSpeed;
                while (nowTime > 0f)
                {

                    if (IsCoroutineStop_)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        for (int i = 0; i < messageBoxList_.Count; i++)
                        {
                            GameObject boxObj = messageBoxList_[i];

                            // t comes from the remaining time through the Easing helpers and is
                            // kept at least float.Epsilon.
                            float easingTime = Easing.time(nowTime, kScrollSpeed);
                            float t = Mathf.Max(float.Epsilon, Easing.ease(easingTime));

                            // posNum counts slots from the newest box (0) to the oldest (2). Each
                            // slot is 93 units higher and 0.25 smaller, and during the scroll
                            // every box rises one slot. For example, posNum 0 moves from y -252,
                            // scale 1.25 to y -159, scale 1.0, and posNum 1 from -159, 1.0 to -66,
                            // 0.75.
                            int posNum = messageBoxList_.Count - (i + 1);
                            float pos_y = (posNum * 93f) + (93f * t) - 252f;
                            float scale = 1.25f - (posNum * 0.25f) - (0.25f * t);

                            boxObj.transform.localPosition = new Vector3(330f, pos_y, 0f);
                            boxObj.transform.localScale = new Vector3(scale, scale, scale);

                            // With more than one box, the previous speaker's name label fades out
                            // while their icon fades in. These are the components stored by the
                            // last setupMessageBoxMember; with a single box, as on the first
                            // scroll after init, this is skipped.
                            if (messageBoxList_.Count > 1)
                            {
                                charaNameLabel_.alpha = 1f - t;
                                charaIcon_.alpha = t;
                            }

                            // The oldest box, message2, also shrinks to nothing, since it is the
                            // one setupMessageBoxList removes next. The txt child of message1
                            // slides from y 24 to 44.
                            if (boxObj.name == "message2")
                            {
                                boxObj.transform.localScale = Vector3.one * scale * (1f - t);
                            }
                            else if (boxObj.name == "message1")
                            {
                                GameObject txtObj = boxObj.transform.FindChild("txt").gameObject;
                                txtObj.transform.localPosition = new Vector3(-191f, 24f + (20f * t), 0f);
                            }
                        }

                        nowTime -= Time.deltaTime;
                        yield return new WaitForEndOfFrame();
                    }
                }

                // After the loop, each box is placed exactly at its t = 1 slot: y = posNum * 93 -
                // 159 and scale 1.0 - 0.25 * posNum. With three boxes, message2 is put back at
                // scale 0.5 but is destroyed right after by setupMessageBoxList.
                for (int i = 0; i < messageBoxList_.Count; i++)
                {
                    GameObject boxObj = messageBoxList_[i];

                    int posNum = messageBoxList_.Count - (i + 1);
                    float pos_y = (posNum * 93f) - 159;
                    float scale = 1.25f - (posNum * 0.25f) - 0.25f;

                    boxObj.transform.localPosition = new Vector3(330f, pos_y, 0f);
                    boxObj.transform.localScale = new Vector3(scale, scale, scale);

                    // The next arrow is a child nested inside a child of the same name. It is
                    // hidden on every box, so only the current message's arrow can later be shown.
                    GameObject messageNextObj = boxObj.transform.FindChild("ui_adv_message_next").gameObject;
                    messageNextObj = messageNextObj.transform.FindChild("ui_adv_message_next").gameObject;
                    UI2DSprite messageNext = messageNextObj.GetComponent<UI2DSprite>();
                    messageNext.alpha = 0f;
                }

                // Order matters here. setupMessageBoxList first adds the new bottom box and
                // renames the rest, so the box that just scrolled into the bottom slot becomes
                // message1 before setupMessageBoxMember activates and fills it.
                setupMessageBoxList();
                setupMessageBoxMember(data, posCategory);

                if (onDone != null)
                {
                    onDone();
                }
            }

            /// <summary>
            /// メッセージボックスリストセットアップ
            /// </summary>
            private void setupMessageBoxList()
            {
                // 3つ以上のメッセージボックスがある場合は古い方を削除
                if (messageBoxList_.Count >= 3)
                {
                    // With three boxes, the oldest at index 0 is destroyed and removed before the
                    // new one is added, so the list holds at most three.
                    GameObject deleteBox = messageBoxList_[0];
                    GameObject.Destroy(deleteBox);
                    messageBoxList_.Remove(deleteBox);
                }

                // The new box starts inactive at y -252 with scale 1, one slot below the newest
                // visible box. It is activated later by the lookups of message1.
                GameObject messageBoxObj = GameObject.Instantiate(messageBoxPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
                messageBoxObj.transform.parent = messageObj_.transform;
                messageBoxObj.transform.localPosition = new Vector3(330f, -252f, 0f);
                messageBoxObj.transform.localScale = Vector3.one;
                messageBoxObj.SetActive(false);
                messageBoxList_.Add(messageBoxObj);

                // Each listed child, and the nested next arrow, takes the message object's layer.
                // The prefab must contain all of these children or the lookup throws.
                GameObject adv_fukidashi_1 = messageBoxObj.transform.FindChild("ui_adv_fukidashi_1").gameObject;
                adv_fukidashi_1.layer = messageObj_.layer;
                GameObject txt = messageBoxObj.transform.FindChild("txt").gameObject;
                txt.layer = messageObj_.layer;
                GameObject name = messageBoxObj.transform.FindChild("name").gameObject;
                name.layer = messageObj_.layer;
                GameObject ui_adv_chara_0 = messageBoxObj.transform.FindChild("ui_adv_chara_0").gameObject;
                ui_adv_chara_0.layer = messageObj_.layer;
                GameObject ui_adv_message_next = messageBoxObj.transform.FindChild("ui_adv_message_next").gameObject;
                ui_adv_message_next.layer = messageObj_.layer;
                ui_adv_message_next = ui_adv_message_next.transform.FindChild("ui_adv_message_next").gameObject;
                ui_adv_message_next.layer = messageObj_.layer;

                // 名前設定
                for (int i = 0; i < messageBoxList_.Count; i++)
                {
                    GameObject boxObj = messageBoxList_[i];

                    // Names count from the newest box. For example, with three boxes, index 2
                    // becomes message0, index 1 becomes message1 and index 0 becomes message2.
                    boxObj.name = "message" + (messageBoxList_.Count - (i + 1));
                }
            }

            /// <summary>
            /// メッセージボックスメンバーセットアップ
            /// </summary>
            /// <param name="data">メッセージデータ</param>
            /// <param name="posCategory">ミニキャラ位置</param>
            private void setupMessageBoxMember(MessageData data, MiniCharaData.MiniCharaPositionCategory posCategory)
            {
                // The box is found by name under the message object, so it is the one the renaming
                // in setupMessageBoxList made message1.
                if (messageBoxList_.Count > 1)
                {
                    GameObject boxObj = messageObj_.transform.FindChild("message1").gameObject;
                    boxObj.SetActive(true);

                    GameObject nameObj = boxObj.transform.FindChild("name").gameObject;
                    charaNameLabel_ = nameObj.GetComponent<UILabel>();
                    charaNameLabel_.text = data.Name_;

                    GameObject iconObj = boxObj.transform.FindChild("ui_adv_chara_0").gameObject;
                    charaIcon_ = iconObj.GetComponent<UI2DSprite>();
                    setupCharaIcon(data.Name_);

                    // For the Right position, the icon moves +500 on x. Its scale is read and
                    // written back unchanged.
                    if (posCategory == MiniCharaData.MiniCharaPositionCategory.Right)
                    {
                        Vector3 tempPos = iconObj.transform.localPosition;
                        Vector3 tempSca = iconObj.transform.localScale;
                        tempPos.x += 500f; // 吹き出しの左向き変更分
                        iconObj.transform.localPosition = tempPos;
                        iconObj.transform.localScale = tempSca;
                    }
                }
            }

            /// <summary>
            /// キャラアイコンセットアップ
            /// </summary>
            /// <param name="charaName">キャラ名</param>
            private void setupCharaIcon(string charaName)
            {
                // ret records whether the name has a definition. Without one, the icon object is
                // destroyed, so that box shows no icon. With one, the icon is the 70x97 region at
                // (441, 1) of the standing texture and starts transparent, so the next scroll
                // fades it in.
                bool ret = false;
                if (defineChara_.ContainsKey(charaName))
                {
                    ret = true;
                    string texName = defineChara_[charaName].standingTexPath_;
                    string path = "textures/ui_adv/char/" + texName;

                    Sprite charaSprite = createSpriteFunc_(512, path, new Rect(441f, 1f, 70f, 97f));
                    charaIcon_.sprite2D = charaSprite;
                    charaIcon_.alpha = 0f;

                    string nameHash = AdventureScene.moniker.name;
                    ISingleton<SpriteDestroyer>.instance().register(nameHash, charaSprite);
                }

                if (!ret)
                {
                    GameObject.Destroy(charaIcon_.gameObject);
                }
            }
        }
    }
}
