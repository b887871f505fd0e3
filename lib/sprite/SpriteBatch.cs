/*
 * Merges the sprites assigned to a game object into one dynamic mesh on a child "Renderer#"
 * object, with one submesh and one material for each run of sprites that share a texture. Awake
 * and resetSpritesList gather the sprites from the SpriteList container and the hand-picked list,
 * and Start runs initialize to build the render child, material, mesh and buffers. Adding or
 * removing sprites only sets a flag. The next Update then runs invoke, a full rebuild in which
 * each sprite's Command tree feeds setTexture, setIndex and setVertex and the sprite gets back a
 * Link. On later frames, sprites that report changes are rewritten in place through that Link.
 */
using UnityEngine;
using System.Collections.Generic;
using lib.system;

namespace lib.sprite
{
	/// <summary>
	/// Because of ExecuteInEditMode, Awake, Start, Update and OnDestroy also run in the editor,
	/// which is why destruction and material setup branch on Application.isPlaying.
	/// </summary>
	[RequireComponent(typeof(TransformMaker))]
	[ExecuteInEditMode]
	public sealed class SpriteBatch : MonoBehaviour
	{
		/// <summary>
		/// Local z given to the root object in initialize; create sets it before Start runs.
		/// </summary>
		[SerializeField]
		private	float	z;
		/// <summary>
		/// Shared by every batch: each batch that initializes without a tag takes the next number,
		/// so the first untagged batch becomes "SpriteBatch#0".
		/// </summary>
		private	static		int									unique_ = 0;
				/// <summary>
				/// Sort flags that update passes to invoke whenever a rebuild was requested.
				/// </summary>
				public		RenderFlags							defaultRenderFlag_ = RenderFlags.kNone;

		[SerializeField]
		private	string				idTag_	= "";
		/// <summary>
		/// Loaded once and shared by all batches, then kept alive across scene loads.
		/// </summary>
		private	static Object					basePrefab_;
		private	GameObject						parent_;		//!< 親 gameObject（SpriteBatch がアタッチされているもの）
		/// <summary>
		/// Working list in draw order, rebuilt from spriteList_ and selectedSprites_; invoke may
		/// reorder it while sorting.
		/// </summary>
		[HideInInspector]
		private	List<Sprite>					sprites_;		//!< 配下にある Sprite たち
		[SerializeField]
		private	List<Sprite>					selectedSprites_;//!< SpriteListに登録されていない、手動追加したもの

		[SerializeField]
		private	SpriteList						spriteList_;	//!< SpriteList からロードした、配下の Sprite たち

		[SerializeField]
		private	Material						baseMaterial_;	//!< このバッチが使用する基本マテリアル（使わなくても可）

		private	GameObject						spritesObject_;	//!< メッシュなどがアタッチされているオブジェクト
		private	GameObject						rootObject_;	//!< このスクリプトがアタッチされている		
		private	Mesh							mesh_;
		/// <summary>
		/// Sized in clear to four vertices and six indices per sprite; count() is how far each
		/// buffer is filled.
		/// </summary>
		private	FixedArraySequence<Vector3>		vertices_;		//!< バッチに詰め込まれている頂点情報（vertex）
		private	FixedArraySequence<int>			indices_;		//!< 頂点の番号
		private	FixedArraySequence<Color32>		colors_;		//!< 頂点単位の色（vertex color）
		private	FixedArraySequence<Vector2>		uvs_;			//!< 頂点単位のUV（vertex uv）
		/// <summary>
		/// Running end offsets into indices_, one per closed submesh: [6, 18] means submesh 0 uses
		/// indices 0..5 and submesh 1 uses 6..17.
		/// </summary>
		private	List<int>						subset_;		//!< サブ indices の index リスト
		/// <summary>
		/// Parallel to subset_ by submesh index; entries are kept across rebuilds and reused, so
		/// the list can be longer than subset_.
		/// </summary>
		private	List<Material>					materials_;		//!< マテリアルリスト（テクスチャ単位で ON）
		private	Texture							texture_;		//!< 直前のセットしたテクスチャ
		private	DotByDot						dotByDot_;		//!< ドット絵対応		
		/// <summary>
		/// Base depth: stored vertex z is far_ minus sprite z, so with 900 a sprite at z 10 lands
		/// at 890.
		/// </summary>
		private float							far_;
		private	Shader							shader_ = null;	//!< マテリアル切り替え時に使用するシェーダー
		[SerializeField]
		private	bool							isRequireInvoke_;
		private	MaterialCache					cache_;			//!< マテリアルキャッシュ（Renderer2Dの直下のみ影響する）

		/// <summary>
		/// Once set, every material created or swapped afterwards gets this texture as "_Stencil".
		/// </summary>
		private Texture2D						stencil_;

		/// <summary>
		/// Scratch values that setVertex fills and passes by ref into the buffers.
		/// </summary>
		private Vector3							vector3Pool = Vector3.zero;
		private Vector2							vector2Pool = Vector2.zero;



		private SpriteBatch( )
		{
		}

		/// <summary>
		/// The component comes from AddComponent, and z is set before Start so initialize sees it.
		/// </summary>
		private static SpriteBatch create( GameObject parent, float z )
		{
			SpriteBatch	newObject = parent.AddComponent< SpriteBatch >( );
			newObject.z = z;
			return newObject;
		}

		/// <summary>
		/// Resets offset and UV frame of any serialized leftovers, then rebuilds the list from the
		/// containers with offsets reset too.
		/// </summary>
		private void Awake( )
		{
			if( sprites_ != null ) {
				foreach( var sprite in sprites_ ) {
					if( sprite != null ) {
						sprite.setOffset( 0, 0 );
						if( sprite.getUVSet() != null ) {
							sprite.getUVSet().set( sprite, 0 );
						}
					}
				}
				sprites_.Clear( );
			}
			resetSpritesList( true );
		}
		
		private	void Start( )
		{
			initialize( null, z );
		}
		//!
		//! 削除時（Destroy or DestroyImmediate）
		//!
		void OnDestroy( )
		{
			// Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate.
			if( spritesObject_ != null ) {
				if( Application.isPlaying )
				{
	                Object.Destroy( spritesObject_ );
				}
				else Object.DestroyImmediate( spritesObject_ );

				spritesObject_ = null;
			}
		}

		// 初期化
		private	void initialize( GameObject parent, float z )
		{
			// 基本形の生成（初回のみ）
			if( basePrefab_ == null ) {
				// Resources.Load yields an Object that may arrive as a Transform, so the
				// keep-alive call is made on its game object in that case.
				basePrefab_ = Resources.Load( "Library/sprite/SpritePrefab" );
				if( basePrefab_ is Transform ) {	// PackageManager.goPackage が原因の模様
	            	Object.DontDestroyOnLoad( ( ( Transform )basePrefab_ as Transform ).gameObject );
				}
				else {
		            Object.DontDestroyOnLoad( basePrefab_ );
		       	}
			}

			// タグの確認（未定義の場合、自動で生成）
			if( string.IsNullOrEmpty( idTag_ ) ) {
				idTag_	= "SpriteBatch#" + System.Convert.ToString( unique_++ );
			}
			
			// CHILD_MARKER の削除（たまったものを抹消するため）
			rootObject_ = gameObject;
			// Removes render children left by earlier initialize calls, recognised by marker
			// component or the "Renderer#" prefix that the child made below also carries.
			for( int i = 0 ; i < rootObject_.transform.childCount ; i++ ) {
				GameObject	childObject	= rootObject_.transform.GetChild( i ).gameObject;
				if( childObject.GetComponent< BatchChildMarker >( ) != null || childObject.name.StartsWith( "Renderer#" ) )
					if( Application.isPlaying )
					{
		                Object.Destroy( childObject );
					}		
					else Object.DestroyImmediate( childObject );
			}

			// マテリアル一覧
			if( materials_ != null ) {
				materials_.Clear( );
			}

			// Contentオブジェクト（描画担当）				
			spritesObject_ = Instantiate( basePrefab_ ) as GameObject;
			spritesObject_.name = "Renderer#" + rootObject_.name;
			spritesObject_.transform.parent = rootObject_.transform;
			// Replaces the root's whole local position, so any x and y are reset to zero; the
			// render child sits one unit deeper.
			rootObject_.transform.localPosition	= new Vector3( 0f, 0f, z );	// 子供のことを考えると、やっぱり z をいじる機能は必要なのよー
			spritesObject_.transform.localPosition	= new Vector3( 0f, 0f, 1f );
			spritesObject_.transform.localScale		= Vector3.one;
			spritesObject_.transform.localRotation	= Quaternion.identity;

			// 親子関係の再設定
			if( parent_ != null ) {
				if( parent_.GetComponent< Renderer2D >( ) != null ) {
					parent_.GetComponent< Renderer2D >( ).addChild( gameObject );
					cache_ = parent_.GetComponent< MaterialCache >( );
				}
				else {
					rootObject_.transform.parent = parent_.transform;
				}
			}
			else {
				if( rootObject_.transform.parent != null ) {
					parent_ = rootObject_.transform.parent.gameObject;
					cache_ = parent_.GetComponent< MaterialCache >( );
					if( parent_.GetComponent< Renderer2D >( ) != null ) {
						parent_.GetComponent< Renderer2D >( ).addChild( gameObject );
					}
				}
			}

			// マテリアルの共通化
			MeshRenderer	renderer	= spritesObject_.GetComponent< MeshRenderer >( );
  			// In play mode without a base material, the renderer's own material becomes the shared
  			// base. In edit mode a new material from "Sprite/SpriteShader" is built instead.
  			if( Application.isPlaying ) {
				if( baseMaterial_ == null )
					renderer.sharedMaterial	= renderer.material;
				else renderer.sharedMaterial	= baseMaterial_;
			}
			else {
				if( baseMaterial_ == null ) {
					Material	material	= new Material( Shader.Find( "Sprite/SpriteShader" ) );
					renderer.sharedMaterial	= material;
				}
				else renderer.sharedMaterial	= baseMaterial_;
			}
			// The cache gets the base material so the materials it hands out match this batch's
			// renderer.
			if( cache_ != null ) {
				cache_.setBaseMaterial( renderer.sharedMaterial );
			}

			// メッシュ
			mesh_ = new Mesh( );
	        // Marked dynamic because update rewrites vertex, UV and colour arrays on any frame
	        // where a sprite changes.
	        mesh_.MarkDynamic( );

			MeshFilter		filter	= spritesObject_.GetComponent( typeof( MeshFilter ) ) as MeshFilter;
			filter.sharedMesh	= mesh_;
			
			// Camera.
			if( Camera.main != null && Camera.main.orthographic ) {
				Camera		camera		= Camera.main;
				far_	= camera.farClipPlane - camera.nearClipPlane + camera.transform.localPosition.z;
			}
			else far_ = 900.0f;

			// ドットバイドット対応
			dotByDot_ = new DotByDot.Null( );
			dotByDot_.transform( spritesObject_.transform );
			
			parent_	= parent;
			// Buffers start empty; clear gives them capacity at each invoke.
			vertices_		= new FixedArraySequence<Vector3>( );
			indices_		= new FixedArraySequence<int>( );
			uvs_			= new FixedArraySequence<Vector2>( );
			colors_			= new FixedArraySequence<Color32>( );
			subset_			= new List<int>( );
			materials_		= new List<Material>( );

			// 配下のスプライトの n 回目以降更新
			resetSpritesList( false );
			
  			// Any gathered sprite schedules the first rebuild for the next Update.
  			if( sprites_.Count > 0 ) {
				isRequireInvoke_ = true;
  			}
		}

		// 配下の管理しているスプライトリストをリセットする
		private void resetSpritesList( bool isResetOffset )
		{
			// Each container sprite is removed and then appended, so it appears once and
			// containers come after the rest. [A, B] with container [B, C] gives [A, B, C].
			if( sprites_ == null ) {
				sprites_	= new List<Sprite>( );
			}

			// スプライトコンテナから取得
			Sprite		sprite;
			if( spriteList_ != null && spriteList_.sprites_ != null ) {
				foreach( var stsp in spriteList_.sprites_ ) {
					sprite	= stsp;

					// コンテナから取得した際に、自動でオフセットをリセットするかどうか
					if( isResetOffset ) {
						sprite.setOffset( 0, 0 );
						if( sprite.getUVSet() != null ) {
							sprite.getUVSet().set( sprite, 0 );
						}
					}

					// Kept unique here because checkMultipleEntry throws on any duplicate at
					// rebuild time.
					sprites_.Remove( sprite );
				}
				// コンテナから取得
			    sprites_.AddRange( spriteList_.sprites_ );
			}

			if( selectedSprites_ != null ) {
				if( selectedSprites_.Count > 0 ) {
					foreach( var stsp in selectedSprites_ ) {
						sprite	= stsp;

						// コンテナから取得した際に、自動でオフセットをリセットするかどうか
						if( isResetOffset ) {
							sprite.setOffset( 0, 0 );
							if( sprite.getUVSet() != null ) {
								sprite.getUVSet().set( sprite, 0 );
							}
						}

						sprites_.Remove( sprite );
					}
					sprites_.AddRange( selectedSprites_ );
				}
			}
			
			// 所属するバッチを各々に伝達
			foreach( var spr in sprites_ ) {
				sprite	= spr as Sprite;
				sprite.setParentBatch( this );
			}
		}
		/// <summary>
		/// 名前（変更するとバッチ本体も名前が変わります）
		/// </summary>
		public string objectName
		{
			// rootObject_ is assigned in initialize, so this property needs Start to have run.
			get { return rootObject_.name; }
			set { rootObject_.name	= value; }
		}
		/// <summary>
		/// スプライトを追加
		/// </summary>
		public void add( Sprite sprite )
		{
			// Duplicates are not checked here; a sprite added twice makes the next invoke or
			// update throw in checkMultipleEntry.
			isRequireInvoke_	= true;
		    sprites_.Add( sprite );
			sprite.setParentBatch( this );
		}
		/// <summary>
		/// スプライトを追加
		/// </summary>
		public void add( Sprite[] sprites )
		{
			isRequireInvoke_	= true;
		    sprites_.AddRange( sprites );
			foreach( Sprite sprite in sprites )
				sprite.setParentBatch( this );
		}
		/// <summary>
		/// スプライトを削除
		/// </summary>
		/// <param name='sprite'>
		/// 対象のスプライト
		/// </param>
		public void remove( Sprite sprite )
		{
			isRequireInvoke_	= true;
		    sprites_.Remove( sprite );
		}
		/// <summary>
		/// スプライトを削除
		/// </summary>
		/// <param name='sprites'>
		/// 対象のスプライト
		/// </param>
		public void remove( Sprite[] sprites )
		{
			isRequireInvoke_	= true;
			// Walks the array from its end; each call removes the first matching entry in
			// sprites_.
			int	count	= sprites.Length;
			for( int i = count - 1 ; i >= 0 ; i-- )
			    sprites_.Remove( sprites[ i ] );
		}
		/// <summary>
		/// スプライトを削除
		/// </summary>
		/// <param name='index'>
		/// 対象のスプライトの順次アクセス番号
		/// </param>
		public void remove( int index )
		{
			isRequireInvoke_	= true;
		    // Unlike at(), an index out of range throws.
		    sprites_.RemoveAt( index );
		}
		/// <summary>
		/// スプライトを検索
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		public Sprite find( string name )
		{
			// Linear scan returning the first sprite whose name matches exactly, or null.
			int	count	= sprites_.Count;
			for( int i = 0 ; i < count ; i++ ) {
				if( sprites_[ i ].name == name )
				    return sprites_[ i ];
			}
			return null;
		}		
		/// <summary>
		/// hint(ヒント)位置周辺を検索
		/// </summary>
		public Sprite findWithHint( string name, FindType type, int hint )
		{
			// hint must be a valid index. kAround alternates hint+i and hint-i while i < min(hint,
			// count-hint), then finishes with a downward scan. Count 10 and hint 7 check 7, 8, 6,
			// 9, 5, then 6 down to 0. kBackward scans above hint, then wraps from 0. kForward
			// scans below hint, then from the end down to hint+1.
			int	count	= sprites_.Count;
			if( sprites_[ hint ].name == name )
				return sprites_[ hint ];

			if( type == FindType.kAround ) {	// 周辺
				int	indexForward	= hint;
				int indexBackward	= count - hint;
				int	far				= Mathf.Min( indexForward, indexBackward );
				for( int i = 1 ; i < far ; i++ ) {
					if( sprites_[ hint + i ].name == name ) {
						return sprites_[ hint + i ];
					}
					if( sprites_[ hint - i ].name == name ) {
						return sprites_[ hint - i ];
					}
				}
				if( indexForward == far ) {
					for( int i = 0 ; i < count ; i++ ) {
						if( sprites_[ i ].name == name ) {
							return sprites_[ i ];
						}
					}
				} else {
					for( int i = indexForward - 1 ; i >= 0 ; i-- ) {
						if( sprites_[ i ].name == name ) {
							return sprites_[ i ];
						}
					}
				}
			}
			else if( type == FindType.kBackward ) {	// 後ろ
				for( int i = hint + 1 ; i < count ; i++ ) {
					if( sprites_[ i ].name == name ) {
						return sprites_[ i ];
					}
				}
				for( int i = 0 ; i < hint ; i++ ) {
					if( sprites_[ i ].name == name ) {
						return sprites_[ i ];
					}
				}
			}
			else if( type == FindType.kForward ) {	// 前
				for( int i = hint - 1 ; i >= 0 ; i-- ) {
					if( sprites_[ i ].name == name ) {
						return sprites_[ i ];
					}
				}
				for( int i = count - 1 ; i > hint; i-- ) {
					if( sprites_[ i ].name == name ) {
						return sprites_[ i ];
					}
				}
			}
			return null;
		}
		/// <summary>
		/// 条件が合致したスプライトを検索
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		public Sprite[] findAll( string name )
		{
			// All matches in list order; an empty array when none match.
			List<Sprite>	result	= new List<Sprite>( );
			int				count	= sprites_.Count;
			for( int i = 0 ; i < count ; i++ ) {
				if( sprites_[ i ].name == name )
				    result.Add( sprites_[ i ] );
			}
			return result.ToArray( );
		}
		/// <summary>
		/// 順次アクセス
		/// </summary>
		/// <param name='index'>
		/// 範囲外なら null
		/// </param>
		/// <returns>Sprite</returns>		
		public Sprite at( int index )
		{
			if( index >= 0 && index < sprites_.Count ) {
				return sprites_[ index ];
			}
			return null;
		}		
		/// <summary>
		/// 配下スプライトのイテレータ
		/// </summary>
		/// <returns>順番にSprite.</returns>
		public System.Collections.Generic.IEnumerator<Sprite> GetEnumerator( )
		{
			// Yields container sprites first, then hand-picked ones, then whatever else is in a
			// snapshot of sprites_. Each yielded sprite is struck from the snapshot once so the
			// tail skips it.
			List<Sprite>	copy	= new List<Sprite>( sprites_ );
			if( spriteList_ != null ) {
				foreach( Sprite sprite in spriteList_.getList( ) ) {
					copy.Remove( sprite );
					yield return sprite;
				}
			}
			if( selectedSprites_ != null ) {
				foreach( Sprite sprite in selectedSprites_ ) {
					copy.Remove( sprite );
					yield return sprite;
				}
			}
			foreach( Sprite sprite in copy ) {
				yield return sprite;
			}
		}
		/// <summary>
		/// コライダを生成
		/// </summary>
		public SpriteCollider createCollider( )
		{
			// The collider is built from sprites_ and parented to this object.
			SpriteCollider	collider	= new SpriteCollider( sprites_ );
			collider.setParent( gameObject );
			return collider;
		}
		/// <summary>
		/// 位置移動.Move a position.
		/// </summary>
		/// <param name="x">水平. Horizontal.</param>
		/// <param name="y">垂直. Vertically.</param>
		public void translate( float x, float y )
		{
			// Transform.Translate moves in the root's own local axes by default.
			rootObject_.transform.Translate( x, y, 0 );
		}

		internal void setStencil( Texture2D	stencil )
		{
			// Setting a stencil also switches to the clipping shader, which throws
			// ArgumentException if that shader is not found.
			if( stencil == null )
				throw new System.NullReferenceException( "stencil texture is null." );
			stencil_	= stencil;
			setShader( "Sprite/SpriteShaderLegacyClipping" );
		}

		/// <summary>
		/// シェーダーを切り替える.（名前を指定） 
		/// ※ Resourcesフォルダに配置した場合、Resourses/ は指定しないでください。
		/// </summary>
		public void setShader( string shaderName )
		{
			// Shader.Find returns null for an unknown name, turned into an ArgumentException here.
			Shader	shader	= Shader.Find( shaderName );
			if( shader != null )
				setShader( shader );
			else throw new System.ArgumentException( shaderName + " is not exist." );
		}

		/// <summary>
		/// シェーダーを切り替える.（Shaderを指定）
		/// ※ Shader.Find でシェーダを取得してください。
		/// Resourcesフォルダにシェーダを配置した場合、Resourses/ 他は、記入しないでください。
		/// </summary>
		public void setShader( Shader shader )
		{
			// With a cache, each material is swapped for the cached one matching its texture and
			// the new shader, then pushed to the renderer. Without one, the shader is changed in
			// place. shader_ is kept for materials created at later rebuilds.
			if( shader != null ) {
				if( cache_ != null ) {
					for( int i = 0 ; i < materials_.Count ; i++ ) {
						Material	material	= materials_[ i ];
						material	= cache_.find( material.mainTexture, shader );
						materials_[ i ]	= material;

						if( stencil_ != null ) {
							material.SetTexture( "_Stencil", stencil_ );
						}
					}
					updateMaterial( );
				}
				else {
					if( materials_ != null ) {
						foreach( Material mat in materials_ ) {
							Material	material	= mat;
							material.shader	= shader;

							if( stencil_ != null ) {
								material.SetTexture( "_Stencil", stencil_ );
							}
						}
					}
				}
				shader_	= shader;
			}
			else throw new System.ArgumentNullException( "shader is null in SpriteBatch#setShader" );
		}

		/// <summary>
		/// シェーダー値の変更
		/// </summary>
		/// <param name="tag">タグ名</param>
		/// <param name="v">値</param>
		public void setShaderValue( string tag, float v )
		{
			// Only materials already in materials_ get the value; ones created at later rebuilds
			// do not.
			if( materials_ != null ) {
				foreach( Material mat in materials_ ) {
					mat.SetFloat( tag, v );
				}
			}
		}

		/// <summary>
		/// シェーダー値の変更
		/// </summary>
		/// <param name="tag">タグ名</param>
		/// <param name="v">値</param>
		public void setShaderValue( string tag, UnityEngine.Vector4 v )
		{
			if( materials_ != null ) {
				foreach( Material mat in materials_ ) {
					mat.SetVector( tag, v );
				}
			}
		}

		/// <summary>
		/// 再描画をリクエストする.
		/// </summary>
		public void requireInvoke( )
		{
			// Work is deferred: the rebuild happens in the next Update.
			isRequireInvoke_	= true;
		}

		/// <summary>
		/// 再描画
		/// </summary>
		private	void invoke( )
		{
			invoke( defaultRenderFlag_ );
		}

		/// <summary>
		/// 再描画.
		/// </summary>
		/// <param name="flags">RenderFlags.</param>
		public void invoke( RenderFlags flags )
		{
			// Texture sort: for each group head, later sprites with the head's texture are swapped
			// forward next to it. Textures [A, B, A, C] become [A, A, B, C], and i jumps past the
			// group.
			isRequireInvoke_	= false;
			// ソート
			//
			// Texture、描画順でソート
			if( ( flags & RenderFlags.kSortByTexture ) != 0 ) {
				for( int i = 0 ; i < sprites_.Count ; i++ ) {
					int	nextIndex	= i;
					if( sprites_[ i ] == null )
						continue;
					Texture	last	= sprites_[ i ].texture;
					for( int j = i + 1 ; j < sprites_.Count ; j++ ) {
						if( sprites_[ j ] != null ) {
							// 同じ TextureIndex でなかったなら、...
							if( sprites_[ j ].texture != last ) {
								for( int k = j + 1 ; k < sprites_.Count ; k++ ) {
									if( sprites_[ k ] != null && sprites_[ k ].texture == last ) {
										var	temp	= sprites_[ k ];
										sprites_[ k ]	= sprites_[ j ];
										sprites_[ j ]	= temp;

										nextIndex	= k;
										break;
									}
								}
							}
							if( sprites_[ j ].texture == last ) {
								nextIndex	= j;
							}
						}
					}
					i	= nextIndex;
				}
			}
			// Z sort runs after the texture sort; List.Sort is not stable, so equal-z sprites need
			// not stay grouped by texture.
			if( ( flags & RenderFlags.kSortByZ ) != 0 ) {
				sprites_.Sort( new SortSpriteAlgorithm.ZSort( ) );
			}
			else if( ( flags & RenderFlags.kSortByInverseZ ) != 0 ) {
				sprites_.Sort( new SortSpriteAlgorithm.InverseZSort( ) );
			}

			// コマンドの蓄積（1st phase）
			clear( );
			checkMultipleEntry( );
			foreach( Sprite sprite in sprites_ ) {
				if( sprite == null )
					continue;

				sprite.checkParent( this );
				sprite.update( );

				// Vertex count before apply becomes the sprite's top in its Link.
				int		top		= getIndexTop( );
				Command	command	= sprite.apply( );
				command.invoke( this );

				// subset_.Count here is the index of the open submesh, because setTexture only
				// appends an entry when closing one.
				sprite.linkBatch( new Link( subset_.Count, top, dotByDot_, far_ ) );
			}
			
			// 立体化＆転送
			if( indices_.count( ) > 0 ) {
				// indices の場合、SetTriangls を複数回するときは、
				// 後から呼んだ方が先に実行されるようだ...
				if( subset_.Count == 0 || subset_[ subset_.Count - 1 ] != indices_.count( ) ) {
					// setTexture has normally already supplied the open submesh's material; one is
					// made here only when materials_ is still short.
					if( materials_.Count <= subset_.Count ) {
					if( cache_ != null ) {
						Material	material	= cache_.find( texture_, shader_ );
						materials_.Add( material );
						if( stencil_ != null ) {
							material.SetTexture( "_Stencil", stencil_ );
						}
					}
					else {
						Material	material	= Instantiate( spritesObject_.GetComponent< MeshRenderer >( ).sharedMaterial ) as Material;
						
						if( shader_ != null ) {
							material.shader	= shader_;
						}
						materials_.Add( material );
						materials_[ subset_.Count ].mainTexture	= texture_;

						if( stencil_ != null ) {
							material.SetTexture( "_Stencil", stencil_ );
						}
					}
					}

					// Closes the last submesh: 18 indices with subset_ [6] gives [6, 18].
					subset_.Add( indices_.count( ) );
				}
				updateAll( );

				spritesObject_.SetActive( true );
			}
			else {
				// With no indices the render child is hidden instead of drawing an empty mesh.
				spritesObject_.SetActive( false );
			}
		}
	
		//! 更新
		private void update( )
		{
			if( isRequireInvoke_ ) {
  				// initialize also runs here when a rebuild is requested before Start has set up
  				// the buffers.
  				if( spritesObject_ == null || vertices_ == null ) {
  					initialize( null, z );
  				}
				invoke( defaultRenderFlag_ );
			}

			// Links exist only after a rebuild that produced geometry.
			if( subset_.Count == 0 )
				return;

			bool	isNecessaryForUpdate	= false;
			bool[]	updates					= new bool[ subset_.Count ];
			checkMultipleEntry( );
			foreach( Sprite sprite in sprites_ ) {
				if( sprite != null && sprite.isUpdate( ) ) {
					sprite.checkParent( this );
					// The Link from the last invoke gives where this sprite's vertices sit, so
					// updates go in place without changing counts.
					Link	link	= sprite.getLink( );
					updates[ link.subset ]	= true;
					Sprite.VertexUpdater	updater	= sprite.makeUpdater( );
					if( sprite.isVisible( ) ) {
						updateVertex( updater, link );
					}
					else {
						// Hidden sprites keep their slots; the updater writes them as invisible
						// instead of removing them.
						updater.invisible( vertices_.get( ), sprite.z( ), link );
					}

					isNecessaryForUpdate	= true;
				}
			}
			// All three arrays are uploaded once if any sprite changed; triangles and submeshes
			// stay as built.
			if( isNecessaryForUpdate ) {
				mesh_.vertices	= vertices_.get( );
				mesh_.uv		= uvs_.get( );
				mesh_.colors32	= colors_.get( );
				mesh_.RecalculateBounds( );
			}
		}


		//!
		//! 更新
		//!
		void Update( )
		{
			update( );
		}

		/// <summary>
		/// タグを書き換える.
		/// </summary>
		/// <param name='tag'>
		/// 名前.
		/// </param>
		public void setTag( string tag )
		{
			// Only the field changes; the automatic "SpriteBatch#" name is generated only when the
			// tag is empty at initialize.
			idTag_	= tag;
		}

		/// <summary>
		/// Fixed-capacity buffer with a write cursor. add never grows it, get returns the whole
		/// array including any unused tail, and count() is the number written.
		/// </summary>
		private	sealed class FixedArraySequence<T_>
		{
			T_[]				sequence_;		//!< 配列
			int					index_;			//!< 配列アクセスインデックス
		
			//!
			//! コンストラクタ
			//!
			public FixedArraySequence( )
			{
			}
			
			//!
			//! 初期化
			//!
			public void initialize( int size )
			{
				// Both branches allocate a fresh array, so earlier contents are dropped and the
				// cursor restarts at zero.
				if( sequence_ == null ) {
					sequence_	= new T_[ size ];
				}
				else {
					sequence_	= new T_[ size ];
				}
				clear( );
			}
			
			//!
			//! インデックスをリセット
			//!
			public void clear( )
			{
				index_	= 0;
			}
			
			//!
			//! 配列に要素を挿入
			//!
			public void add( ref T_ o )
			{
				sequence_[ index_++ ]	= o;
			}
			
			//!
			//! 配列に要素を挿入
			//!
			public void add( T_ o )
			{
				sequence_[ index_++ ]	= o;
			}
			
			//!
			//! 配列を返す
			//!
			public T_[] get( )
			{
				return sequence_;
			}

			//!
			//! 配列を切断した要素を返す
			//!
			public T_[] slice( int offset, int count )
			{
				// Copies [offset, offset + count) into a new array.
				T_[]	result	= new T_[ count ];
				System.Array.Copy( sequence_, offset, result, 0, count );
				return result;
			}

			//!
			//! データカウントを返す
			//!
			public int count( )
			{
				return index_;
			}
		}
		
		/// <summary>
		/// Where a sprite's data landed in the last rebuild: submesh index, first vertex index in
		/// the buffers, and the far_ depth used for z.
		/// </summary>
		internal class Link
		{
			DotByDot		dotByDot_;
			float			far_;
			
			internal	Link( int subset, int top, DotByDot dotByDot, float far )
			{
				this.subset	= subset;
				this.top	= top;
				dotByDot_	= dotByDot;
				far_		= far;
			}

			internal	int	top { get; set; }
			internal	int	subset { get; set; }
			internal	float	far { get { return far_; } }
		}

		/// <summary>
		/// 検索状態のスキャン方式.
		/// </summary>
		public enum FindType
		{
			/// <summary>
			/// kBackward scans toward higher indices first and kForward toward lower ones (see
			/// findWithHint).
			/// </summary>
			kBackward	= 0,	//!< 後方
			kForward	= 1,	//!< 前方
			kAround		= 2,	//!< 周辺
		}

		//! 描画フラグ
		[System.FlagsAttribute]
		public enum RenderFlags
		{
			kNone				= 0,		//!< ソートフラグなし
			kSortByTexture		= 1 << 0,	//!< テクスチャでソート
			kSortByZ			= 1 << 1,	//!< Z でソート
			kSortByInverseZ		= 1 << 2,	//!< Z の逆順でソート			
			/// <summary>
			/// Equals 3: texture grouping followed by Z sort.
			/// </summary>
			kSortByZAndTexture	= ( 1 << 0 ) | ( 1 << 1 ),	//!< テクスチャ・Z でソート
		}

		/// <summary>
		/// Sprites build a tree of these in apply; invoking it on a batch writes texture changes,
		/// indices and vertices in order.
		/// </summary>
		public abstract class Command
		{
			protected Command( )
			{
			}

			public virtual void invoke( SpriteBatch batch )
			{
				throw new System.NotImplementedException( "not inherit." );
			}

			/// <summary>
			/// Capacity is fixed at construction; null commands are skipped and add returns the
			/// list for chaining.
			/// </summary>
			internal sealed class List : Command
			{
				private int			count_;
				private Command[]	commands_;

				public List( int capacity )
				{
					count_		= 0;
					commands_	= new Command[ capacity ];
				}

				public override void invoke( SpriteBatch batch )
				{
					for( int i = 0 ; i < count_ ; i++ ) {
						commands_[ i ].invoke( batch );
					}
				}

				public Command.List add( Command command )
				{
					if( command != null )
						commands_[ count_++ ]	= command;
					return this;
				}
			}
		
			/// <summary>
			/// Holds count vertices and count*6&gt;&gt;2 indices, six per four vertices: 4 gives 6
			/// and 8 gives 12.
			/// </summary>
			internal sealed class Polygon : Command
			{
				private	Vertex[]	vertices_;
				private	int[]		indices_;
				private	int			count_;
				private int			index_;

				public Polygon( int count )
				{
					vertices_	= new Vertex[ count ];
					indices_	= new int[ count * 6 >> 2 ];
					count_		= 0;
				}

				public Command.Polygon add( Vertex vertex )
				{
					vertices_[ count_++ ]	= vertex;
					return this;
				}

				/// <summary>
				/// Indices are local to this polygon, starting at 0; invoke shifts them.
				/// </summary>
				public Command.Polygon triangle( int index1, int index2, int index3 )
				{
					indices_[ index_++ ]	= index1;
					indices_[ index_++ ]	= index2;
					indices_[ index_++ ]	= index3;
					return this;
				}

				public override void invoke( SpriteBatch batch )
				{
					// Offset is the vertex count before this polygon's vertices are added, so with
					// 8 vertices already written, triangle (0, 1, 2) becomes 8, 9, 10.
					int	offset	= batch.getIndexTop( );
					for( int i = 0 ; i < index_ ; i++ ) {
						batch.setIndex( indices_[ i ] + offset );
					}
					for( int i = 0 ; i < count_ ; i++ ) {
						vertices_[ i ].invoke( batch );
					}
				}

				/// <summary>
				/// Matches setVertex's layout, including z stored as far minus z, starting at
				/// link.top; the vertex count must equal the one written at rebuild.
				/// </summary>
				public void updatePoint( Vector3[] vertices, SpriteBatch.Link link )
				{
					int	vertexIndex	= link.top;
					for( int i = 0 ; i < count_ ; i++ ) {
						vertices[ vertexIndex ].x	= vertices_[ i ].x;
						vertices[ vertexIndex ].y	= vertices_[ i ].y;
						vertices[ vertexIndex++ ].z	= link.far - vertices_[ i ].z;
					}
				}

				public void updateColor( Color32[] colors, SpriteBatch.Link link )
				{
					int	vertexIndex	= link.top;
					for( int i = 0 ; i < count_ ; i++ ) {
						colors[ vertexIndex++ ]	= vertices_[ i ].color;
					}
				}

				public void updateUv( Vector2[] uvs, SpriteBatch.Link link )
				{
					int	vertexIndex	= link.top;
					for( int i = 0 ; i < count_ ; i++ ) {
						uvs[ vertexIndex ].x	= vertices_[ i ].u;
						// V is flipped as in setVertex: 0.25 is stored as 0.75.
						uvs[ vertexIndex++ ].y	= 1 - vertices_[ i ].v;
					}
				}
			}

			/// <summary>
			/// Sprites emit this before their geometry so setTexture can open a new submesh when
			/// the texture changes.
			/// </summary>
			internal sealed class Texture : Command
			{
				private UnityEngine.Texture	texture_;
			
				public Texture( UnityEngine.Texture texture )
				{
					texture_	= texture;
				}

				public override void invoke( SpriteBatch batch )
				{
					batch.setTexture( texture_ );
				}
			}

			internal sealed class Vertex : Command
			{
				private	float	x_;
				private	float	y_;
				private	float	z_;
				private Color32	diffuse_;
				private	float	u_;
				private	float	v_;

				public Vertex( float x, float y, float z, ref Color32 diffuse, float u, float v )
				{
					x_			= x;
					y_			= y;
					z_			= z;
					diffuse_	= diffuse;
					u_			= u;
					v_			= v;
				}
			
				public override void invoke( SpriteBatch batch )
				{
					batch.setVertex( x_, y_, z_, ref diffuse_, u_, v_ );
				}

				internal float x { get { return x_; } }
				internal float y { get { return y_; } }
				internal float z { get { return z_; } }
				internal float u { get { return u_; } }
				internal float v { get { return v_; } }
				internal Color32 color { get { return diffuse_; } }
			}
		}


		//!
		//! 頂点データを取り込む
		//!
		internal void setVertex( float x, float y, float z, ref Color32 diffuse, float u, float v )
		{
			// Depth stored as far_ minus z, for example 900 - 10 = 890; v is flipped to 1 - v.
			vector3Pool.Set( x, y, far_ - z );
			vertices_.add( ref vector3Pool );
			colors_.add( ref diffuse );
			vector2Pool.Set( u, 1 - v );
			uvs_.add( ref vector2Pool );
		}

		private void updateVertex( VertexUpdater updater, Link link )
		{
			updater.point( vertices_.get( ), link );
			updater.color( colors_.get( ), link );
			updater.uv( uvs_.get( ), link );
		}

		//!
		//! 内部データをリセットする
		//!
		private void clear( )
		{
			// Capacity comes from the sprite count: 5 sprites give 20 vertices and 30 indices.
			// Emptying subset_ and texture_ makes the first setTexture open submesh 0.
			int		max		= sprites_.Count;
			vertices_.initialize( max * 4 );
			uvs_.initialize( max * 4 );
			colors_.initialize( max * 4 );
			indices_.initialize( max * 6 );
			subset_.Clear( );
			texture_	= null;

			// Reused materials owned by this batch lose their texture; cache-owned ones are left
			// as they are.
			if( cache_ == null ) {
				foreach( var material in materials_ ) {
					material.mainTexture	= null;
				}
			}
		}

		//!
		//! メッシュを更新
		//!
		private	void updateAll( )
		{
			// A -1 from updateMaterial skips the mesh update entirely.
			int	count	= updateMaterial( );
			if( count <= 0 )
				return;

			mesh_.Clear( );
			mesh_.subMeshCount	= count;
			// Vertices are set before triangles, since SetTriangles checks indices against the
			// current vertex count.
			mesh_.vertices		= vertices_.get( );
			mesh_.uv			= uvs_.get( );
			mesh_.colors32		= colors_.get( );
			
			int		offsetCount	= 0;
			// With subset_ [6, 18], submesh 0 gets slice(0, 6) and submesh 1 gets slice(6, 12).
			for( int i = 0 ; i < count ; i++ ) {
				int	num			= subset_[ i ] - offsetCount;
				mesh_.SetTriangles( indices_.slice( offsetCount, num ), i );
				offsetCount		= subset_[ i ];
			}
			
			// Normals are rebuilt only when missing or too short, all set to (0, 0, 1).
			if( mesh_.normals == null || mesh_.normals.Length < mesh_.vertices.Length ) {
				Vector3[]	normals	= new Vector3[ mesh_.vertices.Length ];
				for( int i = 0 ; i < normals.Length ; i++ ) {
					normals[ i ].Set( 0, 0, 1.0f );
				}
				mesh_.normals	= normals;
			}
		}

		//!
		//! マテリアル情報の更新
		//!
		private int updateMaterial( )
		{
			// 機種依存対策？
			// (SetTriangles で、Debug.logErrorが発行されて、進行しない模様)
			int	subsetCount	= subset_.Count;
			// The submesh count is capped at the materials on hand, and the renderer gets exactly
			// that many.
			subsetCount	= Mathf.Min( subsetCount, materials_.Count );
			if( subsetCount <= 0 )
				return -1;

			Material[]					materialArray	= materials_.GetRange( 0, subsetCount ).ToArray( );
			spritesObject_.GetComponent< MeshRenderer >( ).sharedMaterials	= materialArray;
			return subsetCount;
		}

		private void checkMultipleEntry( )
		{
			for( int i = 0 ; i < sprites_.Count ; i++ ) {
				// Searching from i + 1 finds any later copy of the same entry; a hit throws with
				// the sprite's name.
				if( sprites_.IndexOf( sprites_[ i ], i + 1 ) > 0 ) {
					throw new System.InvalidOperationException( "スプライトが多重登録:" + sprites_[ i ].name );
				}
			}
		}

		internal void setTexture( Texture texture )
		{
			// 前回のテクスチャと違う場合は、マテリアルチェンジ
			if( subset_.Count == 0 || texture_ != texture ) {
				if( indices_.count( ) > 0 ) {
					subset_.Add( indices_.count( ) );
				}
				if( materials_.Count <= subset_.Count ) {
					Material	material;
					if( cache_ != null ) {
						material	= cache_.find( texture, shader_ );
						materials_.Add( material );
						if( stencil_ != null ) {
							material.SetTexture( "_Stencil", stencil_ );
						}
					}
					else {
						material	= Instantiate( spritesObject_.GetComponent< MeshRenderer >( ).sharedMaterial ) as Material;
						if( shader_ != null ) {
							material.shader	= shader_;
						}
						material.mainTexture	= texture;
						materials_.Add( material );

						if( stencil_ != null ) {
							material.SetTexture( "_Stencil", stencil_ );
						}
					}
				}
				else {
					// キャッシュを使用している場合、materials_は上書き厳禁
					if( cache_ != null ) {
						// In the cache path the slot is replaced with the cache's material for
						// this texture and shader_, rather than editing mainTexture.
						materials_[ subset_.Count ]	= cache_.find( texture, shader_ );
					}
					else {
						materials_[ subset_.Count ].mainTexture	= texture;
					}
				}
				texture_ = texture;
			}
		}

		//!
		//! 現在のインデックス開始場所を返す
		//!
		internal int getIndexTop( )
		{
			// Counts vertices, not indices, since index values refer to vertex positions.
			return vertices_.count( );
		}

		//!
		//! 頂点情報のインデックスを取り込む.
		//!
		internal void setIndex( int index )
		{
			indices_.add( index );
		}
	}
}
