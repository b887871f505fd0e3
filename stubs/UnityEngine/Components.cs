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
	// the animator is created).
	public sealed class Animator : Behaviour
	{
		private float speed_ = 1f;
		private string state_;
		private float stateTime_;
		private float stateStart_;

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
			begin( null );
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
