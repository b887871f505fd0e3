// Stand-in for a SpriteStudio sprite's part: its data and its user data key callbacks.

public class SsPart
{
	public delegate void KeyframeCallback(SsPart part, SsAttrValueInterface value);

	/// <summary>The part's data (its user data keys).</summary>
	public SsPartRes _res;
	/// <summary>Called for each user data key of this part that the sprite passes.</summary>
	public event KeyframeCallback OnUserDataKey;
	/// <summary>Called like OnUserDataKey.</summary>
	public KeyframeCallback keyFrameCallbackDelegate;

	public SsPart(SsPartRes res)
	{
		_res = res;
	}

	// Nothing is drawn: showing and alpha change nothing.
	public void ForceShow(bool show)
	{
	}

	public void ForceAlpha(float alpha)
	{
	}

	internal void fireUserDataKey(SsUserDataKeyValue value)
	{
		if (OnUserDataKey != null) {
			OnUserDataKey(this, value);
		}
		if (keyFrameCallbackDelegate != null) {
			keyFrameCallbackDelegate(this, value);
		}
	}
}
