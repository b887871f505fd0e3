/*
 * Turns a BGM script row into a track name and a switch mode. When run, it fetches the controller
 * registered under the "BGM" tag from the engine. Fades start a coroutine that keeps the engine's
 * wait count raised until the controller calls back, while quick switches are applied at once.
 * Every call to run then advances the script index straight away, whichever mode was parsed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
	public class BGMData : ScenarioData.Data {
		[SerializeField]
		private string name_;
		[SerializeField]
		private BGMSwitchCategory bgmSwitch_;
		
		public string Name_ {
			get {
				return name_;
			}
		}
		
		public BGMSwitchCategory BgmSwitch_ {
			get {
				return bgmSwitch_;
			}
		}
		
		private static readonly ReadOnlyCollection<string> kControllerTag =
			Array.AsReadOnly(new[]{"BGM"});
		
		public override void initData(ScenarioData.CommandData data)
		{
			name_ = data.param1_;
			bgmSwitch_ = BGMSwitchCategory._NONE_;
			
			Type type = typeof(BGMSwitchCategory);
			
			// The second column must spell a member name exactly, since Enum.IsDefined compares
			// names case-sensitively. An unmatched value leaves _NONE_ and logs the bad column.
			if (Enum.IsDefined(type, data.param2_)) {
				bgmSwitch_ = (BGMSwitchCategory)Enum.Parse(type, data.param2_);
			} else {
				Debug.LogError("Enum変換に失敗しました:BGMSwitchCategory");
				Debug.LogError("column = " + data.param2_);
			}
		}
			
		public override void run(ScriptEngine engine)
		{
			// 前のcontrollerが生きてくれないといけない
			List<string> target = new List<string>();
			
			// 参照するControllerのTagを記入。
			foreach (var tag in kControllerTag)
			{
				target.Add(tag);
			}

			// 参照するcontrollerのリストを取得
			Dictionary<string, ControllerBase> controller = engine.getCommandController(target.ToArray());
			
			// target[0] is the only tag, "BGM", so the cast requires that the engine registered a
			// BGMDataController under that key.
			BGMDataController bgmController = (BGMDataController)controller[target[0]];
			
			switch (bgmSwitch_) {
			case BGMSwitchCategory.FadeIn:
			case BGMSwitchCategory.FadeOut:
				// 音が鳴り終わるまで待つ　但し、音が鳴らなくても次に進む
				engine.WaitCount_++;
				engine.StartCoroutine(bgmController.updateCoroutine(this, () => {
					engine.WaitCount_--;
				}));
				break;
			case BGMSwitchCategory.QuickIn:
			case BGMSwitchCategory.QuickOut:
				bgmController.update(this);
				break;
			}
			
			// _NONE_ matches no case, so a row whose mode failed to parse makes no controller call
			// but still advances.
			engine.goNextScriptIndex();
		}

		public enum BGMSwitchCategory
		{
			_NONE_ = 0,
			FadeIn,
			FadeOut,
			QuickIn,
			QuickOut,
		}
	}
}
