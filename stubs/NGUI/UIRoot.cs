// Stands in for the NGUI plug-in's UIRoot: keeps its scaling settings and answers the height
// the UI is laid out for.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		PixelPerfect,
		FixedSize,
		FixedSizeOnMobiles,
	}

	public Scaling scalingStyle = Scaling.PixelPerfect;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;

	// The game runs as a mobile build, so FixedSizeOnMobiles is a fixed size.
	public int activeHeight
	{
		get
		{
			if (scalingStyle == Scaling.FixedSize || scalingStyle == Scaling.FixedSizeOnMobiles) return manualHeight;
			int height = Screen.height < 2 ? 2 : Screen.height;
			if (height < minimumHeight) return minimumHeight;
			if (height > maximumHeight) return maximumHeight;
			return height;
		}
	}
}
