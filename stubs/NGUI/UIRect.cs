// Stands in for the NGUI plug-in's UIRect: the base of widgets and panels, with alpha and
// anchor points kept as plain values.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[System.Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public int absolute = 0;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();

	public GameObject cachedGameObject { get { return gameObject; } }
	public Transform cachedTransform { get { return transform; } }

	public abstract float alpha { get; set; }

	public virtual bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || topAnchor.target != null || bottomAnchor.target != null; }
	}

	public abstract void SetRect(float x, float y, float width, float height);

	// Nothing is drawn, so there is no cached state to invalidate.
	public virtual void Invalidate(bool includeChildren) { }

	// Anchors keep their values; without target rectangles no position is recomputed.
	public void UpdateAnchors() { }
}
