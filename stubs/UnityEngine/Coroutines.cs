// Stand-in for the Unity engine: coroutines and what they can wait on (YieldInstruction,
// WaitForSeconds, WaitForEndOfFrame, Coroutine, AsyncOperation; WWW is in WWW.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;

		public WaitForSeconds( float seconds )
		{
			seconds_ = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float progress_;
		internal bool isDone_;
		private bool allowSceneActivation_ = true;

		public bool isDone
		{
			get { return isDone_; }
		}

		public float progress
		{
			get { return progress_; }
		}

		public bool allowSceneActivation
		{
			get { return allowSceneActivation_; }
			set { allowSceneActivation_ = value; }
		}

		internal void finish()
		{
			progress_ = 1f;
			isDone_ = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, EndOfFrame, Routine, Async, Web }

		internal MonoBehaviour owner_;
		internal IEnumerator routine_;
		internal string method_;
		internal readonly List<IEnumerator> stack_ = new List<IEnumerator>();
		internal bool done_;
		internal Wait wait_;
		internal int waitFrame_;
		internal float resumeAt_;
		internal object waitOn_;

		internal Coroutine()
		{
		}
	}

	internal static class Coroutines
	{
		private static readonly List<Coroutine> running_ = new List<Coroutine>();

		internal static Coroutine start( MonoBehaviour owner, IEnumerator routine, string method )
		{
			if( routine == null ) {
				throw new NullReferenceException( "StartCoroutine: routine is null" );
			}
			var go = owner.gameObject_;
			if( owner.destroyed_ || owner.dying_ || (object)go == null || go.destroyed_ || !go.activeInHierarchy ) {
				Debug.LogError( "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!" );
				return null;
			}
			var co = new Coroutine();
			co.owner_ = owner;
			co.routine_ = routine;
			co.method_ = method;
			co.stack_.Add( routine );
			running_.Add( co );
			step( co );
			return co;
		}

		internal static void stop( MonoBehaviour owner, Predicate<Coroutine> which )
		{
			foreach( var co in running_ ) {
				if( !co.done_ && ReferenceEquals( co.owner_, owner ) && which( co ) ) {
					co.done_ = true;
				}
			}
		}

		internal static void stopAll( MonoBehaviour owner )
		{
			if( (object)owner == null ) {
				return;
			}
			stop( owner, c => true );
		}

		internal static void clear()
		{
			foreach( var co in running_ ) {
				co.done_ = true;
			}
			running_.Clear();
		}

		// Runs the coroutine until its next yield (nested enumerators run inside it).
		private static void step( Coroutine co )
		{
			while( !co.done_ ) {
				var top = co.stack_[co.stack_.Count - 1];
				bool more;
				try {
					more = top.MoveNext();
				} catch( Exception e ) {
					Engine.logException( e );
					co.done_ = true;
					return;
				}
				if( co.done_ ) {
					return;
				}
				if( !more ) {
					co.stack_.RemoveAt( co.stack_.Count - 1 );
					if( co.stack_.Count == 0 ) {
						co.done_ = true;
						return;
					}
					continue;
				}
				object y = top.Current;
				var nested = y as IEnumerator;
				if( nested != null ) {
					co.stack_.Add( nested );
					continue;
				}
				setWait( co, y );
				return;
			}
		}

		private static void setWait( Coroutine co, object y )
		{
			co.waitFrame_ = Time.frameCount;
			co.waitOn_ = y;
			if( y is WaitForSeconds ) {
				co.wait_ = Coroutine.Wait.Seconds;
				co.resumeAt_ = Time.time + ( (WaitForSeconds)y ).seconds_;
			} else if( y is WaitForEndOfFrame ) {
				co.wait_ = Coroutine.Wait.EndOfFrame;
				// This frame's end if it is still to come, else the next one.
				bool before = Engine.phase_ == Engine.Phase.Update || Engine.phase_ == Engine.Phase.LateUpdate;
				co.waitFrame_ = before ? Time.frameCount : Time.frameCount + 1;
			} else if( y is Coroutine ) {
				co.wait_ = Coroutine.Wait.Routine;
			} else if( y is AsyncOperation ) {
				co.wait_ = Coroutine.Wait.Async;
			} else if( y is WWW ) {
				co.wait_ = Coroutine.Wait.Web;
			} else {
				co.wait_ = Coroutine.Wait.NextFrame;
			}
		}

		private static bool ready( Coroutine co, Engine.Phase phase )
		{
			if( phase == Engine.Phase.EndOfFrame ) {
				return co.wait_ == Coroutine.Wait.EndOfFrame && Time.frameCount >= co.waitFrame_;
			}
			switch( co.wait_ ) {
			case Coroutine.Wait.NextFrame:
				return Time.frameCount > co.waitFrame_;
			case Coroutine.Wait.Seconds:
				return Time.frameCount > co.waitFrame_ && Time.time >= co.resumeAt_;
			case Coroutine.Wait.Routine:
				return ( (Coroutine)co.waitOn_ ).done_;
			case Coroutine.Wait.Async:
				return ( (AsyncOperation)co.waitOn_ ).isDone;
			case Coroutine.Wait.Web:
				return ( (WWW)co.waitOn_ ).isDone;
			}
			return false;
		}

		internal static void poll( Engine.Phase phase )
		{
			var list = running_.ToArray();
			foreach( var co in list ) {
				if( co.done_ ) {
					continue;
				}
				var owner = co.owner_;
				var go = owner.gameObject_;
				if( owner.destroyed_ || (object)go == null || go.destroyed_ || !go.activeInHierarchy ) {
					co.done_ = true;
					continue;
				}
				if( ready( co, phase ) ) {
					co.waitOn_ = null;
					step( co );
				}
			}
			running_.RemoveAll( c => c.done_ );
		}
	}
}
