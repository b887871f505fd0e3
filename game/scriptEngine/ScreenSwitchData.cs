/*
 * Turns one scenario row into a screen transition or a curtain colour setting for the ScreenSwitch
 * controller. initData resets kind and colour to _NONE_ and the duration to 1 second. By command,
 * it then parses from column 1 either the transition kind, with an optional duration, or the
 * colour. run looks up the controller by its tag: a transition plays through a coroutine that
 * holds the script until its callback, while a colour is handed over at once. Because of the
 * reset, a ScreenSwitch row's own colour is always _NONE_, and a ScreenSwitchColor row's duration
 * is always 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    /// <summary>
    /// Command data for screen transitions and for the colour used by the curtain transitions.
    /// </summary>
    public class ScreenSwitchData : ScenarioData.Data
    {
        #region Public変数:

        public ScreenSwitchCategory ScreenSwitch_ { get { return screenSwitch_; } }
        public ScreenSwitchColorCategory ScreenSwitchColor_ { get { return screenSwitchColor_; } }
        public float ScreenSwitchTime_ { get { return screenSwitchTime_; } }

        #endregion

        #region 列挙型:
            /// <summary>
            /// _NONE_ stays when column 1 names no kind; Enum.IsDefined is case-sensitive, so
            /// "fadein" is rejected while "FadeIn" is accepted.
            /// </summary>
            public enum ScreenSwitchCategory
            {
                _NONE_,
                FadeIn,
                FadeOut,
                CutIn,
                CutOut,
                CurtainIn,
                CurtainOut,
            }

            public enum ScreenSwitchColorCategory
            {
                _NONE_,
                Black,
                White,
            }

        #endregion

        #region 定数:

        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "ScreenSwitch"
        });

        #endregion

        #region SerializeField変数:

        [SerializeField]
        private ScreenSwitchCategory screenSwitch_;
        [SerializeField]
        private ScreenSwitchColorCategory screenSwitchColor_;
        [SerializeField]
        private float screenSwitchTime_;

        /// <summary>
        /// Duration in seconds used when column 2 of ScreenSwitch is empty.
        /// </summary>
        float kDefaultScreenSwitchTime = 1f;

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            screenSwitch_ = ScreenSwitchCategory._NONE_;
            screenSwitchColor_ = ScreenSwitchColorCategory._NONE_;
            // The default is read from the instance field, so every call starts from the 1 second
            // duration, whatever the previous row held.
            screenSwitchTime_ = kDefaultScreenSwitchTime;

            // Column 1 is required for both commands.
            if (data.param1_ != string.Empty)
            {
                // Only the two screen commands are handled; for any other command all three fields
                // keep the values just reset.
                if (data.command_ == ScenarioData.CommandCategory.ScreenSwitch)
                {
                    initScreenSwitch(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.ScreenSwitchColor)
                {
                    initScreenSwitchColor(data);
                }
            }
            else
            {
                Debug.LogError("columns[1]が空です：screenSwitch");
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
            // The cast assumes the controller under "ScreenSwitch" is a ScreenSwitchController;
            // any other type throws InvalidCastException.
            ScreenSwitchController screenSwitchController = (ScreenSwitchController)controllerList[tagList[0]];
            switch (command_)
            {
                case ScenarioData.CommandCategory.ScreenSwitch:
                    // A transition stops the script until its coroutine calls back; only then is
                    // the wait cleared and the next row run.
                    engine.IsStop_ = true;
                    // The counter is raised before the coroutine starts, and the callback lowers
                    // it by exactly one, so each transition adds and removes one wait.
                    engine.WaitCount_++;
                    engine.StartCoroutine(screenSwitchController.updateCoroutine(this, engine, () =>
                        {
                            engine.IsStop_ = false;
                            engine.WaitCount_--;
                            // The stop and the wait are restored before the index moves on, so the
                            // next row begins with them as they stood before this transition.
                            engine.goNextScriptIndex();
                        }));
                    break;
                case ScenarioData.CommandCategory.ScreenSwitchColor:
                    // Setting the colour applies at once and does not wait.
                    screenSwitchController.update(this);
                    engine.goNextScriptIndex();
                    break;
            }
        }
        #endregion
        #region Private関数:
        /// <summary>
        /// 画面切り替え種類用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initScreenSwitch(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(ScreenSwitchCategory);
            if (Enum.IsDefined(enumType, data.param1_))
            {
                screenSwitch_ = (ScreenSwitchCategory)Enum.Parse(enumType, data.param1_);
                // Column 2 is read only after the kind parses; an unknown kind leaves the duration
                // at 1 second even when column 2 holds a number.
                if (data.param2_ != string.Empty)
                {
                    // A bad number sets the duration to 0, not to the 1 second default.
                    if (!float.TryParse(data.param2_, out screenSwitchTime_))
                    {
                        Debug.LogError("Float変換に失敗しました");
                        Debug.LogError("column = " + data.param2_);
                    }
                }
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:ScreenSwitchCategory");
                Debug.LogError("column = " + data.param1_);
            }
        }

        /// <summary>
        /// 幕が上がったり下がったりする背景色の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initScreenSwitchColor(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(ScreenSwitchColorCategory);
            // Column 1 must be exactly Black or White; "_NONE_" also passes, since it is defined,
            // and then leaves the colour unset.
            if (Enum.IsDefined(enumType, data.param1_))
            {
                screenSwitchColor_ = (ScreenSwitchColorCategory)Enum.Parse(enumType, data.param1_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:ScreenSwitchColorCategory");
                Debug.LogError("column = " + data.param1_);
            }
        }
        #endregion
    }
}
