// Stands in for the NGUI plug-in's UIButtonColor: keeps the state colours and whether the
// button is enabled; no colour is animated.
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
	public float duration = 0.2f;

	Color mDefaultColor = Color.white;
	bool mIsEnabled = true;

	public Color defaultColor { get { return mDefaultColor; } set { mDefaultColor = value; } }

	// A disabled component is never enabled, as in NGUI.
	public virtual bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set { mIsEnabled = value; }
	}
}
