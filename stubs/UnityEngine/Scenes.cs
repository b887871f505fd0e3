// Stand-in for the Unity engine: scenes by name and the part of the scene files (which are not
// here). SceneLoader is not Unity API; it is Application.sceneLoader's default.
//
// A scene is the MonoBehaviour class, in any loaded assembly, whose static SceneName field
// `moniker` (or `kName`) names it. Loading it makes a root object of that name with the class
// as its component. Before Awake, every null field of it that Unity serializes (public or
// [SerializeField]) and whose type is GameObject or a component gets a blank placeholder child
// named after the field (arrays and lists get kListCount of them, or more where the class's own
// loops count further: slots()); the components put on
// placeholders are filled the same way, kMaxDepth levels deep. As after Unity's loading, null
// strings are empty, and null arrays and lists hold kListCount default values (numbers,
// vectors, strings) or nothing (other assets and classes). Art (sprites, textures, materials,
// shaders) gets blank placeholders as Resources.Load answers them. A placeholder also stands in for
// prefab content: GetComponent / GetComponentInChildren on it add the component when missing,
// and transform.Find makes the child it names (asked there for a button, it is the button of the
// parent's one button field: twin()).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	public static class SceneLoader
	{
		// Elements of a placeholder array or list.
		public const int kListCount = 5;
		// Elements of a placeholder list of art: enough for the sprite tables the code indexes
		// (digits 0-9 and comma; six rarities for each of the six weapon categories).
		public const int kArtListCount = 36;
		// Levels of placeholder children below a scene root or a placeholder asset.
		public const int kMaxDepth = 3;
		// Most slots a scene list gets from the loops of its class (slots()).
		public const int kMaxSlots = 12;

		private sealed class Loaded
		{
			public string name;
			public MonoBehaviour scene;
		}

		private static readonly List<Loaded> loaded_ = new List<Loaded>();
		private static Dictionary<string, Type> types_;
		private static int assemblyCount_;
		private static readonly Dictionary<Type, FieldInfo[]> fields_ = new Dictionary<Type, FieldInfo[]>();
		private static readonly Dictionary<Type, int> slots_ = new Dictionary<Type, int>();
		private static readonly Dictionary<Type, int> passed_ = new Dictionary<Type, int>();
		private static readonly HashSet<Assembly> scanned_ = new HashSet<Assembly>();
		private static readonly Dictionary<short, OperandType> operands_ = new Dictionary<short, OperandType>();

		/// <summary>Loads the scene of that name (Application.sceneLoader's default).</summary>
		public static void load( string name, bool additive )
		{
			var type = find( name );
			if( type == null ) {
				Debug.LogError( "Level '" + name + "' couldn't be loaded: no scene class has that moniker" );
				return;
			}
			var root = new GameObject( name );
			root.activeSelf_ = false;
			var scene = (MonoBehaviour)Engine.addComponent( root, type );
			addMapper( root, scene );
			loaded_.Add( new Loaded { name = name, scene = scene } );
			fill( root.components_.ToArray(), 0 );
			root.SetActive( true );
		}

		// The scene file's button mapper: the component that the scene's notifyButtonMapper takes,
		// aimed at the scene; it wires the buttons the code maps (SceneBase.setButtonCallback).
		private static void addMapper( GameObject root, MonoBehaviour scene )
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for( var t = scene.GetType(); t != null && t != typeof( MonoBehaviour ); t = t.BaseType ) {
				var m = t.GetMethod( "notifyButtonMapper", flags );
				var ps = m == null ? null : m.GetParameters();
				if( ps != null && ps.Length == 1 && fits( ps[0].ParameterType ) ) {
					var mapper = Engine.addComponent( root, ps[0].ParameterType );
					var f = mapper.GetType().GetField( "target_", flags );
					if( f != null ) {
						f.SetValue( mapper, scene );
					}
					return;
				}
			}
		}

		/// <summary>The names of the loaded scenes still alive, in load order (the top one last).</summary>
		public static string[] names()
		{
			var list = new List<string>();
			foreach( var l in alive() ) {
				list.Add( l.name );
			}
			return list.ToArray();
		}

		/// <summary>The scene components of the loaded scenes still alive, in load order.</summary>
		public static MonoBehaviour[] scenes()
		{
			var list = new List<MonoBehaviour>();
			foreach( var l in alive() ) {
				list.Add( l.scene );
			}
			return list.ToArray();
		}

		private static List<Loaded> alive()
		{
			loaded_.RemoveAll( l => Object.isNull( l.scene ) );
			return loaded_;
		}

		internal static void clear()
		{
			loaded_.Clear();
		}

		//------------------------------------------------------------------
		// monikers

		private static Type find( string name )
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if( types_ == null || assemblies.Length != assemblyCount_ ) {
				assemblyCount_ = assemblies.Length;
				types_ = new Dictionary<string, Type>();
				foreach( var a in assemblies ) {
					if( !a.IsDynamic && usesEngine( a ) ) {
						collect( a );
					}
				}
			}
			Type t;
			return name != null && ( types_.TryGetValue( name, out t ) || types_.TryGetValue( "class:" + name, out t ) ) ? t : null;
		}

		private static bool usesEngine( Assembly a )
		{
			foreach( var r in a.GetReferencedAssemblies() ) {
				if( r.Name == typeof( MonoBehaviour ).Assembly.GetName().Name ) {
					return true;
				}
			}
			return false;
		}

		private static void collect( Assembly a )
		{
			Type[] types;
			try {
				types = a.GetTypes();
			} catch( ReflectionTypeLoadException e ) {
				types = e.Types;
			}
			const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach( var t in types ) {
				if( t == null || t.IsAbstract || t.ContainsGenericParameters || !typeof( MonoBehaviour ).IsAssignableFrom( t ) ) {
					continue;
				}
				var f = t.GetField( "moniker", flags );
				if( f == null || f.FieldType.Name != "SceneName" ) {
					f = t.GetField( "kName", flags );
				}
				if( f == null || f.FieldType.Name != "SceneName" ) {
					// A scene without a moniker is named after its class (DebugScene).
					if( !types_.ContainsKey( "class:" + t.Name ) ) {
						types_["class:" + t.Name] = t;
					}
					continue;
				}
				string name = null;
				try {
					var v = f.GetValue( null );
					var p = v == null ? null : v.GetType().GetProperty( "name" );
					name = p == null ? null : p.GetValue( v ) as string;
				} catch( Exception ) {
				}
				if( name != null && !types_.ContainsKey( name ) ) {
					types_[name] = t;
				}
			}
		}

		//------------------------------------------------------------------
		// placeholders

		// Fills components of a scene root or placeholder at that depth.
		private static void fill( Component[] components, int depth )
		{
			foreach( var c in components ) {
				if( c is Transform || c.destroyed_ ) {
					continue;
				}
				foreach( var f in serialized( c.GetType() ) ) {
					object v = f.GetValue( c );
					if( v == null || ( v is Object && Object.isNull( (Object)v ) ) ) {
						v = make( f.FieldType, f.Name, c.gameObject_, depth + 1, slots( f.DeclaringType ) );
						if( v != null ) {
							f.SetValue( c, v );
						}
					}
				}
			}
		}

		// The fields Unity fills from a scene file that get a value here: references to objects
		// and components, strings, arrays and lists.
		private static FieldInfo[] serialized( Type type )
		{
			FieldInfo[] found;
			if( fields_.TryGetValue( type, out found ) ) {
				return found;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var list = new List<FieldInfo>();
			for( var t = type; t != null && t != typeof( MonoBehaviour ) && t != typeof( Behaviour ) && t != typeof( Component ); t = t.BaseType ) {
				foreach( var f in t.GetFields( flags ) ) {
					if( f.IsInitOnly || f.IsDefined( typeof( NonSerializedAttribute ), false ) || f.IsDefined( typeof( HideInInspector ), true ) ) {
						continue;
					}
					if( !f.IsPublic && !f.IsDefined( typeof( SerializeField ), true ) ) {
						continue;
					}
					var ft = f.FieldType;
					if( fits( ft ) || art( ft ) || typeof( ScriptableObject ).IsAssignableFrom( ft ) || ft == typeof( string ) || elementOf( ft ) != null ) {
						list.Add( f );
					}
				}
			}
			found = list.ToArray();
			fields_[type] = found;
			return found;
		}

		// GameObject, or a component type that can be added.
		private static bool fits( Type t )
		{
			if( t == typeof( GameObject ) ) {
				return true;
			}
			return typeof( Component ).IsAssignableFrom( t ) && !t.IsAbstract && !t.ContainsGenericParameters
				&& t != typeof( Component ) && t != typeof( Behaviour ) && t != typeof( MonoBehaviour );
		}

		// A data asset (ScriptableObject) of the scene file: a blank one, its own lists filled with
		// blank sound files (TextAsset) as art.
		private static Object asset( Type t, string name, GameObject parent, int depth )
		{
			var o = Resources.placeholder( name, t );
			if( (object)o == null ) {
				return null;
			}
			foreach( var f in serialized( t ) ) {
				var e = elementOf( f.FieldType );
				if( e == typeof( TextAsset ) && f.GetValue( o ) == null ) {
					var list = (IList)Activator.CreateInstance( f.FieldType );
					for( int i = 0; i < kListCount; ++i ) {
						list.Add( new TextAsset( f.Name + "[" + i + "]", null ) );
					}
					f.SetValue( o, list );
				} else if( f.GetValue( o ) == null ) {
					f.SetValue( o, make( f.FieldType, f.Name, parent, depth + 1, kListCount ) );
				}
			}
			return o;
		}

		// Sprites, textures, materials and shaders: a blank one stands in for the scene file's.
		private static bool art( Type t )
		{
			return t == typeof( Sprite ) || t == typeof( Texture ) || t == typeof( Texture2D ) || t == typeof( Material ) || t == typeof( Shader );
		}

		// The element type of an array or List<>, or null.
		private static Type elementOf( Type t )
		{
			if( t.IsArray ) {
				return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			}
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ? t.GetGenericArguments()[0] : null;
		}

		// Objects and components: placeholders (within kMaxDepth). Strings: empty. Arrays and lists:
		// kListCount placeholders or values (strings, numbers, vectors...), else empty.
		private static object make( Type t, string name, GameObject parent, int depth, int count )
		{
			if( fits( t ) ) {
				return depth <= kMaxDepth ? child( t, name, parent, depth ) : null;
			}
			if( t == typeof( string ) ) {
				return string.Empty;
			}
			if( art( t ) ) {
				return Resources.placeholder( name, t );
			}
			if( typeof( ScriptableObject ).IsAssignableFrom( t ) ) {
				return asset( t, name, parent, depth );
			}
			var e = elementOf( t );
			// Elements of a [Serializable] class of the game are made too, as Unity's loading makes them.
			bool data = e.IsClass && e.IsDefined( typeof( SerializableAttribute ), false ) && e.GetConstructor( Type.EmptyTypes ) != null;
			bool assets = typeof( ScriptableObject ).IsAssignableFrom( e );
			int n = art( e ) ? kArtListCount : ( fits( e ) && depth <= kMaxDepth ) || e.IsValueType || e == typeof( string ) || data || assets ? count : 0;
			var items = Array.CreateInstance( e, n );
			// Objects of a list are children of an object of the list's name, each named by its index
			// (a button's name read as its number: Battle.onSkillUsePressed).
			var holder = fits( e ) && n > 0 ? blank( name, parent, depth ) : null;
			for( int i = 0; i < n; ++i ) {
				items.SetValue( fits( e ) ? child( e, i.ToString(), holder, depth ) : art( e ) ? Resources.placeholder( name + "[" + i + "]", e )
					: assets ? asset( e, name + "[" + i + "]", parent, depth ) : e == typeof( string ) ? string.Empty : Activator.CreateInstance( e ), i );
			}
			if( t.IsArray ) {
				return items;
			}
			var list = (IList)Activator.CreateInstance( t );
			foreach( var item in items ) {
				list.Add( item );
			}
			return list;
		}

		// Slots of a scene file's lists: kListCount (kMaxSlots in a holder of values), or as many as the class's own loops count up
		// to (the largest constant N of an "i < N" in its methods, the cases of a switch, a
		// constant index N - 1 of a field, or the largest constant N - 1 of a method whose answer
		// indexes a field, at most kMaxSlots): the scene holds as many rows as the code walks
		// through or picks from.
		private static int slots( Type type )
		{
			int found;
			if( slots_.TryGetValue( type, out found ) ) {
				return found;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			// A class that only holds the scene's values (its methods are property accessors) is
			// indexed by other classes at counts known at run time: it holds the most rows.
			found = Array.TrueForAll( type.GetMethods( flags ), o => o.IsSpecialName ) ? kMaxSlots : kListCount;
			foreach( var m in type.GetMethods( flags ) ) {
				var il = m.GetMethodBody() == null ? null : m.GetMethodBody().GetILAsByteArray();
				for( int i = 0; il != null && i + 1 < il.Length; ++i ) {
					// ldc.i4.N (N up to 8) or ldc.i4.s N, then blt / blt.s (or clt, as a debug build has it)
					int n = il[i] >= 0x16 && il[i] <= 0x1E ? il[i] - 0x16 : il[i] == 0x1F && i + 2 < il.Length ? il[i + 1] : -1;
					int next = il[i] == 0x1F ? i + 2 : i + 1;
					if( n > found && n <= kMaxSlots && next < il.Length && ( il[next] == 0x32 || il[next] == 0x3F || ( il[next] == 0xFE && next + 1 < il.Length && il[next + 1] == 0x04 ) ) ) {
						found = n;
					}
					// switch with N cases from 0 (a sort window picks its row by case); cases from
					// another value subtract it first (sub)
					if( il[i] == 0x45 && i + 4 < il.Length && ( i == 0 || il[i - 1] != 0x59 ) && il[i + 1] > found && il[i + 1] <= kMaxSlots && il[i + 2] == 0 && il[i + 3] == 0 && il[i + 4] == 0 ) {
						found = il[i + 1];
					}
					// a field's element N: ldfld, ldc.i4 N, then callvirt (get_Item) or ldelem.ref
					int k = i + 5 < il.Length && il[i] == 0x7B ? i + 5 : -1;
					int e = k < 0 ? -1 : il[k] >= 0x16 && il[k] <= 0x1E ? il[k] - 0x16 : il[k] == 0x1F && k + 2 < il.Length ? il[k + 1] : -1;
					int after = k < 0 ? -1 : il[k] == 0x1F ? k + 2 : k + 1;
					if( e >= found && e < kMaxSlots && after < il.Length && ( il[after] == 0x6F || il[after] == 0x9A ) ) {
						found = e + 1;
					}
					// a field indexed with what a method of the game answers (i = rw.TypeToIndex( t );
					// list_[i]): call, stloc N, and somewhere ldfld, ldloc N, get_Item or ldelem.ref
					int loc = ( il[i] == 0x28 || il[i] == 0x6F ) && i + 5 < il.Length && il[i + 5] >= 0x0A && il[i + 5] <= 0x0D ? il[i + 5] - 0x04 : -1;
					for( int j = 0; loc > 0 && j + 6 < il.Length; ++j ) {
						if( il[j] == 0x7B && il[j + 5] == loc && ( il[j + 6] == 0x6F || il[j + 6] == 0x9A ) ) {
							int most = largest( m, BitConverter.ToInt32( il, i + 1 ) );
							found = most >= found && most < kMaxSlots ? most + 1 : found;
							break;
						}
					}
					// a field kept at most N to index with (if( x_ > N ) x_ = N): ldfld, ldc.i4 N, cgt
					// or ble, then ldc.i4 N, stfld within a few bytes
					if( n >= found && n < kMaxSlots && i >= 5 && il[i - 5] == 0x7B && next + 1 < il.Length && ( ( il[next] == 0xFE && il[next + 1] == 0x02 ) || il[next] == 0x31 || il[next] == 0x3E ) ) {
						for( int j = next + 2; j + 2 < il.Length && j < next + 16; ++j ) {
							if( il[j] == il[i] && ( il[i] != 0x1F || il[j + 1] == il[i + 1] ) && il[il[i] == 0x1F ? j + 2 : j + 1] == 0x7D ) {
								found = n + 1;
								break;
							}
						}
					}
				}
			}
			// a slot number that other classes pass to a method of the class indexing a list with it
			int given;
			if( passed( type ).TryGetValue( type, out given ) && given > found ) {
				found = Math.Min( given, kMaxSlots );
			}
			slots_[type] = found;
			return found;
		}

		// Constants N that a method of the assembly passes first to an instance method indexing a
		// field with its first parameter (setUnit(5, doll)): their class holds N + 1 slots.
		private static Dictionary<Type, int> passed( Type type )
		{
			if( !scanned_.Add( type.Assembly ) ) {
				return passed_;
			}
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			Type[] types;
			try {
				types = type.Assembly.GetTypes();
			} catch( ReflectionTypeLoadException e ) {
				types = e.Types;
			}
			foreach( var t in types ) {
				foreach( var m in t == null ? new MethodInfo[0] : t.GetMethods( flags ) ) {
					var il = m.GetMethodBody() == null ? null : m.GetMethodBody().GetILAsByteArray();
					int pending = -1, prev = -1;
					foreach( var ins in instructions( il ) ) {
						int code = ins[0], at = ins[1];
						int n = code >= 0x16 && code <= 0x1E ? code - 0x16 : code == 0x1F ? il[at] : -1;
						// ldc.i4 N right after the instance (ldarg, ldloc, ldfld); the call it goes to
						if( n >= 0 ) {
							pending = ( prev >= 0x02 && prev <= 0x09 ) || prev == 0x0E || prev == 0x11 || prev == 0x7B ? n : -1;
						} else if( ( code == 0x28 || code == 0x6F ) && pending >= 0 ) {
							MethodBase callee = null;
							try {
								callee = m.Module.ResolveMethod( BitConverter.ToInt32( il, at ), t.IsGenericType ? t.GetGenericArguments() : null, m.IsGenericMethod ? m.GetGenericArguments() : null );
							} catch( Exception ) {
							}
							var ps = callee == null || callee.IsStatic ? null : callee.GetParameters();
							if( ps != null && ps.Length > 0 && ps[0].ParameterType == typeof( int ) && indexes( callee ) ) {
								int had;
								passed_[callee.DeclaringType] = passed_.TryGetValue( callee.DeclaringType, out had ) ? Math.Max( had, pending + 1 ) : pending + 1;
								pending = -1;
							}
						} else if( code == 0x26 || code == 0x2A || code == 0x7D || ( code >= 0x0A && code <= 0x0D ) || code == 0x13 ) {
							pending = -1;
						}
						prev = code;
					}
				}
			}
			return passed_;
		}

		// The instructions of a method's code: each one's opcode and the place of its operand.
		private static IEnumerable<int[]> instructions( byte[] il )
		{
			if( operands_.Count == 0 ) {
				foreach( var f in typeof( OpCodes ).GetFields( BindingFlags.Public | BindingFlags.Static ) ) {
					var op = (OpCode)f.GetValue( null );
					operands_[op.Value] = op.OperandType;
				}
			}
			OperandType ot;
			for( int i = 0; il != null && i < il.Length && operands_.TryGetValue( il[i] == 0xFE && i + 1 < il.Length ? unchecked( (short)( 0xFE00 | il[i + 1] ) ) : il[i], out ot ); ) {
				int code = il[i] == 0xFE ? 0xFE00 | il[i + 1] : il[i], at = i + ( il[i] == 0xFE ? 2 : 1 );
				yield return new[] { code, at };
				i = at + ( ot == OperandType.InlineNone ? 0 : ot == OperandType.ShortInlineBrTarget || ot == OperandType.ShortInlineI || ot == OperandType.ShortInlineVar ? 1
					: ot == OperandType.InlineVar ? 2 : ot == OperandType.InlineI8 || ot == OperandType.InlineR ? 8
					: ot == OperandType.InlineSwitch ? 4 + 4 * BitConverter.ToInt32( il, at ) : 4 );
			}
		}

		// The largest constant in the code of the method a call names, when it is the game's own and
		// answers a number (an index it maps to: RecommendWeaponSetter.TypeToIndex), or -1.
		private static int largest( MethodBase caller, int token )
		{
			MethodInfo callee = null;
			try {
				callee = caller.Module.ResolveMethod( token ) as MethodInfo;
			} catch( Exception ) {
			}
			int most = -1;
			var body = callee == null || callee.Module != caller.Module || callee.ReturnType != typeof( int ) ? null : callee.GetMethodBody();
			var il = body == null ? null : body.GetILAsByteArray();
			foreach( var ins in instructions( il ) ) {
				int code = ins[0];
				most = Math.Max( most, code >= 0x16 && code <= 0x1E ? code - 0x16 : code == 0x1F ? (sbyte)il[ins[1]] : -1 );
			}
			return most;
		}

		// A method indexing a list or array field with its first parameter: ldfld, ldarg.1, get_Item or ldelem.ref.
		private static bool indexes( MethodBase m )
		{
			var il = m.GetMethodBody() == null ? null : m.GetMethodBody().GetILAsByteArray();
			for( int i = 0; il != null && i + 6 < il.Length; ++i ) {
				if( il[i] == 0x7B && il[i + 5] == 0x03 && ( il[i + 6] == 0x6F || il[i + 6] == 0x9A ) ) {
					return true;
				}
			}
			return false;
		}

		// A placeholder child of parent holding t (the object itself, its transform or a component).
		private static Object child( Type t, string name, GameObject parent, int depth )
		{
			var go = blank( name, parent, depth );
			if( t == typeof( GameObject ) ) {
				return go;
			}
			if( t == typeof( Transform ) ) {
				return go.transform_;
			}
			return addTo( go, t );
		}

		/// <summary>An empty placeholder child.</summary>
		internal static GameObject blank( string name, GameObject parent, int depth )
		{
			var go = new GameObject( name, parent.isAsset_ );
			go.placeholder_ = true;
			go.placeholderDepth_ = depth;
			go.transform_.setParent( parent.transform_ );
			return go;
		}

		/// <summary>What takes taps (a component with OnClick: a button) asked of a child that the
		/// code names: the one that a field of the parent's scene file holds, when just one does
		/// (the field points at that child; the placeholder made for it bears the field's name).</summary>
		internal static Component twin( GameObject go, Type type )
		{
			var parent = go.transform_.parent_;
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			if( !go.named_ || (object)parent == null || type.GetMethod( "OnClick", flags, null, Type.EmptyTypes, null ) == null ) {
				return null;
			}
			Component found = null;
			foreach( var t in parent.children_ ) {
				var c = t.gameObject_.named_ ? null : t.gameObject_.findComponent( type );
				if( (object)c != null && (object)found != null ) {
					return null;
				}
				found = (object)c != null ? c : found;
			}
			return found;
		}

		/// <summary>Adds a component to a placeholder and fills it before it wakes. One the code
		/// asks for (GetComponent) gets its own fields at any depth, as prefab content has them.</summary>
		internal static Component addTo( GameObject go, Type t, bool asked = false )
		{
			if( !fits( t ) || t == typeof( GameObject ) || go.destroyed_ ) {
				return null;
			}
			bool active = go.activeSelf_;
			go.activeSelf_ = false;
			Component c;
			try {
				// The new component, and those it requires, are filled.
				int before = go.components_.Count;
				c = Engine.addComponent( go, t );
				fill( go.components_.GetRange( before, go.components_.Count - before ).ToArray(),
					asked ? Math.Min( go.placeholderDepth_, kMaxDepth - 1 ) : go.placeholderDepth_ );
			} finally {
				go.activeSelf_ = active;
			}
			if( go.activeInHierarchy ) {
				Engine.activateTree( go );
			}
			return c;
		}
	}
}
