// Stand-in for the Unity engine: the player loop and the MonoBehaviour life cycle.
// Engine is not Unity API: it is the entry point of the host (the console player), which calls
// Engine.frame() once a frame and Engine.reset() between tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal enum Phase { Idle, Update, LateUpdate, EndOfFrame, Destroy }

		// Scene objects in creation order (assets are not listed).
		internal static readonly List<GameObject> objects_ = new List<GameObject>();
		// Scene MonoBehaviours in creation order.
		internal static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
		private static readonly List<Object> destroyQueue_ = new List<Object>();
		// The object a component is being built for (read by Component's constructor).
		[ThreadStatic] internal static GameObject constructing_;
		internal static Phase phase_ = Phase.Idle;
		private static readonly Stopwatch clock_ = Stopwatch.StartNew();
		private static double lastFrameAt_;

		// Longest frame step that frame() takes from the real clock (Unity's maximumDeltaTime).
		private const float kMaximumDeltaTime = 1f / 3f;

		/// <summary>Runs one frame, advancing time by the real time elapsed since the last frame.</summary>
		public static void frame()
		{
			double now = clock_.Elapsed.TotalSeconds;
			float dt = (float)( now - lastFrameAt_ );
			if( dt > kMaximumDeltaTime ) {
				dt = kMaximumDeltaTime;
			}
			runFrame( dt, now );
		}

		/// <summary>Runs one frame, advancing time by deltaTime seconds.</summary>
		public static void frame( float deltaTime )
		{
			runFrame( deltaTime < 0f ? 0f : deltaTime, clock_.Elapsed.TotalSeconds );
		}

		/// <summary>Destroys every object and forgets all engine state (time, loads, coroutines).
		/// The host hooks (Application.sceneLoader, Resources.loader...) are kept.</summary>
		public static void reset()
		{
			if( phase_ != Phase.Idle ) {
				throw new InvalidOperationException( "Engine.reset called inside a frame" );
			}
			foreach( var go in objects_.ToArray() ) {
				if( !go.destroyed_ && (object)go.transform_.parent_ == null ) {
					destroyGameObject( go );
				}
			}
			objects_.Clear();
			behaviours_.Clear();
			destroyQueue_.Clear();
			Coroutines.clear();
			Application.resetState();
			Resources.clearCache();
			Shader.clearCache();
			Time.reset();
			Input.setTouch( null );
			lastFrameAt_ = clock_.Elapsed.TotalSeconds;
		}

		internal static double realtime
		{
			get { return clock_.Elapsed.TotalSeconds; }
		}

		private static void runFrame( float dt, double now )
		{
			if( phase_ != Phase.Idle ) {
				throw new InvalidOperationException( "Engine.frame called inside a frame" );
			}
			lastFrameAt_ = now;
			try {
				Time.advance( dt );
				phase_ = Phase.Update;
				Application.processLoads();

				int n = behaviours_.Count;
				for( int i = 0; i < n; ++i ) {
					var b = behaviours_[i];
					if( b.live_ && !b.started_ ) {
						b.started_ = true;
						var r = call( b, messagesOf( b.GetType() ).start );
						var e = r as System.Collections.IEnumerator;
						if( e != null && b.live_ ) {
							Coroutines.start( b, e, "Start" );
						}
					}
				}
				n = behaviours_.Count;
				for( int i = 0; i < n; ++i ) {
					var b = behaviours_[i];
					if( b.live_ && b.started_ ) {
						call( b, messagesOf( b.GetType() ).update );
					}
				}
				Coroutines.poll( Phase.Update );

				phase_ = Phase.LateUpdate;
				n = behaviours_.Count;
				for( int i = 0; i < n; ++i ) {
					var b = behaviours_[i];
					if( b.live_ && b.started_ ) {
						call( b, messagesOf( b.GetType() ).lateUpdate );
					}
				}

				// OnGUI once a frame: a button the host pressed (GUI.press) answers true in it.
				n = behaviours_.Count;
				// Unity calls OnGUI at least twice a frame, once for the Layout event and once for
				// Repaint, and again for each input event. This loop calls it once.
				for( int i = 0; i < n; ++i ) {
					var b = behaviours_[i];
					if( b.live_ && b.started_ ) {
						call( b, messagesOf( b.GetType() ).onGUI );
					}
				}
				GUI.press( null );

				phase_ = Phase.EndOfFrame;
				Coroutines.poll( Phase.EndOfFrame );

				// Queued Destroy calls take effect only here, after OnGUI and the end-of-frame
				// coroutines, so a script destroyed during the frame still gets its OnGUI call and
				// its end-of-frame coroutines. Unity finishes such destruction before rendering,
				// and rendering comes ahead of both.
				phase_ = Phase.Destroy;
				processDestroyQueue();
				objects_.RemoveAll( o => o.destroyed_ );
				behaviours_.RemoveAll( b => b.destroyed_ );
			} finally {
				phase_ = Phase.Idle;
			}
		}

		//------------------------------------------------------------------
		// messages

		internal sealed class Messages
		{
			/// <summary>
			/// Only these eight messages are ever looked up, so FixedUpdate, OnApplicationPause and
			/// every other Unity message are never called on scripts here. Unity calls FixedUpdate
			/// on each physics step.
			/// </summary>
			public MethodInfo awake, onEnable, start, update, lateUpdate, onGUI, onDisable, onDestroy;
		}

		private static readonly Dictionary<Type, Messages> messages_ = new Dictionary<Type, Messages>();
		private static readonly Dictionary<string, MethodInfo[]> methods_ = new Dictionary<string, MethodInfo[]>();

		internal static Messages messagesOf( Type t )
		{
			Messages m;
			if( !messages_.TryGetValue( t, out m ) ) {
				m = new Messages();
				m.awake = findMessage( t, "Awake" );
				m.onEnable = findMessage( t, "OnEnable" );
				m.start = findMessage( t, "Start" );
				m.update = findMessage( t, "Update" );
				m.lateUpdate = findMessage( t, "LateUpdate" );
				m.onGUI = findMessage( t, "OnGUI" );
				m.onDisable = findMessage( t, "OnDisable" );
				m.onDestroy = findMessage( t, "OnDestroy" );
				messages_[t] = m;
			}
			return m;
		}

		// A parameterless instance method of any visibility, declared on t or a base class below
		// the engine's own classes.
		private static MethodInfo findMessage( Type t, string name )
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for( var c = t; c != null && c != typeof( MonoBehaviour ) && c != typeof( ScriptableObject ) && c != typeof( object ); c = c.BaseType ) {
				var m = c.GetMethod( name, flags, null, Type.EmptyTypes, null );
				if( m != null ) {
					return m;
				}
			}
			return null;
		}

		// All instance methods named name (any visibility, whole class chain), most derived first.
		private static MethodInfo[] methodsNamed( Type t, string name )
		{
			string key = t.AssemblyQualifiedName + "::" + name;
			MethodInfo[] found;
			if( !methods_.TryGetValue( key, out found ) ) {
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				var list = new List<MethodInfo>();
				for( var c = t; c != null && c != typeof( object ); c = c.BaseType ) {
					foreach( var m in c.GetMethods( flags ) ) {
						if( m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 ) {
							list.Add( m );
						}
					}
				}
				found = list.ToArray();
				methods_[key] = found;
			}
			return found;
		}

		// The method that SendMessage / StartCoroutine(string) calls: one taking the value if a
		// value is given and a method accepts it, else one without parameters, else one with a
		// parameter (which then gets the value or null).
		internal static MethodInfo findMethod( Type t, string name, object value, bool needEnumerator )
		{
			MethodInfo noArg = null, withArg = null, anyArg = null;
			foreach( var m in methodsNamed( t, name ) ) {
				if( needEnumerator && !typeof( System.Collections.IEnumerator ).IsAssignableFrom( m.ReturnType ) ) {
					continue;
				}
				var ps = m.GetParameters();
				if( ps.Length == 0 ) {
					if( noArg == null ) noArg = m;
				} else {
					if( anyArg == null ) anyArg = m;
					if( withArg == null && value != null && ps[0].ParameterType.IsInstanceOfType( value ) ) withArg = m;
				}
			}
			if( value != null && withArg != null ) {
				return withArg;
			}
			return noArg ?? withArg ?? anyArg;
		}

		internal static object invokeMethod( object target, MethodInfo m, object value )
		{
			var ps = m.GetParameters();
			object[] args = null;
			if( ps.Length == 1 ) {
				object v = value;
				var pt = ps[0].ParameterType;
				if( v != null && !pt.IsInstanceOfType( v ) ) {
					try {
						v = Convert.ChangeType( v, pt );
					} catch( Exception ) {
						Debug.LogError( "Failed to call function " + m.Name + " of class " + target.GetType().Name + ": the value " + value + " does not fit the parameter" );
						return null;
					}
				} else if( v == null && pt.IsValueType ) {
					v = Activator.CreateInstance( pt );
				}
				args = new object[] { v };
			}
			try {
				return m.Invoke( target, args );
			} catch( TargetInvocationException e ) {
				logException( e.InnerException ?? e );
			}
			return null;
		}

		internal static object call( MonoBehaviour b, MethodInfo m )
		{
			if( m == null ) {
				return null;
			}
			try {
				return m.Invoke( b, null );
			} catch( TargetInvocationException e ) {
				logException( e.InnerException ?? e );
			}
			return null;
		}

		// Calls a parameterless message on any object (ScriptableObject.Awake...).
		internal static void callMessage( object target, string name )
		{
			var m = findMessage( target.GetType(), name );
			if( m == null ) {
				return;
			}
			try {
				m.Invoke( target, null );
			} catch( TargetInvocationException e ) {
				logException( e.InnerException ?? e );
			}
		}

		internal static void logException( Exception e )
		{
			Debug.LogError( e );
		}

		internal static void sendMessage( GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options )
		{
			bool received = false;
			if( !go.destroyed_ && go.activeInHierarchy ) {
				foreach( var c in go.components_.ToArray() ) {
					var mb = c as MonoBehaviour;
					if( (object)mb == null || mb.destroyed_ ) {
						continue;
					}
					var m = findMethod( mb.GetType(), methodName, hasValue ? value : null, false );
					if( m == null ) {
						continue;
					}
					received = true;
					invokeMethod( mb, m, value );
				}
			}
			if( !received && options == SendMessageOptions.RequireReceiver ) {
				Debug.LogError( "SendMessage " + methodName + " has no receiver!" );
			}
		}

		//------------------------------------------------------------------
		// components and activation

		internal static Component create( Type t, GameObject go )
		{
			var saved = constructing_;
			constructing_ = go;
			try {
				var c = (Component)Activator.CreateInstance( t, true );
				c.gameObject_ = go;
				return c;
			} catch( TargetInvocationException e ) {
				throw e.InnerException ?? e;
			} finally {
				constructing_ = saved;
			}
		}

		internal static Component addComponent( GameObject go, Type t )
		{
			if( t == null || !typeof( Component ).IsAssignableFrom( t ) || t.IsAbstract || t == typeof( Component ) ) {
				Debug.LogError( "AddComponent: " + t + " is not a component type" );
				return null;
			}
			if( go.destroyed_ ) {
				return null;
			}
			if( t == typeof( Transform ) ) {
				return go.transform_;
			}
			foreach( RequireComponent req in t.GetCustomAttributes( typeof( RequireComponent ), true ) ) {
				foreach( var r in req.types_ ) {
					if( r != null && (object)go.findComponent( r ) == null ) {
						addComponent( go, r );
					}
				}
			}
			var c = create( t, go );
			go.components_.Add( c );
			var mb = c as MonoBehaviour;
			if( (object)mb != null && !go.isAsset_ ) {
				behaviours_.Add( mb );
				if( go.activeInHierarchy ) {
					awaken( mb );
				}
			}
			return c;
		}

		private static void awaken( MonoBehaviour mb )
		{
			if( mb.dying_ ) {
				return;
			}
			if( !mb.awake_ ) {
				mb.awake_ = true;
				call( mb, messagesOf( mb.GetType() ).awake );
			}
			refresh( mb );
		}

		// Calls OnEnable / OnDisable when the "enabled and active" state of a script changes.
		internal static void refresh( MonoBehaviour mb )
		{
			var go = mb.gameObject_;
			bool want = !mb.destroyed_ && !mb.dying_ && mb.awake_ && mb.enabled_ && (object)go != null && !go.destroyed_ && go.activeInHierarchy;
			if( want == mb.live_ ) {
				return;
			}
			mb.live_ = want;
			var msgs = messagesOf( mb.GetType() );
			call( mb, want ? msgs.onEnable : msgs.onDisable );
		}

		internal static void hierarchyActiveChanged( GameObject go, bool active )
		{
			if( go.isAsset_ ) {
				return;
			}
			if( active ) {
				activateTree( go );
			} else {
				deactivateTree( go );
			}
		}

		internal static void activateTree( GameObject go )
		{
			foreach( var c in go.components_.ToArray() ) {
				if( !go.activeInHierarchy ) {
					return;
				}
				var mb = c as MonoBehaviour;
				if( (object)mb != null && !mb.destroyed_ && ReferenceEquals( mb.gameObject_, go ) ) {
					awaken( mb );
				}
			}
			foreach( var child in go.transform_.children_.ToArray() ) {
				if( child.gameObject_.activeSelf_ && ReferenceEquals( child.parent_, go.transform_ ) ) {
					activateTree( child.gameObject_ );
				}
			}
		}

		internal static void deactivateTree( GameObject go )
		{
			foreach( var c in go.components_.ToArray() ) {
				var mb = c as MonoBehaviour;
				if( (object)mb != null ) {
					Coroutines.stopAll( mb );
					refresh( mb );
				}
			}
			foreach( var child in go.transform_.children_.ToArray() ) {
				if( child.gameObject_.activeSelf_ ) {
					deactivateTree( child.gameObject_ );
				}
			}
		}

		//------------------------------------------------------------------
		// destruction

		internal static void queueDestroy( Object o )
		{
			if( o.destroyPending_ ) {
				return;
			}
			o.destroyPending_ = true;
			destroyQueue_.Add( o );
		}

		private static void processDestroyQueue()
		{
			while( destroyQueue_.Count > 0 ) {
				var list = destroyQueue_.ToArray();
				destroyQueue_.Clear();
				foreach( var o in list ) {
					if( !o.destroyed_ ) {
						destroyNow( o );
					}
				}
			}
		}

		internal static void destroyNow( Object o )
		{
			if( o.destroyed_ || o.dying_ ) {
				return;
			}
			var go = o as GameObject;
			if( (object)go != null ) {
				destroyGameObject( go );
				return;
			}
			var c = o as Component;
			if( (object)c != null ) {
				destroyComponent( c );
				return;
			}
			o.destroyed_ = true;
		}

		private static void collect( GameObject go, List<GameObject> into )
		{
			into.Add( go );
			foreach( var child in go.transform_.children_ ) {
				collect( child.gameObject_, into );
			}
		}

		// OnDisable, then OnDestroy, for every script of the tree; the objects turn "null" after.
		internal static void destroyGameObject( GameObject root )
		{
			if( root.destroyed_ || root.dying_ ) {
				return;
			}
			var all = new List<GameObject>();
			collect( root, all );
			foreach( var go in all ) {
				go.dying_ = true;
				foreach( var c in go.components_ ) {
					c.dying_ = true;
				}
			}
			foreach( var go in all ) {
				foreach( var c in go.components_.ToArray() ) {
					var mb = c as MonoBehaviour;
					if( (object)mb != null ) {
						Coroutines.stopAll( mb );
						if( mb.live_ ) {
							mb.live_ = false;
							call( mb, messagesOf( mb.GetType() ).onDisable );
						}
					}
				}
			}
			foreach( var go in all ) {
				foreach( var c in go.components_.ToArray() ) {
					var mb = c as MonoBehaviour;
					if( (object)mb != null && mb.awake_ && !mb.destroyed_ ) {
						call( mb, messagesOf( mb.GetType() ).onDestroy );
					}
				}
			}
			foreach( var go in all ) {
				foreach( var c in go.components_ ) {
					c.destroyed_ = true;
					Coroutines.stopAll( c as MonoBehaviour );
				}
				go.destroyed_ = true;
			}
			var p = root.transform_.parent_;
			if( (object)p != null ) {
				p.children_.Remove( root.transform_ );
			}
		}

		private static void destroyComponent( Component c )
		{
			if( c is Transform ) {
				Debug.LogError( "Destroying the transform component is not allowed." );
				return;
			}
			c.dying_ = true;
			var mb = c as MonoBehaviour;
			if( (object)mb != null ) {
				Coroutines.stopAll( mb );
				if( mb.live_ ) {
					mb.live_ = false;
					call( mb, messagesOf( mb.GetType() ).onDisable );
				}
				if( mb.awake_ ) {
					call( mb, messagesOf( mb.GetType() ).onDestroy );
				}
				Coroutines.stopAll( mb );
			}
			c.destroyed_ = true;
			if( (object)c.gameObject_ != null ) {
				c.gameObject_.components_.Remove( c );
			}
		}

		// Non-additive scene load: every root not marked DontDestroyOnLoad goes away at once.
		internal static void destroyScene()
		{
			foreach( var go in objects_.ToArray() ) {
				if( !go.destroyed_ && (object)go.transform_.parent_ == null && !go.persistent_ ) {
					destroyGameObject( go );
				}
			}
		}

		//------------------------------------------------------------------
		// finding

		internal static Object findObjectOfType( Type type )
		{
			var all = findObjectsOfType( type, true );
			return all.Count > 0 ? all[0] : null;
		}

		// Objects of that type on active scene objects (the objects themselves, or components).
		internal static List<Object> findObjectsOfType( Type type, bool first = false )
		{
			var result = new List<Object>();
			if( type == null ) {
				return result;
			}
			foreach( var go in objects_ ) {
				if( go.destroyed_ || !go.activeInHierarchy ) {
					continue;
				}
				if( type.IsInstanceOfType( go ) ) {
					result.Add( go );
					if( first ) return result;
				}
				foreach( var c in go.components_ ) {
					if( !c.destroyed_ && type.IsInstanceOfType( c ) ) {
						result.Add( c );
						if( first ) return result;
					}
				}
			}
			return result;
		}

		internal static GameObject findGameObject( string path )
		{
			if( string.IsNullOrEmpty( path ) ) {
				return null;
			}
			bool fromRoot = path[0] == '/';
			var parts = path.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries );
			if( parts.Length == 0 ) {
				return null;
			}
			foreach( var go in objects_ ) {
				if( go.destroyed_ || go.name_ != parts[parts.Length - 1] || !go.activeInHierarchy ) {
					continue;
				}
				var t = go.transform_;
				bool ok = true;
				for( int i = parts.Length - 2; i >= 0; --i ) {
					t = t.parent_;
					if( (object)t == null || t.gameObject_.name_ != parts[i] ) {
						ok = false;
						break;
					}
				}
				if( ok && fromRoot && (object)t.parent_ != null ) {
					ok = false;
				}
				if( ok ) {
					return go;
				}
			}
			return null;
		}
	}
}
