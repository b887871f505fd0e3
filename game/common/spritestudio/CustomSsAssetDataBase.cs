/*
 * Unity component caching SsAnimation assets by short name. Start seeds the cache from the
 * serialized list. Lookups fall back to PreloadHolder under the animations/unit/ path,
 * synchronously only for preloaded entries or asynchronously through a coroutine. unload drops
 * both the cache entry and the preloaded entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.save;
using game.util;

namespace game.common.spritestudio {
public class CustomSsAssetDataBase : MonoBehaviour {
	/// <summary>
	/// スプライト生成用のテクスチャキー
	/// </summary>
	public class SpriteCreater {
		public string assetName = "CustomSsSprite";
	}
	private SpriteCreater spriteCreater_ = new SpriteCreater();
	public SpriteCreater CustomSsSpriteCreater { get { return spriteCreater_; } }
	[SerializeField]
	private List<SsAnimation> animationList_;
	private Dictionary<string, SsAnimation> animations_
		= new Dictionary<string, SsAnimation>();
	void Start() {
		foreach(var i in animationList_) {
			// Dictionary.Add throws ArgumentException if two listed animations share a name.
			animations_.Add(i.name, i);
		}
	}
	public static string getPath(string animation) {
		return "animations/unit/" + animation;
	}
	/// <summary>
	/// Only preloaded assets load synchronously; otherwise an error is logged and null is returned
	/// without touching the cache.
	/// </summary>
	public SsAnimation load(string animation) {
		var path = getPath(animation);
		SsAnimation preload;
		if(PreloadHolder.has(path)) {
			preload = PreloadHolder.get(path) as SsAnimation;
		} else {
			Debug.LogError(animation + " is not preloaded.");
			return null;
		}
		if(preload != null) {
			animations_[animation] = preload;
		}
		return preload;
	}
	public void unload(string animation) {
		var o = ISingleton<ExternalResources>.instance().load(animation);

		SsAnimation temp = null;
		if(animations_.TryGetValue(animation, out temp)) {
			// allowDestroyingAssets is true, so asset objects and not only scene instances can be
			// destroyed.
			DestroyImmediate(temp, true);
			temp = null;
			animations_.Remove(animation);
		}
		// The cache is keyed by the short name but PreloadHolder by the full path, so the name is
		// converted before the second removal.
		animation = getPath(animation);
		if(PreloadHolder.has(animation)) {
			PreloadHolder.remove(animation);
		}

		o = null;
	}
	public SsAnimation GetAnime(string name) {
		SsAnimation anime;
		animations_.TryGetValue(name, out anime);
		return anime;
	}
	public SsAnimation GetOrLoadAnime(string name) {
		SsAnimation anime = null;
		if(animations_.TryGetValue(name, out anime)) {
			return anime;
		} else {
			return load(name);
		}
	}
	/// <summary>
	/// onDone runs in every case and receives null when loading fails; a loaded asset is renamed to
	/// the requested name before it is cached.
	/// </summary>
	public IEnumerator GetOrLoadAnimeAsync(
		string name, System.Action<SsAnimation> onDone) {
		SsAnimation result = null;
		if(animations_.TryGetValue(name, out result)) {
			if(onDone != null) { onDone(result); }
			yield break;
		}
		var file = getPath(name);
		SsAnimation resource;
		if(PreloadHolder.has(file)) {
			resource = PreloadHolder.get(file) as SsAnimation;
		} else {
			var path = getPath(name);
			resource = null;
			yield return StartCoroutine(PreloadHolder.loadAsync(
				path, typeof(SsAnimation), true,
				(o) => { resource = o as SsAnimation; }
			));
		}

		if(resource != null) { 
			animations_[name] = resource;
			animations_[name].name = name;
		}
		if(resource == null) {
			Debug.LogError("fail to load !!");
		}
		if(onDone != null) { onDone(resource); }
	}
}
}
