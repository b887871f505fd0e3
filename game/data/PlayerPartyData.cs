/*
 * Holds one party as a comma-separated string of doll IDs plus a summon beast id. Members are
 * edited by parsing the string to a list, changing the list and joining it back.
 */
using System.Collections.Generic;

namespace game.data
{
	/// <summary>
	/// プレイヤーの保有パーティ情報
	/// </summary>
	public class PlayerPartyData
	{
		public PlayerPartyData(int id, string name, string dollID, long summonBeast)
		{
			id_ = id;
			name_ = name;
			pDollID_ = dollID;
			summonBeast_ = summonBeast;
		}
		
		public int id_{
			get;private set;
		}
		
		public string name_{
			get;private set;
		}
		
		public string pDollID_{
			get;private set;
		}
		
		public long summonBeast_{
			get;private set;
		}
		
		/// <summary>
		/// ドールID更新.
		/// </summary>
		public void updateDollID(long dollID, int no) {
			List<long> dollIDs = getDollIDs();
			dollIDs[no] = dollID;
			setDollIDs(dollIDs);
		}
		
		/// <summary>
		/// ドールIDリスト取得.
		/// </summary>
		public List<long> getDollIDs() {
			List<long> dollIDs = new List<long>();
			
			// long.Parse throws on an empty or non-numeric part, such as the empty string that
			// setDollIDs writes for an empty list.
			string[] dollID = pDollID_.Split(',');
			for(int i = 0; i < dollID.Length; i++) {
				dollIDs.Add(long.Parse(dollID[i]));
			}

			return dollIDs;
		}

		public void setDollIDs(List<long> dollIDs) {
			// Joins the IDs without a trailing comma: [11, 12] becomes "11,12".
			string dollID = string.Empty;
			for(int i = 0; i < dollIDs.Count; i++) {
				dollID += dollIDs[i].ToString();
				if(i < dollIDs.Count-1) {
					dollID += ",";
				}
			}
			pDollID_ = dollID;
		}

		/// <summary>
		/// ビーストを設定.
		/// </summary>
		public void setSummonBeast(long id) {
			summonBeast_ = id;
		}
	}
}
