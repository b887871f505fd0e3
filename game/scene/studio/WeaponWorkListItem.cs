using UnityEngine;
using System;
using game.net;

namespace game.scene.studio
{
	/// <summary>
	/// One crafting bench row: locked (by rank or for purchase), ready, running with the time
	/// left, or finished. The owner's handlers receive this row.
	/// </summary>
	public class WeaponWorkListItem : MonoBehaviour
	{
		// 作業台番号
		[SerializeField] private UILabel slotLabel_;
		// 残り時間
		[SerializeField] private UILabel timeLabel_;
		// 開放条件
		[SerializeField] private UILabel lockLabel_;
		// 使用素材数 (素材の種類 1～4 の順)
		[SerializeField] private UILabel sozai1Num_;
		[SerializeField] private UILabel sozai2Num_;
		[SerializeField] private UILabel sozai3Num_;
		[SerializeField] private UILabel sozai4Num_;

		// 状態ごとの表示
		[SerializeField] private GameObject lockParent_;
		[SerializeField] private GameObject readyParent_;
		[SerializeField] private GameObject runningParent_;
		[SerializeField] private GameObject finishedParent_;

		// ボタン
		[SerializeField] private UIButton startButton_;
		[SerializeField] private UIButton endButton_;
		[SerializeField] private UIButton cancelButton_;
		[SerializeField] private UIButton boostButton_;
		[SerializeField] private UIButton extendButton_;

		private UiWeaponWorkListScene owner_;

		// 完成時刻 (ServerTime.current と同じミリ秒)
		private long finishTime_;
		private bool isRunning_;

		// 使用素材 (種類, 数) x4
		private int[] sozai_ = new int[8];

		/// <summary>
		/// Position of this bench in the server list.
		/// </summary>
		public int id { get; private set; }

		public int slot { get; private set; }

		public bool isOpen { get; private set; }


		public void setSlotNum(int slot)
		{
			this.slot = slot;
			slotLabel_.text = (slot + 1).ToString();
		}

		/// <summary>
		/// Locked until the player reaches the rank.
		/// </summary>
		public void setRankSlot(int rank)
		{
			setMode(lockParent_);
			lockLabel_.text = "ランク" + rank + "で開放";
			extendButton_.gameObject.SetActive(false);
		}

		/// <summary>
		/// Locked until bought; the extend button calls the owner's method with this row.
		/// </summary>
		public void setMoneySlot(UiWeaponWorkListScene owner, string method)
		{
			setMode(lockParent_);
			lockLabel_.text = "神晶石で開放";
			extendButton_.gameObject.SetActive(true);
			setCallback(extendButton_, owner, method);
		}

		public void setOpenStatus()
		{
			isOpen = true;
			lockParent_.SetActive(false);
			extendButton_.gameObject.SetActive(false);
		}

		/// <summary>
		/// index is the position in the server list too, which the owner passes as id.
		/// </summary>
		public void setup(int id, int index, UiWeaponWorkListScene owner,
			string startMethod, string endMethod, string cancelMethod, string boostMethod)
		{
			this.id = id;
			owner_ = owner;
			setCallback(startButton_, owner, startMethod);
			setCallback(endButton_, owner, endMethod);
			setCallback(cancelButton_, owner, cancelMethod);
			setCallback(boostButton_, owner, boostMethod);
		}

		public void setModeReady()
		{
			isRunning_ = false;
			setMode(readyParent_);
		}

		/// <summary>
		/// finishTime is the server time when the weapon is done; at that time the row turns to
		/// finished by itself and the owner counts one more finished bench.
		/// </summary>
		public void setModeRunning(int kind1, int num1, int kind2, int num2, int kind3, int num3, int kind4, int num4, long finishTime)
		{
			setSozai(kind1, num1, kind2, num2, kind3, num3, kind4, num4);
			finishTime_ = finishTime;
			isRunning_ = true;
			setMode(runningParent_);
			// The time shows from the next frame; a bench the list gives as done or empty is
			// set so by the owner before then, and is not counted here.
		}

		public void setModeFinished(int kind1, int num1, int kind2, int num2, int kind3, int num3, int kind4, int num4)
		{
			setSozai(kind1, num1, kind2, num2, kind3, num3, kind4, num4);
			isRunning_ = false;
			setMode(finishedParent_);
		}

		private void Update()
		{
			if (isRunning_)
			{
				updateTime();
			}
		}

		private void updateTime()
		{
			long rest = finishTime_ - ServerTime.current;
			if (rest <= 0)
			{
				setModeFinished(sozai_[0], sozai_[1], sozai_[2], sozai_[3], sozai_[4], sozai_[5], sozai_[6], sozai_[7]);
				if (owner_ != null)
				{
					owner_.updateWorks();
				}
				return;
			}
			TimeSpan span = new TimeSpan(0, 0, (int)(rest / 1000));
			timeLabel_.text = "あと " + span.ToString();
		}

		/// <summary>
		/// Each pair is (material kind 1 to 4, amount); the amount goes to that kind's label.
		/// </summary>
		private void setSozai(int kind1, int num1, int kind2, int num2, int kind3, int num3, int kind4, int num4)
		{
			sozai_ = new int[] { kind1, num1, kind2, num2, kind3, num3, kind4, num4 };
			UILabel[] labels = { sozai1Num_, sozai2Num_, sozai3Num_, sozai4Num_ };
			for (int i = 0; i < sozai_.Length; i += 2)
			{
				int kind = sozai_[i];
				if (1 <= kind && kind <= labels.Length)
				{
					labels[kind - 1].text = sozai_[i + 1].ToString();
				}
			}
		}

		private void setMode(GameObject active)
		{
			lockParent_.SetActive(lockParent_ == active);
			readyParent_.SetActive(readyParent_ == active);
			runningParent_.SetActive(runningParent_ == active);
			finishedParent_.SetActive(finishedParent_ == active);
			// Each state's buttons belong to its part of the row.
			startButton_.gameObject.SetActive(readyParent_ == active);
			endButton_.gameObject.SetActive(finishedParent_ == active);
			cancelButton_.gameObject.SetActive(runningParent_ == active);
			boostButton_.gameObject.SetActive(runningParent_ == active);
		}

		private void setCallback(UIButton button, MonoBehaviour owner, string method)
		{
			EventDelegate ed = new EventDelegate(owner, method);
			ed.parameters[0].obj = this;
			button.onClick.Add(ed);
		}
	}
}
