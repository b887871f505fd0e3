// Stand-in for the Unity engine: the base Object (identity, "null" after destruction, Instantiate,
// Destroy, DontDestroyOnLoad, FindObjectOfType), ScriptableObject and the script attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public class Object
	{
		internal string name_ = string.Empty;
		// Set when the object is really destroyed (end of frame, or DestroyImmediate).
		internal bool destroyed_;
		// Set by Destroy until the end of the frame.
		internal bool destroyPending_;
		// Set while OnDisable / OnDestroy run (the object is not "null" yet).
		internal bool dying_;
		/// <summary>
		/// Only stored: nothing in this stub reads it, so the flags neither hide nor keep objects
		/// as they do in Unity.
		/// </summary>
		private HideFlags hideFlags_;

		public string name
		{
			get
			{
				var c = this as Component;
				if( c != null && (object)c.gameObject_ != null ) {
					return c.gameObject_.name_;
				}
				return name_;
			}
			set
			{
				var c = this as Component;
				if( c != null && (object)c.gameObject_ != null ) {
					c.gameObject_.name_ = value;
					return;
				}
				name_ = value;
			}
		}

		public HideFlags hideFlags
		{
			get { return hideFlags_; }
			set { hideFlags_ = value; }
		}

		// An object is "null" when it is a null reference or has been destroyed, as in Unity.
		internal static bool isNull( Object o )
		{
			return (object)o == null || o.destroyed_;
		}

		public static bool operator ==( Object a, Object b )
		{
			bool an = isNull( a );
			bool bn = isNull( b );
			if( an || bn ) {
				return an && bn;
			}
			return ReferenceEquals( a, b );
		}

		public static bool operator !=( Object a, Object b )
		{
			return !( a == b );
		}

		public static implicit operator bool( Object o )
		{
			return !isNull( o );
		}

		public override bool Equals( object other )
		{
			if( other != null && !( other is Object ) ) {
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode( this );
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Copy of a non-scene object (material, texture...) for Instantiate.
		internal virtual Object cloneAsset()
		{
			var o = (Object)MemberwiseClone();
			o.destroyed_ = false;
			o.destroyPending_ = false;
			o.dying_ = false;
			return o;
		}

		public static Object Instantiate( Object original )
		{
			return Cloner.instantiate( original, false, Vector3.zero, Quaternion.identity );
		}

		public static Object Instantiate( Object original, Vector3 position, Quaternion rotation )
		{
			return Cloner.instantiate( original, true, position, rotation );
		}

		public static void Destroy( Object obj )
		{
			if( isNull( obj ) ) {
				return;
			}
			Engine.queueDestroy( obj );
		}

		public static void DestroyObject( Object obj )
		{
			Destroy( obj );
		}

		public static void DestroyImmediate( Object obj )
		{
			if( isNull( obj ) ) {
				return;
			}
			Engine.destroyNow( obj );
		}

		public static void DestroyImmediate( Object obj, bool allowDestroyingAssets )
		{
			// allowDestroyingAssets is ignored, so an asset is destroyed either way; Unity refuses
			// to destroy an asset unless it is true.
			DestroyImmediate( obj );
		}

		public static void DontDestroyOnLoad( Object target )
		{
			GameObject go = target as GameObject;
			if( (object)go == null ) {
				var c = target as Component;
				if( (object)c != null ) {
					go = c.gameObject_;
				}
			}
			if( isNull( go ) ) {
				return;
			}
			go.transform_.root.gameObject_.persistent_ = true;
		}

		public static Object FindObjectOfType( Type type )
		{
			return Engine.findObjectOfType( type );
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return Engine.findObjectOfType( typeof( T ) ) as T;
		}

		public static Object[] FindObjectsOfType( Type type )
		{
			return Engine.findObjectsOfType( type ).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var all = Engine.findObjectsOfType( typeof( T ) );
			var result = new T[all.Count];
			for( int i = 0; i < all.Count; ++i ) {
				result[i] = (T)all[i];
			}
			return result;
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance( Type type )
		{
			if( type == null || !typeof( ScriptableObject ).IsAssignableFrom( type ) || type.IsAbstract ) {
				Debug.LogError( "ScriptableObject.CreateInstance: " + type + " is not a ScriptableObject type" );
				return null;
			}
			var o = (ScriptableObject)Activator.CreateInstance( type, true );
			o.name_ = string.Empty;
			Engine.callMessage( o, "Awake" );
			Engine.callMessage( o, "OnEnable" );
			return o;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance( typeof( T ) );
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true )]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true )]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Class, Inherited = false )]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true, Inherited = true )]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types_;

		public RequireComponent( Type requiredComponent )
		{
			types_ = new Type[] { requiredComponent };
		}

		public RequireComponent( Type requiredComponent, Type requiredComponent2 )
		{
			types_ = new Type[] { requiredComponent, requiredComponent2 };
		}

		public RequireComponent( Type requiredComponent, Type requiredComponent2, Type requiredComponent3 )
		{
			types_ = new Type[] { requiredComponent, requiredComponent2, requiredComponent3 };
		}
	}

	[AttributeUsage( AttributeTargets.Field, Inherited = true )]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute( float min, float max )
		{
			this.min = min;
			this.max = max;
		}
	}
}
