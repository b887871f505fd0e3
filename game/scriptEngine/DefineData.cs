/*
 * These ScriptableObject tables are filled one CSV row at a time from already-split columns. init
 * must run before addList, because list_ is created only there, and getList returns the live list
 * rather than a copy. BGM, SE and voice rows share the layout name, path, volume, and a volume
 * that fails to parse falls back to 1.0. Background and character rows read an integer id with
 * int.Parse, which throws on bad input. UseData keeps only the first column of each row.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace game.scriptEngine
{
	/*
	 * CSVファイルに記載されているBGM名とPath名を登録するためのデータ
	 */
	public class DefineBGMData : ScriptableObject
	{
		[Serializable]
		public class Param
		{
			public string name_;
			public string path_;
			public float volume_;
		}
		
		[SerializeField]
		private List<Param> list_;
		
		/*
		 * List初期化
		 */
		public void init()
		{
			// Calling init again replaces the list and discards all earlier rows.
			list_ = new List<Param>();
		}
		
		/*
		 * List追加
		 */
		public void addList(string[] column)
		{
			// The row must have at least three columns, in the order name, path, volume. A shorter
			// array throws IndexOutOfRangeException before anything is added.
			Param data = new Param();
			int index = 0;
			
			data.name_ = column[index++];
			data.path_ = column[index++];
			
			// Float変換
			if (!float.TryParse(column[index], out data.volume_)) {
				data.volume_ = 1.0f;
			}
			
			list_.Add(data);
		}
		
		public List<Param> getList()
		{
			return list_;
		}
	}

	public class DefineBgData : ScriptableObject
	{
		[Serializable]
		public class Param
		{
			public string name_;
			public int id_;
		}

		[SerializeField]
		private List<Param> list_;

		public void init()
		{
			list_ = new List<Param>();
		}

		public void addList(string[] column)
		{
			Param data = new Param();
			int index = 0;

			data.name_ = column[index++];
			// A non-numeric id makes int.Parse throw FormatException, so the row is not added.
			data.id_ = int.Parse(column[index++]);

			list_.Add(data);
		}

		public List<Param> getList()
		{
			return list_;
		}
	}

	public class DefineCharaData : ScriptableObject
	{
		[Serializable]
		public class Param
		{
			public string name_;
			public int id_;
			public string standingTexPath_;
		}
		
		[SerializeField]
		private List<Param> list_;
		
		public void init()
		{
			list_ = new List<Param>();
		}
		
		public void addList(string[] column)
		{
			Param data = new Param();
			int index = 0;
			
			data.name_ = column[index++];
			data.id_ = int.Parse(column[index++]);
			// Columns are read as name, id, then the standing texture path, so three columns are
			// required.
			data.standingTexPath_ = column[index++];
			
			list_.Add(data);
		}
		
		public List<Param> getList()
		{
			return list_;
		}
	}

	/*
	 * CSVファイルに記載されているSE名とPath名を登録するためのデータ
	 */
	public class DefineSEData : ScriptableObject
	{
		[Serializable]
		public class Param
		{
			public string name_;
			public string path_;
			public float volume_;
		}
		
		[SerializeField]
		private List<Param> list_;
		
		/*
		 * List初期化
		 */
		public void init()
		{
			list_ = new List<Param>();
		}
		
		/*
		 * List追加
		 */
		public void addList(string[] column)
		{
			Param data = new Param();
			int index = 0;
			
			data.name_ = column[index++];
			data.path_ = column[index++];
			
			// Float変換
			if (!float.TryParse(column[index], out data.volume_)) {
				data.volume_ = 1.0f;
			}
			
			list_.Add(data);
		}
		
		public List<Param> getList()
		{
			return list_;
		}
	}

	/*
	 * CSVファイルに記載されているボイス名とPath名を登録するためのデータ
	 */
	public class DefineVoiceData : ScriptableObject
	{
		[Serializable]
		public class Param
		{
			public string name_;
			public string path_;
			public float volume_;
		}
		
		[SerializeField]
		private List<Param> list_;
		
		/*
		 * List初期化
		 */
		public void init()
		{
			list_ = new List<Param>();
		}
		
		/*
		 * List追加
		 */
		public void addList(string[] column)
		{
			Param data = new Param();
			int index = 0;
			
			data.name_ = column[index++];
			data.path_ = column[index++];
            
            // Float変換
			if (!float.TryParse(column[index], out data.volume_)) {
				data.volume_ = 1.0f;
			}
			
			list_.Add(data);
		}

		public List<Param> getList()
		{
			return list_;
		}
	}

	/*
	 * シーン内で使用されているデータ名を全てここに登録
	 */
	public class UseData : ScriptableObject
	{
		[SerializeField]
		private List<string> list_;
		
		public void init()
		{
			list_ = new List<string>();
		}

		public void addList(string[] column)
		{
			// Only the first column is kept; any further columns are ignored.
			string data = column[0];

			list_.Add(data);
		}

		public List<string> getList()
		{
			return list_;
		}
	}
}
