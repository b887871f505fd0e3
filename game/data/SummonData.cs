using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// 召喚データ
	/// </summary>
	public class SummonData : SkillCommonData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SummonData(Dictionary<string, object> data) : base(data)
		{

		}
	}
}
