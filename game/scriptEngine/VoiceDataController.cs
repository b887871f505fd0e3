/*
 * Plays voice lines through the play, stop and query delegates passed to init. Each update first
 * stops the last voice it started if that voice is still playing. It then looks the data's name up
 * in the table supplied by initDefine and plays that entry's path at a volume scaled by the saved
 * voice setting. initDefine must be called before the first update, since the table is not created
 * anywhere else.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using game.common;

namespace game.scriptEngine
{
	public class VoiceDataController : ControllerBase
	{
		public const string kTag = "Voice";
		
		private Action<string, float> playFunc_;
		private Action<string, int> stopFunc_;
		private Predicate<string> isPlayingFunc_;

		private Dictionary<string, DefineVoiceData.Param> defineVoice_;
		private string playVoiceTag_;

		/*****************************************************************/
		// MonoBehaviour
		/*****************************************************************/
		private void Start () {}
		private void Update() {}
		/*****************************************************************/
		
		public void init (Action<string, float> playFunc, Action<string, int> stopFunc, Predicate<string> isPlayingFunc)
		{
			playFunc_ = playFunc;
			stopFunc_ = stopFunc;
			isPlayingFunc_ = isPlayingFunc;
			
			playVoiceTag_ = string.Empty;

			// Debug用
			tag_ = kTag;

			// データベース初期化
			reset();
		}
		
		public void initDefine (Dictionary<string, DefineVoiceData.Param> define)
		{
			defineVoice_ = define;
		}
		
		public void update (VoiceData data)
		{
			// 今鳴ってるボイスを停止
			if (isPlayingFunc_(playVoiceTag_)) {
				stopFunc_(playVoiceTag_, 0);
			}

			if (defineVoice_.ContainsKey(data.Name_)) {
				// 再生するボイスが登録されているか
				DefineVoiceData.Param define = defineVoice_[data.Name_];
				
				string tag = define.path_;
				// The defined volume is scaled by the saved setting divided by 5: a volume of 0.8
				// at setting 5 stays 0.8, and at setting 2 it becomes 0.32.
				float volume = define.volume_ * (ISingleton<save.SaveData>.instance().voice / 5.0f);
				playFunc_(tag, volume);
				
				// The stored tag changes only when something was played; an unregistered name
				// leaves the old tag, which is then checked again on the next update.
				playVoiceTag_ = tag;
			}
		}

		public override void reset()
		{
			IsCoroutineStop_ = false;
		}
	}
}
