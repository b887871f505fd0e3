/*
 * Turns one scenario row into a character command and applies it through the controller registered
 * under "Chara". initData always takes the character name from param1_ and resets most other
 * fields. If param2_ is present, it routes by command to one parser, which reads param2_ as an
 * enum name and, for moves and switches, reads further optional numeric columns. run handles three
 * timing patterns. A switch blocks the script and advances only when its coroutine finishes. A
 * move runs in a coroutine while the script advances at once. Position, face and emotion changes
 * apply immediately. WaitCount_ is raised for each coroutine and lowered in its callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class CharaData : ScenarioData.Data
    {
        #region Public変数：

        public string Name_ { get { return name_; } }
        public int CharaId_ { get { return charaId_; } }
        public CharaPositionCategory Position_ { get { return position_; } }
        public CharaFaceCategory Face_ { get { return face_; } }
        public CharaEmotionCategory Emotion_ { get { return emotion_; } }
        public CharaMoveCategory Move_ { get { return move_; } }
        public CharaSwitchCategory Switch_ { get { return switch_; } }
        public float SwitchTime
        {
            get { return switchTime; }
        }
        public int MoveCount_ { get { return moveCount_; } }
        public int MoveLength_ { get { return moveLength_; } }
        public float MoveTime_ { get { return moveTime_; } }

        #endregion

        #region 列挙型：

        /// <summary>
        /// Position, face, emotion and move categories all start with _NONE_, which initData stores
        /// before parsing, so a field that was not parsed reads as _NONE_.
        /// </summary>
        public enum CharaPositionCategory
        {
            _NONE_,
            Center,
            Right,
            Left,
        }
        public enum CharaFaceCategory
        {
            _NONE_,
            FaceA,
            FaceB,
            FaceC,
        }

        /// <summary>
        /// Emotion marks shown on a character; parsed only from CharaEmotion rows.
        /// </summary>
        public enum CharaEmotionCategory
        {
            _NONE_,

            Heart,
            Ikari,
            Onpu,
            Surprise,
            Sweat,
            Clear,
        }

        /// <summary>
        /// Axis choice for CharaMove rows, mirroring the background move categories.
        /// </summary>
        public enum CharaMoveCategory
        {
            _NONE_,
            X,
            Y,
            Mix,
        }

        /// <summary>
        /// Parsed only from CharaSwitch rows, whose run branch holds the script until the
        /// transition coroutine ends.
        /// </summary>
        public enum CharaSwitchCategory
        {
            _NONE_,
            FadeIn,
            FadeOut,
            QuickIn,
            QuickOut,
        }

        #endregion
        #region SerializeField変数:
        [SerializeField]
        private string name_;
        [SerializeField]
        private int charaId_;
        [SerializeField]
        private CharaPositionCategory position_;
        [SerializeField]
        private CharaFaceCategory face_;
        [SerializeField]
        private CharaEmotionCategory emotion_;
        [SerializeField]
        private CharaMoveCategory move_;
        [SerializeField]
        private CharaSwitchCategory switch_;
        [SerializeField]
        private float switchTime;
        [SerializeField]
        private int moveCount_;
        [SerializeField]
        private int moveLength_;
        [SerializeField]
        private float moveTime_;

        #endregion

        #region 定数:

        /// <summary>
        /// A switch lasts 2 when param3_ is empty; the move defaults are the same values BgData
        /// uses.
        /// </summary>
        private const float kDefaultSwitchTime = 2f;
        private const int kDefaultMoveCount = 3;
        private const int kDefaultMoveLength = 30;
        private const float kDefaultMoveTime = 1f;
        /// <summary>
        /// Entry 0 must stay "Chara" because run casts controllerList[tagList[0]] to
        /// CharaDataController.
        /// </summary>
        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "Chara"
        });

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            // The name is taken before any validation, so even a row with an empty param2_ keeps
            // it.
            name_ = data.param1_;
            charaId_ = 0;
            position_ = CharaPositionCategory._NONE_;
            face_ = CharaFaceCategory._NONE_;
            emotion_ = CharaEmotionCategory._NONE_;
            move_ = CharaMoveCategory._NONE_;
            switchTime = kDefaultSwitchTime;
            moveCount_ = kDefaultMoveCount;
            moveLength_ = kDefaultMoveLength;
            moveTime_ = kDefaultMoveTime;

            // param2_ carries the category name for every command this class parses; when it is
            // empty, an error is logged and the fields keep the defaults just set.
            if (data.param2_ != string.Empty)
            {
                // Only one parser runs per row, so fields belonging to other commands keep their
                // defaults; an unlisted command runs none.
                if (data.command_ == ScenarioData.CommandCategory.CharaPosition)
                {
                    initCharaPosition(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.CharaFace)
                {
                    initCharaFace(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.CharaEmotion)
                {
                    initCharaEmotion(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.CharaMove)
                {
                    initCharaMove(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.CharaSwitch)
                {
                    initCharaSwitch(data);
                }
            }
            else
            {
                Debug.LogError("columns[2]が空です：charaData");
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
            CharaDataController charaController = (CharaDataController)controllerList[tagList[0]];

            switch (command_)
            {
                case ScenarioData.CommandCategory.CharaSwitch:
                    // IsStop_ is set before the coroutine starts and cleared in its callback, so
                    // the script is held until the transition finishes.
                    engine.IsStop_ = true;
                    engine.WaitCount_++;
                    engine.StartCoroutine(charaController.updateCoroutine(this, engine, () =>
                        {
                            engine.IsStop_ = false;
                            engine.WaitCount_--;
                            // Advancing happens only here, after the flag and counter are
                            // restored, so the next command starts only once the switch has
                            // completed.
                            engine.goNextScriptIndex();
                        }));
                    break;
                case ScenarioData.CommandCategory.CharaMove:
                    // Same counter pattern as BgMove: raised now, lowered when the move coroutine
                    // reports completion.
                    engine.WaitCount_++;
                    engine.StartCoroutine(charaController.updateCoroutine(this, engine, () =>
                        {
                            engine.WaitCount_--;
                        }));
                    // The index advances right away, so later commands run while the character is
                    // still moving.
                    engine.goNextScriptIndex();
                    break;
                case ScenarioData.CommandCategory.CharaPosition:
                case ScenarioData.CommandCategory.CharaFace:
                case ScenarioData.CommandCategory.CharaEmotion:
                    // These three commands are applied immediately with no coroutine, so the wait
                    // counter and stop flag are untouched.
                    charaController.update(this);
                    engine.goNextScriptIndex();
                    break;
            }
        }
        #endregion

        #region Private関数

        /// <summary>
        /// キャラの位置用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initCharaPosition(ScenarioData.CommandData data)
        {
            Type enumType = typeof(CharaPositionCategory);
            // Names match exactly and case-sensitively; "Left" sets the position, while "left" is
            // logged and position_ stays _NONE_.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                position_ = (CharaPositionCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:CharaPositionCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }

        /// <summary>
        /// キャラの顔用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initCharaFace(ScenarioData.CommandData data)
        {
            Type enumType = typeof(CharaFaceCategory);
            // Same name-only match as the position parser; a failure leaves face_ at _NONE_.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                face_ = (CharaFaceCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:CharaFaceCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }

        /// <summary>
        /// キャラの表情用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initCharaEmotion(ScenarioData.CommandData data)
        {
            Type enumType = typeof(CharaEmotionCategory);
            // A failed match leaves emotion_ at _NONE_ and logs the bad column.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                emotion_ = (CharaEmotionCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:CharaEmotionCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }

        private void initCharaMove(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(CharaMoveCategory);
            // Unlike BgData, the move category sits in param2_, so the optional numeric columns
            // shift one place to param3_ through param5_.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                move_ = (CharaMoveCategory)Enum.Parse(enumType, data.param2_);

                // With param2_ "Y", param3_ "5" and param4_ and param5_ empty, the result is Y
                // with count 5, length 30 and time 1.
                if (data.param3_ != string.Empty) 
                {
                    if (!int.TryParse(data.param3_, out moveCount_))
                    {
                        Debug.LogError("Int変換に失敗しました");
                        Debug.LogError("column = " + data.param3_);
                    }
                }
                if (data.param4_ != string.Empty)
                {
                    if (!int.TryParse(data.param4_, out moveLength_))
                    {
                        Debug.LogError("Int変換に失敗しました");
                        Debug.LogError("column = " + data.param4_);
                    }
                }
                if (data.param5_ != string.Empty)
                {
                    if (!float.TryParse(data.param5_, out moveTime_))
                    {
                        Debug.LogError("Float変換に失敗しました");
                        Debug.LogError("column = " + data.param5_);
                    }
                }
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:CharaMoveCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }

        private void initCharaSwitch(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(CharaSwitchCategory);
            // The time column is checked only after the category parses; an unknown category skips
            // param3_ entirely.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                switch_ = (CharaSwitchCategory)Enum.Parse(enumType, data.param2_);
                // An empty param3_ keeps the 2 set in initData, while "0.5" makes the switch last
                // 0.5.
                if (data.param3_ != string.Empty)
                {
                    if (!float.TryParse(data.param3_, out switchTime))
                    {
                        Debug.LogError("Float変換に失敗しました");
                        Debug.LogError("column = " + data.param3_);
                    }
                }
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:CharaSwitchCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }
        #endregion
    }
}
