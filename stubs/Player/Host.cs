// Stand-in for the Unity player: the host loop. It loads a scene, runs the engine's frames at
// Application.targetFrameRate in real time, and carries out the typed commands (DESIGN.md, "The
// host"). Program.cs reads them from standard input; tests call command() directly.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

namespace host
{
	public sealed class Host
	{
		// Frame rate while the game has set none.
		public const int kDefaultFrameRate = 30;

		private readonly Stopwatch clock_ = Stopwatch.StartNew();
		private bool quit_;

		/// <summary>A fresh engine (every object and load of an earlier host is gone).</summary>
		public Host()
		{
			// The scene classes are found among the loaded assemblies: the game's must be one.
			GC.KeepAlive( typeof( game.common.SceneName ) );
			Engine.reset();
		}

		/// <summary>Set by the command quit.</summary>
		public bool quit
		{
			get { return quit_; }
		}

		/// <summary>Loads the scene as the player loads its first one, and runs the frame in
		/// which it starts.</summary>
		public void load( string scene )
		{
			Application.LoadLevel( scene );
			frame();
		}

		/// <summary>Runs one frame, then sleeps out the rest of the frame's time.</summary>
		public void frame()
		{
			double start = clock_.Elapsed.TotalSeconds;
			Engine.frame();
			int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : kDefaultFrameRate;
			double rest = start + 1.0 / rate - clock_.Elapsed.TotalSeconds;
			if( rest > 0 ) {
				Thread.Sleep( TimeSpan.FromSeconds( rest ) );
			}
		}

		/// <summary>Runs frames for that many real seconds.</summary>
		public void run( double seconds )
		{
			double end = clock_.Elapsed.TotalSeconds + seconds;
			do {
				frame();
			} while( clock_.Elapsed.TotalSeconds < end );
		}

		/// <summary>Carries out one command line; answers what it prints (may be empty).</summary>
		public string command( string line )
		{
			line = ( line ?? string.Empty ).Trim();
			if( line.Length == 0 || line[0] == '#' ) {
				return string.Empty;
			}
			var parts = line.Split( new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries );
			string arg1 = parts.Length > 1 ? parts[1] : null;
			string rest = parts.Length > 2 ? parts[2] : null;
			switch( parts[0] ) {
			case "scenes":
				return string.Join( "\n", SceneLoader.names() );
			case "show":
				return show();
			case "press":
				if( arg1 == null ) {
					return "usage: press HANDLER [ARG]";
				}
				return press( arg1, rest );
			case "click":
				if( arg1 == null ) {
					return "usage: click PATH";
				}
				return click( arg1 );
			case "type":
				if( arg1 == null ) {
					return "usage: type PATH TEXT";
				}
				return type( arg1, rest ?? string.Empty );
			case "touch":
				return touch( line.Split( new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries ) );
			case "load":
				if( arg1 == null ) {
					return "usage: load SCENE";
				}
				load( arg1 );
				return string.Empty;
			case "gui":
				if( arg1 == null ) {
					return "usage: gui BUTTON";
				}
				GUI.press( line.Substring( line.IndexOf( arg1, 3, StringComparison.Ordinal ) ) );
				frame();
				return string.Empty;
			case "key":
				Input.setKeyDown( true );
				frame();
				Input.setKeyDown( false );
				return string.Empty;
			case "wait":
				double seconds;
				if( arg1 == null || !double.TryParse( arg1, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds ) ) {
					return "usage: wait SECONDS";
				}
				run( seconds );
				return string.Empty;
			case "quit":
				quit_ = true;
				return string.Empty;
			default:
				return "unknown command: " + parts[0] + " (scenes, show, press, click, type, touch, key, gui, load, wait, quit)";
			}
		}

		//------------------------------------------------------------------
		// commands

		// What the loaded scenes show, by object path (show's paths, path()), in creation order: the
		// active labels' texts and inputs' values, the sprites and the buttons.
		private static string show()
		{
			var lines = new List<string>();
			foreach( var label in UnityEngine.Object.FindObjectsOfType<UILabel>() ) {
				if( label.text.Length > 0 ) {
					lines.Add( path( label.gameObject ) + ": " + escape( label.text ) );
				}
			}
			foreach( var input in UnityEngine.Object.FindObjectsOfType<UIInput>() ) {
				lines.Add( path( input.gameObject ) + " [input]: " + escape( input.value ) );
			}
			// The sprites a user sees (where the top scene takes touches, with the point that a
			// finger on them reports: touch's frame) and the buttons a user taps.
			Func<Vector3, Vector2> point = touchFrame();
			foreach( var sprite in UnityEngine.Object.FindObjectsOfType<UI2DSprite>() ) {
				if( sprite.enabled && sprite.sprite2D != null && sprite.alpha > 0f ) {
					lines.Add( path( sprite.gameObject ) + " [sprite " + art( sprite.sprite2D ) + look( sprite.color )
						+ ( point == null ? "" : " at " + number( point( sprite.transform.position ) ) ) + "]" );
				}
			}
			foreach( var button in UnityEngine.Object.FindObjectsOfType<UIButton>() ) {
				lines.Add( path( button.gameObject ) + ( takesTaps( button.gameObject ) ? " [button]" : " [button off]" ) );
			}
			return string.Join( "\n", lines );
		}

		// A tap on a button wired by the scene file: the handler on the topmost scene that has it,
		// sent as SceneBase sends it, and not while that scene is paused.
		private static string press( string handler, string arg )
		{
			var scenes = SceneLoader.scenes();
			MonoBehaviour scene = null;
			MethodInfo method = null;
			for( int i = scenes.Length - 1; i >= 0 && method == null; --i ) {
				method = handlerOf( scenes[i].GetType(), handler, arg != null );
				scene = scenes[i];
			}
			if( method == null ) {
				return "no loaded scene has " + handler;
			}
			if( isPaused( scene ) ) {
				return scene.name + " is paused: " + handler + " not called";
			}
			if( arg == null ) {
				scene.SendMessage( handler );
				return string.Empty;
			}
			object value = arg;
			var ps = method.GetParameters();
			if( ps.Length == 0 ) {
				// The widget the scene file wires to a handler that takes nothing (an input's submit,
				// one of a row of buttons): NGUI's current input and button while it runs.
				int cut = arg.LastIndexOf( '/' );
				var parent = cut > 0 ? find( arg.Substring( 0, cut ) ) : null;
				var widget = find( arg ) ?? ( parent == null ? null : parent.transform.Find( arg.Substring( cut + 1 ) )?.gameObject );
				if( widget == null ) {
					return "no object at " + arg;
				}
				if( !takesTaps( widget ) ) {
					return off( arg );
				}
				UIInput.current = widget.GetComponents<UIInput>().Length > 0 ? widget.GetComponent<UIInput>() : null;
				UIButton.current = widget.GetComponent<UIButton>();
				try {
					scene.SendMessage( handler );
				} finally {
					UIInput.current = null;
					UIButton.current = null;
				}
				return string.Empty;
			}
			if( ps.Length == 1 && typeof( UnityEngine.Object ).IsAssignableFrom( ps[0].ParameterType ) ) {
				var go = find( arg );
				if( go == null ) {
					return "no object at " + arg;
				}
				if( !takesTaps( go ) ) {
					return off( arg );
				}
				value = ps[0].ParameterType.IsInstanceOfType( go ) ? (object)go : go.GetComponent( ps[0].ParameterType );
			}
			scene.SendMessage( handler, value );
			return string.Empty;
		}

		// A tap on an object: OnClick to its scripts, as NGUI's UICamera sends it.
		private static string click( string objectPath )
		{
			var go = find( objectPath );
			if( go == null ) {
				return "no object at " + objectPath;
			}
			if( !takesTaps( go ) ) {
				return off( objectPath );
			}
			go.SendMessage( "OnClick", SendMessageOptions.DontRequireReceiver );
			return string.Empty;
		}

		// A finger on the screen: down at the first point, through the others a frame each, lifted
		// after the last. Points are where the top scene's TouchSystem reports the finger; they
		// become screen points through its own (linear) conversion.
		private string touch( string[] words )
		{
			var points = new List<Vector2>();
			for( int i = 1; i + 1 < words.Length; i += 2 ) {
				float x, y;
				if( !float.TryParse( words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out x )
					|| !float.TryParse( words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y ) ) {
					points.Clear();
					break;
				}
				points.Add( new Vector2( x, y ) );
			}
			if( points.Count == 0 || words.Length % 2 == 0 ) {
				return "usage: touch X Y [X Y ...]";
			}
			Camera camera;
			var report = reportOf( out camera );
			if( report == null ) {
				return "no loaded scene takes touches";
			}
			foreach( var p in points ) {
				Input.setTouch( solve( report, p ) );
				frame();
				frame();
			}
			Input.setTouch( null );
			frame();
			return string.Empty;
		}

		private static string type( string objectPath, string text )
		{
			var go = find( objectPath );
			// A label with no input of its own (the ID field of the friend search) is typed into
			// by the scene file's input that draws it: that input's label is this one.
			var label = go == null || go.GetComponents<UIInput>().Length > 0 ? null : go.GetComponent<UILabel>();
			var input = go == null ? null : go.GetComponent<UIInput>();
			if( input == null ) {
				return "no input at " + objectPath;
			}
			if( label != null ) {
				input.label = label;
			}
			input.value = text;
			input.Submit();
			return string.Empty;
		}

		//------------------------------------------------------------------
		// helpers

		// A method of that name that a press can call (with an argument: one taking one).
		private static MethodInfo handlerOf( Type t, string name, bool withArg )
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			MethodInfo any = null;
			for( var c = t; c != null && c != typeof( MonoBehaviour ); c = c.BaseType ) {
				foreach( var m in c.GetMethods( flags ) ) {
					int n = m.GetParameters().Length;
					if( m.Name != name || n > 1 || m.IsGenericMethodDefinition ) {
						continue;
					}
					if( n == ( withArg ? 1 : 0 ) ) {
						return m;
					}
					any = any ?? m;
				}
			}
			return any;
		}

		// The top scene's touch conversion (its TouchGesture's convertPoint: a screen point to the
		// point it reports), and the camera it converts with; null where no scene takes touches.
		private static Func<Vector2, Vector2> reportOf( out Camera camera )
		{
			camera = null;
			lib.input.TouchGesture gesture = null;
			var scenes = SceneLoader.scenes();
			for( int i = scenes.Length - 1; i >= 0 && gesture == null; --i ) {
				var system = scenes[i].GetComponent<lib.input.TouchSystem>();
				gesture = system == null ? null : system.getTouchGesture();
			}
			if( gesture == null ) {
				return null;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
			var convert = typeof( lib.input.TouchGesture ).GetMethod( "convertPoint", flags, null, new[] { typeof( float ), typeof( float ) }, null );
			Func<Vector2, Vector2> report = v => (Vector2)convert.Invoke( gesture, new object[] { v.x, v.y } );
			// Its first conversion picks the camera (camera_).
			report( Vector2.zero );
			camera = (Camera)typeof( lib.input.TouchGesture ).GetField( "camera_", flags ).GetValue( gesture );
			return report;
		}

		// The point a touch reports for a finger on a world position, or null (reportOf()).
		private static Func<Vector3, Vector2> touchFrame()
		{
			Camera camera;
			var report = reportOf( out camera );
			if( report == null || camera == null ) {
				return null;
			}
			Func<Vector2, Vector2> world = v => (Vector2)camera.ScreenToWorldPoint( new Vector3( v.x, v.y, camera.nearClipPlane ) );
			return w => report( solve( world, (Vector2)w ) );
		}

		// The point that a linear map f takes to v.
		private static Vector2 solve( Func<Vector2, Vector2> f, Vector2 v )
		{
			Vector2 o = f( Vector2.zero ), ex = f( new Vector2( 1f, 0f ) ) - o, ey = f( new Vector2( 0f, 1f ) ) - o;
			float det = ex.x * ey.y - ex.y * ey.x;
			Vector2 d = v - o;
			return new Vector2( ( d.x * ey.y - d.y * ey.x ) / det, ( ex.x * d.y - ex.y * d.x ) / det );
		}

		private static string off( string objectPath )
		{
			return objectPath + ": its button is off, the tap does nothing";
		}

		// An object takes taps unless its UIButton or its collider is off (as NGUI's camera
		// reaches it).
		private static bool takesTaps( GameObject go )
		{
			var button = go.GetComponents<UIButton>();
			var collider = go.GetComponents<Collider>();
			return ( button.Length == 0 || button[0].isEnabled ) && ( collider.Length == 0 || collider[0].enabled );
		}

		// The art's name: the sprite's, else its texture's (a sprite the code cut from one).
		private static string art( Sprite sprite )
		{
			return sprite.name.Length > 0 || sprite.texture == null ? sprite.name : sprite.texture.name;
		}

		// A colour that differs from the art's own: its alpha (dimmed), its tint.
		private static string look( Color c )
		{
			return ( c.r < 1f || c.g < 1f || c.b < 1f ? " color " + number( c.r ) + " " + number( c.g ) + " " + number( c.b ) : "" )
				+ ( c.a < 1f ? " alpha " + number( c.a ) : "" );
		}

		private static string number( float f )
		{
			return ( (float)Math.Round( f, 2 ) + 0f ).ToString( "0.##", CultureInfo.InvariantCulture );
		}

		private static string number( Vector2 v )
		{
			return number( v.x ) + " " + number( v.y );
		}

		// SceneBase.isPause (a transition, or the fader showing); other scenes never pause.
		private static bool isPaused( MonoBehaviour scene )
		{
			var p = scene.GetType().GetProperty( "isPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			return p != null && p.PropertyType == typeof( bool ) && (bool)p.GetValue( scene );
		}

		// An object's path of names from its root; a name that active siblings share gets its place
		// among them ("row[3]", from 1), so that each path names one object (find()).
		private static string path( GameObject go )
		{
			var names = new List<string>();
			for( var t = go.transform; t != null; t = t.parent ) {
				var same = sameNamed( t.parent, t.name );
				names.Add( same.Count > 1 ? t.name + "[" + ( same.IndexOf( t ) + 1 ) + "]" : t.name );
			}
			names.Reverse();
			return string.Join( "/", names );
		}

		// The active children of parent (the active roots when null) of that name, in order.
		private static List<Transform> sameNamed( Transform parent, string name )
		{
			var list = new List<Transform>();
			if( parent == null ) {
				foreach( var t in UnityEngine.Object.FindObjectsOfType<Transform>() ) {
					if( t.parent == null && t.name == name ) {
						list.Add( t );
					}
				}
				return list;
			}
			for( int i = 0; i < parent.childCount; ++i ) {
				var t = parent.GetChild( i );
				if( t.name == name && t.gameObject.activeInHierarchy ) {
					list.Add( t );
				}
			}
			return list;
		}

		// The active object at a path that show prints (a name without its place: the first of
		// those that lead on); else, as GameObject.Find, the first whose names end the path.
		private static GameObject find( string objectPath )
		{
			var parts = objectPath.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries );
			return parts.Length == 0 ? null : find( null, parts, 0 ) ?? GameObject.Find( objectPath );
		}

		private static GameObject find( Transform parent, string[] parts, int at )
		{
			string name = parts[at];
			int place = 0, open = name.LastIndexOf( '[' );
			if( open > 0 && name.EndsWith( "]" ) && int.TryParse( name.Substring( open + 1, name.Length - open - 2 ), out place ) ) {
				name = name.Substring( 0, open );
			}
			var same = sameNamed( parent, name );
			for( int i = 0; i < same.Count; ++i ) {
				if( place > 0 && i != place - 1 ) {
					continue;
				}
				var go = at + 1 == parts.Length ? same[i].gameObject : find( same[i], parts, at + 1 );
				if( go != null ) {
					return go;
				}
			}
			return null;
		}

		private static string escape( string text )
		{
			return text.Replace( "\r", "" ).Replace( "\n", "\\n" );
		}
	}
}
