/*
 * A static front for a loading overlay scene that has connecting and loading elements. The show
 * methods set two shared flags. Then either the overlay scene loads additively when no instance
 * exists, or the existing instance is reactivated and the flags are applied. hide deactivates the
 * object a few frames later instead of removing it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;

namespace game.scene.loading
{
	public class Loading : game.common.MonoSingleton <Loading>
	{
		[SerializeField]
		List<GameObject> connecting_;

		[SerializeField]
		List<GameObject> loading_;
		
		public static readonly SceneName moniker = "loading";

		private static bool requireDestroy_ = false;

		/// <summary>
		/// These flags are static so they are already set when a freshly loaded instance applies
		/// them in onStart.
		/// </summary>
		private static bool isShowLoading { get; set; }

		private static bool isShowConnecting { get; set; }

		private static void show()
		{
			requireDestroy_ = false;
			if (instance() == null) {
				// Loading is additive, so the current scene stays, and the flags reach the new
				// instance through onStart.
				Application.LoadLevelAdditive(moniker.name);
			} else {
				instance().beginShow();
				instance().updateView();
			}
		}
		
		public static void showLoading()
		{
			isShowLoading = true;
			isShowConnecting = false;
			show();
		}
		
		public static void showConnecting()
		{
			isShowLoading = false;
			isShowConnecting = true;
			show();
		}
		
		public static void showBoth()
		{
			isShowLoading = true;
			isShowConnecting = true;
			show();
		}

		public static void hide()
		{			
			if (instance() != null) {
				instance().beginHide();
			}
		}
		
		public static void destroy()
		{
			// destroy only hides: the object is deactivated but kept, so the next show reuses it.
			hide();
		}

		protected override void onStart()
		{
			updateView();
		}

		private void updateView()
		{
			foreach (GameObject loading in loading_) {
				loading.SetActive(isShowLoading);
			}
			foreach (GameObject loading in connecting_) {
				loading.SetActive(isShowConnecting);
			}
		}

		private void Update()
		{
			if (requireDestroy_) {
				requireDestroy_ = false;
				Destroy(instance().gameObject);
			}
		}

		private void beginHide()
		{
			if (gameObject.activeInHierarchy) {
				// The coroutine is started by name so that beginShow can cancel it by the same
				// name.
				StartCoroutine("beginHideImpl");
			}
		}

		private IEnumerator beginHideImpl()
		{
			// The hide waits four end-of-frame points. A show call within that window stops it
			// before the object is deactivated.
			for (int i = 0; i < 4; i++) {
				yield return new WaitForEndOfFrame();
			}

			gameObject.SetActive(false);
		}
		
		private void beginShow()
		{
			if (gameObject.activeInHierarchy) {
				// The stop is attempted only while the object is active. SetActive(true) follows
				// in either case.
				StopCoroutine("beginHideImpl");
			}
			gameObject.SetActive(true);
		}		
	}
}
