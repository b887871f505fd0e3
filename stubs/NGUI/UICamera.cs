// Stands in for the NGUI plug-in's UICamera: keeps the layers it sends events to. Taps are
// delivered by the host, which sends OnClick to the tapped object as UICamera does.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public LayerMask eventReceiverMask = -1;
}
