// Stands in for the NGUI plug-in's UIProgressBar: keeps a value from 0 to 1 and its fill
// direction, and runs onChange when the value changes.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public FillDirection fillDirection = FillDirection.LeftToRight;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = value < 0f ? 0f : (value > 1f ? 1f : value);
			if (mValue == val) return;
			mValue = val;
			EventDelegate.Execute(onChange);
		}
	}
}
