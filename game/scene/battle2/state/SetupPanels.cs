/*
 * Deals out the panels for a new page with a staggered entry animation, then hands control to the
 * state given to the constructor. onStart gets the page lists from rebornPanel and runs resetup on
 * them. resetup animates the page panels with a per-panel offset and the next panels together, and
 * spends the pre-used cost. For a shuffle it also adds a pause and a panel zoom-in before changing
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.util;

namespace game.scene.battle2.state
{
	public class SetupPanels : State
	{
		private State next_;
		private bool isShuffle_;

		public SetupPanels (Battle system, State next, bool isShuffle) : base (system)
		{
			next_ = next;
			isShuffle_ = isShuffle;
		}

		override protected void onStart ()
		{
			if (system.isTutorialQuest) {
				system.clearPanels_ ();
			}
			// The result is indexed as two lists: element 0 holds the panels entering the page and
			// element 1 the next panels.
			var pagePanels = system.rebornPanel ();
			if (!isShuffle_) {
				system.clearCopyPanel ();
			}
			system.StartCoroutine (resetup (pagePanels [0], pagePanels [1]));
		}

		override protected void onUpdate ()
		{
		}

		IEnumerator setup()
		{
			system.inspector.bgDarkFilter.enabled = true;
			system.inspector.nextBG.gameObject.SetActive (true);
			// Builds a flat list of every panel in x-then-y order; resetup then staggers
			// them in that order.
			List<Panel> panels_ = new List<Panel> (24);
			Panel[,] panels = system.panels;
			int lengthX = panels.GetLength (0);
			int lengthY = panels.GetLength (1);
			for (int x = 0; x < lengthX; ++x) {
				for (int y = 0; y < lengthY; ++y) {
					Panel panel = panels [x, y];
					panels_.Add (panel);
				}
			}
			return resetup (panels_, new List<Panel> ());
		}

		IEnumerator resetup(List<Panel> panels, List<Panel> nexts)
		{
			system.inspector.bgDarkFilter.enabled = true;
			system.inspector.nextBG.gameObject.SetActive (true);
			system.inspector.mainIconRoot.SetActive (false);
			system.inspector.mainIconRoot.SetActive (true);
			foreach (Panel panel in panels) {
				panel.animateEnter (0.0f);
			}
			foreach (Panel panel in nexts) {
				panel.animateEnterAtNext (0.0f);
			}
			yield return new WaitForEndOfFrame ();
			float kTime = 0.2f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease (Easing.time (time, kTime));
				// Each panel gets a head start 0.05 larger than the one before, capped at 1. With
				// an eased t of 0.5, the third panel shows 0.65; from the twentieth panel on, the
				// offset alone reaches 1, so those panels are fully in from the first frame.
				float r = 0.05f;
				foreach (Panel panel in panels) {
					panel.animateEnter (Mathf.Min (1, t + r));
					r += 0.05f;
				}
				foreach(Panel panel in nexts) {
					panel.animateEnterAtNext (t);
				}
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			// Final values are set to 1 explicitly, since the loop can end before the eased value
			// gets there.
			foreach (Panel panel in panels) {
				panel.animateEnter (1.0f);
			}
			foreach (Panel panel in nexts) {
				panel.animateEnterAtNext (1.0f);
			}
			system.preuseCost ();
			if (isShuffle_) {
				system.inspector.mainIconRoot.SetActive (false);
				system.inspector.mainIconRoot.SetActive (true);
				yield return new WaitForSeconds (0.8f);
				system.clearSpecialBolowText ();
				yield return system.StartCoroutine (system.panelZoomin (true));
			}
			system.changeState (next_);
		}
	}
}
