/*
 * Singleton registry of MonoBehaviours that receive destroySceneObject when destroy runs; it is a
 * set, so duplicate registrations collapse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace game.common.scene {
public class SceneDestroyer : ISingleton<SceneDestroyer> {
	private HashSet<MonoBehaviour> targets_ = new HashSet<MonoBehaviour>();
	public SceneDestroyer() {}
	public void register(MonoBehaviour target) { targets_.Add(target); }
	public void unregister(MonoBehaviour target) { targets_.Remove(target); }
	public void destroy() {
		// The set is copied and cleared first, so a handler that calls unregister does not change
		// the collection mid-loop.
		var tmp = new List<MonoBehaviour>(targets_);
		targets_.Clear();
		foreach(var i in tmp) {
			// The object is activated first because SendMessage does not reach inactive objects.
			i.gameObject.SetActive(true);
			i.SendMessage(
				"destroySceneObject",
				SendMessageOptions.DontRequireReceiver);
		}
	}
}
}
