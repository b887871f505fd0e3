/*
 * Parses a screen effect name from param1_ and applies it through the "ScreenEffect" controller.
 * That controller also receives the background, character and mini character controllers. The
 * script advances immediately, with no wait counter or stop flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class ScreenEffectData : ScenarioData.Data
    {
        #region Public変数:

        public ScreenEffectCategory ScreenEffect_ { get { return screenEffect_; } }

        #endregion

        #region 列挙型:
        public enum ScreenEffectCategory
        {
            _NONE_,
            Monochrome,
            Sepia,
            Clear,
        }

        #endregion
        #region SerializeField変数:

        [SerializeField]
        private ScreenEffectCategory screenEffect_;

        #endregion

        #region 定数:

        /// <summary>
        /// Order is fixed: run casts entries 0 to 3 by position to the screen effect, background,
        /// character and mini character controllers.
        /// </summary>
        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "ScreenEffect",
            "Bg",
            "Chara",
            "MiniChara"
        });

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            screenEffect_ = ScreenEffectCategory._NONE_;

            // An empty param1_ is logged and the effect stays _NONE_.
            if (data.param1_ != string.Empty)
            {
                initScreenEffect(data);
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
            ScreenEffectController screenEffectController = (ScreenEffectController)controllerList[tagList[0]];
            BgDataController bgController = (BgDataController)controllerList[tagList[1]];
            CharaDataController charaController = (CharaDataController)controllerList[tagList[2]];
            MiniCharaController miniChara = (MiniCharaController)controllerList[tagList[3]];

            // Applied synchronously, so the next command follows straight after.
            screenEffectController.updateScreenEffect(this, bgController, charaController, miniChara);
            engine.goNextScriptIndex();
        }
        #endregion
        #region Private関数:
        /// <summary>
        /// 画面効果用の初期化
        /// </summary>
        /// <param name="data">Data.</param>
        private void initScreenEffect(ScenarioData.CommandData data)
        {
            Type enumType;

            enumType = typeof(ScreenEffectCategory);
            // Names match exactly; "Sepia" parses, while "sepia" is logged and leaves _NONE_.
            if (Enum.IsDefined(enumType, data.param1_))
            {
                screenEffect_ = (ScreenEffectCategory)Enum.Parse(enumType, data.param1_);
            }
            else
            {
                Debug.LogError("Enum変換に失敗しました:ScreenEffectCategory");
                Debug.LogError("column = " + data.param1_);
            }
        }
        #endregion

    }
}
