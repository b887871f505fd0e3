/*
 * Scenario command that stops the engine for a number of seconds parsed from the first parameter,
 * then advances to the next entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace game.scriptEngine
{
	/// <summary>
	/// 時間待ち制御をするデータ
	/// </summary>
	public class WaitTimeData : ScenarioData.Data
	{
		/// <summary>
		/// 関わるコントローラーのタグ
		/// </summary>
		private static readonly System.Collections.ObjectModel.ReadOnlyCollection<string> kControllerTag = System.Array.AsReadOnly(new string[0]);
		
        /// <summary>
        /// 設定テーブル用
        /// </summary>
        [SerializeField]
        private float waitTime_;
        public float WaitTime_   {get {return waitTime_;}}

	    public override void initData(ScenarioData.CommandData data)
	    {
			//float変換
			if(!float.TryParse(data.param1_, out waitTime_)) {
				// On a failed parse TryParse leaves waitTime_ at 0, so the coroutine skips its
				// loop and advances at once.
				Debug.LogError ("Float変換に失敗しました");
				Debug.LogError ("column = " + data.param1_);
			}
	    }
	
	    public override void run(ScriptEngine engine)
		{
			engine.IsStop_ = true;
			++engine.WaitCount_;
			engine.StartCoroutine(updateWaitTime(engine));
		}
		
		private IEnumerator updateWaitTime( ScriptEngine engine )
		{
			float time = WaitTime_;
			while(time > 0.0f)
			{
				// Subtracts each frame's elapsed time; 0.5 seconds at about 60 frames per second
				// takes roughly 30 frames.
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			// Clears the stop flag and its own count before advancing.
			engine.IsStop_ = false;
			--engine.WaitCount_;
			engine.goNextScriptIndex();
		}
	}
}
