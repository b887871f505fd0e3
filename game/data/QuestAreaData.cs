/*
 * Holds one quest area row and finds the quests that belong to it. The constructor reads the
 * required map and text fields, then optional schedule fields that keep their defaults when
 * absent. Quests come from two sources. A row with a "quests" array is parsed once into a private
 * read-only list. Any other area filters the shared master quest lists by area id each time a
 * property is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace game.data
{
	/// <summary>
	/// クエストエリアデータ
	/// </summary>
	public class QuestAreaData
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public QuestAreaData(Dictionary<string, object> data)
		{
			id      = (int)data["id"];
			worldId = (int)data["worldid"];
			x       = (int)data["x"];
			y       = (int)data["y"];
			name    = (string)data["name"];
			text    = (string)data["text"];
			// Optional keys: week, startHour, openTime and endTime stay 0, and startDay stays
			// null, when the row omits them.
			if (data.ContainsKey("weekday")) {
				week = (int)data["weekday"];
			}
			// start and end default to 0; the date values must be boxed as long, so an int stored
			// there throws InvalidCastException.
			start = 0;
			end = 0;
			object objStart;
			if (data.TryGetValue ("startdate", out objStart)) {
				start = (long)objStart;
			}
			object objEnd;
			if (data.TryGetValue ("enddate", out objEnd)) {
				end = (long)objEnd;
			}
			if (data.ContainsKey("starthour")) {
				startHour = (int)data["starthour"];
			}
			if (data.ContainsKey("opentime")) {
				openTime = (int)data["opentime"];
			}
			if (data.ContainsKey("endtime")) {
				endTime = (int)data["endtime"];
			}
			if (data.ContainsKey("startday")) {
				startDay = (string)data["startday"];
			}
			// Raid area rows carry their quests (with enemies) under "quests".
			if (data.ContainsKey("quests")) {
				quests_ = createQuests(data);
			}
		}

		/// <summary>
		/// Null unless the row embedded quests; when set, it takes precedence over the master list
		/// lookup in quests.
		/// </summary>
		private ReadOnlyCollection<QuestData> quests_;
		
		/// <summary>
		/// ID
		/// </summary>
		public int id {
			get; private set;
		}
		
		/// <summary>
		/// ワールドID
		/// </summary>
		public int worldId {
			get; private set;
		}
		
		/// <summary>
		/// マップX
		/// </summary>
		public int x {
			get; private set;
		}
		
		/// <summary>
		/// マップY
		/// </summary>
		public int y {
			get; private set;
		}
		
		/// <summary>
		/// エリア名
		/// </summary>
		public string name {
			get; private set;
		}
		
		/// <summary>
		/// エリアテキスト
		/// </summary>
		public string text {
			get; private set;
		}
		
		/// <summary>
		/// 開始日時
		/// </summary>
		public long start {
			get; private set;
		}
		
		/// <summary>
		/// 終了日時
		/// </summary>
		public long end {
			get; private set;
		}
		
		/// <summary>
		/// 曜日指定
		/// </summary>
		public int week {
			get; private set;
		}
		
		/// <summary>
		/// 開始日
		/// </summary>
		public string startDay {
			get; private set;
		}
		
		/// <summary>
		/// 開始時間
		/// </summary>
		public int startHour {
			get; private set;
		}
		
		/// <summary>
		/// 開放時間
		/// </summary>
		public int openTime {
			get; private set;
		}
		
		/// <summary>
		/// 終了する時間
		/// </summary>
		public int endTime {
			get; private set;
		}
		
		/// <summary>
		/// エリアに所属するクエスト
		/// </summary>
		public List<QuestData> quests {
			get {
				// Returns a fresh copy, so callers can add or remove entries without touching the
				// stored read-only list.
				if (quests_ != null) {
					return new List<QuestData>(quests_);
				}
				List<QuestData> quests = new List<QuestData>();

				// Otherwise the whole master quest list is scanned on every read. Result order
				// follows the dictionary's enumeration, and an area with no matches yields an
				// empty list, never null.
				foreach (KeyValuePair<int, QuestData> entry in MasterParam.instance().GetMasterQuestList()) {
					if (entry.Value.areaId == id) {
						quests.Add(entry.Value);
					}
				}
				return quests;
			}
		}

		/// <summary>
		/// エリアに所属するイベントクエスト
		/// </summary>
		public List<QuestData> eventQuests {
			get {
				List<QuestData> quests = new List<QuestData>();

				// Same filter as quests, over the event quest list; the embedded quests_ are not
				// consulted here.
				foreach (KeyValuePair<int, QuestData> entry in MasterParam.instance().GetMasterEventQuestList()) {
					if (entry.Value.areaId == id) {
						quests.Add(entry.Value);
					}
				}
				return quests;
			}
		}
		/// <summary>
		/// エリアに所属するサブクエスト
		/// </summary>
		public List<QuestData> subQuests {
			get {
				List<QuestData> quests = new List<QuestData>();
				
				foreach (KeyValuePair<int, QuestData> entry in MasterParam.instance().GetSubMasterQuestList()) {
					if (entry.Value.areaId == id) {
						quests.Add(entry.Value);
					}
				}
				return quests;
			}
		}
		/// <summary>
		/// クエスト作成
		/// </summary>
		private static ReadOnlyCollection<QuestData> createQuests(Dictionary<string, object> data)
		{
			List<QuestData> quests = new List<QuestData>();
			Dictionary<string, object>[] questsData = (Dictionary<string, object>[])data ["quests"];
			foreach (Dictionary<string, object> quest in questsData) {
				// Each entry is built with a flag telling QuestData whether that entry carries an
				// "enemies" key.
				quests.Add(new QuestData(quest, quest.ContainsKey("enemies")));
			}
			// Sorts by descending id: ids 3, 1, 2 become 3, 2, 1.
			quests.Sort((QuestData l, QuestData r) => {
				return r.id.CompareTo(l.id);
			});
			return quests.AsReadOnly();
		}
	}
}
