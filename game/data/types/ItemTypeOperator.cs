/*
 * Turns a master-data or server number into ItemType without checking it.
 */
namespace game.data.types
{
	public static class ItemTypeOperator
	{
		public static ItemType fromInt(int i)
		{
			return (ItemType)i;
		}
	}
}
