using System.Collections.Generic;
using UnityEngine;

namespace game.scene.battle2
{
	/// <summary>
	/// Objects of the battle's pause menu volume bars, assigned in the Inspector: for BGM, SE and
	/// voice, the draggable bar, its gauge sprite and the arrows of steps 0 to 5.
	/// </summary>
	public class PauseMenuParameters : MonoBehaviour
	{
		public GameObject bgmBarParent_;

		public GameObject bgmGaugeSpriteParent_;

		public List<GameObject> bgmBarArrow_;

		public GameObject seBarParent_;

		public GameObject seGaugeSpriteParent_;

		public List<GameObject> seBarArrow_;

		public GameObject voiceBarParent_;

		public GameObject voiceGaugeSpriteParent_;

		public List<GameObject> voiceBarArrow_;
	}
}
