// Stands in for the NGUI plug-in's UIButtonOffset: keeps its settings; nothing is moved.
using UnityEngine;

public class UIButtonOffset : MonoBehaviour
{
	public Vector3 hover = Vector3.zero;
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;
}
