// Stands in for the NGUI plug-in's UILabel: keeps its text and effect colour, with no drawing.
using UnityEngine;

public class UILabel : UIWidget
{
	string mText = "";
	Color mEffectColor = Color.black;

	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
}
