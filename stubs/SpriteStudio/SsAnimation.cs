// Stand-in for SpriteStudio's animation asset: frame rate, last frame, image list and parts.
using UnityEngine;

/// <summary>Play settings of an animation.</summary>
[System.Serializable]
public class SsAnimationSettings
{
	public int frameRate = 60;
}

/// <summary>An image the animation draws from, with the materials made for it.</summary>
[System.Serializable]
public class SsImageFile
{
	public Texture2D texture;
	public Material[] materials = new Material[0];
}

public class SsAnimation : ScriptableObject
{
	// The art is not here: a blank animation (a placeholder asset) runs 90 frames and its root
	// part has one user data key "hit" halfway, so code that waits for a key goes on.
	const int kBlankEndFrame = 89;
	const string kBlankKey = "hit";

	public SsAnimationSettings settings = new SsAnimationSettings();
	/// <summary>Last frame; the animation has EndFrame + 1 frames.</summary>
	public int EndFrame = kBlankEndFrame;
	public SsImageFile[] ImageList = new SsImageFile[0];
	/// <summary>Parts; the first is the root part.</summary>
	public SsPartRes[] PartList = createBlankParts();

	static SsPartRes[] createBlankParts()
	{
		var root = new SsPartRes("root");
		root.UserKeys.Add(new SsUserDataKeyFrame(kBlankEndFrame / 2, new SsUserDataKeyValue(kBlankKey)));
		return new SsPartRes[] { root };
	}

	/// <summary>True for a placeholder that names no parts but the root.</summary>
	internal bool isBlank
	{
		get { return PartList == null || PartList.Length <= 1; }
	}
}
