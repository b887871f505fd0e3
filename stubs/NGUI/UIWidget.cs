// Stands in for the NGUI plug-in's UIWidget: colour, alpha, depth, size and pivot kept as
// state, with no drawing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	Color mColor = Color.white;
	Pivot mPivot = Pivot.Center;
	int mWidth = 100;
	int mHeight = 100;
	int mDepth = 0;
	Shader mShader;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha
	{
		get { return mColor.a; }
		set { mColor.a = value; }
	}

	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

	public int depth { get { return mDepth; } set { mDepth = value; } }

	public int width { get { return mWidth; } set { mWidth = value < 2 ? 2 : value; } }

	public int height { get { return mHeight; } set { mHeight = value < 2 ? 2 : value; } }

	public virtual Shader shader { get { return mShader; } set { mShader = value; } }

	// Pivot as a fraction of the size: (0, 0) bottom left, (1, 1) top right.
	public Vector2 pivotOffset
	{
		get
		{
			float x = (mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft) ? 0f
				: (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) ? 1f : 0.5f;
			float y = (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) ? 0f
				: (mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) ? 1f : 0.5f;
			return new Vector2(x, y);
		}
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	// Places the widget so that it covers the rectangle (x, y, width, height) of its parent,
	// moving its position to the pivot point.
	public override void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		int finalWidth = (int)System.Math.Floor(width + 0.5f);
		int finalHeight = (int)System.Math.Floor(height + 0.5f);
		if (po.x == 0.5f) finalWidth = ((finalWidth >> 1) << 1);
		if (po.y == 0.5f) finalHeight = ((finalHeight >> 1) << 1);

		Vector3 pos = cachedTransform.localPosition;
		pos.x = (float)System.Math.Floor(x + width * po.x + 0.5f);
		pos.y = (float)System.Math.Floor(y + height * po.y + 0.5f);
		cachedTransform.localPosition = pos;
		this.width = finalWidth;
		this.height = finalHeight;
	}

	// Nothing is drawn, so there is no geometry to rebuild.
	public void SetDirty() { }
}
