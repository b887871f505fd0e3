/*
 * Defines pollable conditions: a Signal's isFire is called repeatedly and returns true once its
 * condition holds. Leaf signals track animation playback, elapsed time, a frame countdown or level
 * loading. Two composites combine other signals, either one after another or all together. Several
 * isFire calls change state, so each call counts as one poll.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.common.signal {
public abstract class Signal {
	public abstract bool isFire();
	protected Signal() {}
	public static Signal createSignal(Animation a) { return new AnimationSignal(a); }
	public static Signal createSignal(float seconds) { return new SecondsSignal(seconds); }
}
public class AnimationSignal : Signal {
	private readonly Animation target_;
	public AnimationSignal(Animation a) { target_ = a; }
	public override bool isFire() { return !target_.isPlaying; }
}
public class AnimationFinishWaitSignal : Signal {
	private readonly Animator animator_;
	private readonly AnimationClip target_;
	private bool enter_ = false;
	private bool exit_ = false;
	public AnimationFinishWaitSignal(Animator animator, AnimationClip target) {
		animator_ = animator;
		target_ = target;
	}
	/// <summary>
	/// Fires on the first poll after the target clip's state was seen on some layer and is no
	/// longer current on any layer; if that state is never observed, it never fires.
	/// </summary>
	public override bool isFire() {
		if(enter_) {
			exit_ = true;
		}
		int layerCount = animator_.layerCount;
		for(int i = 0; i < layerCount; ++i) {
			if(animator_.GetCurrentAnimatorStateInfo(i).IsName(target_.name)) {
				enter_ = true;
				exit_ = false;
				break;
			}
		}
		return exit_;
	}
}
public class SecondsSignal : Signal {
	private readonly float seconds_;
	private readonly float start_;
	public SecondsSignal(float t) {
		seconds_ = t;
		start_ = Time.time;
	}
	public override bool isFire() {
		return (Time.time - start_) >= seconds_;
	}
}
public class FrameSignal : Signal {
	private int frame_;
	public FrameSignal(int f) {
		frame_ = f;
	}
	/// <summary>
	/// Post-decrement: FrameSignal(2) returns false, false, then true on the third poll.
	/// </summary>
	public override bool isFire() {
		return (frame_--) <= 0;
	}
}
public class WaitLoadLevelSignal : Signal {
	public WaitLoadLevelSignal() {
	}
	public override bool isFire() {
		return !Application.isLoadingLevel;
	}
}
public class MergedSerializedSignal : Signal {
	private List<Signal> signals_;
	public MergedSerializedSignal() {
		signals_ = new List<Signal>();
	}
	public MergedSerializedSignal(params Signal[] s) {
		signals_ = new List<Signal>(s);
	}
	public void add(Signal s) {
		signals_.Add(s);
	}
	/// <summary>
	/// Only the head is polled; when it fires it is removed and this poll still returns false, so
	/// true comes only on a poll that finds the list empty.
	/// </summary>
	public override bool isFire() {
		if(signals_.Count == 0) { return true; }
		if(signals_[0].isFire()) {
			signals_.RemoveAt(0);
		}
		return false;
	}
}
public class MergedParalleledSignal : Signal {
	private List<Signal> signals_;
	public MergedParalleledSignal() {
		signals_ = new List<Signal>();
	}
	public MergedParalleledSignal(params Signal[] s) {
		signals_ = new List<Signal>(s);
	}
	public void add(Signal s) {
		signals_.Add(s);
	}
	/// <summary>
	/// Signals that fire are removed, so they count as done on later polls; the result is true when
	/// every remaining signal fired on this poll.
	/// </summary>
	public override bool isFire() {
		if(signals_.Count == 0) { return true; }
		var all = true;
		for(var i = 0; i < signals_.Count; ++i) {
			var temp = signals_[i].isFire();
			all &= temp;
			if(temp) {
				signals_.RemoveAt(i--);
			}
		}
		return all;
	}
}
}
