// Stand-in for the Unity engine: the device (Android Java bridge, Handheld, Screen, Input).
// The Java bridge answers what the game asks: UnityPlayer.currentActivity and its getAssets(), and
// android.os.StatFs, which reports the real free space of the folder it is given.
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		private static int nextHandle_ = 0x1000;

		internal readonly string className_;
		internal readonly object[] args_;
		private readonly IntPtr handle_;

		public AndroidJavaObject( string className, params object[] args )
		{
			className_ = className ?? string.Empty;
			args_ = args ?? new object[0];
			handle_ = new IntPtr( Interlocked.Increment( ref nextHandle_ ) );
		}

		public IntPtr GetRawObject()
		{
			return handle_;
		}

		public void Dispose()
		{
		}

		public void Call( string methodName, params object[] args )
		{
		}

		public T Call<T>( string methodName, params object[] args )
		{
			if( className_ == "android.os.StatFs" ) {
				long v;
				if( statFs( methodName, out v ) ) {
					return convert<T>( v );
				}
			}
			return answer<T>( methodName );
		}

		public T GetStatic<T>( string fieldName )
		{
			return answer<T>( fieldName );
		}

		// Java objects are answered with stand-in objects named after what they are; other values
		// with their default.
		private static T answer<T>( string member )
		{
			if( typeof( AndroidJavaObject ).IsAssignableFrom( typeof( T ) ) ) {
				string cls;
				switch( member ) {
				case "currentActivity": cls = "android.app.Activity"; break;
				case "getAssets": cls = "android.content.res.AssetManager"; break;
				default: cls = "java.lang.Object"; break;
				}
				return (T)(object)new AndroidJavaObject( cls );
			}
			return default( T );
		}

		private static T convert<T>( long v )
		{
			if( typeof( T ) == typeof( int ) ) {
				return (T)(object)(int)Math.Min( v, int.MaxValue );
			}
			if( typeof( T ) == typeof( long ) ) {
				return (T)(object)v;
			}
			return default( T );
		}

		private const long kBlockSize = 4096;

		private bool statFs( string method, out long value )
		{
			value = 0;
			string path = args_.Length > 0 ? args_[0] as string : null;
			long free = 0, total = 0;
			if( !string.IsNullOrEmpty( path ) ) {
				try {
					// The nearest existing folder on the path, then its drive.
					string dir = Path.GetFullPath( path );
					while( !Directory.Exists( dir ) && Path.GetDirectoryName( dir ) != null ) {
						dir = Path.GetDirectoryName( dir );
					}
					var drive = new DriveInfo( dir );
					free = drive.AvailableFreeSpace;
					total = drive.TotalSize;
				} catch( Exception e ) {
					Debug.LogWarning( "StatFs(" + path + "): " + e.Message );
				}
			}
			// A device short of space: UNITY_STORAGE_FREE gives the free bytes.
			long setting;
			if( long.TryParse( Environment.GetEnvironmentVariable( "UNITY_STORAGE_FREE" ), out setting ) ) {
				free = setting;
			}
			switch( method ) {
			case "getBlockSize":
			case "getBlockSizeLong":
				value = kBlockSize;
				return true;
			case "getAvailableBlocks":
			case "getAvailableBlocksLong":
			case "getFreeBlocks":
			case "getFreeBlocksLong":
				value = free / kBlockSize;
				return true;
			case "getBlockCount":
			case "getBlockCountLong":
				value = total / kBlockSize;
				return true;
			case "getAvailableBytes":
			case "getFreeBytes":
				value = free;
				return true;
			case "getTotalBytes":
				value = total;
				return true;
			}
			return false;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass( string className ) : base( className )
		{
		}
	}

	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3,
	}

	public enum FullScreenMovieScalingMode
	{
		None = 0,
		AspectFit = 1,
		AspectFill = 2,
		Fill = 3,
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie( string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode )
		{
			Debug.Log( "Handheld.PlayFullScreenMovie: " + path );
			return true;
		}
	}

	public static class Screen
	{
		public static int width
		{
			get { return 640; }
		}

		public static int height
		{
			get { return 1136; }
		}

		public static float dpi
		{
			get { return 320f; }
		}
	}

	public struct Touch
	{
		private int fingerId_;
		private Vector2 position_;

		internal Touch( int fingerId, Vector2 position )
		{
			fingerId_ = fingerId;
			position_ = position;
		}

		public int fingerId
		{
			get { return fingerId_; }
		}

		public Vector2 position
		{
			get { return position_; }
		}
	}

	// The device has no gyroscope: it stays disabled and reads no gravity.
	public sealed class Gyroscope
	{
		internal Gyroscope()
		{
		}

		public bool enabled
		{
			get { return false; }
			set { }
		}

		public Vector3 gravity
		{
			get { return Vector3.zero; }
		}
	}

	// The mouse never pressed, no gyroscope; the touches and key presses are the ones the host sets.
	public static class Input
	{
		private static Touch[] touches_ = new Touch[0];
		private static bool keyDown_;

		/// <summary>Host hook (not Unity API): a key is down in the frames until it is released.</summary>
		public static void setKeyDown( bool down )
		{
			keyDown_ = down;
		}

		/// <summary>Host hook (not Unity API): finger 0 down at that screen point, or lifted (null).</summary>
		public static void setTouch( Vector2? position )
		{
			touches_ = position == null ? new Touch[0] : new[] { new Touch( 0, (Vector2)position ) };
		}

		private static readonly Gyroscope gyro_ = new Gyroscope();

		public static Gyroscope gyro
		{
			get { return gyro_; }
		}

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static bool anyKeyDown
		{
			get { return keyDown_; }
		}

		public static int touchCount
		{
			get { return touches_.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])touches_.Clone(); }
		}

		public static bool GetMouseButtonDown( int button )
		{
			return false;
		}

		public static bool GetMouseButton( int button )
		{
			return false;
		}

		public static bool GetButtonUp( string buttonName )
		{
			return false;
		}
	}
}
