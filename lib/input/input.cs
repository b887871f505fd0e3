/*
 * Converts mouse or touch-screen input into per-finger gesture flags each frame and raises events
 * from them. TouchSystem calls TouchGesture.update from Unity's Update. That call converts screen
 * points to world coordinates and gives each Finger one nullable point per frame, where null means
 * released. Finger derives press, release, double-tap, tap-end and long-press state from that
 * sequence and from frame time. Events are raised only after every finger has been updated.
 */
using UnityEngine;

using lib.system;

namespace lib.input {
	// 複数の指から一つの指を管理する
	public class AnyFinger {
		private Finger[] fingers_;
		
		internal AnyFinger(Finger[] fingers ) {
			fingers_ = fingers;
		}
		
		public bool isTouch() {
			return touch != null;
		}
		
		/// <summary>
		/// Returns the first finger in array order that is pressed, or null if none is. justUp
		/// works the same way for fingers released this frame.
		/// </summary>
		public Finger touch {
			get{
				foreach( Finger f in fingers_ ) {
					if( f.isTouching ) {
						return f;
					}
				}
				return null;
			}
		}

		public Finger justUp {
			get{
				foreach( Finger f in fingers_ ) {
					if( f.isjustUp ) {
						return f;
					}
				}
				return null;
			}
		}

	}


	// 1点のタッチ位置を管理
	public class Finger {
		/// <summary>
		/// Tracks one press: its start point, its latest point and a ring of the last
		/// kMakPositionCount (8) points.
		/// </summary>
		public class Position{
			private bool touching_;

			private int current_;
			private Vector2[] buffer_;
			private float time_;

			private Vector2? touched_;
			private Vector2 now_;
			
			public Position(){
				current_ = 0;
				touching_ = false;

				touched_ = null;
				now_ = new Vector2( 0.0f, 0.0f );
				buffer_ = new Vector2[TouchGesture.kMakPositionCount];

			}
			
			internal Vector2 touched {
				get{
					return (touched_ != null) ? (Vector2)touched_ : new Vector2( 0.0f, 0.0f );
				}
			}
			internal float time {
				set{
					time_ = value;
				}
			}
			public Vector2 start {
				get{
					return touched;
				}
			}
			public Vector2 now {
				get{
					return now_;
				}
			}
			/// <summary>
			/// Writes go to decreasing indices, so n=1 is the newest sample, n=2 the one before,
			/// and n=0 (same as n=8) is the slot written next. Example: after one write to slot 0,
			/// current_ is 7, so getBuffer(1) reads slot 0.
			/// </summary>
			public Vector2 getBuffer( int n ) {
				return buffer_[((current_ + n) % buffer_.Length)];
			}

			
			public Vector2 delta {
				get{
					return now_ - ((touched_ != null) ? (Vector2)touched_ : now_);
				}
			}
			
			public Vector2 frameDelta {
				get{
					return getBuffer(0) - getBuffer(1);
				}
			}

			/// <summary>
			/// Returns true only on the call that begins a press, and stores point as the start.
			/// </summary>
			internal bool touch( Vector2? point ) {
				if( point != null ) {

					// update data
					if( !touching_ ) {
						for( int i=0 ; i<buffer_.Length ; i++ ) {
							buffer_[i] = (Vector2)point;
						}
					}
					now_ = (Vector2)point;
					buffer_[current_] = (Vector2)point;
					if( --current_ < 0 ) current_ = buffer_.Length - 1;

				}

				if( !touching_ || touched_==null ) {
					touching_ = true;
					touched_ = point;
					return true;
				}else {
					touching_ = true;

					return false;					
				}
			}
			
			internal void untouch() {
				touching_ = false;
			}
		}
		
		private bool isTouching_;
		private bool isJustTouch_;
		private bool isDoubleTap_;
		private bool isLongPress_;

		private bool isJustUp_;
		private bool isUp_;
		private bool isTapEnd_;

		private Position position_ = new Position();

		private Vector2 oldTapPosition_;
		/// <summary>
		/// Starts at -1 so the very first press, which comes while untouchTime_ is still under
		/// kDoubleTapTime, counts as tap 0 and not as a second tap.
		/// </summary>
		private int tapCount_ = -1;
		private float touchTime_ = 0.0f;
		private float untouchTime_ = 0.0f;

		public Finger() {
		}

		public bool isTouching {
			get{
				return isTouching_;
			}
		}

		public bool isJustTouch {
			get{
				return isJustTouch_;
			}
		}

		public bool isDoubleTap {
			get{
				// True only on the press frame, not while the second tap is held.
				return isDoubleTap_ && isJustTouch_;
			}
		}

		public bool isjustUp {
			get{
				return isJustUp_;
			}
		}

		public bool isTapEnd {
			get{
				return isTapEnd_;
			}
		}
		public bool isLongPress {
			get{
				return isLongPress_;
			}
		}

        /// <summary>
        /// A press counts toward a double tap only if it begins within kDoubleTapTime of the last
        /// release. Trace: tap, release, press again within 0.4 s: tapCount_ goes from 0 to 1,
        /// which sets isDoubleTap_. untouch then zeroes the count. A third quick press hits the
        /// isDoubleTap_ reset and ends at 0, so the taps pair up as the 2nd, 4th and so on.
        /// </summary>
        private void touch(Vector2? point)
        {
            isUp_ = false;
            isJustTouch_ = position_.touch(point);
            isTouching_ = true;

            if (untouchTime_ < TouchGesture.kDoubleTapTime)
            {
                if (isJustTouch_)
                {
                    tapCount_++;
                    if (isDoubleTap_)
                    {
                        tapCount_ = 0;
                    }

                    isDoubleTap_ = (tapCount_ == 1);
                    if (isDoubleTap_)
                    {
                        // A second press more than 48 units from the previous press's last
                        // position is rejected; the squared distance is compared, which avoids a
                        // square root.
                        if ((position_.now - oldTapPosition_).sqrMagnitude > (48.0f * 48.0f))
                        {
                            isDoubleTap_ = false;
                            tapCount_ = 0;
                        }
                    }
                }
            }
            else
            {
                tapCount_ = 0;
                isDoubleTap_ = false;
            }
            // This is set on every held frame, so it ends as the last position before release.
            oldTapPosition_ = position_.now;
        }

        /// <summary>
        /// Runs on the first null frame after a press. isJustUp_ lasts one frame because update
        /// clears it first.
        /// </summary>
        private void untouch()
        {
            position_.untouch();

            touchTime_ = 0.0f;
            untouchTime_ = 0.0f;

            if (isDoubleTap_)
            {
                tapCount_ = 0;
            }

            isJustUp_ = true;
            isTouching_ = false;
            isLongPress_ = false;
            isJustTouch_ = false;
        }
		
		/// <summary>
		/// Call once per frame for every finger, since the timers advance only here. touchTime_
		/// grows from the second held frame on, because isTouching_ is set inside touch.
		/// </summary>
		internal void update( Vector2? point ) {
			isTapEnd_ = false;
			isJustUp_ = false;

			// 時間管理
			if( isTouching_ ) {
				touchTime_ += Time.deltaTime;
				position_.time = touchTime_;
			} else {
				untouchTime_ += Time.deltaTime;

				// isUp_ makes tap-end fire once per release, after 0.4 s without a new press.
				if( !isUp_ && untouchTime_ > TouchGesture.kDoubleTapTime ) {
					isTapEnd_ = true;
					isUp_ = true;
				}
			}

			// タッチ判定
			if( point != null ) {
				touch( point );

				// After 1 s held, isLongPress_ stays true until release, so it is reported every
				// frame.
				if( touchTime_ > TouchGesture.kLongPressTime ) {
					isLongPress_ = true;
				}
				
			} else {
				if( isTouching_ ) {
					untouch();
				}
			}
		}


        public Position getPosition()
        {
            return position_;
        }
	
		public override string ToString() {
            return
		    	string.Format(
		    		"[{0},{1}]\n({2}, {3}, {4}, {5})",
		    		position_.now.x, position_.now.y, isTouching, isDoubleTap, isLongPress, isjustUp
		    	);
		}

	}

	// タッチ入力の管理
	public class TouchGesture {
		internal const int kMaxTouchCount = 4;

		// 画面タッチよって起きるイベントの取得
		// OnTouch, OnUp, OnLongPress, OnDoubleTap
		public delegate void TouchEvent( Finger finger, int no );

		internal const int kMakPositionCount = 8;
		
		internal const float kDoubleTapTime = 0.4f;
		internal const float kLongPressTime = 1.0f;
		
		public event TouchEvent onTouch;// push
		private TouchEvent onDoubleTap;
		public event TouchEvent onUp;// up
		public event TouchEvent onLongPress;// longpress
		private TouchEvent onTapEnd;

		private Transform parent_;

		private Finger[] fingers_ = new Finger[kMaxTouchCount];
		private AnyFinger any_;
		
		private Camera camera_;
		private float offsetX_ = 0.0f;
		private float offsetY_ = 0.0f;
				
		public TouchGesture() {
			for( int i=fingers_.Length-1 ; i>=0 ; i-- ) {
				fingers_[i] = new Finger();
			}
			any_ = new AnyFinger(fingers_);
		}
		
		public void setParent( GameObject parent ) {
			parent_ = parent.transform;
		}

		public void setCamera( Camera camera ) {
			camera_ = camera;
		}
		
		public void update() {
			if( Setting.isDesktop() ) updateForPC();
			else updateForPhone();

			// For each finger, a double tap takes precedence over a plain touch. Release and
			// tap-end are reported only when neither applies, and a long press is reported on its
			// own.
			for( int i=fingers_.Length-1 ; i>=0 ; i-- ) {
				if( fingers_[i].isDoubleTap ) {
					if( onDoubleTap != null ) {
						onDoubleTap(fingers_[i], i);
					}
				}else if( fingers_[i].isJustTouch ) {
					if( onTouch != null ) {
						onTouch(fingers_[i],i);
					}
				}else {
					if( fingers_[i].isjustUp ) {
						if( onUp != null ) {
							onUp(fingers_[i],i);
						}
					}
					if( fingers_[i].isTapEnd ) {
						if( onTapEnd != null ) {
							onTapEnd(fingers_[i], i);
						}
					}
				}
				if( fingers_[i].isLongPress ) {
					if( onLongPress != null ) {
						onLongPress(fingers_[i],i);
					}
				}
			}
		}

		private void updateForPC() {
			Vector2? point = convertPoint( Input.mousePosition.x, Input.mousePosition.y );
			// The mouse drives only finger 0. A point is passed while button 0 is held or pressed,
			// or on the frame Fire1 is released; otherwise null releases the finger.
			if( Input.GetMouseButtonDown(0) || Input.GetButtonUp("Fire1") || Input.GetMouseButton(0) ){
				fingers_[0].update( point );
			} else {
				fingers_[0].update( null );
			}
		}
		
		private void updateForPhone() {
			bool[] is_touch= new bool[fingers_.Length];
			int n = Input.touchCount;
			for( int i=0 ; i < n ; i++ ) {
				Touch t = Input.touches[i];
				// fingerId is the slot index directly, so ids of 4 or more are dropped.
				int id = t.fingerId;
				if( id >= fingers_.Length ) continue;

				fingers_[id].update( convertPoint(t.position) );
				is_touch[id] = true;
			}
			// Fingers that are not reported this frame get null, so they release and their timers
			// keep running.
			for( int i=fingers_.Length-1 ; i>=0 ; i-- ) {
				if( is_touch[i] ) continue;

				fingers_[i].update( null );
			}
		}
		
		private Vector2 convertPoint( float x, float y ) {
			// Z軸補正
			if( camera_ == null ){
				camera_ = Camera.main;
				if( camera_ == null ){
					camera_ = Object.FindObjectOfType(typeof(Camera)) as Camera;
					if( parent_ == null ){
						parent_ = camera_.transform;
					}
				}
				Debug.LogWarning( "TouchGesture is not setted camera." );
			}
			
			Vector3 v = camera_.ScreenToWorldPoint( new Vector3( x, y, camera_.nearClipPlane ) );

			// 座標系補正
			if( parent_ != null ) {
				v.x -= (parent_.position.x - camera_.transform.position.x);
				v.y -= (parent_.position.y - camera_.transform.position.y);
				v.x /= parent_.lossyScale.x;
				v.y /= parent_.lossyScale.y;
			}

			return (Vector2)v;			
		}
		
		private Vector2 convertPoint( Vector2 v ) {
			return convertPoint( v.x, v.y );
		}


		
		/// <summary>
		/// Returns null for an index outside 0..3 instead of throwing.
		/// </summary>
		public Finger getFinger(int n) {
			return (n<0 || n>=fingers_.Length) ? null : fingers_[n];
		}

		public AnyFinger getAnyFinger() {
			return any_;
		}
		
	}

	public class TouchSystem : MonoBehaviour {
		TouchGesture touch_;

		[SerializeField] private Camera camera_ = null;
		[SerializeField] private GameObject parent_ = null;

		void Awake () {
			touch_ = new TouchGesture();
		}

		void Start () {
			if( touch_ == null ) {
				touch_ = new TouchGesture();
			}
			
			if( camera_ != null ) {
				touch_.setCamera( camera_ );
			}
			if( parent_ != null ) {
				touch_.setParent( parent_ );
			}
		}
		
		void Update () {
			touch_.update();
		}

		public TouchGesture getTouchGesture() {
			return touch_;
		}

	}

}
