using UnityEngine;

namespace game.payment
{
	/// <summary>
	/// Added by the title to the PaymentSystem object once the user is known, to ask the payment
	/// for the server's receipts (the payment logs what follows).
	/// </summary>
	public class PaymentObserver : MonoBehaviour
	{
		private static PaymentObserver instance_ = null;

		public static PaymentObserver instance()
		{
			return instance_;
		}

		private void Awake()
		{
			instance_ = this;
		}

		private void OnDestroy()
		{
			if (instance_ == this) {
				instance_ = null;
			}
		}

		public void getReceipts()
		{
			PaymentSystem.instance().requestReceipts();
		}
	}
}
