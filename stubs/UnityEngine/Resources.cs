// Stand-in for the Unity engine: Resources, TextAsset and AssetBundle.
//
// Settings (environment variables):
//   UNITY_RESOURCES_PATH  folder whose files Resources.Load answers as TextAssets
//                         (path, path.bytes, path.txt or path.json); default: the folder
//                         Resources beside the program, if there is one. A ScriptableObject is
//                         read from path.json, an object holding its serialized fields by name
//                         (an untyped load too, when its "m_Script" member names its class); a
//                         path.json holding only a string answers the asset at that path.
// Host hooks:
//   Resources.loader(path, type)     answers Resources.Load; a null answer falls back to the default.
//   Resources.allLoader(path, type)  answers Resources.LoadAll; null falls back to the default.
// Default: a TextAsset (or ScriptableObject) from the resources folder if the file exists,
// otherwise a blank placeholder of the requested type (never null for art: GameObject, textures,
// sprites, materials, shaders, audio clips, ScriptableObjects...); a placeholder prefab adds the
// components asked of it (Scenes.cs). Loads of the same path and type answer the same object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] bytes_ = new byte[0];

		internal TextAsset( string name, byte[] bytes )
		{
			name_ = name;
			bytes_ = bytes ?? new byte[0];
		}

		public byte[] bytes
		{
			get { return bytes_; }
		}

		public string text
		{
			get
			{
				var b = bytes_;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString( b, skip, b.Length - skip );
			}
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		/// <summary>Host hook for Resources.Load (path, requested type); null answers fall back to
		/// the default.</summary>
		public static Func<string, Type, Object> loader;

		/// <summary>Host hook for Resources.LoadAll (path, requested type); null answers fall back to
		/// the default.</summary>
		public static Func<string, Type, Object[]> allLoader;

		// Objects answered so far, by path (a later load of the path answers the same object).
		private static readonly Dictionary<string, List<Object>> cache_ = new Dictionary<string, List<Object>>();

		// Untyped loads of a missing file: what the top folder holds (null: data, not art; sound
		// clips are TextAssets, a blank one is empty).
		private static readonly Dictionary<string, Type> folderTypes_ = new Dictionary<string, Type>( StringComparer.OrdinalIgnoreCase ) {
			{ "textures", typeof( Texture2D ) },
			{ "shaders", typeof( Shader ) },
			{ "scenario", null },
			{ "sound", typeof( TextAsset ) },
		};

		public static Object Load( string path )
		{
			return Load( path, typeof( Object ) );
		}

		public static T Load<T>( string path ) where T : Object
		{
			return Load( path, typeof( T ) ) as T;
		}

		public static Object Load( string path, Type systemTypeInstance )
		{
			var type = systemTypeInstance ?? typeof( Object );
			var hook = loader;
			if( hook != null ) {
				var o = hook( path, type );
				if( !Object.isNull( o ) ) {
					return o;
				}
			}
			return defaultLoad( path ?? string.Empty, type );
		}

		public static Object[] LoadAll( string path )
		{
			return LoadAll( path, typeof( Object ) );
		}

		public static T[] LoadAll<T>( string path ) where T : Object
		{
			var all = LoadAll( path, typeof( T ) );
			var list = new List<T>();
			foreach( var o in all ) {
				var t = o as T;
				if( (object)t != null ) {
					list.Add( t );
				}
			}
			return list.ToArray();
		}

		public static Object[] LoadAll( string path, Type systemTypeInstance )
		{
			var type = systemTypeInstance ?? typeof( Object );
			var hook = allLoader;
			if( hook != null ) {
				var r = hook( path, type );
				if( r != null ) {
					return r;
				}
			}
			// Default: the files of that folder, as TextAssets, when TextAssets are asked for.
			var list = new List<Object>();
			string dir = resolve( path );
			if( dir != null && Directory.Exists( dir ) && type.IsAssignableFrom( typeof( TextAsset ) ) ) {
				var files = Directory.GetFiles( dir );
				Array.Sort( files, StringComparer.Ordinal );
				foreach( var f in files ) {
					string rel = path.TrimEnd( '/' ) + "/" + Path.GetFileNameWithoutExtension( f );
					var o = Load( rel, typeof( TextAsset ) );
					if( !Object.isNull( o ) ) {
						list.Add( o );
					}
				}
			}
			// A sprite sheet that is not here: its one sprite, named after the sheet.
			var sheet = list.Count == 0 && type == typeof( Sprite ) ? Load( path, type ) : null;
			if( !Object.isNull( sheet ) ) {
				list.Add( sheet );
			}
			return list.ToArray();
		}

		public static void UnloadAsset( Object assetToUnload )
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.finish();
			return op;
		}

		internal static void clearCache()
		{
			cache_.Clear();
		}

		private static string resolve( string path )
		{
			string root = Environment.GetEnvironmentVariable( "UNITY_RESOURCES_PATH" );
			if( string.IsNullOrEmpty( root ) ) {
				root = Path.Combine( AppContext.BaseDirectory, "Resources" );
				if( !Directory.Exists( root ) ) {
					return null;
				}
			}
			return Path.Combine( root, path.Replace( '/', Path.DirectorySeparatorChar ) );
		}

		private static string findFile( string path )
		{
			string full = resolve( path );
			if( full == null ) {
				return null;
			}
			foreach( var ext in new string[] { "", ".bytes", ".txt", ".json" } ) {
				if( File.Exists( full + ext ) ) {
					return full + ext;
				}
			}
			return null;
		}

		private static string lastName( string path )
		{
			int i = path.LastIndexOf( '/' );
			return i < 0 ? path : path.Substring( i + 1 );
		}

		private static Object defaultLoad( string path, Type type )
		{
			List<Object> cached;
			if( !cache_.TryGetValue( path, out cached ) ) {
				cached = new List<Object>();
				cache_[path] = cached;
			}
			cached.RemoveAll( c => Object.isNull( c ) );
			foreach( var c in cached ) {
				if( type.IsInstanceOfType( c ) ) {
					return c;
				}
			}
			Object o = null;
			string full = resolve( path );
			if( full != null && File.Exists( full + ".json" ) && ( type == typeof( Object ) || typeof( ScriptableObject ).IsAssignableFrom( type ) ) ) {
				o = asset( path, type, File.ReadAllText( full + ".json" ) );
			}
			if( (object)o == null && type.IsAssignableFrom( typeof( TextAsset ) ) ) {
				string file = findFile( path );
				if( file != null ) {
					o = new TextAsset( lastName( path ), File.ReadAllBytes( file ) );
				}
			}
			if( (object)o == null ) {
				o = placeholder( path, type );
			}
			if( (object)o != null ) {
				cached.Add( o );
			}
			return o;
		}

		// A ScriptableObject asset from its JSON file, or null when the file is not one (an untyped
		// load of a file without "m_Script"); a string is the path of the asset it stands for.
		private static Object asset( string path, Type type, string json )
		{
			using( var doc = System.Text.Json.JsonDocument.Parse( json ) ) {
				var root = doc.RootElement;
				if( root.ValueKind == System.Text.Json.JsonValueKind.String ) {
					return Load( root.GetString(), type );
				}
				if( root.ValueKind != System.Text.Json.JsonValueKind.Object || type == typeof( Object ) && !root.TryGetProperty( "m_Script", out _ ) ) {
					return null;
				}
				var t = scriptType( root, type == typeof( Object ) ? typeof( ScriptableObject ) : type );
				return t.IsAbstract ? null : scriptable( lastName( path ), t, root );
			}
		}

		// The class a ScriptableObject's JSON object names in "m_Script" (a class name), else the
		// declared type.
		private static Type scriptType( System.Text.Json.JsonElement e, Type declared )
		{
			System.Text.Json.JsonElement s;
			if( !e.TryGetProperty( "m_Script", out s ) ) {
				return declared;
			}
			string name = s.GetString();
			foreach( var a in AppDomain.CurrentDomain.GetAssemblies() ) {
				Type[] types;
				try {
					types = a.GetTypes();
				} catch( System.Reflection.ReflectionTypeLoadException ex ) {
					types = ex.Types;
				}
				foreach( var t in types ) {
					if( t != null && ( t.Name == name || t.FullName == name ) && declared.IsAssignableFrom( t ) ) {
						return t;
					}
				}
			}
			throw new InvalidOperationException( "Resources: no ScriptableObject class " + name );
		}

		private static readonly System.Text.Json.JsonSerializerOptions jsonOptions_ = new System.Text.Json.JsonSerializerOptions {
			IncludeFields = true,
			Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
		};

		// A ScriptableObject asset: its serialized fields (public or [SerializeField]) from the
		// JSON object's members of the same names; then Awake and OnEnable, as after loading.
		private static ScriptableObject scriptable( string name, Type type, System.Text.Json.JsonElement root )
		{
			var so = (ScriptableObject)Activator.CreateInstance( type, true );
			so.name_ = name;
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
			for( var t = type; t != null && t != typeof( ScriptableObject ); t = t.BaseType ) {
				foreach( var f in t.GetFields( flags ) ) {
					System.Text.Json.JsonElement e;
					if( ( f.IsPublic || f.IsDefined( typeof( SerializeField ), true ) ) && !f.IsInitOnly && root.TryGetProperty( f.Name, out e ) ) {
						f.SetValue( so, value( e, f.FieldType ) );
					}
				}
			}
			Engine.callMessage( so, "Awake" );
			Engine.callMessage( so, "OnEnable" );
			return so;
		}

		// A serialized value: a nested ScriptableObject is a JSON object (of the class its
		// "m_Script" names) or a string, the path of another asset; lists hold the same.
		private static object value( System.Text.Json.JsonElement e, Type t )
		{
			if( typeof( Object ).IsAssignableFrom( t ) ) {
				if( e.ValueKind == System.Text.Json.JsonValueKind.String ) {
					return Load( e.GetString(), t );
				}
				if( e.ValueKind == System.Text.Json.JsonValueKind.Object && typeof( ScriptableObject ).IsAssignableFrom( t ) ) {
					var st = scriptType( e, t );
					return scriptable( st.Name, st, e );
				}
				return null;
			}
			var arg = t.IsGenericType && t.GetGenericTypeDefinition() == typeof( List<> ) ? t.GetGenericArguments()[0] : null;
			if( arg != null && typeof( Object ).IsAssignableFrom( arg ) ) {
				var list = (System.Collections.IList)Activator.CreateInstance( t );
				foreach( var item in e.EnumerateArray() ) {
					list.Add( value( item, arg ) );
				}
				return list;
			}
			return System.Text.Json.JsonSerializer.Deserialize( e.GetRawText(), t, jsonOptions_ );
		}

		internal static Object placeholder( string path, Type type )
		{
			string name = lastName( path );
			int slash = path.IndexOf( '/' );
			string top = slash < 0 ? path : path.Substring( 0, slash );
			Type t;
			// A data folder's missing asset is missing whatever the type asked (a scenario pack).
			if( folderTypes_.TryGetValue( top, out t ) && t == null ) {
				return null;
			}
			if( type == typeof( Object ) ) {
				// A sound library clip (.akb) is a sound file wherever it is asked for (voices).
				type = name.EndsWith( ".akb", StringComparison.OrdinalIgnoreCase ) ? typeof( TextAsset )
					: folderTypes_.TryGetValue( top, out t ) ? t : typeof( GameObject );
				if( type == null ) {
					return null;
				}
				if( type == typeof( TextAsset ) ) {
					return new TextAsset( name, null );
				}
			}
			if( type == typeof( GameObject ) ) {
				return new GameObject( name, true ) { placeholder_ = true };
			}
			if( typeof( Component ).IsAssignableFrom( type ) ) {
				if( type.IsAbstract ) {
					return null;
				}
				var go = new GameObject( name, true ) { placeholder_ = true };
				return go.GetComponent( type );
			}
			if( type == typeof( Texture2D ) || type == typeof( Texture ) ) {
				return new Texture2D( 32, 32 ) { name = name };
			}
			if( type == typeof( Sprite ) ) {
				var tex = new Texture2D( 32, 32 ) { name = name };
				var s = Sprite.Create( tex, new Rect( 0f, 0f, 32f, 32f ), Vector2.zero );
				s.name = name;
				return s;
			}
			if( type == typeof( Shader ) ) {
				return Shader.Find( name );
			}
			if( type == typeof( Material ) ) {
				return new Material( Shader.Find( "Diffuse" ) ) { name = name };
			}
			if( typeof( ScriptableObject ).IsAssignableFrom( type ) ) {
				if( type.IsAbstract ) {
					return null;
				}
				var so = ScriptableObject.CreateInstance( type );
				so.name = name;
				return so;
			}
			if( type == typeof( TextAsset ) ) {
				return null;
			}
			const System.Reflection.BindingFlags ctorFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
			if( !type.IsAbstract && type.GetConstructor( ctorFlags, null, Type.EmptyTypes, null ) != null ) {
				var o = (Object)Activator.CreateInstance( type, true );
				o.name = name;
				return o;
			}
			return null;
		}
	}

	public sealed class AssetBundle : Object
	{
		private AssetBundle()
		{
		}

		// The stand-in's bundles hold nothing.
		public static AssetBundleCreateRequest CreateFromMemory( byte[] binary )
		{
			var r = new AssetBundleCreateRequest( new AssetBundle() );
			r.finish();
			return r;
		}

		public bool Contains( string name )
		{
			return false;
		}

		public Object[] LoadAll()
		{
			return new Object[0];
		}

		public void Unload( bool unloadAllLoadedObjects )
		{
		}

		public AssetBundleRequest LoadAsync( string name, Type type )
		{
			var r = new AssetBundleRequest();
			r.finish();
			return r;
		}
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		private readonly AssetBundle assetBundle_;

		internal AssetBundleCreateRequest( AssetBundle bundle )
		{
			assetBundle_ = bundle;
		}

		public AssetBundle assetBundle
		{
			get { return assetBundle_; }
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal AssetBundleRequest()
		{
		}

		public Object asset
		{
			get { return null; }
		}
	}
}
