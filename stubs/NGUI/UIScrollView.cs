// Stands in for the NGUI plug-in's UIScrollView: keeps its settings and its panel's position;
// nothing is dragged, so isDragging stays false.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public delegate void OnDragFinished();

	public Movement movement = Movement.Horizontal;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits = false;
	public bool smoothDragStart = true;
	public bool iOSDragEmulation = true;
	public Vector3 currentMomentum = Vector3.zero;
	public OnDragFinished onDragFinished;

	bool mStarted = false;
	Vector3 mStartPosition;
	Vector2 mStartClipOffset;

	public bool isDragging { get { return false; } }

	public bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }

	public bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	void Awake() { remember(); }

	// Puts the panel back where it started, with the clip offset it started with.
	public void ResetPosition()
	{
		remember();
		currentMomentum = Vector3.zero;
		transform.localPosition = mStartPosition;
		GetComponent<UIPanel>().clipOffset = mStartClipOffset;
	}

	void remember()
	{
		if (mStarted) return;
		mStarted = true;
		mStartPosition = transform.localPosition;
		mStartClipOffset = GetComponent<UIPanel>().clipOffset;
	}
}
