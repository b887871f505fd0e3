// Stand-in for SpriteStudio's user data keys: a value a part carries at a frame, handed to the
// key-frame callbacks when the sprite passes that frame.
using System.Collections.Generic;

/// <summary>Value handed to the key-frame callbacks.</summary>
public interface SsAttrValueInterface
{
}

/// <summary>User data of a key.</summary>
[System.Serializable]
public class SsUserDataKeyValue : SsAttrValueInterface
{
	public string String = string.Empty;

	public SsUserDataKeyValue()
	{
	}

	public SsUserDataKeyValue(string value)
	{
		String = value;
	}

	// Callers look for the text with Contains, or after ", String: ".
	public override string ToString()
	{
		return "UserData, String: " + String;
	}
}

/// <summary>A user data key: its frame and value.</summary>
[System.Serializable]
public class SsUserDataKeyFrame
{
	public int Time;
	public SsUserDataKeyValue Value;

	public SsUserDataKeyFrame(int time, SsUserDataKeyValue value)
	{
		Time = time;
		Value = value;
	}
}

/// <summary>The data of one part of an animation.</summary>
[System.Serializable]
public class SsPartRes
{
	public string Name = string.Empty;
	public List<SsUserDataKeyFrame> UserKeys = new List<SsUserDataKeyFrame>();

	public SsPartRes()
	{
	}

	public SsPartRes(string name)
	{
		Name = name;
	}
}
