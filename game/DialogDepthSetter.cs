using UnityEngine;

namespace game
{
	/// <summary>
	/// Puts the camera of a dialog's NGUI root in front of the screens below it.
	/// </summary>
	public class DialogDepthSetter
	{
		// Camera depth of dialogs; SceneBase.switchDialog lowers the old dialog by one so the next
		// one draws in front.
		private const int kDialogDepth = 10;

		/// <summary>
		/// constDepth fixes the depth for windows that must stay above ordinary dialogs.
		/// </summary>
		public void setup(UIRoot root, int constDepth = kDialogDepth)
		{
			root.GetComponentInChildren<Camera>().depth = constDepth;
		}
	}
}
