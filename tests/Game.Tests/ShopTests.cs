using System;
using System.Linq;
using game.common;
using game.dialog;
using game.save;
using game.scene.shop;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Gacha, shop and payment; the short checks on a new user (no party yet, so the
	// screens are loaded by name after the boot that created the user and loaded the master data),
	// the longer checks on a user with a party from ui_main, with the mailbox's crystals.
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

		// The banner shows the master data's costs; a draw without the crystals opens the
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

		// A user with a party at ui_main, logged in after the calls and the server state the
		// earlier play left (User.initializeUser ends the tutorial, as in GameRun.partyUser).
		internal static host.Host partyUser(Action<game.net.api.User> calls, Action<server.UserData> held)
		{
			GameRun.newUser();
			var api = new game.net.WebAPI();
			new game.net.api.User(api).initializeUser(1);
			calls(new game.net.api.User(api));
			bool done = false;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => done = true, (c, e, r) => done = true);
			Assert.True(GameRun.until(() => done, 10));
			held(GameRun.server.state.find(SaveData.instance().unique));
			var h = GameRun.boot(true);
			Assert.True(GameRun.reach("title"));
			press(h, "onBeginButtonPressed");
			Assert.True(GameRun.reach("dialog_one_button", 60));
			h.command("click dialog_one_button/okButton_");
			Assert.True(GameRun.reach("dialog_one_button_s", 60));
			h.command("click dialog_one_button_s/okButton_");
			Assert.True(GameRun.reach("ui_main", 60));
			return h;
		}

		private static server.UserData held()
		{
			return GameRun.server.state.find(SaveData.instance().unique);
		}

		// The new user's 50 crystals out of the mailbox (ui_message), back at ui_main.
		private static void receiveCrystals(host.Host h)
		{
			press(h, "onMessageButtonPushed");
			Assert.True(GameRun.reach("ui_message"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_") != null));
			h.command("click ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_");
			Assert.True(GameRun.reach("ui_message_win"));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.reach("ui_miko_getitem_win"));
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_miko_getitem_win")));
			Assert.Equal(50, SaveData.instance().totalCrystal);
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.reach("ui_main"));
		}

		// Waits for a one-button dialog's text and closes it.
		private static void answer(host.Host h, string dialog, string text)
		{
			Assert.True(GameRun.reach(dialog));
			Assert.True(GameRun.until(() => shows(h, dialog + "/textArea_: " + text)), h.command("show"));
			h.command("click " + dialog + "/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains(dialog)));
		}

		// Both tabs list their gachas with the master data's costs (the friend-point one
		// refuses without the points); a crystal draw (begin,
		// doNormal) reveals the doll in gacha_result, back at ui_gacha_top the crystals have
		// fallen and the doll list holds what the server holds.
		[Fact]
		public void GachaDrawRevealsTheDollAndSpendsCrystals()
		{
			var h = GameRun.partyUser();
			receiveCrystals(h);
			press(h, "onGachaPushed");
			GameRun.closeHint(h, "ui_gacha_top");
			Assert.True(GameRun.until(() => shows(h, kBanner + "/oneItemNumParent_: 5") && shows(h, kBanner + "/repeatItemNumParent_: 50")));
			press(h, "onNormalTabButtonPressed");
			Assert.True(GameRun.reach("ui_gacha_top_b"));
			const string fp = "ui_gacha_top_b/scrollViewParent_/bannerPrefab_(Clone)";
			Assert.True(GameRun.until(() => shows(h, fp + "/oneGachaFpButtonParent_/btn_txt/num: 200") && shows(h, fp + "/haveItemSpriteParentList_/2/num_fp: 0")));
			// Without the friend points the game's own check refuses.
			h.command("click " + fp + "/oneGachaFpButtonParent_");
			answer(h, "dialog_one_button_s", "フレンドポイントが不足しています。");
			press(h, "onPremiumTabButtonPressed");
			Assert.True(GameRun.reach("ui_gacha_top"));
			Assert.True(GameRun.until(() => shows(h, kBanner + "/oneItemNumParent_: 5")));

			h.command("click " + kBanner + "/oneGachaButtonParent_");
			Assert.True(GameRun.reach("dialog_two_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_two_button/textArea_: 神晶石を5消費して\\nガチャをまわします\\n\\n50神晶石　→　45神晶石")));
			// The draw is the pool's last row, the rare 5 doll, whose reveal opens with the ssr blink.
			var pool = server.MasterData.kGachaPool;
			var weights = (int[,])pool.Clone();
			try {
				for (int i = 0; i < pool.GetLength(0) - 1; ++i) {
					pool[i, 1] = 0;
				}
				h.command("click dialog_two_button/okButton_");
				Assert.True(GameRun.reach("gacha_result"));
			} finally {
				Array.Copy(weights, pool, weights.Length);
			}
			Assert.Contains(held().units, o => o.sid == 180);
			Assert.Equal(45, SaveData.instance().totalCrystal);
			Assert.Equal(45, held().totalCrystal);
			// Taps skip the reveal's steps; it ends back at the gacha.
			Assert.True(GameRun.press(h, "onBackGroundButtonPressed", () => SceneLoader.names().Contains("ui_gacha_top")));
			Assert.True(GameRun.until(() => shows(h, "ui_resident/itemNumber_/label_: 45")));
			var dolls = game.data.PlayerParam.instance().GetDolls().Select(o => o.data.id_ + ":" + o.extend).OrderBy(o => o);
			Assert.Equal(held().units.Select(o => o.sid + ":" + o.extend).OrderBy(o => o), dolls);
			// A new doll, or an owned one made stronger (its extend).
			Assert.True(held().units.Count == 4 || held().units.Exists(o => o.extend > 0));
		}

		// With AP spent the AP charge first refuses for want of crystals (the game's own
		// check), then, with the mailbox's crystals, buys shop item 108 and fills AP.
		[Fact]
		public void ApChargeSpendsCrystalsAndFillsAp()
		{
			var h = partyUser(user => user.useEnergy(5), u => { });
			Assert.True(GameRun.until(() => shows(h, "ui_resident/leftApNumber_/label_: 15")));
			press(h, "onShopPushed");
			Assert.True(GameRun.reach("shop_top"));
			press(h, "onRecoverAPButtonPushed");
			Assert.True(GameRun.reach("ui_shop_apcharge"));
			press(h, "onOKButtonPressed");
			Assert.True(GameRun.reach("dialog_two_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_two_button/textArea_: 神晶石が不足しています")));
			h.command("click dialog_two_button/ngButton_");
			press(h, "onBackButtonPressed");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_shop_apcharge")));

			press(h, "onMyPagePushed");
			Assert.True(GameRun.reach("ui_main"));
			receiveCrystals(h);
			press(h, "onShopPushed");
			Assert.True(GameRun.reach("shop_top"));
			press(h, "onRecoverAPButtonPushed");
			Assert.True(GameRun.reach("ui_shop_apcharge"));
			press(h, "onOKButtonPressed");
			answer(h, "dialog_one_button", game.common.language.Language.text(11));
			Assert.True(shows(h, "ui_resident/leftApNumber_/label_: 20"));
			Assert.True(shows(h, "ui_resident/itemNumber_/label_: 45"));
			Assert.Equal(45, held().totalCrystal);
			Assert.Equal(45, SaveData.instance().totalCrystal);
		}

		// A full doll box: the gacha button opens the over-capacity dialog, whose
		// [拡張] leads to the shop; a larger doll box, weapon box and a BP item are bought with
		// crystals, and the gacha opens again.
		[Fact]
		public void FullDollBoxLeadsToTheShopWhereSlotsAndBpItemsAreBought()
		{
			var h = partyUser(user => { }, u => {
				while (u.units.Count < 50) {
					u.units.Add(new server.UnitData { id = GameRun.server.state.newId(), sid = 1 });
				}
			});
			receiveCrystals(h);
			press(h, "onGachaPushed");
			Assert.True(GameRun.reach("dialog_three_button"));
			Assert.True(GameRun.until(() => shows(h, "dialog_three_button/textArea_: ドールが所持限界を\\n超えています。\\n\\n所持枠を拡張するか、\\n売却･強化などを行ってください。")), h.command("show"));
			h.command("click dialog_three_button/rightButton_");
			Assert.True(GameRun.reach("shop_top"));

			press(h, "onExtendUnitButtonPushed");
			Assert.True(GameRun.reach("ui_shop_dollframecharge"));
			press(h, "onOKButtonPressed");
			answer(h, "dialog_one_button", "ドール枠を拡大しました");
			Assert.Equal(1, SaveData.instance().maxAddCountUnit);
			Assert.Equal(55, game.data.PlayerParam.instance().getHaveMaxDoll());

			press(h, "onExtendWeaponButtonPushed");
			Assert.True(GameRun.reach("ui_shop_dollframecharge"));
			press(h, "onOKButtonPressed");
			answer(h, "dialog_one_button", "武器枠を拡大しました");
			Assert.Equal(1, SaveData.instance().maxAddCountWeapon);
			Assert.Equal(55, game.data.PlayerParam.instance().getHaveMaxWeapon());

			press(h, "onRecoverBPItemButtonPushed");
			Assert.True(GameRun.reach("ui_shop_bpcharge"));
			Assert.True(GameRun.until(() => shows(h, "ui_shop_bpcharge/scrollView_/scrollItem_(Clone)[1]/product_: BP回復薬(小)")));
			var small = game.data.PlayerParam.instance().GetItemAmount(1);
			h.command("click ui_shop_bpcharge/scrollView_/scrollItem_(Clone)[1]/button_");
			Assert.True(GameRun.reach("ui_shop_dollframecharge"));
			press(h, "onOKButtonPressed");
			answer(h, "dialog_one_button", "BP回復薬(小)を購入しました");
			Assert.Equal(small + 1, game.data.PlayerParam.instance().GetItemAmount(1));
			Assert.Equal(small + 1, held().items[1]);
			Assert.Equal(28, SaveData.instance().totalCrystal);
			Assert.Equal(28, held().totalCrystal);
			Assert.Equal(1, held().unitBoxExt);
			Assert.Equal(1, held().weaponBoxExt);

			press(h, "onBackButtonPressed");
			press(h, "onGachaPushed");
			Assert.True(GameRun.reach("ui_gacha_top"));
		}

		// The age window sets the birthday, the list comes from the shop data, and a purchase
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
			// The second pack, as show names its row.
			const string row = "ui_shop_shinshoseki/scrollParent_/inventoryItemBase_(Clone)[2]";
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

		// With AP full the shop refuses the AP charge with the game's own dialog.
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

		// After login the title has asked for the receipts; the products are the psd rows.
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
