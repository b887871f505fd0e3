using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.payment
{
	/// <summary>
	/// Holds the payment of this platform for the whole run, and the named timers payments use.
	/// Created once, on an object that lives across scenes.
	/// </summary>
	public class PaymentSystem : MonoBehaviour
	{
		private static PaymentSystem system_ = null;

		private global::payment.Payment payment_ = null;

		/// <summary>
		/// Seconds left, by timer name.
		/// </summary>
		private Dictionary<string, float> timers_ = new Dictionary<string, float>();
		private Dictionary<string, Action> timerCallbacks_ = new Dictionary<string, Action>();

		/// <summary>
		/// The payment in use.
		/// </summary>
		public static global::payment.Payment instance()
		{
			return system_ == null ? null : system_.payment_;
		}

		public static PaymentSystem system()
		{
			return system_;
		}

		private void Awake()
		{
			system_ = this;
			payment_ = create(new CustomPaymentHandler());
		}

		private void OnDestroy()
		{
			if (system_ == this) {
				payment_.cleanup();
				system_ = null;
			}
		}

		/// <summary>
		/// The iOS store (StoreKit) is the only store in this tree. Other platforms get the base
		/// payment without a store: it lists receipts from the server and refuses purchases.
		/// </summary>
		private static global::payment.Payment create(global::payment.PaymentHandler handler)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return new global::payment.IOSPayment(handler);
			}
			return new global::payment.MockupPayment(handler);
		}

		/// <summary>
		/// Calls back once after the seconds; a timer of the same name is replaced.
		/// </summary>
		public void setTimer(string name, float seconds, Action callback)
		{
			timers_[name] = seconds;
			timerCallbacks_[name] = callback;
		}

		public void clearTimer(string name)
		{
			timers_.Remove(name);
			timerCallbacks_.Remove(name);
		}

		private void Update()
		{
			if (timers_.Count == 0) {
				return;
			}
			foreach (string name in new List<string>(timers_.Keys)) {
				float rest = timers_[name] - Time.deltaTime;
				if (rest > 0f) {
					timers_[name] = rest;
					continue;
				}
				Action callback = timerCallbacks_[name];
				clearTimer(name);
				if (callback != null) {
					callback();
				}
			}
		}
	}
}
