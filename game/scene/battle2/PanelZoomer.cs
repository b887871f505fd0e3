using System;
using System.Collections;

namespace game.scene.battle2
{
	/// <summary>
	/// Shrinks the panels out of the way for an attack and brings them back, remembering which
	/// way they are. The panels start shown.
	/// </summary>
	public class PanelZoomer
	{
		private Battle system_;
		private bool isShowPanel_ = true;

		public PanelZoomer(Battle system)
		{
			system_ = system;
		}

		public bool isShowPanel
		{
			get { return isShowPanel_; }
		}

		/// <summary>
		/// Zooms the panels back to full size; with atokesi false they already are, and only the
		/// state changes. onEnd runs at the end.
		/// </summary>
		public IEnumerator doIn(Action onEnd, bool atokesi)
		{
			if (atokesi) {
				yield return system_.StartCoroutine(system_.panelZoomin(false));
			}
			isShowPanel_ = true;
			onEnd();
		}

		/// <summary>
		/// A normal attack moves the panels small into the corner under the dimmed filter; any
		/// other leaves them larger for the skill view. onEnd runs at the end.
		/// </summary>
		public IEnumerator doOut(Action onEnd, bool isNormal)
		{
			yield return system_.StartCoroutine(system_.panelZoomout(!isNormal));
			isShowPanel_ = false;
			onEnd();
		}
	}
}
