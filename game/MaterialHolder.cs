using System.Collections.Generic;
using UnityEngine;

namespace game
{
	/// <summary>
	/// Runtime copies of sprite materials, by owner name and then by material name.
	/// </summary>
	public class MaterialHolder
	{
		private static MaterialHolder instance_;

		private Dictionary<string, Dictionary<string, Material>> materials_ = new Dictionary<string, Dictionary<string, Material>>();

		public static MaterialHolder instance()
		{
			if (instance_ == null) {
				instance_ = new MaterialHolder();
			}
			return instance_;
		}

		/// <summary>
		/// The owner's table, made empty on first use; callers add to it.
		/// </summary>
		public Dictionary<string, Material> get(string name)
		{
			Dictionary<string, Material> materials;
			if (!materials_.TryGetValue(name, out materials)) {
				materials = new Dictionary<string, Material>();
				materials_.Add(name, materials);
			}
			return materials;
		}

		/// <summary>
		/// Destroys every copy; they are not scene objects and would stay otherwise.
		/// </summary>
		public void clear()
		{
			foreach (Dictionary<string, Material> materials in materials_.Values) {
				foreach (Material material in materials.Values) {
					Object.Destroy(material);
				}
			}
			materials_.Clear();
		}
	}
}
