using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// ガチャデータ
	/// </summary>
	public class GachaData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GachaData(Dictionary<string, object> data)
		{
			// All five keys are required; "startdate" must be boxed as long, and the other four as
			// int.
			id        = (int)data["id"];
			time      = (int)data["time"];
			startDate = (long)data["startdate"];
			endDate   = (int)data["enddate"];
			texture   = (int)data["texture"];
		}
		
		/// <summary>
		/// ID
		/// </summary>
		public int id {
			get; private set;
		}
		
		/// <summary>
		/// 時間
		/// </summary>
		public int time {
			get; private set;
		}
		
		/// <summary>
		/// 開始日時
		/// </summary>
		public long startDate {
			get; private set;
		}
		
		/// <summary>
		/// 終了日時
		/// </summary>
		public int endDate {
			get; private set;
		}
		
		/// <summary>
		/// テクスチャID
		/// </summary>
		public int texture {
			get; private set;
		}
	}
}
