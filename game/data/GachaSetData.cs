using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// ガチャ抽選データ
	/// </summary>
	public class GachaSetData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GachaSetData(Dictionary<string, object> data)
		{
			// All five keys are required and each must be boxed as int.
			id           = (int)data["id"];
			// The property keeps the table's "gatya" spelling so it matches the record key.
			gatyaBaseId  = (int)data["gatyabaseid"];
			costId       = (int)data["costid"];
			ticketCount  = (int)data["ticketcount"];
			repeat       = (int)data["repeat"];
		}
		
		/// <summary>
		/// ID
		/// </summary>
		public int id {
			get; private set;
		}
		
		/// <summary>
		/// ガチャベースID
		/// </summary>
		public int gatyaBaseId {
			get; private set;
		}
		
		/// <summary>
		/// コスト
		/// </summary>
		public int costId {
			get; private set;
		}
		
		/// <summary>
		/// 必要チケット枚数
		/// </summary>
		public int ticketCount {
			get; private set;
		}
		
		/// <summary>
		/// 繰り返し回数
		/// </summary>
		public int repeat {
			get; private set;
		}
	}
}
