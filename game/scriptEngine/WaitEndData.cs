/*
 * Scenario command that stops the engine until every other pending wait has finished, then
 * advances it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace game.scriptEngine
{
	/// <summary>
	/// 完了待ち制御をするデータ
	/// </summary>
	public class WaitEndData : ScenarioData.Data
	{
		/// <summary>
		/// 関わるコントローラーのタグ
		/// </summary>
		private static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> kControllerTag = System.Array.AsReadOnly(new string[0]);
		
	    public override void initData(ScenarioData.CommandData data)
	    {
	    }
	
	    public override void run(ScriptEngine engine)
		{
			engine.IsStop_ = true;
			++engine.WaitCount_;
			engine.StartCoroutine(updateWaitEnd(engine));
		}

		private IEnumerator updateWaitEnd( ScriptEngine engine )
		{
			// Its own count is included, so it waits to be the last waiter; with a time wait also
			// running the count is 2, and this loops until that wait decrements it.
			while(engine.WaitCount_ > 1)
			{
				yield return new WaitForEndOfFrame();
			}
			engine.IsStop_ = false;
			--engine.WaitCount_;
			engine.goNextScriptIndex();
		}
	}
}
