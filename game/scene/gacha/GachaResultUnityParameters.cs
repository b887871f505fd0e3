/*
 * Exposes the scene-assigned ssRoot_ object through a read-only property.
 */
using UnityEngine;

namespace game.scene.gacha {
	public class GachaResultUnityParameters : MonoBehaviour {
		[SerializeField] private GameObject ssRoot_;
		
		public GameObject ssRoot {
			get { return ssRoot_; }
		}
	}
}
