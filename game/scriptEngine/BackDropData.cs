/*
 * Parses a backdrop row's first column into a colour category. When run, it hands itself to the
 * controller registered under "BackDrop" and advances the script index at once, with no waiting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
	public class BackDropData : ScenarioData.Data
	{
		[SerializeField]
		private BackDropCategory backDrop_;
	
		public BackDropCategory BackDrop_ {
			get {
				return backDrop_;
			}
		}
		
		private static readonly ReadOnlyCollection<string> kControllerTag =
			Array.AsReadOnly(new[]{"BackDrop"});
		
		public override void initData(ScenarioData.CommandData data)
		{
			backDrop_ = BackDropCategory._NONE_;
			
			// column[1]はバックドロップのブレンド
			if (data.param1_ != string.Empty) {
				Type type = typeof(BackDropCategory);
				
				if (Enum.IsDefined(type, data.param1_)) {
					backDrop_ = (BackDropCategory)Enum.Parse(type, data.param1_);
				}
			} else {
				Debug.LogError("columns[1]が空です：BackDropData");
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
			
			// The indexer needs the "BackDrop" key to be present, and the cast needs the
			// registered object to be a BackDropDataController.
			BackDropDataController backDropDataController = (BackDropDataController)controller[target[0]];
			
			backDropDataController.update(this);
			
			engine.goNextScriptIndex();
		}

		public enum BackDropCategory
		{
			_NONE_ = 0,
			Black,
			White,
		}
	}
}
