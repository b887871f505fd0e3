// Stand-in for the Unity engine: Application (settings, scene loading hook), Time and Debug.
//
// Settings (environment variables):
//   UNITY_PERSISTENT_DATA_PATH  Application.persistentDataPath (default: <current directory>/save).
// Host hook:
//   Application.sceneLoader(name, additive) is called when a scene load takes effect (at the start
//   of the frame after LoadLevel*; an async load once allowSceneActivation is true). Default:
//   SceneLoader.load (Scenes.cs), the scene classes found by their moniker.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
	}

	public static class Application
	{
		/// <summary>Host hook: loads the scene of that name (additive or not), by default
		/// SceneLoader.load. Set to null, a load only records loadedLevelName (a non-additive load
		/// still destroys the objects that are not DontDestroyOnLoad).</summary>
		public static Action<string, bool> sceneLoader = SceneLoader.load;

		private sealed class LevelLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		private static readonly List<LevelLoad> loads_ = new List<LevelLoad>();
		private static string loadedLevelName_ = string.Empty;
		private static int targetFrameRate_ = -1;

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable( "UNITY_PERSISTENT_DATA_PATH" );
				if( string.IsNullOrEmpty( path ) ) {
					path = Path.Combine( Directory.GetCurrentDirectory(), "save" );
				}
				Directory.CreateDirectory( path );
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate
		{
			get { return targetFrameRate_; }
			set { targetFrameRate_ = value; }
		}

		public static void Quit()
		{
			Debug.Log( "Application.Quit" );
		}

		public static void OpenURL( string url )
		{
			Debug.Log( "Application.OpenURL: " + url );
		}

		public static string loadedLevelName
		{
			get { return loadedLevelName_; }
		}

		public static bool isLoadingLevel
		{
			get { return loads_.Count > 0; }
		}

		public static void LoadLevel( string name )
		{
			loads_.Add( new LevelLoad { name = name, additive = false } );
		}

		public static void LoadLevelAdditive( string name )
		{
			loads_.Add( new LevelLoad { name = name, additive = true } );
		}

		public static AsyncOperation LoadLevelAdditiveAsync( string name )
		{
			var op = new AsyncOperation();
			loads_.Add( new LevelLoad { name = name, additive = true, operation = op } );
			return op;
		}

		// Start of a frame: direct loads take effect; the first pending async load reaches 0.9 and
		// activates once allowed (async loads go one at a time, in order).
		internal static void processLoads()
		{
			bool asyncHeld = false;
			int i = 0;
			while( i < loads_.Count ) {
				var l = loads_[i];
				if( l.operation != null ) {
					if( asyncHeld ) {
						++i;
						continue;
					}
					if( l.operation.progress_ < 0.9f ) {
						l.operation.progress_ = 0.9f;
					}
					if( !l.operation.allowSceneActivation ) {
						asyncHeld = true;
						++i;
						continue;
					}
				}
				loads_.RemoveAt( i );
				load( l.name, l.additive );
				if( l.operation != null ) {
					l.operation.finish();
				}
			}
		}

		private static void load( string name, bool additive )
		{
			if( !additive ) {
				Engine.destroyScene();
			}
			loadedLevelName_ = name;
			var loader = sceneLoader;
			if( loader != null ) {
				try {
					loader( name, additive );
				} catch( Exception e ) {
					Engine.logException( e );
				}
			}
		}

		internal static void resetState()
		{
			loads_.Clear();
			SceneLoader.clear();
			loadedLevelName_ = string.Empty;
		}
	}

	public static class Time
	{
		private static float deltaTime_;
		private static float time_;
		private static int frameCount_;
		private static float timeScale_ = 1f;

		public static float deltaTime
		{
			get { return deltaTime_; }
		}

		public static float time
		{
			get { return time_; }
		}

		public static int frameCount
		{
			get { return frameCount_; }
		}

		public static float realtimeSinceStartup
		{
			get { return (float)Engine.realtime; }
		}

		public static float timeScale
		{
			get { return timeScale_; }
			set { timeScale_ = value < 0f ? 0f : value; }
		}

		internal static void advance( float unscaledDelta )
		{
			++frameCount_;
			deltaTime_ = unscaledDelta * timeScale_;
			time_ += deltaTime_;
		}

		internal static void reset()
		{
			deltaTime_ = 0f;
			time_ = 0f;
			frameCount_ = 0;
			timeScale_ = 1f;
		}
	}

	// Log, LogWarning and LogError write one line each to standard output.
	public static class Debug
	{
		private static readonly object lock_ = new object();

		private static void write( string prefix, object message )
		{
			var e = message as Exception;
			string text = message == null ? "Null" : e != null ? describe( e ) : message.ToString();
			lock( lock_ ) {
				Console.Out.WriteLine( prefix + text );
				Console.Out.Flush();
			}
		}

		// An exception on one line: its type, message and the first frames of its stack.
		private static string describe( Exception e )
		{
			var sb = new System.Text.StringBuilder();
			sb.Append( e.GetType().FullName ).Append( ": " ).Append( e.Message );
			if( e.StackTrace != null ) {
				int frames = 0;
				foreach( var line in e.StackTrace.Split( '\n' ) ) {
					string l = line.Trim();
					if( l.Length == 0 || l.StartsWith( "at System.Reflection." ) || l.StartsWith( "at InvokeStub_" ) ) {
						continue;
					}
					sb.Append( frames == 0 ? " " : " < " ).Append( l );
					if( ++frames == 4 ) {
						break;
					}
				}
			}
			return sb.ToString().Replace( '\r', ' ' );
		}

		public static void Log( object message )
		{
			write( string.Empty, message );
		}

		public static void LogWarning( object message )
		{
			write( "Warning: ", message );
		}

		public static void LogError( object message )
		{
			write( "Error: ", message );
		}

		public static void DrawLine( Vector3 start, Vector3 end, Color color )
		{
		}
	}
}
