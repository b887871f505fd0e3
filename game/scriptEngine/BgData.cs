/*
 * Turns one scenario row into a background command and applies it through the engine. initData
 * first resets every field to its default. For a Bg row it then stores the background name; for a
 * BgMove row it parses a move category plus optional count, length and time columns. run looks up
 * the controller registered under the "Bg" tag. A Bg command updates that controller at once and
 * advances. A BgMove command starts a coroutine and advances immediately, and the engine's
 * WaitCount_ stays raised until the coroutine's callback lowers it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class BgData : ScenarioData.Data
    {
        #region Public変数：

        public string BgName_ { get { return bgName_; } }
        public BgMoveCategory BgMove_ { get { return bgMove_; } }
        public int MoveCount_ { get { return moveCount_; } }
        public int MoveLength_ { get { return moveLength_; } }
        public float MoveTime_ { get { return moveTime_; } }

        #endregion

        #region 列挙型：

        /// <summary>
        /// Axis choice for BgMove rows; _NONE_ is what initData stores before parsing, so it
        /// remains when the row is a Bg row or the name fails to parse.
        /// </summary>
        public enum BgMoveCategory
        {
            _NONE_,
            X,
            Y,
            Mix,
        }

        #endregion
        #region SerializeField変数：
        [SerializeField]
        private string bgName_;
        [SerializeField]
        private BgMoveCategory bgMove_;
        [SerializeField]
        private int moveCount_;
        [SerializeField]
        private int moveLength_;
        [SerializeField]
        private float moveTime_;

        #endregion

        #region 定数：

        /// <summary>
        /// Used when a BgMove row leaves its count, length or time column empty; a Bg row leaves
        /// them at these values too.
        /// </summary>
        private const int kDefaultMoveCount = 3;
        private const int kDefaultMoveLength = 30;
        private const float kDefaultMoveTime = 1f;
        /// <summary>
        /// Tags for the controllers run needs; entry 0 must stay "Bg" because run casts
        /// controllerList[tagList[0]] to BgDataController.
        /// </summary>
        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "Bg"
        });

        #endregion

        #region 関数：

        public override void initData(ScenarioData.CommandData data)
        {
            // Resetting first means a row that fails validation carries no values from an earlier
            // command into run.
            bgName_ = string.Empty;
            bgMove_ = BgMoveCategory._NONE_;
            moveCount_ = kDefaultMoveCount;
            moveLength_ = kDefaultMoveLength;
            moveTime_ = kDefaultMoveTime;

            // param1_ holds the name for Bg and the category for BgMove, so an empty one is logged
            // and all fields keep their defaults.
            if (data.param1_ != string.Empty)
            {
                // Any other command value leaves the defaults in place without logging anything.
                if (data.command_ == ScenarioData.CommandCategory.Bg)
                {
                    initBg(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.BgMove)
                {
                    initBgMove(data);
                }
            }
            else
            {
                Debug.LogError("columns[1]が空です：BgData");
            }
        }

        public override void run(ScriptEngine engine)
        {
            // The read-only tags are copied into a list so they can be passed as an array and
            // reused as dictionary keys.
            List<string> tagList = new List<string>();
            foreach (string tag in kControllerTag)
            {
                tagList.Add(tag);
            }
            Dictionary<string, ControllerBase> controllerList = engine.getCommandController(tagList.ToArray());
            BgDataController bgController = (BgDataController)controllerList[tagList[0]];

            switch (command_)
            {
                case ScenarioData.CommandCategory.Bg:
                    bgController.update(this);
                    engine.goNextScriptIndex();
                    break;
                case ScenarioData.CommandCategory.BgMove:
                    // Raised before the coroutine starts and lowered only in its completion
                    // callback, so the counter shows a move is still running after the script has
                    // moved on.
                    engine.WaitCount_++;
                    engine.StartCoroutine(bgController.updateCoroutine(this, engine, () =>
                    {
                        engine.WaitCount_--;
                    }));
                    // The next command runs straight away while the background keeps moving.
                    engine.goNextScriptIndex();
                    break;
            }
        }
        #endregion

        #region Private関数:

        /// <summary>
        /// 背景用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initBg(ScenarioData.CommandData data)
        {
            bgName_ = data.param1_;
        }
        private void initBgMove(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(BgMoveCategory);
            // Enum.IsDefined with a string matches member names exactly and case-sensitively, so
            // "Mix" passes while "mix" or "3" is logged instead of reaching Enum.Parse.
            if (Enum.IsDefined(enumType, data.param1_))
            {
                bgMove_ = (BgMoveCategory)Enum.Parse(enumType, data.param1_);

                // Each numeric column is optional; with param1_ "X", param2_ and param3_ empty and
                // param4_ "0.5", the result is X with count 3, length 30 and time 0.5.
                if (data.param2_ != string.Empty) 
                {
                    if (!int.TryParse(data.param2_, out moveCount_))
                    {
                        Debug.LogError("Int変換に失敗しました");
                        Debug.LogError("column = " + data.param2_);
                    }
                }
                if (data.param3_ != string.Empty)
                {
                    if (!int.TryParse(data.param3_, out moveLength_))
                    {
                        Debug.LogError("Int変換に失敗しました");
                        Debug.LogError("column = " + data.param3_);
                    }
                }
                if (data.param4_ != string.Empty)
                {
                    if (!float.TryParse(data.param4_, out moveTime_))
                    {
                        Debug.LogError("Float変換に失敗しました");
                        Debug.LogError("column = " + data.param4_);
                    }
                }
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:BgMoveCategory");
                Debug.LogError("column = " + data.param1_);
            }
        }
        #endregion
    }
}
