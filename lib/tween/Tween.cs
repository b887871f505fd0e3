/*
 * Base class for delayed actions driven each frame by Tweener. update counts the delay down by the
 * frame time, then calls the subclass's doUpdating while not ended, and reports whether the tween
 * is still running. doFirst and doComplete run the start and completion callbacks.
 */
using System;

using UnityEngine;

namespace lib.tween
{
	public abstract class Tween
	{
		private bool	isFirst_	= true;
		private bool	isEnd_		= false;
		private float	delay_		= 0;

		private System.Action	onStart		= null;
		private System.Action	onComplete	= null;

		private string				bw;

		// 派生先が実装する処理
		protected abstract void doUpdating();


		///////////////////////////////////////////////////////////////////
		public bool isFirst()
		{
			return isFirst_;
		}

		internal void doFirst()
		{
			isFirst_ = false;

			if(onStart != null)
			{
				onStart();
			}
		}

		internal bool update()
		{
			delay_ -= Time.deltaTime;
			// Once the delay runs out it is clamped to zero, so doUpdating then runs every frame.
			if(delay_ < float.Epsilon)
			{
				delay_ = 0.0f;

				// 現在処理を行っている予約したものを処理する
				if(!isEnd_)
				{
					doUpdating();
				}
			}

			return !isEnd_;
		}

		internal void doComplete()
		{
			if(onComplete != null)
			{
				onComplete();
			}
		}
	}
}
