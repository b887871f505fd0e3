/*
 * Confirms spending crystals on shop entry 108 and reports the outcome through onOK and onNG. The
 * price comes from the cached shop definitions, and refresh shows the crystals before and after.
 * Too few crystals leads to the crystal shop, or the age window when no birthday is saved, if
 * ShopTop exists; otherwise it changes scene to ShopTop. A successful purchase saves the new
 * crystal counts, clears the AP timer and fires onOK before the window is destroyed; any failure
 * shows an error dialog wired to onNG.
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
	using game.scene.main;
	using game.util;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	public class ShopApCharge : SceneBase<ShopApCharge>
	{
		[SerializeField]
		private UILabel price_;
		
		[SerializeField]
		private UILabel beforestone_;
		
		[SerializeField]
		private UILabel afterstone_;
		
		/// <summary>
		/// True from the moment a request starts until either of its callbacks runs; both buttons
		/// ignore presses meanwhile.
		/// </summary>
		private bool isConnecting_;
		
		private int priceCrystal_;
		
		private int shopId_;
		
		public event Action<MonoBehaviour> onOK;
		
		public event Action<MonoBehaviour> onNG;
		
		public static readonly SceneName moniker = (SceneName)"ui_shop_apcharge";

		protected override bool isRequireResident
		{
			get
			{
				return false;
			}
		}

		protected override void onStart(Parcels parcels)
		{
			this.priceCrystal_ = 0;
			// Scans the shd array for the entry with id 108. If none matches, price and shop id
			// both stay 0.
			Dictionary<string, object>[] array = (Dictionary<string, object>[])ISingleton<DefineCache>.instance().defines.shops["shd"];
			foreach (Dictionary<string, object> dictionary in array)
			{
				if (dictionary.ContainsKey("id") && (int)dictionary["id"] == 108)
				{
					this.priceCrystal_ = (int)dictionary["stone"];
					this.shopId_ = (int)dictionary["id"];
					break;
				}
			}
			this.refresh();
			this.createButtonGuarderToBack();
			this.createBlackFade();
			this.isConnecting_ = false;
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}
		
		public void onBackButtonPressed()
		{
			// Ignored while a request is in flight, so the window cannot close under a pending
			// callback.
			if (!this.isConnecting_)
			{
				if (this.onNG != null)
				{
					this.onNG(this);
				}
				this.removeDestroySceneObject();
				this.destroySceneObject();
			}
		}
		
		public void onOKButtonPressed()
		{
			if (!this.isConnecting_)
			{
				int totalCrystal = ISingleton<SaveData>.instance().totalCrystal;
				int num = totalCrystal - this.priceCrystal_;
				// Buying goes ahead when the total covers the price; 50 crystals against a price
				// of 50 leaves 0 and connects.
				if (num >= 0)
				{
					this.connect();
				}
				else if (SceneBase<ShopTop>.instance() != null)
				{
					this.openDialog(TwoButtonDialog.moniker, () => 
					{
						TwoButtonDialog twoButtonDialog = SceneBase<TwoButtonDialog>.instance();
						twoButtonDialog.setTitle(Language.text(3));
						twoButtonDialog.setText("神晶石が不足しています");
						twoButtonDialog.setOKButtonLabel("神晶石購入");
						twoButtonDialog.onOK += delegate(MonoBehaviour obj)
						{
							int num2;
							int num3;
							// A saved birthday is required before the crystal list is shown;
							// without one the age window opens instead.
							if (ISingleton<SaveData>.instance().getBirthday(out num2, out num3))
							{
								this.openDialog(ShopCrystalList.moniker, () => 
								{
									SceneBase<ShopCrystalList>.instance().onExit += new Action(this.refresh);
								});
							}
							else
							{
								this.openDialog(ShopAgeWindow.moniker, () => 
								{
								});
							}
						};
					});
				}
				else
				{
					this.openDialog(TwoButtonDialog.moniker, () => 
					{
						TwoButtonDialog twoButtonDialog2 = SceneBase<TwoButtonDialog>.instance();
						twoButtonDialog2.setTitle(Language.text(3));
						twoButtonDialog2.setText("神晶石が不足しています");
						twoButtonDialog2.setOKButtonLabel("ショップへ");
						twoButtonDialog2.onOK += delegate(MonoBehaviour obj)
						{
							// Outside the shop the player is sent to ShopTop by a scene change.
							this.changeScene(ShopTop.moniker, false);
						};
					});
				}
			}
		}
		
		private void openErrorDialog()
		{
			// The transition begun here is ended by the dialog's OK, which also forwards to any
			// onNG subscribers.
			this.startTransition();
			this.openDialog(OneButtonDialog.moniker, () => 
			{
				OneButtonDialog oneButtonDialog = SceneBase<OneButtonDialog>.instance();
				oneButtonDialog.setTitle(Language.text(7));
				oneButtonDialog.setText(Language.text(8));
				oneButtonDialog.setOKButtonLabel(Language.text(2));
				oneButtonDialog.onOK += delegate(MonoBehaviour button)
				{
					this.endTransition();
				};
				if (this.onNG != null)
				{
					oneButtonDialog.onOK += this.onNG;
				}
			});
		}

		private void connectRecoverAP()
		{
			Loading.showConnecting();
			this.isConnecting_ = true;
			WebAPI webAPI = new WebAPI();
			User user = new User(webAPI);
			user.recoverEnergy();
			// This handler checks for code 200 and treats any other code as an error, as the error
			// callback does.
			webAPI.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw)
			{
				Loading.destroy();
				this.isConnecting_ = false;
				if (code == 200)
				{
					// The new AP value is taken from the recoverEnergy result of this same
					// request.
					PlayerParam.instance().setAP(user.result("recoverEnergy"));
					this.openDialog(OneButtonDialog.moniker, () => 
					{
						OneButtonDialog oneButtonDialog = SceneBase<OneButtonDialog>.instance();
						DialogDepthSetter dialogDepthSetter = new DialogDepthSetter();
						// The result dialog's depth is set to 30 with DialogDepthSetter before its
						// text is filled.
						dialogDepthSetter.setup(oneButtonDialog.ngui, 30);
						oneButtonDialog.setTitle(Language.text(3));
						oneButtonDialog.setText(Language.text(11));
						oneButtonDialog.setOKButtonLabel(Language.text(0));
						oneButtonDialog.onOK += delegate(MonoBehaviour button)
						{
							// onOK subscribers run before this window is destroyed and the
							// transition ends.
							if (this.onOK != null)
							{
								this.onOK(this);
							}
							this.removeDestroySceneObject();
							this.destroySceneObject();
							this.endTransition();
						};
					});
				}
				else
				{
					this.openErrorDialog();
				}
			}, delegate(int code, string error, Dictionary<string, object> result)
			{
				Loading.destroy();
				this.isConnecting_ = false;
				this.openErrorDialog();
			});
		}

		private void connect()
		{
			Loading.showConnecting();
			this.isConnecting_ = true;
			WebAPI webAPI = new WebAPI();
			Purchase purchase = new Purchase(webAPI);
			Debug.Log("shopId_:" + this.shopId_);
			purchase.buy(this.shopId_);
			webAPI.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw)
			{
				Loading.destroy();
				this.isConnecting_ = false;
				// The buy result carries the new counts under a and fa, stored as crystal and
				// freeCrystal. They are saved, and then the resident scene's crystal display is
				// updated.
				Dictionary<string, object> dictionary = purchase.result("buy");
				ISingleton<SaveData>.instance().crystal = (int)dictionary["a"];
				ISingleton<SaveData>.instance().freeCrystal = (int)dictionary["fa"];
				ISingleton<SaveData>.instance().save();
				SceneBase<UiResidentScene>.instance().updateCrystal();
				PlayerParam.instance().clearAPTime();
				this.openDialog(OneButtonDialog.moniker, () => 
				{
					OneButtonDialog oneButtonDialog = SceneBase<OneButtonDialog>.instance();
					DialogDepthSetter dialogDepthSetter = new DialogDepthSetter();
					dialogDepthSetter.setup(oneButtonDialog.ngui, 30);
					oneButtonDialog.setTitle(Language.text(3));
					oneButtonDialog.setText(Language.text(11));
					oneButtonDialog.setOKButtonLabel(Language.text(0));
					oneButtonDialog.onOK += delegate(MonoBehaviour button)
					{
						if (this.onOK != null)
						{
							this.onOK(this);
						}
						this.removeDestroySceneObject();
						this.destroySceneObject();
						this.endTransition();
					};
				});
			}, delegate(int code, string error, Dictionary<string, object> result)
			{
				// Any error, whatever its code, ends in the same error dialog.
				Debug.Log("code:" + code);
				Loading.destroy();
				this.isConnecting_ = false;
				this.openErrorDialog();
			});
		}
		
		public void refresh()
		{
			int totalCrystal = ISingleton<SaveData>.instance().totalCrystal;
			// The after value is total minus price; a total of 80 and a price of 50 shows 80
			// before and 30 after.
			int num = totalCrystal - this.priceCrystal_;
			this.price_.text = this.priceCrystal_.ToString();
			this.beforestone_.text = totalCrystal.ToString();
			if (num >= 0)
			{
				this.afterstone_.text = num.ToString();
			}
			else
			{
				// A shortfall is wrapped in NGUI colour tags to show red; 30 crystals against a
				// price of 50 gives [ff0000]-20[-].
				this.afterstone_.text = "[ff0000]" + num.ToString() + "[-]";
			}
		}
	}
}
