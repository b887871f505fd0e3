/*
 * Reads a present's id, name and text once from a dictionary; a missing key or a wrong type throws
 * in the constructor.
 */
using System.Collections.Generic;

namespace game.data
{
	public class PresentItemData
	{
		public PresentItemData(Dictionary<string, object> data)
		{
			id = (int)data["id"];
			name = (string)data["name"];
			text = (string)data["text"];
		}
		
		public int id{
			get; private set;
		}
		
		public string name{
			get; private set;
		}
		
		public string text{
			get; private set;
		}
	}
}
