/*
 * Plays a sound effect. initData keeps the name from param1_ and a play count parsed from param2_.
 * run hands itself to the controller registered under "SE" and advances to the next command at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class SEData : ScenarioData.Data
    {
        #region Public変数:

        public string Name_ { get { return name_; } }
        public int PlayCount_ { get { return playCount_; } }

        #endregion

        #region SerializeField変数:

        [SerializeField]
        private string name_;
        [SerializeField]
        private int playCount_;

        #endregion

        #region 定数:

        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "SE"
        });

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            name_ = data.param1_;
            playCount_ = 1;

            // There is no empty check here as in the other classes, so an empty param2_ fails the
            // parse and logs the conversion error too.
            if (!int.TryParse(data.param2_, out playCount_))
            {
                Debug.LogError("Int変換に失敗しました");
                Debug.LogError("column = " + data.param2_);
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
            SEDataController seController = (SEDataController)controllerList[tagList[0]];
            // No coroutine or wait counter is involved, so the script does not wait for the sound.
            seController.update(this);
            engine.goNextScriptIndex();
        }
        #endregion
    }
}
