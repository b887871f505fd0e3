/*
 * Runs every registered Tween once per frame from a single lazily created GameObject. instance
 * creates that object and its list on first use, so call it before add. Each Update calls doFirst
 * on a tween's first frame, then advances the tween. A tween that reports it has ended gets
 * doComplete. Finished tweens are removed only after the loop, so the index-based iteration stays
 * valid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace lib.tween
{
	public class Tweener : MonoBehaviour
	{
		private static Tweener	instance_	= null;

		private List<Tween>		tweens_	= null;

		///////////////////////////////////////////////////////////////////
		public static Tweener instance()
		{
			if(instance_ == null)
			{
				GameObject	obj	= new GameObject("Tweener", new System.Type[]{typeof(Tweener)});
				instance_			= obj.GetComponent<Tweener>();
				instance_.setup();
			}
			return instance_;
		}

		private void setup()
		{
			tweens_ = new List<Tween>();
		}

		///////////////////////////////////////////////////////////////////
		public void add(Tween tween)
		{
			tweens_.Add(tween);
		}

		///////////////////////////////////////////////////////////////////
		private void Update()
		{
			List<Tween>		completeds	= new List<Tween>();
			for(int i = 0 ; i < tweens_.Count ; i++)
			{
				Tween	it	= tweens_[i];

				// フレーム最初にすべき処理
				if(it.isFirst())
				{
					it.doFirst();
				}

				// 終了していたら
				if(!it.update())
				{
					// 終了処理実行
					it.doComplete();

					completeds.Add(it);
				}
			}

			// done だったら削除
			foreach(Tween it in completeds)
			{
				tweens_.Remove(it);
			}

			// 片付ける
			completeds.Clear();
			completeds	= null;
		}

	}
}
