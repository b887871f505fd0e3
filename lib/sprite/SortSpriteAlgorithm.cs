/*
 * Two comparers order Sprites by z(): ZSort ascending with a null sprite counted as z -1,
 * InverseZSort descending with no null check.
 */
using System.Collections.Generic;

namespace lib.sprite
{

internal sealed class SortSpriteAlgorithm
{
	internal class InverseZSort : IComparer<Sprite>
	{
		public int Compare(Sprite left, Sprite right)
		{
			float zl = left.z();
			float zr = right.z();

			return zl == zr ? 0 : zl > zr ? -1 : 1;
		}
	}

	internal class ZSort : IComparer<Sprite>
	{
		public int Compare(Sprite left, Sprite right)
		{
			float zl = left != null ? left.z() : -1;
			float zr = right != null ? right.z() : -1;

			return zl == zr ? 0 : zl > zr ? 1 : -1;
		}
	}
}

}
