using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// Profile of one shrine maiden, a row of "define_shrine".
	/// </summary>
	public class ShrineData
	{
		/// <summary>
		/// Every key is required.
		/// </summary>
		public ShrineData(Dictionary<string, object> data)
		{
			id         = (int)data["id"];
			mikoName   = (string)data["mikoname"];
			cv         = (string)data["cv"];
			birthday   = (string)data["birthday"];
			height     = (string)data["height"];
			countryA   = (string)data["countrya"];
			countryB   = (string)data["countryb"];
			favorite   = (string)data["favorite"];
			dislike    = (string)data["dislike"];
			realId     = (int)data["realid"];
			weaponType = (int)data["weapontype"];
		}

		public int id { get; private set; }
		public string mikoName { get; private set; }
		public string cv { get; private set; }
		public string birthday { get; private set; }
		public string height { get; private set; }
		public string countryA { get; private set; }
		public string countryB { get; private set; }
		public string favorite { get; private set; }
		public string dislike { get; private set; }

		/// <summary>
		/// Number of the full-size picture, doll_NNNN_real.
		/// </summary>
		public int realId { get; private set; }

		/// <summary>
		/// Weapon type id, 1 to 12.
		/// </summary>
		public int weaponType { get; private set; }
	}
}
