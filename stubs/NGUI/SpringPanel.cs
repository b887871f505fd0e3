// Stands in for the NGUI plug-in's SpringPanel: springs a panel to a position over the frames,
// moving its clip offset the other way, and calls onFinished when it arrives.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public delegate void OnFinished();

	public Vector3 target = Vector3.zero;
	public float strength = 10f;
	public OnFinished onFinished;

	void Update()
	{
		UIPanel panel = GetComponent<UIPanel>();
		Vector3 before = transform.localPosition;
		// Each millisecond closes the fraction strength / 1000 of the gap, as NGUIMath.SpringLerp.
		float dt = Time.deltaTime > 1f ? 1f : Time.deltaTime;
		int ms = (int)System.Math.Round(dt * 1000f);
		float f = 1f - (float)System.Math.Pow(1f - System.Math.Min(1f, 0.001f * strength), ms);
		Vector3 after = new Vector3(before.x + (target.x - before.x) * f, before.y + (target.y - before.y) * f, before.z + (target.z - before.z) * f);
		bool trigger = false;
		float dx = after.x - target.x, dy = after.y - target.y, dz = after.z - target.z;
		if (dx * dx + dy * dy + dz * dz < 0.01f)
		{
			after = target;
			enabled = false;
			trigger = true;
		}
		transform.localPosition = after;
		if (panel != null)
		{
			Vector2 cr = panel.clipOffset;
			cr.x -= after.x - before.x;
			cr.y -= after.y - before.y;
			panel.clipOffset = cr;
		}
		if (trigger && onFinished != null) onFinished();
	}

	static public SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
