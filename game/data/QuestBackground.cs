using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// クエスト背景ID
	/// </summary>
	public class QuestBackground
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestBackground(Dictionary<string, object> data)
		{
			// All three keys are required and must hold boxed ints; the record keys "fever" and
			// "system" map to feverId and systemId.
			id       = (int)data["id"];
			feverId  = (int)data["fever"];
			systemId = (int)data["system"];
		}
		
		/// <summary>
		/// ID
		/// </summary>
		public int id
		{
			get; private set;
		}
		
		/// <summary>
		/// フィーバーID
		/// </summary>
		public int feverId
		{
			get; private set;
		}
		
		/// <summary>
		/// システムID
		/// </summary>
		public int systemId
		{
			get; private set;
		}
	}
}
