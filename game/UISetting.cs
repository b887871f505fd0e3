using UnityEngine;

namespace game
{
	public static class UISetting
	{
		/// <summary>
		/// Stops NGUI input on every UI camera. The cameras of the next scenes take input again.
		/// </summary>
		public static void uiDisable()
		{
			foreach (UICamera camera in Object.FindObjectsOfType<UICamera>()) {
				camera.enabled = false;
			}
		}
	}
}
