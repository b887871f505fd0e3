// Stands in for the NGUI plug-in's UI2DSprite: keeps its Unity sprite, with no drawing.
using UnityEngine;

public class UI2DSprite : UIWidget
{
	// Serialized, as NGUI's: a scene file's sprite holds one.
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
}
