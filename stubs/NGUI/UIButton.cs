// Stands in for the NGUI plug-in's UIButton: holds its onClick delegates and runs them when the
// object is clicked (NGUI's UICamera sends OnClick to the tapped object).
using System.Collections.Generic;

public class UIButton : UIButtonColor
{
	static public UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}
