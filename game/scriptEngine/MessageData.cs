/*
 * Handles message commands: showing a line of dialogue, changing message speed and clearing the
 * message box. initData stores the speaker name and text for Message and MessageAuto rows, or
 * parses a speed name for MessageSpeed rows, with Normal as the default. run fetches four
 * controllers by tag. For a message it blocks the script, picks the mini character's side,
 * substitutes the player name, records the line in the back log, and chains the box scroll
 * coroutine into the text coroutine. Only MessageAuto advances the script itself when the text
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using game.data;

namespace game.scriptEngine
{
    public class MessageData : ScenarioData.Data
    {
        #region Public変数:

        public string Name_ { get { return name_; } }
        public string Message_ { get { return message_; } }
        public MessageSpeedCategory SpeedCategory_ { get { return speedCategory_; } }

        #endregion

        #region 列挙型:

        public enum MessageSpeedCategory
        {
            _NONE_,
            Fast,
            Normal,
            Slow,

        }

        #endregion
        #region SerializeField変数

        [SerializeField]
        private string name_;
        [SerializeField]
        private string message_;
        [SerializeField]
        private MessageSpeedCategory speedCategory_;

        #endregion

        #region 定数:

        /// <summary>
        /// Order matters: run casts entries 0 to 3 to the mini character, back log, scroll and
        /// message controllers by position.
        /// </summary>
        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "MiniChara",
            "BackLog",
            "MessageBoxScroll",
            "Message"
        });
        public static readonly float[] kDefaultMessageSpeed = { 0.02f, 0.05f, 0.1f };

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            name_ = string.Empty;
            message_ = string.Empty;
            // Normal is set for every row, so message rows carry Normal even though they never
            // read the speed column.
            speedCategory_ = MessageSpeedCategory.Normal;

            // MessageBoxDelete rows match neither branch and keep the empty name and text.
            if (data.command_ == ScenarioData.CommandCategory.Message ||
                data.command_ == ScenarioData.CommandCategory.MessageAuto)
            {
                name_ = data.param1_;
                message_ = data.message_;
            }
            else if (data.command_ == ScenarioData.CommandCategory.MessageSpeed)
            {
                Type enumType;

                enumType = typeof(MessageSpeedCategory);
                // Speed names match exactly, so "Fast" parses while "fast" is logged and Normal
                // remains.
                if (Enum.IsDefined(enumType, data.param1_))
                {
                    speedCategory_ = (MessageSpeedCategory)Enum.Parse(enumType, data.param1_);
                }
                else
                {
                    Debug.LogError("Enum変換に失敗しました:MessageSpeedCategory");
                    Debug.LogError("column = " + data.param1_);
                }
            }
        }

        public override void run(ScriptEngine engine)
        {
            List<string> tagList = new List<string>();
            foreach (string tag in kControllerTag)
            {
                tagList.Add(tag);
            }
            Dictionary<string, ControllerBase> controllerList = engine.getCommandController(tagList.ToArray());
            MiniCharaController miniChara = (MiniCharaController)controllerList[tagList[0]];
            BackLogController backLogController = (BackLogController)controllerList[tagList[1]];
            MessageBoxScrollController messageBoxScrollController = (MessageBoxScrollController)controllerList[tagList[2]];
            MessageDataController messageController = (MessageDataController)controllerList[tagList[3]];

            switch (command_)
            {
                case ScenarioData.CommandCategory.Message:
                case ScenarioData.CommandCategory.MessageAuto:
                    engine.IsStop_ = true;
                    // Left is used when the speaker has no mini character to take a position from.
                    MiniCharaData.MiniCharaPositionCategory position = MiniCharaData.MiniCharaPositionCategory.Left;
                    MiniCharaController.MiniChara miniNowChara = miniChara.getMiniChara(Name_);
                    if (miniNowChara != null)
                    {
                        // ミニキャラを発見したら座標を取得
                        position = miniNowChara.posCategory_;
                    }

                    // The placeholder is replaced with the player's name before the back log
                    // receives the line, so the log shows the substituted text; message_ itself is
                    // overwritten.
                    message_ = message_.Replace ("【主人公】", PlayerParam.instance ().GetName ());
                    backLogController.update(this);
                    // The text coroutine starts only from the scroll coroutine's callback, so
                    // WaitCount_ is raised after scrolling ends rather than before it.
                    engine.StartCoroutine(messageBoxScrollController.updateCoroutine(this, position, () =>
                        {
                            engine.WaitCount_++;
                            engine.StartCoroutine(messageController.updateCoroutine(this, engine, () =>
                                {
                                    engine.IsStop_ = false;
                                    engine.WaitCount_--;
                                    // For a plain Message this callback only clears IsStop_ and
                                    // lowers WaitCount_, leaving the script index where it is.
                                    if (command_ == ScenarioData.CommandCategory.MessageAuto)
                                    {
                                        engine.goNextScriptIndex();
                                    }
                                }));
                        }));
                    break;
                case ScenarioData.CommandCategory.MessageSpeed:
                    // A speed change applies at once and does not hold the script.
                    messageController.updateMessageSpeed(SpeedCategory_);
                    engine.goNextScriptIndex();
                    break;
                case ScenarioData.CommandCategory.MessageBoxDelete:
                    // Clearing the box is immediate and the next command follows straight away.
                    messageBoxScrollController.reset();
                    engine.goNextScriptIndex();
                    break;
            }
        }
        #endregion
    }
}
