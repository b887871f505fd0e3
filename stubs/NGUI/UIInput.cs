// Stands in for the NGUI plug-in's UIInput: holds a value, shows it on its label, and runs
// onChange when the value changes and onSubmit on Submit().
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	static public UIInput current;

	public UILabel label;
	public int characterLimit = 0;
	public string savedAs;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue = "";
	string mDefaultText;

	public string value
	{
		get { return mValue; }
		set
		{
			if (value == null) value = "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (mValue == value) return;
			mValue = value;
			updateLabel();
			if (current == null)
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	public void Submit()
	{
		if (enabled && gameObject.activeInHierarchy && current == null)
		{
			current = this;
			EventDelegate.Execute(onSubmit);
			current = null;
		}
	}

	// The label's first text is the hint shown while the value is empty.
	void updateLabel()
	{
		if (label == null) return;
		if (mDefaultText == null) mDefaultText = label.text;
		label.text = mValue.Length > 0 ? mValue : mDefaultText;
	}
}
