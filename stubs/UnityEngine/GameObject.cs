// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour (components,
// activation, messages, coroutines). The life cycle itself runs in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components_ = new List<Component>();
		internal Transform transform_;
		internal bool activeSelf_ = true;
		internal int layer_;
		internal string tag_ = "Untagged";
		// Survives non-additive scene loads (DontDestroyOnLoad on its root).
		internal bool persistent_;
		// Asset objects (Resources placeholders) are outside the scene: no life cycle, not found.
		internal bool isAsset_;
		// A blank stand-in for scene or prefab content (SceneLoader): GetComponent adds what is
		// missing. Depth: its level below the scene root or asset it belongs to.
		internal bool placeholder_;
		internal int placeholderDepth_;
		// A placeholder that the code named (transform.Find) rather than a scene file's field.
		internal bool named_;

		public GameObject() : this( "New Game Object", false )
		{
		}

		public GameObject( string name ) : this( name, false )
		{
		}

		public GameObject( string name, params Type[] components ) : this( name, false )
		{
			if( components != null ) {
				foreach( var t in components ) {
					AddComponent( t );
				}
			}
		}

		internal GameObject( string name, bool asset )
		{
			name_ = name ?? string.Empty;
			isAsset_ = asset;
			transform_ = (Transform)Engine.create( typeof( Transform ), this );
			components_.Add( transform_ );
			if( !asset ) {
				Engine.objects_.Add( this );
			}
		}

		public Transform transform
		{
			get { return transform_; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer
		{
			get { return layer_; }
			set { layer_ = value; }
		}

		public string tag
		{
			get { return tag_; }
			// Any string is stored as the tag, and null becomes "Untagged". Unity accepts only
			// tags defined in the project and raises an error for any other.
			set { tag_ = value ?? "Untagged"; }
		}

		public bool activeSelf
		{
			get { return activeSelf_; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if( isAsset_ ) {
					return false;
				}
				for( var t = transform_; (object)t != null; t = t.parent_ ) {
					if( !t.gameObject_.activeSelf_ ) {
						return false;
					}
				}
				return true;
			}
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public void SetActive( bool value )
		{
			if( activeSelf_ == value || destroyed_ ) {
				return;
			}
			bool was = activeInHierarchy;
			activeSelf_ = value;
			bool now = activeInHierarchy;
			if( was != now ) {
				Engine.hierarchyActiveChanged( this, now );
			}
		}

		public Component GetComponent( Type type )
		{
			var c = findComponent( type );
			// On a placeholder, a missing component comes from SceneLoader (a twin or a newly
			// added one). Unity gives null for any type the object lacks.
			if( (object)c == null && placeholder_ && (object)type != null ) {
				c = SceneLoader.twin( this, type ) ?? SceneLoader.addTo( this, type, true );
			}
			return c;
		}

		// GetComponent without adding to a placeholder.
		internal Component findComponent( Type type )
		{
			if( type == null ) {
				return null;
			}
			foreach( var c in components_ ) {
				if( !c.destroyed_ && type.IsInstanceOfType( c ) ) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			var c = GetComponent( typeof( T ) );
			return (object)c == null ? default( T ) : (T)(object)c;
		}

		public Component GetComponent( string type )
		{
			foreach( var c in components_ ) {
				if( !c.destroyed_ && ( c.GetType().Name == type || c.GetType().FullName == type ) ) {
					return c;
				}
			}
			return null;
		}

		public Component[] GetComponents( Type type )
		{
			var list = new List<Component>();
			foreach( var c in components_ ) {
				if( !c.destroyed_ && type.IsInstanceOfType( c ) ) {
					list.Add( c );
				}
			}
			return list.ToArray();
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach( var c in components_ ) {
				if( !c.destroyed_ && c is T ) {
					list.Add( (T)(object)c );
				}
			}
			return list.ToArray();
		}

		public Component GetComponentInChildren( Type type )
		{
			var c = findInChildren( type );
			// When nothing in the tree matches, a placeholder that is active in the hierarchy gets
			// the component added to itself. Unity returns null in that case.
			if( (object)c == null && placeholder_ && activeInHierarchy && (object)type != null ) {
				c = SceneLoader.addTo( this, type, true );
			}
			return c;
		}

		private Component findInChildren( Type type )
		{
			if( !activeInHierarchy ) {
				return null;
			}
			var c = findComponent( type );
			if( (object)c != null ) {
				return c;
			}
			foreach( var child in transform_.children_ ) {
				c = child.gameObject_.findInChildren( type );
				if( (object)c != null ) {
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			var c = GetComponentInChildren( typeof( T ) );
			return (object)c == null ? default( T ) : (T)(object)c;
		}

		public Component AddComponent( Type componentType )
		{
			return Engine.addComponent( this, componentType );
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)Engine.addComponent( this, typeof( T ) );
		}

		public void SendMessage( string methodName )
		{
			Engine.sendMessage( this, methodName, null, false, SendMessageOptions.RequireReceiver );
		}

		public void SendMessage( string methodName, object value )
		{
			Engine.sendMessage( this, methodName, value, true, SendMessageOptions.RequireReceiver );
		}

		public void SendMessage( string methodName, SendMessageOptions options )
		{
			Engine.sendMessage( this, methodName, null, false, options );
		}

		public void SendMessage( string methodName, object value, SendMessageOptions options )
		{
			Engine.sendMessage( this, methodName, value, true, options );
		}

		// Finds an active scene object by name, or by a "a/b/c" path of names ("/a/b" starts at a
		// root).
		public static GameObject Find( string name )
		{
			return Engine.findGameObject( name );
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;

		public Component()
		{
			// Set while the engine builds the component, so constructors already see their object.
			gameObject_ = Engine.constructing_;
		}

		public GameObject gameObject
		{
			get { return gameObject_; }
		}

		public Transform transform
		{
			get { return gameObject_.transform_; }
		}

		public string tag
		{
			get { return gameObject_.tag; }
			set { gameObject_.tag = value; }
		}

		public Component GetComponent( Type type )
		{
			return gameObject_.GetComponent( type );
		}

		public T GetComponent<T>()
		{
			return gameObject_.GetComponent<T>();
		}

		public Component GetComponent( string type )
		{
			return gameObject_.GetComponent( type );
		}

		public Component[] GetComponents( Type type )
		{
			return gameObject_.GetComponents( type );
		}

		public T[] GetComponents<T>()
		{
			return gameObject_.GetComponents<T>();
		}

		public Component GetComponentInChildren( Type type )
		{
			return gameObject_.GetComponentInChildren( type );
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject_.GetComponentInChildren<T>();
		}

		public void SendMessage( string methodName )
		{
			gameObject_.SendMessage( methodName );
		}

		public void SendMessage( string methodName, object value )
		{
			gameObject_.SendMessage( methodName, value );
		}

		public void SendMessage( string methodName, SendMessageOptions options )
		{
			gameObject_.SendMessage( methodName, options );
		}

		public void SendMessage( string methodName, object value, SendMessageOptions options )
		{
			gameObject_.SendMessage( methodName, value, options );
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if( enabled_ == value ) {
					return;
				}
				enabled_ = value;
				var mb = this as MonoBehaviour;
				if( (object)mb != null ) {
					Engine.refresh( mb );
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		// Life cycle state: Awake called, Start called, OnEnable called (and not yet OnDisable).
		internal bool awake_;
		internal bool started_;
		internal bool live_;

		public Coroutine StartCoroutine( IEnumerator routine )
		{
			return Coroutines.start( this, routine, null );
		}

		public Coroutine StartCoroutine( string methodName )
		{
			return StartCoroutine( methodName, null );
		}

		public Coroutine StartCoroutine( string methodName, object value )
		{
			var m = Engine.findMethod( GetType(), methodName, value, true );
			if( m == null ) {
				Debug.LogError( "Coroutine '" + methodName + "' couldn't be started!" );
				return null;
			}
			object r = Engine.invokeMethod( this, m, value );
			var e = r as IEnumerator;
			if( e == null ) {
				return null;
			}
			return Coroutines.start( this, e, methodName );
		}

		public void StopCoroutine( string methodName )
		{
			Coroutines.stop( this, c => c.method_ == methodName );
		}

		public void StopCoroutine( IEnumerator routine )
		{
			Coroutines.stop( this, c => c.routine_ == routine );
		}

		public void StopCoroutine( Coroutine routine )
		{
			Coroutines.stop( this, c => c == routine );
		}

		public void StopAllCoroutines()
		{
			Coroutines.stop( this, c => true );
		}
	}
}
