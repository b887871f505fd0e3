/*
 * Centers a chosen child of a horizontal NGUI scroll view by springing the panel so that the
 * child's x lands at the parent's starting position. The constructor records that position and
 * configures the scroll view. init places the child at high spring strength with an optional fixed
 * offset, and update moves it at a softer strength. Only the soft moves run the finished callback.
 */
using UnityEngine;
using System;

namespace game
{
	// nguiのCenterOnChild(マニュアル検索で[centeringTyping])がバグってるので自作してみた( in 20150120 )
	// 横スクロールのみ対応

	public class MoveToCenterScroll
	{
		private GameObject scrollViewParent_;

		private Vector3 initialPosition_;

		private Action onMoveCenterFinished_;

		private Vector3 offsetVector;

		public MoveToCenterScroll(GameObject parent, UIScrollView.OnDragFinished onDragFinished,  Action onMoveCenterFinished)
		{
			scrollViewParent_ = parent;
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();

			scrollView.onDragFinished = onDragFinished;
			UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
			UIScrollView scroll = panel.GetComponent<UIScrollView>();

			scroll.restrictWithinPanel = true;
			scroll.disableDragIfFits = false;
			scroll.smoothDragStart = false;
			scroll.iOSDragEmulation = false;

			initialPosition_ = parent.transform.localPosition;
			onMoveCenterFinished_ = onMoveCenterFinished;
		}

		public void init(GameObject obj)
		{
			offsetVector = Vector3.zero;
			centerObject(obj, 100.0f);
		}

		public void init(GameObject obj, Vector3 offset)
		{
			offsetVector = offset;
			centerObject(obj, 100.0f);
		}

		public void update(GameObject obj)
		{
			centerObject(obj, 16.0f);
		}

		private void centerObject(GameObject obj, float strength)
		{
			UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
			UIScrollView sv = panel.GetComponent<UIScrollView>();
			
			Vector3 pos = -panel.cachedTransform.InverseTransformPoint(scrollViewParent_.transform.position);
			if (!sv.canMoveHorizontally) 
				pos.x =  panel.cachedTransform.localPosition.x;
			if (!sv.canMoveVertically) {
				pos.y = panel.cachedTransform.localPosition.y;
			}
			// The x set above is replaced outright. For example, a child at local x 300 with a
			// starting x of 0 gives a target x of -300.
			pos.x = - obj.transform.localPosition.x + initialPosition_.x;
			// The offset given to init is added to every later target, including targets from
			// update.
			pos += offsetVector;
			sv.currentMomentum = Vector3.zero;
			
			SpringPanel.Begin(panel.cachedGameObject, pos, strength).onFinished = () => {
				// Strength 100 comes only from init, so the initial placement finishes silently
				// and only moves from update notify.
				if (strength < 100.0f) {
					if (onMoveCenterFinished_ != null) {
						onMoveCenterFinished_.Invoke();
					}
				}
			};
		}
	}
}
