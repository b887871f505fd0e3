using System.Collections.Generic;
using UnityEngine;
using game.common;

namespace game.icons
{
	/// <summary>
	/// Icon sprites of dolls (by unit id) and weapons (by texture number), kept across screens.
	/// Registered regions are copied by update(), so their source textures may be destroyed after.
	/// </summary>
	public class IconMap : ISingleton<IconMap>
	{
		/// <summary>
		/// One icon; sprite is set by the update() after its registration.
		/// </summary>
		public class Map
		{
			public Sprite sprite { get; private set; }

			private Texture2D source_;
			private Rect rect_;
			private Texture2D texture_;

			public Map(Texture2D source, Rect rect)
			{
				source_ = source;
				rect_ = rect;
			}

			public void build()
			{
				if (source_ == null) {
					return;
				}

				int width = (int)rect_.width;
				int height = (int)rect_.height;
				texture_ = new Texture2D(width, height, TextureFormat.ARGB32, false, true);
				texture_.SetPixels(0, 0, width, height, source_.GetPixels((int)rect_.x, (int)rect_.y, width, height), 0);
				texture_.Apply(false);
				sprite = Sprite.Create(texture_, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
				source_ = null;
			}

			public void dispose()
			{
				if (sprite != null) {
					Object.Destroy(sprite);
				}
				if (texture_ != null) {
					Object.Destroy(texture_);
				}
			}
		}

		private Dictionary<int, Map> units_ = new Dictionary<int, Map>();
		private Dictionary<int, Map> weapons_ = new Dictionary<int, Map>();

		/// <summary>
		/// Null when the unit is not registered.
		/// </summary>
		public Map findUnit(int id)
		{
			Map map;
			units_.TryGetValue(id, out map);
			return map;
		}

		public Map findWeapon(int texNo)
		{
			Map map;
			weapons_.TryGetValue(texNo, out map);
			return map;
		}

		public void registerUnit(int id, Texture2D texture, Rect rect)
		{
			units_[id] = new Map(texture, rect);
		}

		public void registerWeapon(int texNo, Texture2D texture, Rect rect)
		{
			weapons_[texNo] = new Map(texture, rect);
		}

		/// <summary>
		/// Makes the sprites of the icons registered since the last update.
		/// </summary>
		public void update()
		{
			foreach (Map map in units_.Values) {
				map.build();
			}
			foreach (Map map in weapons_.Values) {
				map.build();
			}
		}

		/// <summary>
		/// Destroys every icon, as before a battle.
		/// </summary>
		public void dispose()
		{
			foreach (Map map in units_.Values) {
				map.dispose();
			}
			foreach (Map map in weapons_.Values) {
				map.dispose();
			}
			units_.Clear();
			weapons_.Clear();
		}
	}
}
