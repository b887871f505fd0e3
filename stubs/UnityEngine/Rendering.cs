// Stand-in for the Unity engine: rendering types (textures, sprites, materials, shaders, renderers,
// meshes, cameras, text mesh, immediate GUI). Nothing is drawn: they keep the state the code sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum SpriteMeshType
	{
		FullRect = 0,
		Tight = 1,
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public class Texture : Object
	{
		internal int width_;
		internal int height_;
		private TextureWrapMode wrapMode_;
		private int anisoLevel_ = 1;
		private FilterMode filterMode_ = FilterMode.Bilinear;

		public virtual int width
		{
			get { return width_; }
		}

		public virtual int height
		{
			get { return height_; }
		}

		public TextureWrapMode wrapMode
		{
			get { return wrapMode_; }
			set { wrapMode_ = value; }
		}

		public int anisoLevel
		{
			get { return anisoLevel_; }
			set { anisoLevel_ = value; }
		}

		public FilterMode filterMode
		{
			get { return filterMode_; }
			set { filterMode_ = value; }
		}
	}

	public sealed class RenderTexture : Texture
	{
		/// <summary>
		/// The only constructor is private, so no RenderTexture can be made here; Unity's has
		/// public constructors taking a size.
		/// </summary>
		private RenderTexture()
		{
		}
	}

	// Keeps its pixels (blank until set). LoadImage reads the size of PNG and JPEG data; the
	// picture itself is not decoded.
	public sealed class Texture2D : Texture
	{
		private TextureFormat format_;
		private Color32[] pixels_;

		internal Texture2D( int width, int height ) : this( width, height, TextureFormat.ARGB32, false, false )
		{
		}

		/// <summary>
		/// mipmap and linear are ignored and the texture has no mip levels; Unity builds the
		/// texture with them.
		/// </summary>
		public Texture2D( int width, int height, TextureFormat format, bool mipmap, bool linear )
		{
			width_ = Math.Max( 1, width );
			height_ = Math.Max( 1, height );
			format_ = format;
		}

		internal override Object cloneAsset()
		{
			var t = (Texture2D)base.cloneAsset();
			if( pixels_ != null ) {
				t.pixels_ = (Color32[])pixels_.Clone();
			}
			return t;
		}

		private Color32[] pixels
		{
			get
			{
				if( pixels_ == null ) {
					pixels_ = new Color32[width_ * height_];
				}
				return pixels_;
			}
		}

		public bool LoadImage( byte[] data )
		{
			int w, h;
			if( !imageSize( data, out w, out h ) ) {
				return false;
			}
			width_ = w;
			height_ = h;
			format_ = TextureFormat.ARGB32;
			pixels_ = null;
			return true;
		}

		/// <summary>
		/// Empty: SetPixels already writes the array that GetPixels reads, and nothing is uploaded;
		/// in Unity this call sends the pixels to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public void Apply( bool updateMipmaps )
		{
		}

		public Color[] GetPixels()
		{
			var src = pixels;
			var result = new Color[src.Length];
			for( int i = 0; i < src.Length; ++i ) {
				result[i] = src[i];
			}
			return result;
		}

		public Color[] GetPixels( int x, int y, int blockWidth, int blockHeight )
		{
			if( x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width_ || y + blockHeight > height_ ) {
				throw new ArgumentException( "Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + width_ + " or " + y + " + " + blockHeight + " > " + height_ + ")" );
			}
			var src = pixels;
			var result = new Color[blockWidth * blockHeight];
			for( int row = 0; row < blockHeight; ++row ) {
				for( int col = 0; col < blockWidth; ++col ) {
					result[row * blockWidth + col] = src[( y + row ) * width_ + x + col];
				}
			}
			return result;
		}

		/// <summary>
		/// miplevel is ignored and the base level is always written; Unity writes the given mip
		/// level.
		/// </summary>
		public void SetPixels( int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel )
		{
			if( x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width_ || y + blockHeight > height_ ) {
				throw new ArgumentException( "Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + width_ + " or " + y + " + " + blockHeight + " > " + height_ + ")" );
			}
			if( colors == null || colors.Length < blockWidth * blockHeight ) {
				throw new ArgumentException( "Array size must be at least width*height" );
			}
			var dst = pixels;
			for( int row = 0; row < blockHeight; ++row ) {
				for( int col = 0; col < blockWidth; ++col ) {
					dst[( y + row ) * width_ + x + col] = colors[row * blockWidth + col];
				}
			}
		}

		public void SetPixels32( Color32[] colors )
		{
			if( colors == null || colors.Length != width_ * height_ ) {
				throw new ArgumentException( "Array size must be width*height" );
			}
			pixels_ = (Color32[])colors.Clone();
		}

		private static bool imageSize( byte[] d, out int w, out int h )
		{
			w = h = 0;
			if( d == null ) {
				return false;
			}
			// PNG: signature, then the IHDR chunk (width and height, big-endian).
			if( d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47 ) {
				w = ( d[16] << 24 ) | ( d[17] << 16 ) | ( d[18] << 8 ) | d[19];
				h = ( d[20] << 24 ) | ( d[21] << 16 ) | ( d[22] << 8 ) | d[23];
				return w > 0 && h > 0;
			}
			// JPEG: walk the segments to the first start-of-frame marker.
			if( d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8 ) {
				int i = 2;
				while( i + 9 < d.Length ) {
					if( d[i] != 0xFF ) {
						return false;
					}
					int marker = d[i + 1];
					if( marker == 0xFF ) {
						++i;
						continue;
					}
					int len = ( d[i + 2] << 8 ) | d[i + 3];
					if( marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC ) {
						h = ( d[i + 5] << 8 ) | d[i + 6];
						w = ( d[i + 7] << 8 ) | d[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public sealed class Sprite : Object
	{
		private Texture2D texture_;
		private Rect rect_;

		private Sprite()
		{
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot )
		{
			return Create( texture, rect, pivot, 100f, 0, SpriteMeshType.Tight );
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit )
		{
			return Create( texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight );
		}

		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude )
		{
			return Create( texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight );
		}

		/// <summary>
		/// pivot, pixelsPerUnit, extrude and meshType are dropped; Unity keeps them on the sprite.
		/// </summary>
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType )
		{
			var s = new Sprite();
			s.texture_ = texture;
			s.rect_ = rect;
			return s;
		}

		public Rect rect
		{
			get { return rect_; }
		}

		public Texture2D texture
		{
			get { return texture_; }
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders_ = new Dictionary<string, Shader>();

		private Shader()
		{
		}

		// Any name answers a shader (the same one for the same name).
		public static Shader Find( string name )
		{
			// Unity gives null for a name it has no shader for; this stub never does.
			name = name ?? string.Empty;
			Shader s;
			if( !shaders_.TryGetValue( name, out s ) || isNull( s ) ) {
				s = new Shader();
				s.name_ = name;
				shaders_[name] = s;
			}
			return s;
		}

		internal static void clearCache()
		{
			shaders_.Clear();
		}
	}

	public class Material : Object
	{
		private Shader shader_;
		private Dictionary<string, Texture> textures_ = new Dictionary<string, Texture>();
		private Dictionary<string, float> floats_ = new Dictionary<string, float>();
		private Dictionary<string, Vector4> vectors_ = new Dictionary<string, Vector4>();
		private Color color_ = Color.white;

		public Material( Shader shader )
		{
			shader_ = shader;
			name_ = string.Empty;
		}

		internal override Object cloneAsset()
		{
			var m = (Material)base.cloneAsset();
			m.textures_ = new Dictionary<string, Texture>( textures_ );
			m.floats_ = new Dictionary<string, float>( floats_ );
			m.vectors_ = new Dictionary<string, Vector4>( vectors_ );
			return m;
		}

		public Shader shader
		{
			get { return shader_; }
			set { shader_ = value; }
		}

		public Texture mainTexture
		{
			get
			{
				Texture t;
				return textures_.TryGetValue( "_MainTex", out t ) ? t : null;
			}
			set { textures_["_MainTex"] = value; }
		}

		/// <summary>
		/// Kept apart from the vectors: SetVector( "_Color", ... ) does not change it, unlike
		/// Unity, where both set the same property.
		/// </summary>
		public Color color
		{
			get { return color_; }
			set { color_ = value; }
		}

		public void SetTexture( string propertyName, Texture texture )
		{
			textures_[propertyName] = texture;
		}

		public void SetFloat( string propertyName, float value )
		{
			floats_[propertyName] = value;
		}

		public void SetVector( string propertyName, Vector4 vector )
		{
			vectors_[propertyName] = vector;
		}
	}

	public class Renderer : Component
	{
		// A renderer starts with a blank material (it stands in for prefab content that has one).
		private Material[] materials_ = new Material[] { new Material( Shader.Find( "Diffuse" ) ) };
		private bool instanced_;
		private bool castShadows_ = true;
		private bool receiveShadows_ = true;

		public Material sharedMaterial
		{
			get { return materials_.Length > 0 ? materials_[0] : null; }
			set
			{
				if( materials_.Length == 0 ) {
					materials_ = new Material[1];
				}
				materials_[0] = value;
				instanced_ = false;
			}
		}

		// The first read makes the renderer's own copy of its material, as in Unity.
		public Material material
		{
			get
			{
				var m = sharedMaterial;
				if( !instanced_ && !isNull( m ) ) {
					var copy = (Material)m.cloneAsset();
					copy.name_ = m.name_ + " (Instance)";
					materials_[0] = copy;
					instanced_ = true;
					return copy;
				}
				return m;
			}
			set { sharedMaterial = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])materials_.Clone(); }
			set
			{
				materials_ = value == null ? new Material[0] : (Material[])value.Clone();
				instanced_ = false;
			}
		}

		public bool castShadows
		{
			get { return castShadows_; }
			set { castShadows_ = value; }
		}

		public bool receiveShadows
		{
			get { return receiveShadows_; }
			set { receiveShadows_ = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class Mesh : Object
	{
		private Vector3[] vertices_ = new Vector3[0];
		private Vector3[] normals_ = new Vector3[0];
		private Vector2[] uv_ = new Vector2[0];
		private Color32[] colors32_ = new Color32[0];
		private List<int[]> triangles_ = new List<int[]> { new int[0] };

		public Mesh()
		{
			name_ = string.Empty;
		}

		internal override Object cloneAsset()
		{
			var m = (Mesh)base.cloneAsset();
			m.triangles_ = new List<int[]>( triangles_ );
			return m;
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])vertices_.Clone(); }
			set { vertices_ = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normals_.Clone(); }
			set { normals_ = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uv_.Clone(); }
			set { uv_ = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])colors32_.Clone(); }
			set { colors32_ = value == null ? new Color32[0] : (Color32[])value.Clone(); }
		}

		public int subMeshCount
		{
			get { return triangles_.Count; }
			set
			{
				int n = Math.Max( 1, value );
				while( triangles_.Count < n ) {
					triangles_.Add( new int[0] );
				}
				if( triangles_.Count > n ) {
					triangles_.RemoveRange( n, triangles_.Count - n );
				}
			}
		}

		public void SetTriangles( int[] triangles, int submesh )
		{
			if( submesh < 0 || submesh >= triangles_.Count ) {
				throw new ArgumentException( "Failed setting triangles. Submesh index is out of bounds." );
			}
			// Indices are not checked against the vertex count; Unity rejects triangles that
			// reference vertices out of bounds.
			triangles_[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
		}

		public void MarkDynamic()
		{
		}

		/// <summary>
		/// Empty: the stub keeps no bounds to recompute.
		/// </summary>
		public void RecalculateBounds()
		{
		}

		public void Clear()
		{
			vertices_ = new Vector3[0];
			normals_ = new Vector3[0];
			uv_ = new Vector2[0];
			colors32_ = new Color32[0];
			for( int i = 0; i < triangles_.Count; ++i ) {
				triangles_[i] = new int[0];
			}
		}
	}

	public sealed class MeshFilter : Component
	{
		private Mesh sharedMesh_;

		public Mesh sharedMesh
		{
			get { return sharedMesh_; }
			set { sharedMesh_ = value; }
		}
	}

	public sealed class Camera : Behaviour
	{
		private float orthographicSize_ = 5f;
		private bool orthographic_;
		private int cullingMask_ = -1;
		private float nearClipPlane_ = 0.3f;
		private float farClipPlane_ = 1000f;
		private Rect rect_ = new Rect( 0f, 0f, 1f, 1f );
		private float depth_;
		private Color backgroundColor_ = new Color( 0.19215687f, 0.3019608f, 0.4745098f, 0f );
		private CameraClearFlags clearFlags_ = CameraClearFlags.Skybox;
		private float aspect_ = -1f;

		// The first enabled camera tagged "MainCamera" on an active object, else the first active
		// camera; with none, a "Main Camera" object is made.
		public static Camera main
		{
			get
			{
				Camera any = null;
				foreach( var go in Engine.objects_ ) {
					if( go.destroyed_ || !go.activeInHierarchy ) {
						continue;
					}
					var cam = go.findComponent( typeof( Camera ) ) as Camera;
					if( isNull( cam ) || !cam.enabled_ ) {
						continue;
					}
					if( go.tag_ == "MainCamera" ) {
						return cam;
					}
					if( (object)any == null ) {
						any = cam;
					}
				}
				// Unity answers null when no enabled camera is tagged "MainCamera"; this stub
				// falls back to an untagged camera and, failing that, makes one.
				if( (object)any != null ) {
					return any;
				}
				var made = new GameObject( "Main Camera" );
				made.tag = "MainCamera";
				return made.AddComponent<Camera>();
			}
		}

		public float orthographicSize { get { return orthographicSize_; } set { orthographicSize_ = value; } }
		public bool orthographic { get { return orthographic_; } set { orthographic_ = value; } }
		public int cullingMask { get { return cullingMask_; } set { cullingMask_ = value; } }
		public float nearClipPlane { get { return nearClipPlane_; } set { nearClipPlane_ = value; } }
		public float farClipPlane { get { return farClipPlane_; } set { farClipPlane_ = value; } }
		public Rect rect { get { return rect_; } set { rect_ = value; } }
		public float depth { get { return depth_; } set { depth_ = value; } }
		public Color backgroundColor { get { return backgroundColor_; } set { backgroundColor_ = value; } }
		public CameraClearFlags clearFlags { get { return clearFlags_; } set { clearFlags_ = value; } }

		// The screen's aspect within the viewport rect, unless set.
		public float aspect
		{
			get
			{
				if( aspect_ > 0f ) {
					return aspect_;
				}
				float w = Screen.width * rect_.width;
				float h = Screen.height * rect_.height;
				return h > 0f ? w / h : 1f;
			}
			set { aspect_ = value; }
		}

		public void ResetAspect()
		{
			aspect_ = -1f;
		}

		// Orthographic: the view spans 2*orthographicSize vertically; perspective: a 60 degree
		// vertical field of view at distance z.
		public Vector3 ScreenToWorldPoint( Vector3 position )
		{
			float pw = Screen.width * rect_.width;
			float ph = Screen.height * rect_.height;
			float nx = pw > 0f ? ( position.x - Screen.width * rect_.x ) / pw * 2f - 1f : 0f;
			float ny = ph > 0f ? ( position.y - Screen.height * rect_.y ) / ph * 2f - 1f : 0f;
			// The perspective case uses a fixed 60 degree field of view, Unity's default; there is
			// no fieldOfView here to change it.
			float halfH = orthographic_ ? orthographicSize_ : position.z * (float)Math.Tan( Math.PI / 6.0 );
			float halfW = halfH * aspect;
			var t = transform;
			return t.position + t.rotation * new Vector3( nx * halfW, ny * halfH, position.z );
		}
	}

	public sealed class TextMesh : Component
	{
		private string text_ = string.Empty;
		private int fontSize_;
		private bool richText_ = true;
		private TextAlignment alignment_ = TextAlignment.Left;
		private TextAnchor anchor_ = TextAnchor.UpperLeft;
		private float lineSpacing_ = 1f;

		public string text { get { return text_; } set { text_ = value; } }
		public int fontSize { get { return fontSize_; } set { fontSize_ = value; } }
		public bool richText { get { return richText_; } set { richText_ = value; } }
		public TextAlignment alignment { get { return alignment_; } set { alignment_ = value; } }
		public TextAnchor anchor { get { return anchor_; } set { anchor_ = value; } }
		public float lineSpacing { get { return lineSpacing_; } set { lineSpacing_ = value; } }
	}

	// Immediate mode GUI: nothing is drawn; a button is pressed only by the host (press).
	public static class GUI
	{
		private static string pressed_;

		/// <summary>Host hook (not Unity API): the button with that text is pressed in the next OnGUI pass.</summary>
		public static void press( string text )
		{
			pressed_ = text;
		}

		public static bool Button( Rect position, string text )
		{
			// A press is spent by the first Button call with its text, so of two buttons sharing a
			// label only the first drawn returns true.
			if( text == null || text != pressed_ ) {
				return false;
			}
			pressed_ = null;
			return true;
		}

		public static void Label( Rect position, string text )
		{
		}

		public static void Label( Rect position, string text, GUIStyle style )
		{
		}

		public static void Box( Rect position, string text )
		{
		}
	}

	public sealed class GUIStyle
	{
		private int fontSize_;
		private FontStyle fontStyle_;
		private GUIStyleState normal_ = new GUIStyleState();

		public int fontSize { get { return fontSize_; } set { fontSize_ = value; } }
		public FontStyle fontStyle { get { return fontStyle_; } set { fontStyle_ = value; } }
		public GUIStyleState normal { get { return normal_; } set { normal_ = value; } }
	}

	public sealed class GUIStyleState
	{
		private Color textColor_ = Color.black;

		public Color textColor { get { return textColor_; } set { textColor_ = value; } }
	}
}
