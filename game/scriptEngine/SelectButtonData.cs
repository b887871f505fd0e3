/*
 * Shows a set of choice buttons and holds the script until a choice ends it. initData collects up
 * to four button labels. run passes them to the "SelectButton" controller and blocks the engine.
 * runEnd then resets the controller, releases the engine and advances. runEnd has to follow run,
 * since it reverses the IsStop_ and WaitCount_ changes that run made.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
    public class SelectButtonData : ScenarioData.Data
    {
        #region Public変数:

        public List<string> ButtonText_ { get { return buttonText_; } }

        #endregion

        #region SerializeField変数:

        [SerializeField]
        private List<string> buttonText_;

        #endregion

        #region 定数:

        private static readonly ReadOnlyCollection<string> kControllerTag = Array.AsReadOnly(new string[] {
            "SelectButton"
        });

        #endregion

        #region 関数:
        public override void initData(ScenarioData.CommandData data)
        {
            // Labels are taken in order and stop at the first empty column; param1_ "A", param2_
            // empty and param3_ "C" give only ["A"].
            buttonText_ = new List<string>();
            if (data.param1_ != string.Empty) 
            {
                buttonText_.Add(data.param1_);
                if (data.param2_ != string.Empty)
                {
                    buttonText_.Add(data.param2_);
                    if (data.param3_ != string.Empty)
                    {
                        buttonText_.Add(data.param3_);
                        if (data.param4_ != string.Empty)
                        {
                            buttonText_.Add(data.param4_);
                        }
                    }

                }
            }
            else
            {
                // With an empty param1_ the list stays empty and an error is logged.
                Debug.LogError("columns[1]が空です：SelectButtonData");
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
            SelectButtonController selectController = (SelectButtonController)controllerList[tagList[0]];
            selectController.update(this);
            // The index is not advanced here, so the script stays on this command until runEnd.
            engine.IsStop_ = true;
            engine.WaitCount_++;
        }

        public void runEnd(ScriptEngine engine)
        {
            List<string> tagList = new List<string>();
            foreach (string tag in kControllerTag)
            {
                tagList.Add(tag);
            }
            Dictionary<string, ControllerBase> controllerList = engine.getCommandController(tagList.ToArray());
            SelectButtonController selectController = (SelectButtonController)controllerList[tagList[0]];
            // The controller is reset before the engine is released and the next command runs.
            selectController.reset();
            engine.IsStop_ = false;
            engine.WaitCount_--;
            engine.goNextScriptIndex();
        }
        #endregion
    }
}
