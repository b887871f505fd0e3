// Stand-in for the Unity engine: colliders, animation and audio components. No physics, no audio:
// they keep the state the code sets; animations are timed as one-second clips.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set { enabled_ = value; }
		}
	}

	public sealed class BoxCollider : Collider
	{
		private Vector3 center_ = Vector3.zero;
		private Vector3 size_ = Vector3.one;

		public Vector3 center { get { return center_; } set { center_ = value; } }
		public Vector3 size { get { return size_; } set { size_ = value; } }
	}

	public sealed class CircleCollider2D : Behaviour
	{
		private Vector2 center_ = Vector2.zero;
		private float radius_ = 0.5f;

		public Vector2 center { get { return center_; } set { center_ = value; } }
		public float radius { get { return radius_; } set { radius_ = value; } }
	}

	public sealed class AnimationClip : Object
	{
		public AnimationClip()
		{
			name_ = string.Empty;
		}
	}

	// Legacy animation: no clip ever plays.
	public sealed class Animation : Behaviour
	{
		public bool isPlaying
		{
			get { return false; }
		}
	}

	public struct AnimatorStateInfo
	{
		internal string name_;
		internal float normalizedTime_;

		public float normalizedTime
		{
			get { return normalizedTime_; }
		}

		// A state played by name answers to that name; a state reached by a trigger or a hash
		// (or the default state) answers to any name while its one-second clip runs.
		public bool IsName( string name )
		{
			if( name_ != null ) {
				return name_ == name;
			}
			return normalizedTime_ < 1f;
		}
	}

	// Every state is a one-second clip started by Play or SetTrigger (the default state starts when
	// the animator is created). Clip data, Resources "animator/<object name>" (JSON), gives a clip
	// its states: {"triggers": {trigger: state}, "states": {state: {"length": s, "next": state,
	// "keys": [{"time": s, "x": .., "y": .., "z": ..}]}}}; a state of it plays over time (speed,
	// enabled), moves localPosition by its keys and leaves for "next" at its end.
	public sealed class Animator : Behaviour
	{
		private float speed_ = 1f;
		private string state_;
		private float stateTime_;
		private float stateStart_;
		private System.Text.Json.JsonElement? clips_;
		private bool clipsRead_;

		// Runs the clip data's states each frame on the animated object.
		private sealed class ClipPlayer : MonoBehaviour
		{
			internal Animator animator_;

			private void Update()
			{
				animator_.sample();
			}
		}

		private System.Text.Json.JsonElement? clips
		{
			get
			{
				readClips();
				return clips_;
			}
		}

		// The clip data is read at the first start of a state.
		private void readClips()
		{
			if( clipsRead_ ) {
				return;
			}
			clipsRead_ = true;
			var data = Resources.Load<TextAsset>( "animator/" + gameObject.name );
			if( !isNull( data ) && data.bytes.Length > 0 ) {
				using( var doc = System.Text.Json.JsonDocument.Parse( data.text ) ) {
					clips_ = doc.RootElement.Clone();
				}
				gameObject.AddComponent<ClipPlayer>().animator_ = this;
			}
		}

		// The clip data's state of that name, if any.
		private bool clipState( string name, out System.Text.Json.JsonElement state )
		{
			state = default( System.Text.Json.JsonElement );
			System.Text.Json.JsonElement states;
			return name != null && clips != null && clips.Value.TryGetProperty( "states", out states )
				&& states.TryGetProperty( name, out state );
		}

		private void sample()
		{
			System.Text.Json.JsonElement state;
			if( !enabled ) {
				// Time stands still while disabled.
				stateStart_ += Time.deltaTime;
				return;
			}
			if( !clipState( state_, out state ) ) {
				return;
			}
			float length = state.GetProperty( "length" ).GetSingle();
			float t = Math.Min( elapsed, length );
			System.Text.Json.JsonElement keys, next;
			if( state.TryGetProperty( "keys", out keys ) && keys.GetArrayLength() > 0 ) {
				// The two keys around t (or the last one), linearly between them.
				var a = keys[0];
				var b = a;
				foreach( var k in keys.EnumerateArray() ) {
					b = k;
					if( k.GetProperty( "time" ).GetSingle() >= t ) {
						break;
					}
					a = k;
				}
				float ta = a.GetProperty( "time" ).GetSingle(), tb = b.GetProperty( "time" ).GetSingle();
				float f = tb > ta ? ( t - ta ) / ( tb - ta ) : 1f;
				var p = transform.localPosition;
				p.x = axis( a, b, "x", f, p.x );
				p.y = axis( a, b, "y", f, p.y );
				p.z = axis( a, b, "z", f, p.z );
				transform.localPosition = p;
			}
			if( elapsed >= length && state.TryGetProperty( "next", out next ) ) {
				begin( next.GetString() );
			}
		}

		private static float axis( System.Text.Json.JsonElement a, System.Text.Json.JsonElement b, string name, float f, float now )
		{
			System.Text.Json.JsonElement va, vb;
			if( !a.TryGetProperty( name, out va ) || !b.TryGetProperty( name, out vb ) ) {
				return now;
			}
			return va.GetSingle() + ( vb.GetSingle() - va.GetSingle() ) * f;
		}

		public Animator()
		{
			stateStart_ = Time.time;
		}

		public float speed
		{
			get { return speed_; }
			set
			{
				stateTime_ = elapsed;
				stateStart_ = Time.time;
				speed_ = value;
			}
		}

		public int layerCount
		{
			get { return 1; }
		}

		private float elapsed
		{
			get { return stateTime_ + ( Time.time - stateStart_ ) * speed_; }
		}

		private void begin( string state )
		{
			readClips();
			state_ = state;
			stateTime_ = 0f;
			stateStart_ = Time.time;
		}

		public void Play( string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity )
		{
			begin( stateName );
		}

		public void Play( int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity )
		{
			begin( null );
		}

		public void SetTrigger( string name )
		{
			System.Text.Json.JsonElement triggers, state = default( System.Text.Json.JsonElement );
			bool known = clips != null && clips.Value.TryGetProperty( "triggers", out triggers ) && triggers.TryGetProperty( name, out state );
			begin( known ? state.GetString() : null );
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex )
		{
			var info = new AnimatorStateInfo();
			info.name_ = state_;
			info.normalizedTime_ = elapsed;
			return info;
		}
	}

	public sealed class AudioClip : Object
	{
		private AudioClip()
		{
			name_ = string.Empty;
		}

		public int frequency
		{
			get { return 44100; }
		}
	}

	// Nothing is heard: a clip of the stand-in has no length, so only a looping source keeps
	// playing until stopped.
	public sealed class AudioSource : Behaviour
	{
		private AudioClip clip_;
		private int timeSamples_;
		private int priority_ = 128;
		private bool loop_;
		private float volume_ = 1f;
		private bool playing_;

		public AudioClip clip { get { return clip_; } set { clip_ = value; } }
		public int timeSamples { get { return timeSamples_; } set { timeSamples_ = value; } }
		public int priority { get { return priority_; } set { priority_ = value; } }
		public bool loop { get { return loop_; } set { loop_ = value; } }
		public float volume { get { return volume_; } set { volume_ = value; } }

		public bool isPlaying
		{
			get { return playing_ && loop_ && !isNull( clip_ ); }
		}

		public void Play()
		{
			playing_ = true;
		}

		public void PlayDelayed( float delay )
		{
			playing_ = true;
		}

		public void Stop()
		{
			playing_ = false;
			timeSamples_ = 0;
		}
	}
}
