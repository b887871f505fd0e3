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
				return "unknown command: " + parts[0] + " (scenes, show, press, click, type, touch, key, gui, wait, quit)";
			}
		}

		//------------------------------------------------------------------
		// commands

		// The active labels' texts and inputs' values, by object path, in creation order.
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
				var parent = cut > 0 ? GameObject.Find( arg.Substring( 0, cut ) ) : null;
				var widget = GameObject.Find( arg ) ?? ( parent == null ? null : parent.transform.Find( arg.Substring( cut + 1 ) )?.gameObject );
				if( widget == null ) {
					return "no object at " + arg;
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
				var go = GameObject.Find( arg );
				if( go == null ) {
					return "no object at " + arg;
				}
				value = ps[0].ParameterType.IsInstanceOfType( go ) ? (object)go : go.GetComponent( ps[0].ParameterType );
			}
			scene.SendMessage( handler, value );
			return string.Empty;
		}

		// A tap on an object: OnClick to its scripts, as NGUI's UICamera sends it.
		private static string click( string objectPath )
		{
			var go = GameObject.Find( objectPath );
			if( go == null ) {
				return "no object at " + objectPath;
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
			lib.input.TouchGesture gesture = null;
			var scenes = SceneLoader.scenes();
			for( int i = scenes.Length - 1; i >= 0 && gesture == null; --i ) {
				var system = scenes[i].GetComponent<lib.input.TouchSystem>();
				gesture = system == null ? null : system.getTouchGesture();
			}
			if( gesture == null ) {
				return "no loaded scene takes touches";
			}
			var convert = typeof( lib.input.TouchGesture ).GetMethod( "convertPoint", BindingFlags.Instance | BindingFlags.NonPublic,
				null, new[] { typeof( float ), typeof( float ) }, null );
			Func<float, float, Vector2> at = ( x, y ) => (Vector2)convert.Invoke( gesture, new object[] { x, y } );
			Vector2 o = at( 0f, 0f ), ex = at( 1f, 0f ) - o, ey = at( 0f, 1f ) - o;
			float det = ex.x * ey.y - ex.y * ey.x;
			foreach( var p in points ) {
				Vector2 d = p - o;
				Input.setTouch( new Vector2( ( d.x * ey.y - d.y * ey.x ) / det, ( ex.x * d.y - ex.y * d.x ) / det ) );
				frame();
				frame();
			}
			Input.setTouch( null );
			frame();
			return string.Empty;
		}

		private static string type( string objectPath, string text )
		{
			var go = GameObject.Find( objectPath );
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

		// SceneBase.isPause (a transition, or the fader showing); other scenes never pause.
		private static bool isPaused( MonoBehaviour scene )
		{
			var p = scene.GetType().GetProperty( "isPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
			return p != null && p.PropertyType == typeof( bool ) && (bool)p.GetValue( scene );
		}

		private static string path( GameObject go )
		{
			var names = new List<string>();
			for( var t = go.transform; t != null; t = t.parent ) {
				names.Add( t.name );
			}
			names.Reverse();
			return string.Join( "/", names );
		}

		private static string escape( string text )
		{
			return text.Replace( "\r", "" ).Replace( "\n", "\\n" );
		}
	}
}
