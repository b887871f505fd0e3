using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// ユーザのアイテムデータ
	/// </summary>
	public class UserItemData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UserItemData(Dictionary<string, object> data)
		{
			// Server records use short keys: "iid" for item ID and "am" for count.
			itemId = (int)data["iid"];
			amount = (int)data["am"];
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public UserItemData(int id, int amount)
		{
			// This overload builds an item entry directly, without a server record.
			itemId       = id;
			this.amount = amount;
		}
		
		/// <summary>
		/// アイテムID
		/// </summary>
		public readonly int itemId;
		
		/// <summary>
		/// 所持数
		/// </summary>
		public readonly int amount;
	}
}
