using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// 必殺技データ
	/// </summary>
	public class SpecialBlowData : SkillCommonData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SpecialBlowData(Dictionary<string, object> data) : base(data)
		{

		}
	}
}
