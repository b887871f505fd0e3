using System.Collections.Generic;
using System.IO;
using game.common;
using game.util;

namespace game.save
{
	/// <summary>
	/// Base of every save file: one dictionary, read and written whole through SaveSystem.
	/// A key with dots names a path, so "v.r" is the entry "r" of the dictionary under "v".
	/// </summary>
	public class Data<T> : ISingleton<T> where T : Data<T>, new()
	{
		private string file_;
		private Dictionary<string, object> data_ = new Dictionary<string, object>();

		protected Data(string file)
		{
			file_ = file;
		}

		public object get(string key)
		{
			string name;
			var parent = parentOf(key, false, out name);
			object value = null;
			if (parent != null) {
				parent.TryGetValue(name, out value);
			}

			return value;
		}

		/// <summary>
		/// A missing entry reads as the default of V.
		/// </summary>
		public V get<V>(string key)
		{
			var value = get(key);

			return value is V ? (V)value : default(V);
		}

		public void set(string key, object value)
		{
			string name;
			parentOf(key, true, out name)[name] = value;
		}

		public void remove(string key)
		{
			string name;
			var parent = parentOf(key, false, out name);
			if (parent != null) {
				parent.Remove(name);
			}
		}

		/// <summary>
		/// Replaces the data with the file's. No file gives empty data; a file that cannot be read
		/// gives empty data and DataCorruptedException.
		/// </summary>
		public void load()
		{
			Dictionary<string, object> data = null;
			try {
				data = SaveSystem.load(file_);
			}
			catch (IOException) {
				// SaveSystem throws when the main file is bad and its backup is gone.
			}
			data_ = data ?? new Dictionary<string, object>();

			if (data == null && SaveSystem.hasData(SaveSystem.getPath() + file_) != SaveSystem.DataCondition.kNone) {
				throw new DataCorruptedException(file_);
			}
		}

		public void save()
		{
			SaveSystem.save(file_, data_);
		}

		/// <summary>
		/// Empties the data and deletes its file and backup.
		/// </summary>
		internal void clear()
		{
			data_ = new Dictionary<string, object>();
			SaveSystem.delete(file_);
		}

		/// <summary>
		/// Points this data at another file, empty until it is loaded.
		/// </summary>
		protected void setFile(string file)
		{
			file_ = file;
			data_ = new Dictionary<string, object>();
		}

		public static byte[] from(Dictionary<string, object> data)
		{
			return data == null ? null : Serializer.make(data);
		}

		public static byte[] from(Dictionary<string, object>[] data)
		{
			return Serializer.make(new Dictionary<string, object> { { kArrayKey, data } });
		}

		public static Dictionary<string, object> to(byte[] data)
		{
			if (data == null) {
				return null;
			}

			using (var stream = new MemoryStream(data, false)) {
				using (var reader = new BinaryReader(stream)) {
					return Serializer.make(reader);
				}
			}
		}

		public static Dictionary<string, object>[] toArray(byte[] data)
		{
			var dict = to(data);
			object value = null;
			if (dict != null) {
				dict.TryGetValue(kArrayKey, out value);
			}

			return value as Dictionary<string, object>[];
		}

		/// <summary>
		/// The dictionary that holds the last part of key, and that part; null when a step of the
		/// path is missing and create is false.
		/// </summary>
		private Dictionary<string, object> parentOf(string key, bool create, out string name)
		{
			var parts = key.Split('.');
			var dict = data_;
			for (var i = 0; i < parts.Length - 1; ++i) {
				object value;
				dict.TryGetValue(parts[i], out value);
				var child = value as Dictionary<string, object>;
				if (child == null) {
					if (!create) {
						name = null;
						return null;
					}
					child = new Dictionary<string, object>();
					dict[parts[i]] = child;
				}
				dict = child;
			}

			name = parts[parts.Length - 1];
			return dict;
		}

		// An array is kept as the one entry of a dictionary, the unit Serializer writes.
		private const string kArrayKey = "a";
	}
}
