/*
 * Keeps the geometry for a batch of textured line quads in flat arrays owned by SpriteLine. Each
 * Line handle stores only its slot number and forwards every property read and write to
 * SpriteLine's private accessors for that slot. The constructor sizes the arrays from capacity,
 * builds a mesh, a material and a new GameObject under a fixed scene path, and fills in default
 * white colours and full-texture UVs. createLine hands out slots in order and appends that slot's
 * four vertex indices. Call setTexture before any uv use, because the uv accessors convert between
 * pixels and normalised coordinates using the material's texture size.
 */
using UnityEngine;
using System.Collections.Generic;

namespace game.scene.battle2
{
	/// <summary>
	/// スプライトライン
	/// </summary>
	public class SpriteLine
	{
		/// <summary>
		/// 直線情報
		/// </summary>
		public class Line
		{
			/// <summary>
			/// Slot number in the drawer's arrays: points_ at index*2 and index*2+1, and colours
			/// and UVs at index*4 through index*4+3.
			/// </summary>
			private int index_;
			private SpriteLine drawer_;

			/// <summary>
			/// プロパティ
			/// </summary>
			public Vector2 point1
			{
				set { drawer_.point1( index_, value ); }
				get { return drawer_.point1( index_ ); }
			}
			public Vector2 point2
			{
				set { drawer_.point2( index_, value ); }
				get { return drawer_.point2( index_ ); }
			}
			public Color32 color1
			{
				set { drawer_.color1( index_, value ); }
				get { return drawer_.color1( index_ ); }
			}
			public Color32 color2
			{
				set { drawer_.color2( index_, value ); }
				get { return drawer_.color2( index_ ); }
			}
			public Rect uv
			{
				set { drawer_.uv( index_, value ); }
				get { return drawer_.uv( index_ ); }
			}

			/// <summary>
			/// Width lives only on this handle, not in the drawer's arrays, and the constructor
			/// sets it to 1.
			/// </summary>
			public float width { set; get; }

			public Line( SpriteLine drawer, int index )
			{
				drawer_ = drawer;
				index_ = index;
				width = 1.0f;
			}
		}

		private List<Line> lines_;

		private List<int> indices_;
		private Vector3[] vertices_;
		private Vector2[] points_;
		private Color32[] colors_;
		private Vector2[] uv_;

		private Mesh mesh_;
		private MeshFilter filter_;
		private MeshRenderer renderer_;
		private UI2DSprite spirete_;
		/// <summary>
		/// Next free slot; createLine post-increments it, so the first line gets slot 0. Create at
		/// most capacity lines, because every accessor indexes arrays sized from capacity.
		/// </summary>
		private int index_;
	
		public SpriteLine( GameObject parent, int capacity )
		{
			// Each line has four vertices, colours and UVs but two end points, so with capacity 8,
			// vertices_ holds 32 entries and points_ holds 16.
			vertices_ = new Vector3[capacity * 4];
			points_ = new Vector2[capacity * 2];
			colors_ = new Color32[capacity * 4];

			indices_ = new List<int>( capacity * 4 );

			lines_ = new List<Line>( capacity );
		
			mesh_ = new Mesh();
			mesh_.name = "LineMesh";
	
			uv_ = new Vector2[capacity * 4];

			GameObject go = new GameObject();
			go.name = "SpriteLine";
			filter_ = go.AddComponent<MeshFilter>();
			renderer_ = go.AddComponent<MeshRenderer>();			
	
			//マテリアルを作成
			Material material = new Material( Shader.Find( "Ss/NonColorMixAlpha" ) );
			material.color = Color.white;
			material.name = "LineMaterial";
		
			//各コンポーネントを割り当てる
			filter_.sharedMesh = mesh_;
			renderer_.sharedMaterial = material;
			renderer_.castShadows = false;
			renderer_.receiveShadows = false;
		
			//行列を初期化
			go.transform.parent = GameObject.Find( "battle/LeftTop/front/icons/mainIcon" ).transform;
			go.transform.localPosition = new Vector3( 0, 0, -50);
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.Euler( 0, 180, 180 );
			go.layer = LayerMask.NameToLayer( "dialog" );

			for( int i = 0; i < colors_.Length; i++ ) {
				colors_[i] = new Color32( 255, 255, 255, 255 );
			}
		
			for( int i = 0; i < capacity; i++ ) {
				// ii is i*4, the first vertex of slot i. Corners run (0,0), (0,1), (1,1), (1,0),
				// the same order the uv setter writes.
				int ii = i << 2;
				uv_[ii] = new Vector2( 0.0f, 0.0f );
				uv_[ii + 1] = new Vector2( 0.0f, 1.0f );
				uv_[ii + 2] = new Vector2( 1.0f, 1.0f );
				uv_[ii + 3] = new Vector2( 1.0f, 0.0f );
			}
		
		}

		public void setTexture( Texture texture )
		{
			renderer_.sharedMaterial.mainTexture = texture;
		}
	
		public Line createLine()
		{
			// Appends the four consecutive vertex indices of the new slot, so slot 2 adds 8, 9, 10
			// and 11.
			indices_.Add( index_ * 4 );
			indices_.Add( index_ * 4 + 1 );
			indices_.Add( index_ * 4 + 2 );
			indices_.Add( index_ * 4 + 3 );

			Line line = new Line( this, index_++ );
			lines_.Add( line );
			return line;
		}

		public void update()
		{

		}

		private Vector2 point1( int index )
		{
			return points_[index << 1];
		}
		private void point1( int index, Vector2 v )
		{
			points_[index << 1] = v;
		}
	
		private Vector2 point2( int index )
		{
			return points_[( index << 1 ) + 1];
		}
		private void point2( int index, Vector2 v )
		{
			points_[( index << 1 ) + 1] = v;
		}

		/// <summary>
		/// Colours are stored four per line: color1 on vertices index*4 and +1, color2 on +2 and +3.
		/// </summary>
		private Color32 color1( int index )
		{
			return colors_[index << 2];
		}
		private void color1( int index, Color32 v )
		{
			colors_[index << 2] = v;
			colors_[( index << 2 ) + 1] = v;
		}

		private Color32 color2( int index )
		{
			return colors_[( index << 2 ) + 2];
		}
		private void color2( int index, Color32 v )
		{
			colors_[( index << 2 ) + 2] = v;
			colors_[( index << 2 ) + 3] = v;
		}

		private Rect uv( int index )
		{
			// Converts corner 0 (min) and corner 2 (max) back to pixels by scaling with the
			// texture size. With no texture it returns the unit rectangle (0,0,1,1).
			if( renderer_.sharedMaterial.mainTexture != null ) {
				float tw = renderer_.sharedMaterial.mainTexture.width;
				float th = renderer_.sharedMaterial.mainTexture.height;
				Rect rect = new Rect();
				int i = index << 2;
				rect.xMin = uv_[i].x * tw;
				rect.yMin = uv_[i].y * th;
				rect.xMax = uv_[i + 2].x * tw;
				rect.yMax = uv_[i + 2].y * th;
				return rect;
			} else {
				return new Rect( 0, 0, 1, 1 );
			}
		}
		private void uv( int index, Rect uv )
		{
			// Without a texture this does nothing. Otherwise pixels become normalised coordinates
			// with v flipped: on a 256x128 texture, xMin 64, yMin 32, xMax 128, yMax 64 give u
			// from 0.25 to 0.5 and v from 0.75 to 0.5.
			if( renderer_.sharedMaterial.mainTexture != null ) {
				float dw = 1.0f / renderer_.sharedMaterial.mainTexture.width;
				float dh = 1.0f / renderer_.sharedMaterial.mainTexture.height;
				float xMin = uv.xMin * dw;
				float yMin = ( 1.0f - uv.yMin * dh );
				float xMax = uv.xMax * dw;
				float yMax = ( 1.0f - uv.yMax * dh );
				int i = index << 2;
				uv_[i] = new Vector2( xMin, yMin );
				uv_[i + 1] = new Vector2( xMin, yMax );
				uv_[i + 2] = new Vector2( xMax, yMax );
				uv_[i + 3] = new Vector2( xMax, yMin );
			}
		}
	}
}
