/*
 * Asks the player for birth year and month, prefilled with today's date. OK sends the values to
 * the server; on success they are saved locally and the crystal shop opens in this window's place,
 * with any exit callback moved onto it. Errors wait for a level-load signal and then show a
 * dialog, and a code of 409 continues to the shop with a fixed birthday. Cancelling closes the
 * window and runs the exit callback directly.
 */
namespace game.scene.shop
{
	using game.common;
	using game.common.delivery;
	using game.common.language;
	using game.common.signal;
	using game.data;
	using game.dialog;
	using game.net;
	using game.net.api;
	using game.save;
	using game.scene.loading;
	using game.util;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class ShopAgeWindow : SceneBase<ShopAgeWindow>
	{
		public static readonly SceneName moniker = (SceneName)"shop_age_win";
		
		[SerializeField]
		private UILabel[] ages_;

		[SerializeField]
		private UILabel[] limits_;
		
		[SerializeField]
		private UILabel year_;
		
		[SerializeField]
		private UILabel month_;
		
		/// <summary>
		/// Set through setOnExit. It runs when the player leaves, either at once or later through
		/// the crystal shop's onExit.
		/// </summary>
		private Action onExit_;
		
		protected override bool isRequireResident
		{
			get
			{
				return false;
			}
		}
		
		protected override void onStart(Parcels parcels)
		{
			// The incoming parcels are passed on to ShopCrystalList right away, so that shop has
			// them when exit(true) opens it later.
			this.delivery(ShopCrystalList.moniker, parcels);
			DateTime today = DateTime.Today;
			this.year_.text = today.Year.ToString();
			this.month_.text = today.Month.ToString();
			DialogDepthSetter dialogDepthSetter = new DialogDepthSetter();
			// This window's depth is set to 20 through DialogDepthSetter before the back guard and
			// fade are created.
			dialogDepthSetter.setup(this.ngui, 20);
			this.createButtonGuarderToBack();
			this.createBlackFade();
		}

		private void connectGetAgeLimit()
		{
			// startTransition here is paired with endTransition in the completion handler.
			this.startTransition();
			Loading.showConnecting();
			WebAPI webAPI = new WebAPI();
			User user = new User(webAPI);
			user.getAgeLimit();
			webAPI.connect(Constant.Net.kAPIURL, null, new Action<int, Dictionary<string, object>, byte[]>(this.onGetAgeLimitCompleted), new Action<int, string, Dictionary<string, object>>(this.onGetAgeLimitErrorOccured));
		}

		private void onGetAgeLimitCompleted(int code, Dictionary<string, object> result, byte[] raw)
		{
			Loading.hide();
			this.endTransition();
		}

		private void onGetAgeLimitErrorOccured(int code, string error, Dictionary<string, object> result)
		{
			Loading.hide();
			base.StartCoroutine(this.waitSignal(new WaitLoadLevelSignal(), new Action(() => 
			{
				// The OK button retries the same request; the other button leaves without
				// reopening the shop.
				this.openDialog(TwoButtonDialog.moniker, () => 
				{
					TwoButtonDialog twoButtonDialog = SceneBase<TwoButtonDialog>.instance();
					twoButtonDialog.setTitle(Language.text(7));
					twoButtonDialog.setText(Language.text(8));
					twoButtonDialog.onOK += delegate(MonoBehaviour o)
					{
						this.connectGetAgeLimit();
					};
					twoButtonDialog.onNG += delegate(MonoBehaviour o)
					{
						this.exit(false);
					};
					twoButtonDialog.setOKButtonLabel("再通信");
					twoButtonDialog.setNGButtonLabel("戻る");
				});
			})));
		}
		
		private void exit(bool isReopenShop)
		{
			if (isReopenShop)
			{
				// This callback runs once ShopCrystalList is open. The exit callback is attached
				// to that shop so it fires when the shop closes, and only then is this window
				// destroyed.
				this.openDialog(ShopCrystalList.moniker, () => 
				{
					if (this.onExit_ != null)
					{
						SceneBase<ShopCrystalList>.instance().onExit += this.onExit_;
					}
					this.destroySceneObject();
				});
			}
			else
			{
				if (this.onExit_ != null)
				{
					this.onExit_();
				}
				this.destroySceneObject();
			}
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}
		
		public void onOKPressed()
		{
			WebAPI webAPI = new WebAPI();
			User user = new User(webAPI);
			int year;
			int month;
			// A label that does not parse leaves its value at 0, and 0 is what setBirthDay
			// receives.
			int.TryParse(this.year_.text, out year);
			int.TryParse(this.month_.text, out month);
			try
			{
				user.setBirthDay(year, month);
				Loading.showConnecting();
				webAPI.connect(Constant.Net.kAPIURL, null, new Action<int, Dictionary<string, object>, byte[]>(this.onSetAgeCompleted), new Action<int, string, Dictionary<string, object>>(this.onSetAgeErrorOccured));
			}
			catch
			{
				// Reached when setBirthDay or starting the request throws; the player gets an
				// invalid-input message.
				this.openDialog(OneButtonDialog.moniker, () => 
				{
					OneButtonDialog oneButtonDialog = SceneBase<OneButtonDialog>.instance();
					oneButtonDialog.setTitle(Language.text(7));
					oneButtonDialog.setText("入力値が不正です。");
				});
			}
		}
		
		private void onSetAgeCompleted(int code, Dictionary<string, object> result, byte[] raw)
		{
			Loading.hide();
			this.endTransition();
			int value = 0;
			int value2 = 0;
			// Values echoed by the server under yy and mm win; a missing key falls back to what
			// the labels show.
			Dictionary<string, object> dictionary = WebAPI.apiOf(result, "User", "setAge");
			object obj;
			if (dictionary.TryGetValue("yy", out obj))
			{
				value = (int)obj;
			}
			else
			{
				int.TryParse(this.year_.text, out value);
			}
			if (dictionary.TryGetValue("mm", out obj))
			{
				value2 = (int)obj;
			}
			else
			{
				int.TryParse(this.month_.text, out value2);
			}
			ISingleton<SaveData>.instance().setBirthday(value, value2);
			ISingleton<SaveData>.instance().save();
			// The birthday is saved before exit(true) reopens the crystal shop.
			this.exit(true);
		}
		
		private void onSetAgeErrorOccured(int code, string error, Dictionary<string, object> result)
		{
			Loading.hide();
			// The dialog is opened only after WaitLoadLevelSignal fires.
			base.StartCoroutine(this.waitSignal(new WaitLoadLevelSignal(), new Action(() => 
			{
				this.openDialog(OneButtonDialog.moniker, () => 
				{
					OneButtonDialog oneButtonDialog = SceneBase<OneButtonDialog>.instance();
					oneButtonDialog.setTitle(Language.text(7));
					// On 409 the message says the birthday is already set, and OK stores a fixed
					// 2000/1 locally and continues to the shop. Other codes from 400 to 499 report
					// invalid input and anything else a communication error; both only end the
					// transition.
					if (code == 409)
					{
						oneButtonDialog.setText("既に設定済みです。");
						oneButtonDialog.onOK += delegate(MonoBehaviour o)
						{
							ISingleton<SaveData>.instance().setBirthday(2000, 1);
							ISingleton<SaveData>.instance().save();
							this.exit(true);
						};
					}
					else if (code / 100 == 4)
					{
						oneButtonDialog.setText("入力値が不正です。");
						oneButtonDialog.onOK += delegate(MonoBehaviour o)
						{
							this.endTransition();
						};
					}
					else
					{
						oneButtonDialog.setText("通信エラーが発生しました。");
						oneButtonDialog.onOK += delegate(MonoBehaviour o)
						{
							this.endTransition();
						};
					}
				});
			})));
		}
		
		public void onNGPressed()
		{
			this.exit(false);
		}
		
		public void setOnExit(Action onExit)
		{
			this.onExit_ = onExit;
		}
	}
}
