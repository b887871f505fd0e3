// Stands in for the NGUI plug-in's UITweener: the base of tweens, which moves a factor from 0
// to 1 over duration seconds after delay, on the frame loop, and runs onFinished at the end of
// a Once tween. Subclasses apply the factor in OnUpdate.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	static public UITweener current;

	public Style style = Style.Once;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted = false;
	float mWait = 0f;
	float mFactor = 0f;
	float mDirection = 1f;

	public float tweenFactor { get { return mFactor; } set { mFactor = value < 0f ? 0f : (value > 1f ? 1f : value); } }

	protected virtual void Start() { Update(); }

	void Update()
	{
		float delta = Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mWait = delay;
			delta = 0f;
		}
		if (mWait > 0f)
		{
			mWait -= delta;
			if (mWait > 0f) return;
			delta = -mWait;
		}

		mFactor += (duration > 0f ? 1f / duration : 1000f) * mDirection * delta;
		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= (float)System.Math.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -mDirection; }
			else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = mFactor < 0f ? 0f : (mFactor > 1f ? 1f : mFactor);
			OnUpdate(mFactor, true);
			enabled = false;
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onFinished);
				current = null;
			}
		}
		else OnUpdate(mFactor, false);
	}

	public void SetOnFinished(EventDelegate.Callback del)
	{
		onFinished.Clear();
		onFinished.Add(new EventDelegate(del));
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
		Update();
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		OnUpdate(mFactor, false);
	}

	abstract protected void OnUpdate(float factor, bool isFinished);
}
