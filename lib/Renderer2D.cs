/*
 * Builds an orthographic camera sized from an Environment asset and places this object under it,
 * on the layer taken from layer_, while the main camera stops drawing that layer. setup is guarded
 * by isSetup_ and runs from Awake in play mode and from Start. It also runs every edit-mode frame
 * when both isViewOnEditor and isCalculateTransform are set. It picks or creates the camera,
 * configures it, reparents this object, masks the main camera, then calls setAttachType.
 * setAttachType derives a centered viewport rect from DotByDot.scale and rescales this object to
 * match. In edit mode, Update draws the environment frame and grid lines as a preview.
 */
using UnityEngine;

using lib.sprite;

namespace lib
{
	namespace system
	{
		[ExecuteInEditMode]
	    public class Renderer2D : MonoBehaviour
		{
			/// <summary>
			/// Selects how setAttachType equalizes the object's axis scales: kHorizontal acts only
			/// when width &lt; height, kVertical only when width &gt; height, and kDefault keeps
			/// the separately divided X and Y scales.
			/// </summary>
			public enum AttachType
			{
				kDefault,
				kVertical,
				kHorizontal,
			}
			
			[SerializeField]
			private Environment environment_ = null;

			[SerializeField]
			private CameraClearFlags clearFlag_ = CameraClearFlags.Nothing;

			/// <summary>
			/// Layer mask used as the camera's cullingMask; the object's layer is the mask's
			/// highest set bit, so the default 1 &lt;&lt; 16 puts it on layer 16.
			/// </summary>
			[SerializeField]
			private LayerMask layer_ = 1 << 16;

			[SerializeField]
			private Color backGroundColor_ = Color.black;
			
			/// <summary>
			/// Gates the edit-mode frame drawing in Update; isCalculateTransform additionally
			/// reruns setup and recomputes the drawn points every frame.
			/// </summary>
			public bool isViewOnEditor;
			public bool isCalculateTransform;
			
			/// <summary>
			/// Assigned only by setup, so getCamera, setActive, isActive, destroy and setAttachType
			/// depend on setup having reached that assignment.
			/// </summary>
			private Camera camera_;
			
			[SerializeField]
			private AttachType attachType_ = AttachType.kDefault;
			
			public float[] verticalGrid;
			public float[] horizontalGrid;
			
			/// <summary>
			/// World positions of the environment rectangle's corners, taken at local z -10; lt is
			/// local (0,0) and lb is local (0,h).
			/// </summary>
			private Vector3 lt = Vector3.zero;
			private Vector3 rt = Vector3.zero;
			private Vector3 lb = Vector3.zero;
			private Vector3 rb = Vector3.zero;
			
			/// <summary>
			/// Copies of the corners moved to world z 990; Update joins each corner to its copy to
			/// draw a depth box.
			/// </summary>
			private Vector3 ltF = Vector3.zero;
			private Vector3 rtF = Vector3.zero;
			private Vector3 lbF = Vector3.zero;
			private Vector3 rbF = Vector3.zero;
			
			/// <summary>
			/// Flattened endpoint pairs, two entries per grid value; empty until the first editor
			/// recalculation, so the draw loops do nothing before it.
			/// </summary>
			private Vector3[] verticalGridWorld = new Vector3[ 0 ];
			private Vector3[] horizontalGridWorld = new Vector3[ 0 ];

			/// <summary>
			/// Makes setup run once; it is set only at the end of a completed setup and cleared
			/// wherever a rerun is wanted.
			/// </summary>
			private bool isSetup_ = false;

			void Awake()
			{
				// Only in play mode; in edit mode the object's setup is left to Start and Update.
				// The local transform is reset to identity before the forced setup.
				if( Application.isPlaying )
				{
            		this.gameObject.transform.localPosition = Vector3.zero;
					this.gameObject.transform.localRotation = Quaternion.identity;
					this.gameObject.transform.localScale = Vector3.one;
				
					isSetup_ = false;
					setup();
				}
			}
			
			void Start()
			{
				// In play mode this is a no-op once Awake completed setup; in edit mode it is
				// where setup first runs.
				setup();
			}
			
			void Update()
			{
				if( !Application.isPlaying && isViewOnEditor )
				{
					if( isCalculateTransform )
					{
			        	// Forcing setup each editor frame reapplies the camera settings and attach
			        	// type, so inspector edits show at once.
			        	isSetup_ = false;
						setup();
						
						int w = environment_.width;
						int h = environment_.height;

						lt = new Vector3( 0, 0, -10 );
						rt = new Vector3( w, 0, -10 );
						lb = new Vector3( 0, h, -10 );
						rb = new Vector3( w, h, -10 );

						// Each chained assignment converts the local corner to world space and
						// stores it in both the plain and the F point.
						this.ltF = this.lt = this.gameObject.transform.TransformPoint( this.lt );
						this.rtF = this.rt = this.gameObject.transform.TransformPoint( this.rt );
						this.lbF = this.lb = this.gameObject.transform.TransformPoint( this.lb );
						this.rbF = this.rb = this.gameObject.transform.TransformPoint( this.rb );
						
						// Only the copies move to world z 990, leaving the plain corners at their
						// transformed depth.
						ltF.z = 990;
						rtF.z = 990;
						lbF.z = 990;
						rbF.z = 990;

						// Each vertical grid value x yields a line from local (x,0) to (x,h);
						// value 100 with h 960 spans (100,0) to (100,960). Horizontal values span
						// the width the same way.
						int grid = verticalGrid.Length;
						verticalGridWorld = new Vector3[ grid * 2 ];
						for( int i = 0; i < grid; i++ )
						{
							verticalGridWorld[ i * 2 ] = this.gameObject.transform.TransformPoint( new Vector3( verticalGrid[ i ], 0, -10 ) );
							verticalGridWorld[ i * 2 + 1 ] = this.gameObject.transform.TransformPoint( new Vector3( verticalGrid[ i ], h, -10 ) );
						}
						grid = horizontalGrid.Length;
						horizontalGridWorld = new Vector3[ grid * 2 ];
						for( int i = 0; i < grid; i++ )
						{
							horizontalGridWorld[ i * 2 ] = this.gameObject.transform.TransformPoint( new Vector3( 0, horizontalGrid[ i ], -10 ) );
							horizontalGridWorld[ i * 2 + 1 ] = this.gameObject.transform.TransformPoint( new Vector3( w, horizontalGrid[ i ], -10 ) );
						}
					}

					// DrawLine without a duration lasts one frame, so the frame is redrawn each
					// Update: black at depth, gray joining corners to copies, white at the
					// corners, yellow for the grid.
					Debug.DrawLine( ltF, rtF, Color.black );
					Debug.DrawLine( ltF, lbF, Color.black );
					Debug.DrawLine( rtF, rbF, Color.black );
					Debug.DrawLine( lbF, rbF, Color.black );

					Debug.DrawLine( lt, ltF, Color.gray );
					Debug.DrawLine( rt, rtF, Color.gray );
					Debug.DrawLine( lb, lbF, Color.gray );
					Debug.DrawLine( rb, rbF, Color.gray );

					Debug.DrawLine( lt, rt, Color.white );
					Debug.DrawLine( lt, lb, Color.white );
					Debug.DrawLine( rt, rb, Color.white );
					Debug.DrawLine( lb, rb, Color.white );
					
					// Steps by two over the start and end pairs built above.
					for( int i = 0; i < verticalGridWorld.Length; i+= 2 )
					{
						Debug.DrawLine( verticalGridWorld[ i ], verticalGridWorld[ i + 1 ], Color.yellow );
					}
					for( int i = 0; i < horizontalGridWorld.Length; i+= 2 )
					{
						Debug.DrawLine( horizontalGridWorld[ i ], horizontalGridWorld[ i + 1 ], Color.yellow );
					}
				}
			}

			/// <summary>
			/// Order matters: validate, obtain the camera, configure it, assign layers, reparent,
			/// mask the main camera, apply the attach type, set children defaults, rename the
			/// parent, then mark done. Early returns leave isSetup_ false, so a later call retries.
			/// </summary>
			internal void setup()
			{
				if( isSetup_ )
				{
					return;
				}
				
				#region エラーチェック

				if( environment_ == null )
				{
					Debug.LogError( "Environmentが設定されていません。" );
					return;
				}
				
				int environmentWidth = environment_.width;
				int environmentHeight = environment_.height;
				
				// The shorter side becomes the orthographic size, so 640x960 gives 640.
				int orthographicSize = Mathf.Min( environmentWidth, environmentHeight );
				// Only logs; setup continues with the non-positive size.
				if( orthographicSize <= 0 )
				{
					Debug.LogError( "Environmentが不正:width=" + environmentWidth + ",height=" + environmentHeight );
				}

				Camera camera = null;
				GameObject go = null;
				// Without a parent a new camera object is created; once this object is parented
				// under it below, later setups take the parent branch and reuse that camera.
				if( this.gameObject.transform.parent == null )
				{
					go = new GameObject( "Camera#" + this.gameObject.name );
	        		camera = go.AddComponent<Camera>();
				}
				#endregion
				
				// With an existing parent, that parent's Camera component is used as the camera.
				if( go == null )
				{
					go = this.gameObject.transform.parent.gameObject;
					camera = go.GetComponent<Camera>();
				}
				camera_ = camera;
				
				camera.orthographicSize = orthographicSize;
				camera.orthographic = true;
				camera.nearClipPlane = 0.03f;
				camera.farClipPlane = 1000;
				camera.backgroundColor = backGroundColor_;
				camera.clearFlags = clearFlag_;
				camera.transform.localRotation = Quaternion.identity;
				camera.transform.localPosition = new Vector3( 0, 0, -10 );//Z=-10 : もっとも有効なセッテイング
				camera.transform.localScale = Vector3.one;
				
				// The object, the camera's mask and the camera object all use layer_, so this
				// camera renders this subtree.
				this.gameObject.layer = toLayerNumber( layer_ );
				camera.cullingMask = layer_;
				go.layer = gameObject.layer;
				
				// When the parent was reused this reassigns the same parent; with a new camera it
				// moves this object under it.
				this.gameObject.transform.parent = go.transform;
				
				if( Camera.main != null )
				{
					// Clears this layer's bit from the main camera's mask, so layer 16 removes
					// 65536 and the main camera no longer draws these objects.
					Camera.main.cullingMask = Camera.main.cullingMask & ~( 1 << this.gameObject.layer );
				}
				
                #region ドット・バイ・ドット

				// Must follow the camera assignment and the reparenting, since setAttachType uses
				// camera_ and the parent's transform.
				setAttachType( attachType_ );
				// Applies the layer and TransformMaker rotation to every descendant; this object's
				// own layer was set above.
				setDefaultRecursively( this.gameObject );
				
				// Also renames a reused parent to the same Camera# pattern.
				this.gameObject.transform.parent.name = "Camera#" + this.gameObject.name;
				
				isSetup_ = true;
				
				#endregion
			}
			
			/// <summary>
			/// Resets this object's local transform, places it at world (0,0,1), lets
			/// DotByDot.transformVInverse set its transform, then divides scale and position by the
			/// DotByDot scale. Can be called again after setup to change the mode.
			/// </summary>
			public void setAttachType( AttachType type )
			{
				attachType_ = type;
				
				int environmentWidth = environment_.width;
				int environmentHeight = environment_.height;
				
				Vector2 scale = DotByDot.scale( environmentWidth, environmentHeight, attachType_ );
				// Centered viewport: scale (0.75, 1) gives Rect(0.125, 0, 0.75, 1).
				camera_.rect = new Rect( ( 1.0f - scale.x ) * 0.5f, ( 1.0f - scale.y ) * 0.5f, scale.x, scale.y );

				this.gameObject.transform.localPosition = new Vector3( 0, 0, 0 );
				this.gameObject.transform.localRotation = Quaternion.identity;
				this.gameObject.transform.localScale = new Vector3( 1, 1, 1 );
				
				Camera camera = this.gameObject.transform.parent.gameObject.GetComponent<Camera>();
				this.gameObject.transform.position = new Vector3( 0, 0, 1 );
				
				DotByDot dotbyDot = new DotByDot( this, environmentWidth, environmentHeight );
				dotbyDot.transformVInverse( this.gameObject.transform );
				
				// Skips the division when either component is NaN or zero, keeping the transform
				// that transformVInverse set.
				if( !float.IsNaN( scale.x ) && !float.IsNaN( scale.y ) && ( scale.x != 0 ) && ( scale.y != 0 ) )
				{
					// Y is divided by the negated scale, which flips the vertical axis.
					this.gameObject.transform.localScale = new Vector3(
						this.gameObject.transform.localScale.x / scale.x,
						this.gameObject.transform.localScale.y / -scale.y,
						this.gameObject.transform.localScale.z
					);
					this.gameObject.transform.localPosition = new Vector3(
						this.gameObject.transform.localPosition.x / scale.x,
						this.gameObject.transform.localPosition.y / scale.y,
	            		this.gameObject.transform.localPosition.z
					);
	    			
					if( attachType_ == AttachType.kDefault )
					{
					}
					else if( ( attachType_ == AttachType.kHorizontal ) && environmentWidth < environmentHeight )
					{
						// Portrait environment in horizontal mode: Y scale takes X's value and Y
						// position is multiplied by the old X/Y ratio; scales 2 and 4 give sx 0.5,
						// so Y scale becomes 2 and Y position halves.
						float sx = this.gameObject.transform.localScale.x / this.gameObject.transform.localScale.y;
						this.gameObject.transform.localScale = new Vector3(
							this.gameObject.transform.localScale.x, this.gameObject.transform.localScale.x,
							this.gameObject.transform.localScale.z );
						this.gameObject.transform.localPosition = new Vector3(
							this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y * sx,
	            			this.gameObject.transform.localPosition.z );
					}
					else if( ( attachType_ == AttachType.kVertical ) && environmentWidth > environmentHeight )
					{
						// Mirror case for a landscape environment in vertical mode: X scale takes
						// Y's value and X position is multiplied by the old Y/X ratio.
						float sx = this.gameObject.transform.localScale.y / this.gameObject.transform.localScale.x;
						this.gameObject.transform.localScale = new Vector3(
							 this.gameObject.transform.localScale.y, this.gameObject.transform.localScale.y,
							 this.gameObject.transform.localScale.z );
						this.gameObject.transform.localPosition = new Vector3(
							 this.gameObject.transform.localPosition.x * sx, this.gameObject.transform.localPosition.y,
							 this.gameObject.transform.localPosition.z );
					}
				}
			}
			
			/// <summary>
			/// Does nothing before setup. Repeats the setAttachType transform steps, then resizes
			/// the parent camera for the screen aspect and makes its viewport full screen.
			/// </summary>
			public void resetAtUnuseCameraRect()
			{
				if( isSetup_ )
				{
					int environmentWidth = environment_.width;
					int environmentHeight = environment_.height;
				
					Setting setting = Setting.instance();
					
					GameObject go = this.gameObject.transform.parent.gameObject;
					Camera camera = go.GetComponent<Camera>();
					
					Vector2 scale = DotByDot.scale( environmentWidth, environmentHeight, attachType_ );
					Camera originCamera = this.gameObject.transform.parent.gameObject.GetComponent<Camera>();
					this.gameObject.transform.position = new Vector3( 0, 0, 1 );
					
					DotByDot dotbyDot = new DotByDot( this, environmentWidth, environmentHeight );
					dotbyDot.transformVInverse( this.gameObject.transform );
					
					if( !float.IsNaN( scale.x ) && !float.IsNaN( scale.y ) && ( scale.x != 0 ) && ( scale.y != 0 ) )
					{
						this.gameObject.transform.localScale = new Vector3(
							this.gameObject.transform.localScale.x / scale.x,
							this.gameObject.transform.localScale.x / scale.x,
							this.gameObject.transform.localScale.z
						);
						this.gameObject.transform.localPosition = new Vector3(
							this.gameObject.transform.localPosition.x / scale.x,
							this.gameObject.transform.localPosition.y / scale.y,
		            		this.gameObject.transform.localPosition.z
						);
					}
					
					// Scales the size by screen aspect over environment aspect, then divides by
					// scale.x: 1920x1080 gives about 1.778 and 640x960 gives 1.5, so size 640
					// becomes about 758.5 before the division. The current size is read, so each
					// call builds on the previous result.
					float settingAspectRatio = Setting.instance().aspectRatio;
					float orientationAspectRatio = environment_.aspectRatio;
					float correctionValue = settingAspectRatio / orientationAspectRatio * originCamera.orthographicSize;
					originCamera.orthographicSize = correctionValue / scale.x;
					camera.rect = new Rect( 0, 0, 1, 1 );
				}
			}
			
			/// <summary>
			/// Full-screen viewport; needs camera_ from setup.
			/// </summary>
			public void clearCameraRect()
			{
				this.getCamera().rect = new Rect( 0, 0, 1, 1 );
			}
			
			/// <summary>
			/// Depth-first over descendants only; the passed object itself is left to the caller.
			/// Null is ignored.
			/// </summary>
			private void setDefaultRecursively( GameObject go )
			{
				if( go != null )
				{
					for( int count = 0, countMax = go.transform.childCount; count < countMax; count++ )
					{
						Transform child = go.transform.GetChild( count );

						setDefault( child.gameObject );
						setDefaultRecursively( child.gameObject );
					}
				}
			}

			/// <summary>
			/// Objects with a TransformMaker get a fixed 180 degree X rotation, replacing their
			/// local rotation.
			/// </summary>
			private void setDefault( GameObject o )
			{
				o.gameObject.layer = toLayerNumber( layer_ );

				if( o.GetComponent<lib.system.TransformMaker>() != null )
				{
					o.transform.localRotation = Quaternion.Euler( 180, 0, 0 );
				}
			}
			
			/// <summary>
			/// Returns the index of the highest set bit: 1 &lt;&lt; 16 gives 16 and 0b1010 gives 3.
			/// An empty mask gives 0 through the Max.
			/// </summary>
			private int toLayerNumber( LayerMask layer )
			{
				// The unsigned cast makes the shifts fill with zeros; a negative int would keep
				// its sign bit and never reach 0.
				uint val = ( uint )layer.value;
				int cnt = 0;
				
				while( val != 0 )
				{
					 val >>= 1;
					 cnt++;
				}
				
				return Mathf.Max( 0, cnt - 1 );
			}

	        /// <summary>
	        /// Reparents o under this object, then applies the layer defaults to o and all its
	        /// descendants; null is ignored.
	        /// </summary>
	        public void addChild( GameObject o )
			{
	        	if( o != null )
				{
					o.transform.parent = this.gameObject.transform;
					
					setDefault( o );
					setDefaultRecursively( o );
				}
	        }
			
			public Camera getCamera()
			{
				return camera_;
			}
			
			public Environment environment
			{
				get
				{
					return environment_;
				}
			}
			
			/// <summary>
			/// The camera object is this object's parent, so deactivating it also deactivates this
			/// subtree.
			/// </summary>
			public void setActive( bool active )
			{
				this.camera_.gameObject.SetActive( active );
			}
			
			public bool isActive()
			{
				return this.camera_.gameObject.activeSelf;
			}
			
			public AttachType attachType
			{
				get
				{
					return attachType_;
				}
			}
			
			/// <summary>
			/// Destroying the camera object also destroys this object, which is its child.
			/// </summary>
			public void destroy()
			{
				GameObject.Destroy( this.camera_.gameObject );
			}
		}
	}
}
