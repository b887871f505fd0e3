using System.Linq;
using game.common;
using game.dialog;
using game.save;
using game.scene.shop;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// J42-J46: gacha, shop and payment, on a new user (no party yet, so the screens are loaded by
	// name after the boot that created the user and loaded the master data).
	public class ShopTests
	{
		private const string kBanner = "ui_gacha_top/scrollViewParent_/bannerPrefab_(Clone)";

		// A new user, logged in; the game then waits in the tutorial.
		private static host.Host newUser()
		{
			var h = GameRun.boot();
			Assert.True(GameRun.reach("title"));
			GameRun.until(() => h.command("press onBeginButtonPressed") == string.Empty, 10);
			Assert.True(GameRun.reach("dialog_three_button"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("ui_tuto_nameentry", 60));
			return h;
		}

		private static server.UserData user()
		{
			return GameRun.server.state.users.Values.Last();
		}

		private static bool shows(host.Host h, string line)
		{
			return h.command("show").Split('\n').Contains(line);
		}

		// A press once the scene takes it (not while it fades in).
		private static void press(host.Host h, string handler)
		{
			Assert.True(GameRun.until(() => h.command("press " + handler) == string.Empty, 10));
		}

		private static void open(string scene)
		{
			Application.LoadLevel(scene);
			Assert.True(GameRun.reach(scene));
		}

		// J42: the banner shows the master data's costs; a draw without the crystals opens the
		// shop dialog and draws nothing.
		[Fact]
		public void GachaWithTooFewCrystalsOpensTheShopDialog()
		{
			var h = newUser();
			open("ui_gacha_top");
			// The first visit's guide dialog.
			Assert.True(GameRun.reach("dialog_one_button"));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.until(() => shows(h, kBanner + "/oneItemNumParent_: 5") && shows(h, kBanner + "/repeatItemNumParent_: 50")));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button")));

			h.command("click " + kBanner + "/oneGachaButtonParent_");
			Assert.True(GameRun.reach("dialog_two_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_two_button/textArea_: 神晶石が不足しています。")));
			Assert.Empty(user().units);
			Assert.Equal(0, SaveData.instance().totalCrystal);
		}

		// J43: the age window sets the birthday, the list comes from the shop data, and a purchase
		// ends unpaid through the store stand-in with the crystals as they were.
		[Fact]
		public void CrystalPurchaseEndsUnpaid()
		{
			var h = newUser();
			open("shop_top");
			press(h, "onCrystalButtonPushed");
			Assert.True(GameRun.reach("shop_age_win"));
			press(h, "onOKPressed");
			Assert.True(GameRun.reach("ui_shop_shinshoseki"));
			int year, month;
			Assert.True(SaveData.instance().getBirthday(out year, out month));
			Assert.Equal(year, user().birthYear);
			const string row = "ui_shop_shinshoseki/scrollParent_/inventoryItemBase_(Clone)";
			Assert.True(GameRun.until(() => shows(h, row + "/title_: 神晶石50個") && shows(h, row + "/omake_: (50個＋おまけ5個)")));

			string error = null;
			System.Action<payment.Receipt, payment.Payment.State, string> onError = (r, s, m) => error = s + " " + m;
			var paym = game.payment.PaymentSystem.instance();
			paym.errorOccursEvent += onError;
			try {
				h.command("click " + row + "/button_");
				Assert.True(GameRun.until(() => error != null, 5));
			} finally {
				paym.errorOccursEvent -= onError;
			}
			Assert.Equal("kRequestPurchase not valid", error);
			Assert.Equal(0, SaveData.instance().crystal);
			Assert.Equal(0, SaveData.instance().freeCrystal);
			Assert.Equal(0, user().crystal);
			Assert.Equal(0, user().freeCrystal);
			// The list takes taps again once the refusal has cleared its lock, and closes.
			Assert.True(GameRun.until(() => h.command("press onBackButtonPushed") == string.Empty
				&& GameRun.until(() => !SceneLoader.names().Contains("ui_shop_shinshoseki"), 0.2)));
		}

		// J44: with AP full the shop refuses the AP charge with the game's own dialog.
		[Fact]
		public void ApChargeWithFullApIsRefused()
		{
			var h = newUser();
			open("shop_top");
			press(h, "onRecoverAPButtonPushed");
			Assert.True(GameRun.reach("dialog_one_button_s"));
			Assert.True(GameRun.until(() => shows(h, "dialog_one_button_s/textArea_: APが減っていません\\n")));
			Assert.DoesNotContain("ui_shop_apcharge", SceneLoader.names());
		}

		// [dialogs]: a dialog opened through openDialog shows its text and runs onOK on its button.
		[Fact]
		public void OpenDialogShowsItsTextAndRunsOnOK()
		{
			var h = newUser();
			open("shop_top");
			int pressed = 0;
			SceneBase<ShopTop>.instance().openDialog(TwoButtonDialog.moniker, () => {
				var dialog = TwoButtonDialog.instance();
				dialog.setText("テスト");
				dialog.onOK += o => ++pressed;
			});
			Assert.True(GameRun.reach("dialog_two_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_two_button/textArea_: テスト")));
			h.command("click dialog_two_button/okButton_");
			Assert.Equal(1, pressed);
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_two_button")));
		}

		// J46: after login the title has asked for the receipts; the products are the psd rows.
		[Fact]
		public void PaymentAfterLoginHasTheShopProducts()
		{
			newUser();
			Assert.NotNull(game.payment.PaymentObserver.instance());
			var products = new game.payment.CustomPaymentHandler().getProducts();
			Assert.Equal(new[] { "and_crystal_010", "and_crystal_050" }, products.Keys.OrderBy(k => k).ToArray());
			Assert.Equal(120, products["and_crystal_010"]);
			Assert.Empty(game.payment.PaymentSystem.instance().getReceipts());
		}
	}
}
