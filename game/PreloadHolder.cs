using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using game.save;

namespace game
{
	/// <summary>
	/// Assets loaded ahead of use, keyed by their path, until removed.
	/// </summary>
	public static class PreloadHolder
	{
		private static Dictionary<string, UnityEngine.Object> assets_ = new Dictionary<string, UnityEngine.Object>();

		public static bool has(string file)
		{
			return assets_.ContainsKey(file);
		}

		/// <summary>
		/// Null when the path is not held.
		/// </summary>
		public static UnityEngine.Object get(string file)
		{
			UnityEngine.Object asset;
			assets_.TryGetValue(file, out asset);
			return asset;
		}

		/// <summary>
		/// Drops the reference only; the caller unloads the asset if needed.
		/// </summary>
		public static void remove(string file)
		{
			assets_.Remove(file);
		}

		public static IEnumerator loadAsync(string file, Type type, bool isAssetBundle)
		{
			return loadAsync(file, type, isAssetBundle, null);
		}

		/// <summary>
		/// An asset bundle comes from the downloaded resources, by file name, and holds one asset
		/// of that name. Without downloaded data, or when it is not a bundle, the asset comes from
		/// Resources. onLoaded gets the asset, or null when nothing was found.
		/// </summary>
		public static IEnumerator loadAsync(string file, Type type, bool isAssetBundle, Action<UnityEngine.Object> onLoaded)
		{
			UnityEngine.Object asset;
			if (!assets_.TryGetValue(file, out asset)) {
				string name = Path.GetFileName(file);
				byte[] data = isAssetBundle ? ExternalResources.instance().load(name) : null;
				if (data != null) {
					AssetBundleCreateRequest create = AssetBundle.CreateFromMemory(data);
					yield return create;

					AssetBundle bundle = create.assetBundle;
					AssetBundleRequest request = bundle.LoadAsync(name, type);
					yield return request;

					asset = request.asset;
					// The asset stays loaded; only the bundle is released.
					bundle.Unload(false);
				}
				else {
					asset = Resources.Load(file, type);
				}

				if (asset != null) {
					assets_[file] = asset;
				}
			}

			if (onLoaded != null) {
				onLoaded(asset);
			}
		}
	}
}
