/*
 * Singleton that groups sprites by scene name, so destroy(scene) destroys every sprite registered
 * for that scene. Lists allow duplicates, and unknown scene names are ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.common.scene {
public class SpriteDestroyer : ISingleton<SpriteDestroyer> {
	private Dictionary<string, List<Sprite>> targets_ =
	    new Dictionary<string, List<Sprite>>();
	public SpriteDestroyer() {}
	public void register(string sceneName, Sprite sprite) {
		if(!targets_.ContainsKey(sceneName)) {
			targets_.Add(sceneName, new List<Sprite>());
		}
		var targetList = targets_[sceneName];
		targetList.Add(sprite);
	}
	public void unregister(string sceneName, Sprite sprite) {
		if(targets_.ContainsKey(sceneName)) {
			var targetList = targets_[sceneName];
			targetList.Remove(sprite);
		}
	}
	public void destroy(string sceneName) {
		if(targets_.ContainsKey(sceneName)) {
			var targetList = targets_[sceneName];
			foreach(var i in targetList) {
				UnityEngine.Object.Destroy(i);
			}
			// The list is emptied but its key stays, so later registrations for the scene reuse
			// it.
			targets_[sceneName].Clear();
		}
	}
}
}
