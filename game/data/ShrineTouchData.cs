using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// A reaction of a shrine maiden, a row of "define_shrinetouch".
	/// </summary>
	public class ShrineTouchData
	{
		/// <summary>
		/// Every key is required.
		/// </summary>
		public ShrineTouchData(Dictionary<string, object> data)
		{
			id      = (int)data["id"];
			mikoId  = (int)data["mikoid"];
			mikoLv  = (int)data["mikolv"];
			partId  = (int)data["partid"];
			text    = (string)data["text"];
			faceId  = (int)data["faceid"];
			vioceId = (int)data["voiceid"];
		}

		public int id { get; private set; }
		public int mikoId { get; private set; }

		/// <summary>
		/// Affection level from which the reaction is available.
		/// </summary>
		public int mikoLv { get; private set; }

		/// <summary>
		/// Where or when it plays: 1 and 2 the touched parts, 3 to 6 the greeting by time of day.
		/// </summary>
		public int partId { get; private set; }

		public string text { get; private set; }
		public int faceId { get; private set; }
		public int vioceId { get; private set; }
	}
}
