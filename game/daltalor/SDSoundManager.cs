/*
 * Singleton MonoBehaviour that drives a native sound library on Android through P/Invoke and plays
 * clips on a fixed pool of ports. Each Port wraps one native bank (the loaded data) and one native
 * sound handle (a playing instance). The first bgmReserved_ ports are kept for BGM and addressed
 * by index. find picks one of the rest for each sound effect, preferring an idle port and
 * otherwise taking over a playing port of equal or lower priority. Clips are looked up by name in
 * clipDatas_, which Start fills from the inspector list and the AudioClipList asset. initialize
 * must succeed before the ports can be used, and the pause, quit and destroy callbacks suspend,
 * resume or release the native system.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace daltalor
{
	/// <summary>
	/// サウンド管理クラス
	/// </summary>
	public class SDSoundManager : MonoBehaviour
    {
		/// <summary> 無効なバンクID </summary>
        private const int kInvalidBankID = 0;
		/// <summary> 無効なサウンドID </summary>
        private const int kInvalidSoundID = 0;
		
		/// <summary> 低優先 </summary>
		public const int kLowPriority = 2;
		/// <summary> 高優先 </summary>
		public const int kHighPriority = 1000;
		
		//--------------------------------------------------

		private static SDSoundManager instance_ = null;
        /// <summary>
        /// Keeps initialize from running twice, and makes releaseAll, stopAll, stop, isPlaying and
        /// find do nothing until it is set.
        /// </summary>
        private bool isInitialized_ = false;
		
		/// <summary> ポートリスト </summary>
		private List<Port> ports_;
		/// <summary> 最大ポート数 </summary>
		[SerializeField]
		private int portCount_ = 16;
		
		//--------------------------------------------------
		
		public static SDSoundManager instance()
		{
			// Returns null until create or Start has run.
			return instance_;
		}

		public static SDSoundManager create()
        {
			// Once initialized, initialize returns at once, so this branch just hands back the
			// existing instance.
			if( SDSoundManager.instance_ != null )
			{
				//--------------------------------------------------
				// ただし、性急な処理をするとおかしな挙動になるので、instance()に定義しない。
				instance_.initialize();
				//--------------------------------------------------

				return instance_;
			}

            // Start on the new component later sets instance_ again and calls initialize, which
            // then returns early.
            var gameObject = new GameObject("SoundDriver");
            //--------------------------------------------------

			var result = gameObject.AddComponent<SDSoundManager>();
			//--------------------------------------------------

			//--------------------------------------------------
			// ただし、性急な処理をするとおかしな挙動になるので、instance()に定義しない。
			result.initialize();
			//--------------------------------------------------

			SDSoundManager.instance_ = result;

            return result;
        }

#region MonoBehaviour
		
		/// <summary>
		/// Suspend and resume go to the native system whether or not initialize succeeded.
		/// </summary>
		void OnApplicationPause(bool pause)
		{
			if (pause) {
				SdSoundSystem_Suspend();
			}
			else {
				SdSoundSystem_Resume();
			}
		}
		
		void OnApplicationQuit()
		{
			// Teardown order: stop the ports, free their banks and buffers, then release the
			// native system. Clearing the flag stops OnDestroy from repeating this after quit.
			if (this.isInitialized_)
			{
				this.stopAll();
				this.releaseAll();

				SdSoundSystem_Release();

				this.isInitialized_ = false;
			}
		}
		
        void OnDestroy()
		{
			// Same teardown as on quit; whichever callback runs first does the work.
			if (this.isInitialized_)
			{
				this.stopAll();
				this.releaseAll();

				SdSoundSystem_Release();

				this.isInitialized_ = false;
			}
        }

		/// <summary>
		/// 初期化
		/// </summary>
		/// <returns>なし</returns>
		void Start()
		{
			// Keeps the manager alive across scene loads.
			UnityEngine.Object.DontDestroyOnLoad(this.gameObject);       //ゲームオブジェクト削除まで破壊しない
			
			// Start also claims the singleton, so a manager placed in a scene becomes instance_
			// even if create is never called.
			SDSoundManager.instance_ = this;

			//--------------------------------------------------
			this.initialize();
			//--------------------------------------------------

			//--------------------------------------------------
			
			this.clipDatas_ = new List<AudioClipData>();
			
			//戦闘中と、説明画面のSE意外は共有
			//-------
			
			if( this.clips_ != null )
			{
				// Clips are wrapped without warmup, so they stay as managed bytes and are copied
				// into a port on every play. A name present in both sources is added twice, and
				// getClip returns the first.
				foreach( var clip in this.clips_ )
				{
					clipDatas_.Add( AudioClipData.createFromMemory(clip.name, clip.bytes));
				}
			}
			//--------------------------------------------------
			
			if( this.clipList_ != null &&
				this.clipList_.clips != null )
			{
				// The clips property is read once here, so clips added to the list later are not
				// picked up.
				foreach( var clip in this.clipList_.clips )
				{
					clipDatas_.Add( AudioClipData.createFromMemory(clip.name, clip.bytes));
				}
			}
			
		}

		
#endregion
		
		/// <summary> 音を鳴らすのに使用するマネージャー </summary>
		[SerializeField]
		private AudioClipList clipList_;
		
		/// <summary> 一時的に鳴らす音も含めるリスト </summary>
		/// <remarks> サウンドテスト用の名前取得用のリストで鳴らす配列ではない </remarks>
        [SerializeField]
        private List<TextAsset> clips_ = null;
        /// <summary>
        /// Null until Start runs, so getClip must not be called before then.
        /// </summary>
        private List<AudioClipData> clipDatas_ = null;
		
		//--------------------------------------------------

		/// <summary>
		/// 初期化を行う
		/// </summary>
		/// <returns>なし</returns>
		private void initialize()
		{
			if( this.isInitialized_ )
			{
				return;
			}

			//--------------------------------------------------
			
			//ポート作成
			this.ports_ = new List<Port>(new Port[portCount_]);
			// Ports are built before the native system is created. If creation fails the flag
			// stays false, and a later call rebuilds them.
			for(int i = 0; i < this.portCount_; ++i) {
				this.ports_[i] = new Port();
			}

			//--------------------------------------------------
            int result = SdSoundSystem_Create(string.Empty);
            // A negative result means the native system was not created.
            if (result < 0) {
                throw new System.Exception();
            }

			//自動でつながるはずだがつながらないのでとりあえずアセットマネージャを手動設定
			//----
			AndroidJavaClass  UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			// Gets the current Activity's Android AssetManager through JNI and passes its raw
			// object to the native library, which ties this path to Android.
			AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject assets = currentActivity.Call<AndroidJavaObject>("getAssets");
			SdSoundSystem_SetAssetManagerFromJava (assets.GetRawObject ());
			//----
			
			//--------------------------------------------------
			
			this.isInitialized_ = true;
		}


		/// <summary>
		/// すべて開放
		/// </summary>
		/// <returns>なし</returns>
		public void releaseAll()
		{
			if( !this.isInitialized_ )
			{
				return;
			}
			
			// Releasing a port stops its sound, removes its bank and frees any buffer it owns.
			foreach(var p in this.ports_)
			{
				p.release();
			}
		}
		
		
		/// <summary>
		/// すべて止める
		/// </summary>
		/// <returns>なし</returns>
		public void stopAll()
		{
			if( !this.isInitialized_ )
			{
				return;
			}
			
			foreach(var p in this.ports_)
			{
				// Immediate stop with no fade; banks stay loaded.
				p.stop(0);
			}
		}


		//--------------------------------------------------
		// 再生

		/// <summary> BGM用に確保してあるポート </summary>
		[SerializeField]
		private int bgmReserved_ = 2;

		/// <summary>
		/// ポートにクリップのデータを読み込ませる
		/// </summary>
		/// <param name="port">ポート</param>
		/// <param name="clip">クリップ</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>なし</returns>
		private void setupPort( Port port, AudioClipData clip, PlayingParameter parameter)
		{
			// Drops whatever the port held before loading the new data.
			port.release();
			// A warmed clip is lent by pointer, so the port neither copies nor frees it; otherwise
			// set copies the bytes into memory the port owns.
			if( clip.raw != IntPtr.Zero )
			{//それもう存在するの？
				port.set( clip.raw );
			}
			else
			{
				port.set( clip.bytes );
			}
			
			// Tag and priority are what stop, isPlaying and find later match on.
			port.tag = parameter.tag;
			port.priority = parameter.priority;
		}
		
		/// <summary>
		/// ポートにバイト郡を読み込ませる
		/// </summary>
		/// <param name="port">ポート</param>
		/// <param name="bytes">クリップ</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>なし</returns>
		private void setupPort( Port port, byte[] bytes, PlayingParameter parameter)
		{
			port.release();
			// The bytes are always copied into a buffer the port owns.
			port.set(bytes);

			
			port.tag = parameter.tag;
			port.priority = parameter.priority;
		}

		/// <summary>
		/// 背景音再生
		/// </summary>
		/// <param name="clip">BGMのクリップ</param>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>なし</returns>
		public void playBGM(AudioClipData clip, int port, PlayingParameter parameter = null)
		{
			// The port must be below bgmReserved_; with the default of 2 only ports 0 and 1 are
			// accepted.
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			if( clip == null ) return; // データがない場合は何もしない
			
			//--------------------------------------------------
			
			//パラメーターのアサイン
			if( parameter == null )
			{
				parameter = new PlayingParameter();
			}
			
			//--------------------------------------------------
			
			//戦闘終了時に更新（停止する）にチェックを入れていると、更新とは反対に
			//BGMの再生が中途から始まる挙動が見られる。解放タイミングの見極めが必要になる。
			//したがって、OnUpdateManagerによる停止チェックではクロスフェードが正常動作しない。
			//-------
			
			//フェードしていたならとめてから再生
			this.ports_[port].release();
			
			this.setupPort(this.ports_[port], clip, parameter);
			// With a fade the sound starts at volume 0 and ramps to parameter.volume over fadeIn
			// milliseconds; otherwise it starts directly at parameter.volume.
			if(parameter.fadeIn > 0) {
				this.ports_[port].play(parameter.offset, 0.0f, parameter.volume, parameter.fadeIn);
			}
			else {
				this.ports_[port].play(parameter.offset, parameter.volume);
			}
		}
		
		/// <summary>
		/// 背景音再生
		/// </summary>
		/// <param name="bytes">BGMのデータ</param>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>なし</returns>
		public void playBGM(byte[] bytes, int port, PlayingParameter parameter = null)
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			if( bytes == null ) return; // データがない場合は何もしない
			
			//--------------------------------------------------
			
			//パラメーターのアサイン
			if( parameter == null )
			{
				parameter = new PlayingParameter();
			}
			
			//--------------------------------------------------
			
			//戦闘終了時に更新（停止する）にチェックを入れていると、更新とは反対に
			//BGMの再生が中途から始まる挙動が見られる。解放タイミングの見極めが必要になる。
			//したがって、OnUpdateManagerによる停止チェックではクロスフェードが正常動作しない。
			//-------
			
			//フェードしていたならとめてから再生
			this.ports_[port].release();
			
			// Same flow as the clip overload, but the data is always copied into the port.
			this.setupPort(this.ports_[port], bytes, parameter);
			if(parameter.fadeIn > 0) {
				this.ports_[port].play(parameter.offset, 0.0f, parameter.volume, parameter.fadeIn);
			}
			else {
				this.ports_[port].play(parameter.offset, parameter.volume);
			}
		}
		
		/// <summary>
		/// 指定の名前のBGMを再生
		/// </summary>
		public void playBGM(string name, int port, PlayingParameter parameter = null)
		{
			// getClip returns null for an unknown name, and playBGM then does nothing after
			// checking the port.
			playBGM(getClip(name), port, parameter);
		}

		/// <summary>
		/// BGMのクロスフェード(再生)
		/// </summary>
		/// <param name="clip">BGMのクリップ</param>
		/// <param name="fadeOutPort">フェードアウト元のポートを指定、確保したポート以外ならエラー</param>
		/// <param name="fadeInPort">フェードイン先のポートを指定、確保したポート以外ならエラー</param>
		/// <remarks>
		/// ポート指定は identifier でIDを指定
		/// </remarks>
		public void crossFadeBGM(AudioClipData clip, int fadeOutPort, int fadeInPort, int timeMillisec, PlayingParameter parameter = null, bool isPause = false) {
			if( clip == null ) return; // データがない場合は何もしない

			//--------------------------------------------------
			
			//パラメーターのアサイン
			if( parameter == null )
			{
				parameter = new PlayingParameter();
			}
			// Writes the fade time into the caller's parameter object, so that object keeps this
			// fadeIn afterwards.
			parameter.setFadeIn(timeMillisec);

			//--------------------------------------------------

			playBGM(clip, fadeInPort, parameter);

			//--------------------------------------------------
			//--------------------------------------------------
			
			if(isPause == true) {
				// The outgoing port fades over the same duration. Pause keeps its sound handle so
				// restartBGM can resume it; stop drops the handle. If both ports are the same, the
				// track just started is the one faded out.
				this.pauseBGM( fadeOutPort, parameter.fadeIn );
			}
			else {
				this.stopBGM( fadeOutPort, parameter.fadeIn );
			}
		}
		/// <summary>
		/// Byte-array form of the same crossfade; the new data is copied into the fade-in port.
		/// </summary>
		public void crossFadeBGM(byte[] bytes, int fadeOutPort, int fadeInPort, int timeMillisec, PlayingParameter parameter = null, bool isPause = false) {
			if( bytes == null ) return; // データがない場合は何もしない

			//--------------------------------------------------
			
			//パラメーターのアサイン
			if( parameter == null )
			{
				parameter = new PlayingParameter();
			}
			parameter.setFadeIn(timeMillisec);

			//--------------------------------------------------

			playBGM(bytes, fadeInPort, parameter);

			//--------------------------------------------------
			//--------------------------------------------------
			
			if(isPause == true) {
				this.pauseBGM( fadeOutPort, parameter.fadeIn );
			}
			else {
				this.stopBGM( fadeOutPort, parameter.fadeIn );
			}
		}
		public void crossFadeBGM(string name, int fadeOutPort, int fadeInPort, int timeMillisec, PlayingParameter parameter = null, bool isPause = false) {
			// An unknown name does nothing, because getClip returns null.
			crossFadeBGM(getClip(name), fadeOutPort, fadeInPort, timeMillisec, parameter, isPause);
		}

		/// <summary>
		/// BGMを停止
		/// </summary>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="millisec">フェードアウト時間</param>
		/// <returns>なし</returns>
		public void stopBGM( int port, int millisec = 0 )
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			// Port.stop clears the sound handle at once while any native fade continues; the bank
			// stays loaded.
			this.ports_[port].stop(millisec);
		}


		/// <summary>
		/// BGMを一時停止（中断）
		/// </summary>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="millisec">フェードアウト時間</param>
		/// <returns>なし</returns>
		public void pauseBGM( int port, int millisec = 0 )
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			// Does nothing if the port holds no sound handle.
			this.ports_[port].pause(millisec);
		}


		/// <summary>
		/// BGMを一時停止（中断）解除
		/// </summary>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="millisec">フェード時間</param>
		/// <returns>なし</returns>
		public void restartBGM( int port, int millisec = 0 )
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			// Resumes only if the port still holds its handle, so a stopped port cannot be
			// restarted this way.
			this.ports_[port].restart(millisec);
		}


		/// <summary>
		/// BGMの音量設定変更
		/// </summary>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <param name="volume">音量</param>
		/// <param name="millisec">フェード時間</param>
		/// <returns>なし</returns>
		public void setBGMVolume( int port, float volume, int millisec = 0 )
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			// The volume is stored even when nothing is playing, but the next play replaces it
			// with its own volume.
			this.ports_[port].setVolume(volume, millisec);
		}


		/// <summary>
		/// BGM再生中判定
		/// </summary>
		/// <param name="port">ポートを指定、確保したポート以外ならエラー</param>
		/// <returns>判定結果</returns>
		public bool isPlayingBGM( int port )
		{
			if( port >= this.bgmReserved_ )
			{
				throw new InvalidOperationException("指定ポートが不正");
			}
			
			// A paused port reports false here.
			return this.ports_[port].isPlaying;
		}

		
		//--------------------------------------------------

		/// <summary>
		/// 効果音再生
		/// </summary>
		/// <param name="clip">効果音のクリップ</param>
		/// <param name="parameter">パラメーター</param>
		/// <returns>なし</returns>
		public void play( AudioClipData clip, PlayingParameter parameter = null )
		{
			if( clip == null ) return; // データがない場合は何もしない
			
			//--------------------------------------------------
			
			//パラメーターのアサイン
			if( parameter == null )
			{
				parameter = new PlayingParameter();
			}
			
			//--------------------------------------------------
			
			//使われているポートと空いているポートを探す
			Port emptyPort = this.find( parameter.priority );
			if( emptyPort == null )
			{
				// With no port available the effect is dropped with only a warning.
				Debug.LogWarning( "サウンドの空きポートが無い" );
				return;
			}
			
			// Taking a busy port releases its current sound at once, with no fade.
			setupPort(emptyPort, clip, parameter);
			
			//--------------------------------------------------
			
			if(parameter.fadeIn > 0) {
				emptyPort.play(parameter.offset, 0.0f, parameter.volume, parameter.fadeIn);
			}
			else {
				emptyPort.play(parameter.offset, parameter.volume);
			}
		}
		
		
		/// <summary>
		/// 効果音を再生
		/// </summary>
		public void play(string name, PlayingParameter parameter = null)
		{
			play(getClip(name), parameter);
		}


		/// <summary>
		/// 効果音を停止
		/// </summary>
		/// <param name="tag">該当する音を特定するタグ名</param>
		/// <param name="millisec">フェードアウト時間</param>
		/// <returns>なし</returns>
		public void stop( string tag, int millisec = 0 )
		{
			if( !this.isInitialized_ )
			{
				return;
			}
			
			// Every port with a matching tag is stopped, BGM ports included. Ports set up without
			// a tag carry the empty string, so stop("") matches all of them.
			foreach(var p in this.ports_)
			{
				if(p.tag == tag)
				{
					p.stop(millisec);
				}
			}
		}


		/// <summary>
		/// 効果音再生中判定
		/// </summary>
		/// <param name="tag">該当する音を特定するタグ名</param>
		/// <returns>判定結果</returns>
		public bool isPlaying( string tag )
		{
			if( !this.isInitialized_ )
			{
				return false;
			}
			
			foreach(var p in this.ports_)
			{
				// Only the first port with this tag decides, even if a later port with the same
				// tag is playing.
				if(p.tag == tag)
				{
					return p.isPlaying;
				}
			}
			return false;
		}


		//--------------------------------------------------
		
		/// <summary>
		/// クリップを取得
		/// </summary>
		/// <returns>クリップ</returns>
		public AudioClipData getClip(string name)
		{
			// Linear search by name; the first match wins, and null is returned if none matches.
			return this.clipDatas_.Find( o => o.name == name );
		}
		
		
		/// <summary>
		/// 使用するポートを探す
		/// </summary>
		/// <param name="priority">優先度</param>
		/// <returns>ポート</returns>
		private Port find( int priority )
		{
			if( !this.isInitialized_ )
			{
				return null;
			}

			Port emptyPort = null;
			Port lowPriorityPort = null;
			
			//使われているポートと空いているポートを探す
			int curPriority = priority + 1;
			// curPriority starts at priority+1, so only playing ports with priority equal to or
			// below the request can be taken. A request at 2 can take a port at 2 but never one at
			// 1000. Reserved BGM ports are skipped.
			foreach( var p in ports_ )
			{
				// The port's position in ports_ decides whether it is reserved; IndexOf searches
				// the list on every iteration.
				if( this.ports_.IndexOf( p ) < this.bgmReserved_ )
				{
					continue;
				}
				//空きポートなら見つかったのでループの必要はない
				if( !p.isPlaying )
				{
					// The first idle port wins and ends the search.
					emptyPort = p;
					break;
				}
				
				//優先度の低いやつ
				if(p.priority < curPriority)
				{
					// The strict comparison keeps the earliest port among equal priorities. For a
					// request at 2 with ports playing at 1000, 2 and 2, the first port at 2 is
					// chosen.
					lowPriorityPort = p;
					curPriority = p.priority;
				}
			}
			
			if( emptyPort == null )
			{//空きポートが無いならloPriorityで突っ込む
				// Stays null when every playing port outranks the request.
				emptyPort = lowPriorityPort;
			}
			
			return emptyPort;
		}

		//--------------------------------------------------
		
		/// <summary>
		/// 再生パラメーター
		/// </summary>
		public class PlayingParameter
		{
			//--------------------------------------------------
			
			/// <summary>
			/// 遅延再生 [mSec]
			/// </summary>
			int  delay_ = 0;
			internal int delay {
				get {return delay_;}
			}
			
			
			/// <summary>
			/// 優先度 [0-1000[max]]
			/// </summary>
			int priority_ = SDSoundManager.kLowPriority;
			/// <summary>
			/// A larger number is harder to take over in find; the default is kLowPriority.
			/// </summary>
			internal int priority {
				get {return priority_;}
			}


			int offset_ = 0;
			/// <summary>
			/// Start position in milliseconds, passed to the native start call.
			/// </summary>
			internal int offset {
				get {return offset_;}
			}
			
			
			float volume_ = 1.0f;
			internal float volume {
				get {return volume_;}
			}
			
			
			/// <summary>
			/// タグ
			/// </summary>
			string tag_ = string.Empty;
			internal string tag {
				get {return tag_;}
			}
			
			/// <summary>
			/// Any value above 0 makes playback start with a fade-in.
			/// </summary>
			int fadeIn_ = 0;
			internal int fadeIn
			{
				get {return fadeIn_;}
			}
			
			/// <summary>
			/// 遅延再生
			/// </summary>
			public PlayingParameter setDelay( int ms )
			{
				this.delay_ = ms;
				// Each setter returns this so calls can chain, for example new
				// PlayingParameter().setTag("a").setVolume(0.5f).
				return this;
			}

			
			/// <summary>
			/// 優先度
			/// </summary>
			public PlayingParameter setPriority( int priority )
			{
				this.priority_ = priority;
				return this;
			}


			/// <summary>
			/// 開始位置指定
			/// </summary>
			public PlayingParameter setStartOffset( int ms )
			{
				this.offset_ = ms;
				return this;
			}
			
			/// <summary>
			/// 音量指定
			/// </summary>
			public PlayingParameter setVolume( float volume )
			{
				this.volume_ = volume;
				return this;
			}
			
			
			/// <summary>
			/// タグ指定
			/// </summary>
			public PlayingParameter setTag( string tag )
			{
				this.tag_ = tag;
				return this;
			}

			/// <summary>
			/// 開始時のフェードイン指定
			/// </summary>
			/// <param name="millisec">フェードイン時間</param>
			/// <returns></returns>
			public PlayingParameter setFadeIn( int millisec )
			{
				fadeIn_ = millisec;
				return this;
			}
		}
		
		//--------------------------------------------------

		/// <summary>
		/// 再生ポート
		/// </summary>
        private class Port
        {
            /// <summary>
            /// Starts with no bank, no sound, low priority and volume 1; tag stays null until
            /// setupPort assigns one.
            /// </summary>
            public Port()
            {
                this.bank = kInvalidBankID;
                this.sound = kInvalidSoundID;
				this.priority = SDSoundManager.kLowPriority;
				this.volume = 1.0f;
            }
			
			public int bank {get;set;}
			public int priority {get;set;}
			public string tag {get;set;}
			
			/// <summary> ネイティブサウンドID </summary>
			int sound {get;set;}
			
			/// <summary> ポートに追加したデータのポインタ </summary>
			IntPtr raw {get;set;}
			
			/// <summary>
			/// True when raw points at memory owned elsewhere, such as a warmed AudioClipData;
			/// release then leaves that memory alone.
			/// </summary>
			public bool isRental { get; private set; }
			
			/// <summary>
			/// Last requested volume, reused by rewind.
			/// </summary>
			public float volume { get; private set; }


			/// <summary>
			/// ポートを開放
			/// </summary>
			/// <returns>なし</returns>
			public void release()
			{
				//--------------------------------------------------

				//止める
				if(this.sound != kInvalidSoundID)
				{
					// Order matters: the sound is stopped before its bank is removed, and the bank
					// is removed before the buffer it reads from is freed.
					SdSoundSystem_SoundCtrl_Stop(this.sound, 0);
				}
				this.sound = kInvalidSoundID;

				//--------------------------------------------------

				//バンクを破棄
				if(this.bank != kInvalidBankID)
				{
					SdSoundSystem_RemoveData(this.bank);
				}
				this.bank = kInvalidBankID;

				//--------------------------------------------------


				//メモリを解放
				if( !this.isRental && this.raw != IntPtr.Zero )
				{
					Marshal.FreeHGlobal(this.raw);
				}
				this.raw = IntPtr.Zero;
				// Reset so that the next set starts as the owner.
				this.isRental = false;
			}
			
			
			/// <summary>
			/// ポートにデータセット(AudioClip)
			/// </summary>
			/// <param name="data">データ</para>		
			public void set( TextAsset data )
			{
				// Uses the asset's bytes, so the data is copied like any other byte array.
				this.set( data.bytes );
			}
			
			
			/// <summary>
			/// ポートにデータ(byte列)をセット
			/// </summary>
			/// <param name="data">データ</para>		
			public void set( byte[] data )
			{
				//--------------------------------------------------
				
				//データをマネージド領域に 
				//-------
				
				this.release();
				
				//--------------------------------------------------

				this.raw = Marshal.AllocHGlobal(data.Length);
				// The native bank reads from this unmanaged copy, which must stay alive until
				// release removes the bank.
				Marshal.Copy(data, 0, this.raw, data.Length);

				//--------------------------------------------------
				
				//バンクに登録
				//-------
				
				this.bank = SdSoundSystem_AddData(this.raw);
			}
			
			
			/// <summary>
			/// ポートを貸し出す（貸し出しはバイナリがIntPtrで渡ってくる）
			/// </summary>
			/// <param name="data">データ</param>
			public void set( IntPtr data )
			{
				//--------------------------------------------------

				//破棄して貸し出す
				//----
				this.release();
				// Set after release, because release clears it.
				this.isRental = true;
				
				//--------------------------------------------------

				this.raw = data;
				
				//--------------------------------------------------
				
				//バンクに登録
				
				this.bank = SdSoundSystem_AddData(this.raw);
			}


			/// <summary>
			/// 再生
			/// </summary>
			/// <param name="offset">再生開始のオフセット値</param>
			/// <returns>なし</returns>
			public void play( int offset, float volume )
			{
				// Data must have been set first.
				if( this.raw == IntPtr.Zero )
				{
					throw new InvalidOperationException("音源が無い");
				}
				
				//--------------------------------------------------
				
				//念のためストップ
				
				this.stop(0);

				//--------------------------------------------------


				this.sound = SdSoundSystem_CreateSound(bank, 0);
				// A zero handle means no sound was created, but the volume is still recorded.
				if(this.sound != kInvalidSoundID)
				{
					SdSoundSystem_SoundCtrl_Start(this.sound, offset);
					// The offset is passed as the start call's second argument, and the volume is
					// then applied with no transition.
					SdSoundSystem_SoundCtrl_SetVolume(this.sound, volume, 0);
				}
				
				this.volume = volume;
			}

			/// <summary>
			/// 再生
			/// </summary>
			/// <param name="offset">再生開始のオフセット値</param>
			/// <returns>なし</returns>
			public void play( int offset, float inVolume, float targetVolume ,int transitionMillisec)
			{
				if( this.raw == IntPtr.Zero )
				{
					throw new InvalidOperationException("音源が無い");
				}
				
				//--------------------------------------------------
				
				//念のためストップ
				
				this.stop(0);

				//--------------------------------------------------

				this.sound = SdSoundSystem_CreateSound(bank, 0);
				if(this.sound != kInvalidSoundID)
				{
					// The native call fades from inVolume to targetVolume over transitionMillisec,
					// starting at offset.
					SdSoundSystem_SoundCtrl_StartFadeIn(this.sound, transitionMillisec, inVolume, targetVolume, offset );
				}	

				this.volume = targetVolume;
			}


			/// <summary>
			/// 音量を設定する
			/// </summary>
			/// <param name="volume">設定したい音量</param>
			/// <returns>なし</returns>
			public void setVolume( float volume, int transitionMillisec )
			{
				//音量を覚えておく
				this.volume = volume;
				
				// With no sound, only the stored volume changes.
				if(this.sound != kInvalidSoundID)
				{
					SdSoundSystem_SoundCtrl_SetVolume(this.sound, volume, transitionMillisec);
				}
			}


			/// <summary>
			/// 再生を止める
			/// </summary>
			/// <returns>なし</returns>
			public void stop( int transitionMillsec )
			{
				if(this.sound != kInvalidSoundID)
				{
					SdSoundSystem_SoundCtrl_Stop(this.sound, transitionMillsec);
					// The handle is cleared immediately, so during a fade-out isPlaying is already
					// false and find may reuse the port.
					this.sound = kInvalidSoundID;
				}
			}


			/// <summary>
			/// 一時停止
			/// </summary>
			/// <returns>なし</returns>
			public void pause( int transitionMillisec )
			{
				if(this.sound != kInvalidSoundID)
				{
					// 1 pauses; restart passes 0 to resume.
					SdSoundSystem_SoundCtrl_SetPause(this.sound, 1, transitionMillisec);
				}
			}


			/// <summary>
			/// 一時停止からの再開
			/// </summary>
			/// <returns>なし</returns>
			public void restart( int transitionMillisec )
			{
				if(this.sound != kInvalidSoundID)
				{
					SdSoundSystem_SoundCtrl_SetPause(this.sound, 0, transitionMillisec);
				}
			}


			/// <summary>
			/// 一時停止中か
			/// </summary>
			public bool isPaused
			{
				get
				{
					if(this.sound != kInvalidSoundID)
					{
						// Any nonzero native result means paused.
						return (SdSoundSystem_SoundCtrl_IsPaused(this.sound) == 0 ? false : true);
					}
					
					return false;
				}
			}


			/// <summary>
			/// 再生中確認
			/// </summary>
			public bool isPlaying
			{
				get
				{
					if(this.sound != kInvalidSoundID)
					{
						// True only while the native sound exists and is not paused.
						return !this.isPaused && (SdSoundSystem_SoundCtrl_IsExist(this.sound) == 0 ? false : true);
					}
					return false;
				}
			}


			/// <summary>
			/// 頭出し
			/// 注意： たまに音がならなくなることがある
			/// </summary>
			/// <returns>なし</returns>
			public void rewind()
			{
				// Replays from the start at the stored volume, but only if a sound handle is
				// currently held.
				if(this.sound != kInvalidSoundID)
				{
					stop(0);
					play(0, this.volume);
				}
			}
		}


		//=========================================================================
		// 以下Native API
		
		/// <summary>
		/// 外部型で作成したリソースは、専用の配列渡しをします
		/// </summary>
		[DllImport ("sdlib_android")]
		private static extern int SdSoundSystem_Create(string config);
		
		[DllImport ("sdlib_android")]
		private static extern void SdSoundSystem_Release();
		
		[DllImport ("sdlib_android")]
		private static extern int SdSoundSystem_Suspend();
		
		[DllImport ("sdlib_android")]
		private static extern int SdSoundSystem_Resume();

		
		[DllImport ("sdlib_android")]
		private static extern void SdSoundSystem_StartTimerMSEC(int intervalTimeMSec, int priority);
		
		[DllImport ("sdlib_android")]
		private static extern void SdSoundSystem_StartTimerVSYNC(int intervalTimeMSec, int priority);

		
		/// <summary>
		/// Registers the data at this pointer as a bank and returns its ID; the memory must outlive
		/// the bank.
		/// </summary>
		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_AddData ( IntPtr akbFilePath );
        
        [DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_AddStreamDataFromPath(string scdpath);

		[DllImport ("sdlib_android")]
		private static extern int SdSoundSystem_AddStreamDataFromFile(string scdPath);

		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_RemoveData ( int bankID );
        
		
		/// <summary>
		/// Makes a playable sound from a bank; the ports always pass index 0.
		/// </summary>
		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_CreateSound(int bankID,int soundIndex);

		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_SoundCtrl_Start(int soundID,int transTimeMSec );
		
		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_SoundCtrl_StartFadeIn(int soundID, int transTimeMSec, float initVolume, float targetVolume, int offsetTimeMSec);

		[DllImport ("sdlib_android")]
        private static extern void SdSoundSystem_SoundCtrl_Stop(int soundID,int transTimeMSec );
    		
		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_SoundCtrl_IsExist(int soundID);

		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_SoundCtrl_IsPaused(int soundID );
        
		
		[DllImport ("sdlib_android")]
        private static extern void SdSoundSystem_SoundCtrl_SetPause(int soundID,int pauseOn,int transTimeMSec );

		[DllImport ("sdlib_android")]
        private static extern void SdSoundSystem_SoundCtrl_SetVolume(int soundID,float volume,int transTimeMSec );
 
		[DllImport ("sdlib_android")]
        private static extern float SdSoundSystem_SoundCtrl_GetVolume(int soundID );
		
		[DllImport ("sdlib_android")]
        private static extern void SdSoundSystem_SoundCtrl_SetPitch(int soundID,float pitch,int transTimeMSec );
		
		[DllImport ("sdlib_android")]
        private static extern void SdSoundSystem_SoundCtrl_SetPanning(int soundID,float panning,int transTimeMSec );
		
		
		[DllImport ("sdlib_android")]
        private static extern int SdSoundSystem_BankCtrl_IsLoop(int bankID, int soundID);

		/// <summary>
		/// Called once from initialize with the Java AssetManager object.
		/// </summary>
		[DllImport ("sdlib_android")]
		private static extern int SdSoundSystem_SetAssetManagerFromJava(IntPtr assetMgr);
     }
}
