// Stands in for the NGUI plug-in's NGUITools: the helpers the game calls, sizing an object's
// box collider to its widgets.
using UnityEngine;

static public class NGUITools
{
	static public void AddWidgetCollider(GameObject go)
	{
		if (go == null) return;
		if (go.GetComponent<BoxCollider>() == null) go.AddComponent<BoxCollider>();
		UpdateWidgetCollider(go);
	}

	// Fits the object's box collider around its own widget, or else around the active widgets
	// below it, in the object's local space.
	static public void UpdateWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = go.GetComponent<BoxCollider>();
		if (box == null) return;

		float[] bounds = null;
		UIWidget own = find<UIWidget>(go);
		if (own != null) addCorners(own, null, ref bounds);
		else addChildren(go.transform, go.transform, ref bounds);
		if (bounds == null) bounds = new float[4];
		box.center = new Vector3((bounds[0] + bounds[2]) * 0.5f, (bounds[1] + bounds[3]) * 0.5f, 0f);
		box.size = new Vector3(bounds[2] - bounds[0], bounds[3] - bounds[1], 0f);
	}

	static public T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = find<T>(t.gameObject);
			if (comp != null) return comp;
		}
		return null;
	}

	// Looks a component up without adding one (GetComponents never adds).
	static T find<T>(GameObject go) where T : Component
	{
		T[] found = go.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}

	static void addChildren(Transform root, Transform parent, ref float[] bounds)
	{
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform child = parent.GetChild(i);
			if (!child.gameObject.activeSelf) continue;
			UIWidget w = find<UIWidget>(child.gameObject);
			if (w != null && w.enabled) addCorners(w, root, ref bounds);
			addChildren(root, child, ref bounds);
		}
	}

	// Grows bounds (xMin, yMin, xMax, yMax) by the widget's rectangle, taken into root's space.
	static void addCorners(UIWidget w, Transform root, ref float[] bounds)
	{
		Vector2 po = w.pivotOffset;
		float x0 = -po.x * w.width, y0 = -po.y * w.height;
		float x1 = x0 + w.width, y1 = y0 + w.height;
		Vector3[] corners = { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		foreach (Vector3 c in corners)
		{
			Vector3 p = root == null ? c : root.InverseTransformPoint(w.transform.TransformPoint(c));
			if (bounds == null) bounds = new float[] { p.x, p.y, p.x, p.y };
			bounds[0] = System.Math.Min(bounds[0], p.x);
			bounds[1] = System.Math.Min(bounds[1], p.y);
			bounds[2] = System.Math.Max(bounds[2], p.x);
			bounds[3] = System.Math.Max(bounds[3], p.y);
		}
	}
}
