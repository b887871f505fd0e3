using UnityEngine;

namespace game
{
	/// <summary>
	/// Sets the rarity mark and the rarity frame of a detail screen.
	/// </summary>
	public class RareSpriteSetter
	{
		private const string kAtlasPath = "textures/ui_common_00";

		// Sprite name suffixes of rarity 1 to 6, as in the icon setters.
		private static readonly string[] kRareNames = { "n", "hn", "r", "sr", "ssr", "ur" };

		/// <summary>
		/// Rarity from 1 to 6; obj needs a UI2DSprite.
		/// </summary>
		public void setupRare(GameObject obj, int rare)
		{
			setSprite(obj, "txt_rare_" + kRareNames[rare - 1]);
		}

		public void setupRareWaku(GameObject obj, int rare)
		{
			setSprite(obj, "waku_rare_" + kRareNames[rare - 1]);
		}

		private void setSprite(GameObject obj, string spriteName)
		{
			obj.GetComponent<UI2DSprite>().sprite2D = CommonSceneFunc.loadSprite(kAtlasPath, spriteName);
		}
	}
}
