/*
 * Types one message into the current message box. updateCoroutine finds the box named message1
 * under the message object, clears its txt label, then reveals the text step by step at the chosen
 * speed and shows the next arrow when done. updateMessageSpeed picks the delay per step.
 * updateMessageWriteFinish shows the full text at once, which also ends a reveal in progress.
 * IsCoroutineStop_ pauses the reveal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.scene.adventure;
using game.util;

namespace game
{
    namespace scriptEngine
    {
        /// <summary>
        /// アドベンチャー用のメッセージデータ管理コントローラー
        /// </summary>
        public class MessageDataController : ControllerBase
        {
            /// <summary>
            /// タグ
            /// </summary>
            public const string kTag = "Message";
           
            /// <summary>
            /// メッセージ
            /// </summary>
            private GameObject messageObj_;

            /// <summary>
            /// メッセージ次へ矢印
            /// </summary>
            private UI2DSprite messageNextImage_;

            /// <summary>
            /// メッセージ文字表示
            /// </summary>
            private UILabel messageLabel_;

            /// <summary>
            /// メッセージ文字列
            /// </summary>
            private string messageText_;

            /// <summary>
            /// メッセージ速度
            /// </summary>
            private float messageSpeed_;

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
            public void init(GameObject parent)
            {
                messageObj_ = parent.transform.FindChild("message").gameObject;
                tag_ = kTag;
                // reset empties the text and selects Normal speed, so a message started right
                // after init types at the Normal rate.
                reset();
            }

            /// <summary>
            /// 更新(コルーチン)
            /// </summary>
            /// <param name="data">メッセージデータ</param>
            /// <param name="mono">mono</param>
            /// <param name="onDone">終了コールバック</param>
            /// <returns></returns>
            public IEnumerator updateCoroutine(MessageData data, MonoBehaviour mono, Action onDone=null)
            {
                // A box named message1 must exist when this runs. The scroll controller's renaming
                // provides one once it holds two boxes.
                setupMessageMember(data);

                yield return mono.StartCoroutine(messageWriter());

                if (onDone != null)
                {
                    onDone();
                }
            }

            /// <summary>
            /// 再初期化
            /// </summary>
            public override void reset()
            {
                messageText_ = string.Empty;
                updateMessageSpeed(MessageData.MessageSpeedCategory.Normal);
                IsCoroutineStop_ = false;
            }

            /// <summary>
            /// メッセージ文字表示完了
            /// </summary>
            public void updateMessageWriteFinish()
            {
                // messageLabel_ is null until the first setupMessageMember, so an early call does
                // nothing.
                if (messageLabel_ != null)
                {
                    messageLabel_.text = messageText_;
                    messageNextImage_.alpha = 1f; // 次へ矢印表示
                }
            }

            /// <summary>
            /// メッセージ速度更新
            /// </summary>
            /// <param name="speedCategory">速度区分</param>
            public void updateMessageSpeed(MessageData.MessageSpeedCategory speedCategory)
            {
                // Fast, Normal and Slow read entries 0, 1 and 2 of kDefaultMessageSpeed, used as
                // the seconds waited per step. Any other category keeps the current speed.
                switch (speedCategory)
                {
                    case MessageData.MessageSpeedCategory.Fast:
                        messageSpeed_ = MessageData.kDefaultMessageSpeed[0];
                        break;
                    case MessageData.MessageSpeedCategory.Normal:
                        messageSpeed_ = MessageData.kDefaultMessageSpeed[1];
                        break;
                    case MessageData.MessageSpeedCategory.Slow:
                        messageSpeed_ = MessageData.kDefaultMessageSpeed[2];
                        break;
                }
            }

            /// <summary>
            /// メッセージ文字表示
            /// </summary>
            /// <returns>コルーチン</returns>
            private IEnumerator messageWriter()
            {
                int messageTextCount = 0;
                // The loop ends once the label is as long as the full text. Setting the full text
                // through updateMessageWriteFinish in the middle of a reveal ends it at the next
                // check.
                while (messageLabel_.text.Length < messageText_.Length)
                {
                    if (IsCoroutineStop_)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    else
                    {
                        char charTemp = messageText_[messageTextCount];
                        // A '[' advances the index to the next ']', so a whole bracketed ruby tag
                        // appears in one step. For example, "[x]y" shows "[x]" first, then "[x]y".
                        if (charTemp == '[')
                        {
                            // ルビタグは一文字分と見なす
                            while (true)
                            {
                                messageTextCount++;
                                charTemp = messageText_[messageTextCount];
                                if (charTemp == ']')
                                {
                                    break;
                                }
                            }
                        }
                        // A backslash advances three characters in total, the backslash and the
                        // two after it, so they appear together.
                        if (charTemp == '\\')
                        {
                            // 改行タグは二文字分と見なす
                            messageTextCount += 2;
                        }
                        messageTextCount++;

                        // The label always shows a prefix of the source text, so a bracket tag or
                        // backslash group is not cut in the middle.
                        messageLabel_.text = messageText_.Substring(0, messageTextCount);

                        // Each step waits messageSpeed_ seconds. For example, a 30-step message at
                        // 0.05 s per step takes about 1.5 s.
                        yield return new WaitForSeconds(messageSpeed_);
                    }
                }

                updateMessageWriteFinish();
            }

            /// <summary>
            /// メッセージ変数セットアップ
            /// </summary>
            /// <param name="data">メッセージデータ</param>
            private void setupMessageMember(MessageData data)
            {
                // The label is cleared before the text is stored. Since the writer compares the
                // label's length with the text's, starting from empty makes it type from the first
                // character.
                GameObject messageNowObj = messageObj_.transform.FindChild("message1").gameObject;
                messageNowObj.SetActive(true);
                
                GameObject textObj = messageNowObj.transform.FindChild("txt").gameObject;
                messageLabel_ = textObj.GetComponent<UILabel>();
                messageLabel_.text = string.Empty;

                GameObject nextImageObj = messageNowObj.transform.FindChild("ui_adv_message_next").gameObject;
                nextImageObj = nextImageObj.transform.FindChild("ui_adv_message_next").gameObject;
                // The next arrow is the nested child of the same name. It is not hidden here; the
                // scroll controller sets its alpha to 0 after each scroll.
                messageNextImage_ = nextImageObj.GetComponent<UI2DSprite>();

                messageText_ = data.Message_;
            }
        }

    }
}
