// Stands in for the NGUI plug-in's UIDragScrollView: names the scroll view it drags.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	// As in NGUI, the scroll view defaults to the nearest one above this object.
	void Start()
	{
		if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
	}
}
