using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// 召喚獣データ
	/// </summary>
	public class SummonBeastData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SummonBeastData(Dictionary<string, object> data)
		{
			// The server record uses short keys: "i" holds the instance ID and "bi" the beast ID.
			id = (long)data["i"];
			beastId = (int)data["bi"];
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SummonBeastData(long id, int beastId)
		{
			// This overload builds an entry directly, without a server record.
			this.id      = id;
			this.beastId = beastId;
		}
		
		/// <summary>
		/// ID
		/// </summary>
		public readonly long id;
		
		/// <summary>
		/// 召喚獣ID
		/// </summary>
		public readonly int beastId;
	}
}
