// Stands in for the NGUI plug-in's UIPanel: keeps alpha, depth and clip offset, with no drawing
// and no clipping.
using UnityEngine;

public class UIPanel : UIRect
{
	float mAlpha = 1f;
	int mDepth = 0;
	Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }

	// A panel's rectangle is its clip region, which is not modelled here.
	public override void SetRect(float x, float y, float width, float height) { }
}
