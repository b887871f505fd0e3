/*
 * Drives background music from script data through three callbacks given to init: play at a
 * volume, stop, and set the volume. update starts a defined track at once for QuickIn and stops
 * the music for any other switch. updateCoroutine plays a defined track and fades it in or out
 * over four seconds. Track paths and base volumes come from the table passed to initDefine, which
 * has to be set before either update runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using game.common;
using game.util;

namespace game.scriptEngine
{
	public class BGMDataController : ControllerBase {
		public															const string kTag = "BGM";

		private Action<string, float> playFunc_ = null;
		private Action stopFunc_ = null;
		private Action<float> volumeFunc_ = null;

		private Dictionary<string, DefineBGMData.Param> defineBGM_ = null;
		
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}
		public void init(Action<string, float> playFunc, Action stopFunc,  Action<float> volumeFunc){
			playFunc_ = playFunc;
			stopFunc_ = stopFunc;
			volumeFunc_ = volumeFunc;
			tag_ = kTag;
			
			reset();
		}

		public void initDefine(Dictionary<string, DefineBGMData.Param> define){
			defineBGM_ = define;
		}
		
		public void update(BGMData data){
			if ( data.BgmSwitch_ == BGMData.BGMSwitchCategory.QuickIn ){
				if (defineBGM_.ContainsKey(data.Name_)){
					DefineBGMData.Param param = defineBGM_[data.Name_];
					string name = param.path_;
					// Scales the defined volume by the saved BGM setting out of 5; a base of 0.8
					// with setting 3 plays at 0.8 * 3/5 = 0.48. A name missing from the table
					// plays nothing and leaves the current music running.
					float volume = param.volume_ * ( ISingleton<game.save.SaveData>.instance().bgm / (float)5 );
					playFunc_( name, volume);
				}
			}else{
				stopFunc_();
			}
		}

		/// <summary>
		/// Fades over four seconds. A FadeIn starts at volume 0 and ends at full volume; any other
		/// switch fades out and then stops. An unknown name plays nothing and onDone is called
		/// at once.
		/// </summary>
		public IEnumerator updateCoroutine(BGMData data, Action onDone){
			if (defineBGM_.ContainsKey(data.Name_)){
				DefineBGMData.Param param = defineBGM_[data.Name_];
				string name = param.path_;
				float volume = param.volume_ * ( ISingleton<game.save.SaveData>.instance().bgm / (float)5 );
				// Both fades start the track at volume 0; the loop then sets the volume each frame
				// through volumeFunc_.
				playFunc_( name,0);
				float maxTime = 4f;
				float nowTime = maxTime;
				while ( nowTime > 0f ){
					// While paused, nowTime does not drop, so the fade resumes where it stopped.
					if (IsCoroutineStop_){
						yield return new WaitForEndOfFrame();
					}else{
						float easingTime = Easing.time( nowTime ,maxTime );
						// t is kept at or above float.Epsilon; how it moves over time depends on
						// Easing.
						float t = Mathf.Max( float.Epsilon, Easing.ease( easingTime ) );				
						if ( data.BgmSwitch_ == BGMData.BGMSwitchCategory.FadeIn ){
							volumeFunc_( volume*t);
						}else{
							volumeFunc_( volume*(1f-t));
						}
						nowTime -= Time.deltaTime;
						yield return new WaitForEndOfFrame();
					}
				}
				
				// After the loop the volume is set to its exact end value; a fade-out also stops
				// the track.
				if ( data.BgmSwitch_ == BGMData.BGMSwitchCategory.FadeIn ){
					volumeFunc_( volume );
				}else{
					volumeFunc_( 0f );
					stopFunc_();
				}
				if ( onDone != null ){
					onDone();
				}	
			}else if ( onDone != null ){
				onDone();
			}
		}

		/// <summary>
		/// Clears the pause flag so paused coroutines continue.
		/// </summary>
		override public void reset(){
			IsCoroutineStop_ = false;
		}
	}

}
