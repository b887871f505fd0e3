// Stand-in for the Unity engine: Object.Instantiate. A GameObject is cloned with its whole tree and
// components; component fields are copied the way Unity serializes them (public or
// [SerializeField] fields of serializable types; all fields of the engine's own components), and
// references to objects inside the cloned tree are re-pointed to their clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		/// <summary>
		/// A serializable class instance reached at depth 8 or more is copied as null. Each array,
		/// list or nested class counts as one level of depth. Unity's serializer allows 10 levels
		/// of nested serializable classes.
		/// </summary>
		private const int kMaxDepth = 8;

		private sealed class FieldPlan
		{
			public FieldInfo field;
			// Engine field: copied whatever its type.
			public bool loose;
		}

		private static readonly Dictionary<Type, FieldPlan[]> plans_ = new Dictionary<Type, FieldPlan[]>();
		private static readonly Assembly engine_ = typeof( Object ).Assembly;

		internal static Object instantiate( Object original, bool place, Vector3 position, Quaternion rotation )
		{
			if( Object.isNull( original ) ) {
				throw new ArgumentException( "The Object you want to instantiate is null." );
			}
			var go = original as GameObject;
			var comp = original as Component;
			if( (object)go == null && (object)comp == null ) {
				var copy = original.cloneAsset();
				copy.name_ = original.name_ + "(Clone)";
				return copy;
			}
			var source = (object)go != null ? go : comp.gameObject_;
			var map = new Dictionary<Object, Object>( ReferenceComparer.instance );
			var pairs = new List<KeyValuePair<Component, Component>>();
			var clone = cloneObjects( source, null, map, pairs );
			clone.name_ = source.name_ + "(Clone)";
			foreach( var p in pairs ) {
				copyComponent( p.Key, p.Value, map );
			}
			// The clone is a root: it keeps the original's world position and rotation unless
			// others are given.
			if( place ) {
				clone.transform_.localPosition_ = position;
				clone.transform_.localRotation_ = rotation;
			} else {
				clone.transform_.localPosition_ = source.transform_.position;
				clone.transform_.localRotation_ = source.transform_.rotation;
			}
			if( clone.activeInHierarchy ) {
				Engine.activateTree( clone );
			}
			if( (object)go != null ) {
				return clone;
			}
			return (Object)map[comp];
		}

		private static GameObject cloneObjects( GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs )
		{
			var go = new GameObject( src.name_, false );
			go.activeSelf_ = src.activeSelf_;
			go.layer_ = src.layer_;
			go.tag_ = src.tag_;
			go.hideFlags = src.hideFlags;
			go.placeholder_ = src.placeholder_;
			go.placeholderDepth_ = src.placeholderDepth_;
			var st = src.transform_;
			var t = go.transform_;
			t.localPosition_ = st.localPosition_;
			t.localRotation_ = st.localRotation_;
			t.localScale_ = st.localScale_;
			if( (object)parent != null ) {
				t.parent_ = parent;
				parent.children_.Add( t );
			}
			map[src] = go;
			map[st] = t;
			foreach( var c in src.components_ ) {
				if( c is Transform || c.destroyed_ ) {
					continue;
				}
				var cc = Engine.create( c.GetType(), go );
				go.components_.Add( cc );
				var mb = cc as MonoBehaviour;
				if( (object)mb != null ) {
					Engine.behaviours_.Add( mb );
				}
				map[c] = cc;
				pairs.Add( new KeyValuePair<Component, Component>( c, cc ) );
			}
			foreach( var child in st.children_ ) {
				if( !child.destroyed_ ) {
					cloneObjects( child.gameObject_, t, map, pairs );
				}
			}
			return go;
		}

		private static void copyComponent( Component src, Component dst, Dictionary<Object, Object> map )
		{
			var sb = src as Behaviour;
			if( (object)sb != null ) {
				( (Behaviour)dst ).enabled_ = sb.enabled_;
			}
			dst.hideFlags = src.hideFlags;
			foreach( var plan in planOf( src.GetType() ) ) {
				object v = plan.field.GetValue( src );
				plan.field.SetValue( dst, cloneValue( v, map, plan.loose, 0 ) );
			}
		}

		private static FieldPlan[] planOf( Type type )
		{
			FieldPlan[] plan;
			if( plans_.TryGetValue( type, out plan ) ) {
				return plan;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var list = new List<FieldPlan>();
			for( var t = type; t != null && t != typeof( MonoBehaviour ) && t != typeof( Behaviour ) && t != typeof( Component ) && t != typeof( Object ) && t != typeof( object ); t = t.BaseType ) {
				bool loose = t.Assembly == engine_;
				foreach( var f in t.GetFields( flags ) ) {
					if( f.IsLiteral || f.IsStatic ) {
						continue;
					}
					if( loose ) {
						if( !f.IsInitOnly ) {
							list.Add( new FieldPlan { field = f, loose = true } );
						}
					} else if( isSerialized( f ) ) {
						list.Add( new FieldPlan { field = f, loose = false } );
					}
				}
			}
			plan = list.ToArray();
			plans_[type] = plan;
			return plan;
		}

		private static bool isSerialized( FieldInfo f )
		{
			if( f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined( typeof( NonSerializedAttribute ), false ) ) {
				return false;
			}
			if( !f.IsPublic && !f.IsDefined( typeof( SerializeField ), true ) ) {
				return false;
			}
			return isSerializableType( f.FieldType, true );
		}

		private static bool isSerializableType( Type t, bool allowCollection )
		{
			if( t.IsPrimitive || t.IsEnum || t == typeof( string ) ) {
				return true;
			}
			if( typeof( Object ).IsAssignableFrom( t ) ) {
				return true;
			}
			if( t.IsArray ) {
				return allowCollection && t.GetArrayRank() == 1 && isSerializableType( t.GetElementType(), false );
			}
			if( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ) {
				return allowCollection && isSerializableType( t.GetGenericArguments()[0], false );
			}
			if( t.Assembly == engine_ ) {
				return t.IsValueType;
			}
			if( t.IsAbstract || t.IsInterface || typeof( Delegate ).IsAssignableFrom( t ) || t.IsGenericType ) {
				return false;
			}
			if( t.Assembly == typeof( object ).Assembly ) {
				return false;
			}
			return t.IsDefined( typeof( SerializableAttribute ), false );
		}

		private static object cloneValue( object v, Dictionary<Object, Object> map, bool loose, int depth )
		{
			// A null field stays null in the clone. Unity's serializer gives a field of a
			// serializable class type a new default instance instead.
			if( v == null ) {
				return null;
			}
			var o = v as Object;
			if( (object)o != null ) {
				Object mapped;
				return map.TryGetValue( o, out mapped ) ? mapped : o;
			}
			var t = v.GetType();
			if( t.IsPrimitive || t.IsEnum || v is string ) {
				return v;
			}
			var array = v as Array;
			if( array != null ) {
				if( array.Rank != 1 ) {
					return loose ? array.Clone() : null;
				}
				var copy = Array.CreateInstance( t.GetElementType(), array.Length );
				for( int i = 0; i < array.Length; ++i ) {
					copy.SetValue( cloneValue( array.GetValue( i ), map, loose, depth + 1 ), i );
				}
				return copy;
			}
			if( t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ) {
				var src = (IList)v;
				var copy = (IList)Activator.CreateInstance( t );
				foreach( var e in src ) {
					copy.Add( cloneValue( e, map, loose, depth + 1 ) );
				}
				return copy;
			}
			if( t.IsValueType || loose ) {
				return v;
			}
			if( depth >= kMaxDepth || !isSerializableType( t, false ) ) {
				return null;
			}
			// A [Serializable] class of the game: a new instance with its serialized fields copied.
			object result;
			try {
				result = Activator.CreateInstance( t, true );
			} catch( MissingMethodException ) {
				result = RuntimeHelpers.GetUninitializedObject( t );
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for( var c = t; c != null && c != typeof( object ); c = c.BaseType ) {
				foreach( var f in c.GetFields( flags ) ) {
					if( isSerialized( f ) ) {
						f.SetValue( result, cloneValue( f.GetValue( v ), map, false, depth + 1 ) );
					}
				}
			}
			return result;
		}

		private sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			public static readonly ReferenceComparer instance = new ReferenceComparer();

			public bool Equals( Object a, Object b )
			{
				return ReferenceEquals( a, b );
			}

			public int GetHashCode( Object o )
			{
				return RuntimeHelpers.GetHashCode( o );
			}
		}
	}
}
