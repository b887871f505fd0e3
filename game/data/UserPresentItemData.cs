using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// A present item the user owns.
	/// </summary>
	public class UserPresentItemData
	{
		/// <summary>
		/// Server records use "iid" for the item id and "am" for the count.
		/// </summary>
		public UserPresentItemData(Dictionary<string, object> data)
		{
			itemId = (int)data["iid"];
			amount = (int)data["am"];
		}

		public UserPresentItemData(int id, int amount)
		{
			itemId      = id;
			this.amount = amount;
		}

		public readonly int itemId;
		public readonly int amount;
	}
}
