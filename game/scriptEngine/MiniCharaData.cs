/*
 * Turns one scenario row into a small-portrait command and hands it to the MiniChara controller.
 * initData must run first: it resets every field, then picks the one parser that matches the
 * command. Each parser reads column 2 as a name from its enum, logging an error and keeping _NONE_
 * when the name is not defined. run then looks up the controller by its tag, passes this instance
 * so the controller can read the getters, and advances the script in the same call, so no portrait
 * command waits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    /// <summary>
    /// Command data for small portraits: column 1 is the name, column 2 the position, draw order or
    /// show and hide value.
    /// </summary>
    public class MiniCharaData : ScenarioData.Data
    {
        #region Public変数:

        public string Name_ { get { return name_; } }
        public int CharaId_ { get { return charaId_; } }
        public MiniCharaPositionCategory Position_ { get { return position_; } }
        public MiniCharaPrioCategory Prio_ { get { return prio_; } }
        public MiniCharaSwitchCategory Switch_ { get { return switch_; } }

        #endregion

        #region 列挙型:

        /// <summary>
        /// MessageData reads a found portrait's position of this type to place the message box
        /// scroll, and uses Left when no portrait has the speaker's name.
        /// </summary>
        public enum MiniCharaPositionCategory
        {
            _NONE_,
            Center,
            Right,
            Left,
        }
        public enum MiniCharaPrioCategory
        {
            _NONE_,
            Center,
            Back,
            Front,
        }
        /// <summary>
        /// Only instant show and hide kinds exist here, unlike the character switch, which also has
        /// fades.
        /// </summary>
        public enum MiniCharaSwitchCategory
        {
            _NONE_,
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
        private MiniCharaPositionCategory position_;
        [SerializeField]
        private MiniCharaPrioCategory prio_;
        [SerializeField]
        private MiniCharaSwitchCategory switch_;

        #endregion

        #region 定数

        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "MiniChara"
        });
        #endregion

        #region 関数:

        /// <summary>
        /// Every field is reset first, so only the one field matching the command is set from the
        /// row.
        /// </summary>
        public override void initData(ScenarioData.CommandData data)
        {
            // The name is copied with no empty check, so a row with an empty column 1 still
            // reaches the controller, with an empty name.
            name_ = data.param1_;
            // charaId_ is always 0; no column fills it.
            charaId_ = 0;
            position_ = MiniCharaPositionCategory._NONE_;
            prio_ = MiniCharaPrioCategory._NONE_;
            switch_ = MiniCharaSwitchCategory._NONE_;

            // Column 2 is required; when it is empty the controller still gets a row whose fields
            // are all _NONE_.
            if (data.param2_ != string.Empty)
            {
                // A command other than these three leaves position, draw order and switch all at
                // _NONE_, and column 2 is ignored.
                if (data.command_ == ScenarioData.CommandCategory.MiniCharaPosition)
                {
                    initMiniCharaPosition(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.MiniCharaPrio)
                {
                    initMiniCharaPrio(data);
                }
                else if (data.command_ == ScenarioData.CommandCategory.MiniCharaSwitch)
                {
                    initMiniCharaSwitch(data);
                }
            }
            else
            {
                Debug.LogError("columns[2]が空です：miniChara");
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
            // The cast assumes the controller registered under "MiniChara" is a
            // MiniCharaController; any other type throws InvalidCastException.
            MiniCharaController miniCharController = (MiniCharaController)controllerList[tagList[0]];
            // Every portrait command applies at once and the script moves on in the same call.
            miniCharController.update(this);
            engine.goNextScriptIndex();
        }
        #endregion

        #region Private関数:

        /// <summary>
        /// ミニキャラの位置用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initMiniCharaPosition(ScenarioData.CommandData data)
        {
            Type enumType = typeof(MiniCharaPositionCategory);
            // Enum.IsDefined matches names case-sensitively, so "left" fails while "Left" passes;
            // "_NONE_" also passes, since it is a defined name.
            if (Enum.IsDefined(enumType, data.param2_))
            {
                position_ = (MiniCharaPositionCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:MiniCharaPositionCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }
        /// <summary>
        /// Follows the same pattern as the position parser but writes only prio_; the other two
        /// fields stay at the _NONE_ set in initData.
        /// </summary>
        private void initMiniCharaPrio(ScenarioData.CommandData data)
        {
            Type enumType = typeof(MiniCharaPrioCategory);
            if (Enum.IsDefined(enumType, data.param2_))
            {
                prio_ = (MiniCharaPrioCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:MiniCharaPrioCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }
        /// <summary>
        /// Writes only switch_; for example, column 2 "QuickOut" gives QuickOut, while "FadeOut",
        /// which is valid for characters, is not defined here and logs an error.
        /// </summary>
        private void initMiniCharaSwitch(ScenarioData.CommandData data)
        {
            Type enumType = typeof(MiniCharaSwitchCategory);
            if (Enum.IsDefined(enumType, data.param2_))
            {
                switch_ = (MiniCharaSwitchCategory)Enum.Parse(enumType, data.param2_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:MiniCharaSwitchCategory");
                Debug.LogError("column = " + data.param2_);
            }
        }
        #endregion
    }
}
