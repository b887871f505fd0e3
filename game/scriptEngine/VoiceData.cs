/*
 * Plays a voice clip. initData keeps the name from param1_ without any check. run hands itself to
 * the "Voice" controller and moves on to the next command at once, without touching IsStop_ or
 * WaitCount_.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class VoiceData : ScenarioData.Data
    {
        #region Public変数:

        public string Name_ { get { return name_; } }

        #endregion

        #region SerializeField変数:

        [SerializeField]
        private string name_;

        #endregion

        #region 定数:

        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "Voice"
        });

        #endregion

        #region 関数:

        public override void initData(ScenarioData.CommandData data)
        {
            // No empty check, so an empty param1_ is passed to the controller as it is.
            name_ = data.param1_;
        }

        public override void run(ScriptEngine engine)
        {
            List<string> tagList = new List<string>();
            foreach (string tag in kControllerTag)
            {
                tagList.Add(tag);
            }
            Dictionary<string, ControllerBase> controllerList = engine.getCommandController(tagList.ToArray());
            VoiceDataController voiceController = (VoiceDataController)controllerList[tagList[0]];
            voiceController.update(this);
            engine.goNextScriptIndex();
        }
        #endregion
    }
}
