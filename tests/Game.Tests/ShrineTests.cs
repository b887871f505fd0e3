using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.GameRun;

namespace Game.Tests
{
	// The shrine room and the maidens, from the Coach hub (ui_basha).
	public class ShrineTests
	{
		/// <summary>
		/// The shrine room from the Coach hub, the hints of both closed.
		/// </summary>
		static host.Host shrineRoom(host.Host h = null)
		{
			h = h ?? GameRun.partyUser();
			if (!GameRun.until(() => press(h, "onCoachPushed"), 3)) {
				h.load("ui_basha");
			}
			closeHint(h, "ui_basha");
			Assert.True(press(h, "onShrineRoomPressed"));
			closeHint(h, "mikoTopScene");
			Assert.True(GameRun.until(() => text("mikoTopScene/mikoLoveLevelParent_") != "-"));
			return h;
		}

		static server.UserData user
		{
			get { return GameRun.server.state.users.Values.Last(o => !o.isNpc); }
		}

		static string text(string path)
		{
			var go = GameObject.Find(path);
			return go == null ? null : go.GetComponent<UILabel>().text;
		}

		static bool active(string path)
		{
			var go = GameObject.Find(path);
			return go != null && go.activeInHierarchy;
		}

		// The maiden's balloon: its text once written out, the reaction over.
		static string said()
		{
			string last = null;
			GameRun.until(() => {
				var t = text("mikoTopScene/messageLabel_");
				if (!string.IsNullOrEmpty(t)) {
					last = t;
				}
				return last != null && !active("mikoTopScene/balloonParent_");
			}, 10);
			return last;
		}

		// The row of that present in the present list.
		static PresentIconParam present(int id)
		{
			PresentIconParam row = null;
			GameRun.until(() => (row = UnityEngine.Object.FindObjectsOfType<PresentIconParam>().FirstOrDefault(o => o.id_ == id && o.gameObject.activeInHierarchy)) != null);
			return row;
		}

		static GameObject part(Component row, string name)
		{
			return row.transform.FindChild(name).gameObject;
		}

		// The welcome crystals out of the mailbox, through ui_message.
		internal static void receiveCrystals(host.Host h)
		{
			Assert.True(press(h, "onMessageButtonPushed"));
			Assert.True(GameRun.reach("ui_message"));
			Assert.True(GameRun.until(() => GameObject.Find("ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_") != null));
			h.command("click ui_message/scrollViewParent_/messageItemPrefab_(Clone)/receptionButtonParent_");
			Assert.True(GameRun.reach("ui_message_win"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_miko_getitem_win"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_miko_getitem_win")));
			Assert.Equal(50, game.save.SaveData.instance().totalCrystal);
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("ui_main"));
		}

		// The partner at her affection level greets by the time of day and answers a touch
		// with her reaction of that part.
		[Fact]
		public void ShrineRoomShowsThePartnerAndHerTouchReactions()
		{
			var h = shrineRoom();
			Assert.Equal("1", text("mikoTopScene/mikoLoveLevelParent_"));
			Assert.True(active("mikoTopScene/mikoParent_/0"));
			Assert.Contains(said(), new[] { "おはよう。", "こんにちは。", "こんばんは。", "夜更かしはだめだよ。" });
			h.command("click mikoTopScene/mikoParent_/0/tap_sprite02");
			Assert.Equal("もう、くすぐったい！", said());
			h.command("click mikoTopScene/mikoParent_/0/tap_sprite01");
			Assert.Equal("きゃっ、どうしたの？", said());
		}

		// The list shows the stock (a present with none can be bought, not given); a gift
		// raises her to level 2 with a return gift; a bought present is given at once.
		[Fact]
		public void PresentsRaiseAffectionAndBringAReturnGift()
		{
			var h = GameRun.partyUser();
			receiveCrystals(h);
			shrineRoom(h);
			said();
			Assert.True(press(h, "onPresentButtonPressed"));
			closeHint(h, "mikoPresentListWindow");
			PresentIconParam flowers = present(1), sweets = present(2);
			Assert.Equal("花束", part(flowers, "itemName").GetComponent<UILabel>().text);
			Assert.Equal("1", part(part(flowers, "sl").transform, "have_num").GetComponent<UILabel>().text);
			Assert.True(part(flowers, "btn_pass").activeSelf);
			Assert.Equal("0", part(part(sweets, "sl").transform, "have_num").GetComponent<UILabel>().text);
			Assert.False(part(sweets, "btn_pass").activeSelf);
			Assert.True(part(sweets, "btn_buy").activeSelf);
			Assert.Equal(3, (int)sweets.shopData_["stone"]);

			part(flowers, "btn_pass").SendMessage("OnClick");
			Assert.True(GameRun.reach("ui_miko_getitem_win", 15));
			Assert.Equal("サクヤからお返しに鉱石x10をもらいました！", text("ui_miko_getitem_win/messageParent_"));
			Assert.Equal("2", text("mikoTopScene/mikoLoveLevelParent_"));
			Assert.Equal(100, user.amity[1]);
			Assert.Equal(0, user.presentItems[1]);
			Assert.Equal(20, user.materials[1]);
			Assert.Equal(20, game.data.PlayerParam.instance().GetMaterialAmount(1));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_miko_getitem_win")));

			Assert.True(GameRun.until(() => press(h, "onPresentButtonPressed") && SceneLoader.names().Contains("mikoPresentListWindow"), 10));
			// A tap while the list still loads is dropped.
			Assert.True(GameRun.until(() => {
				part(present(2), "btn_buy").SendMessage("OnClick");
				return GameRun.reach("mikoPresentConfWindow", 0.5);
			}, 10));
			Assert.True(press(h, "onYesButtonPressed"));
			Assert.True(GameRun.reach("ui_miko_getitem_win", 15));
			Assert.Equal(200, user.amity[1]);
			Assert.Equal(0, user.presentItems[2]);
			Assert.Equal(47, user.freeCrystal);
			Assert.Equal(47, game.save.SaveData.instance().totalCrystal);
		}

		// The list shows the maidens with their levels; the one chosen in her profile is
		// the partner on the server and in the shrine room.
		[Fact]
		public void PartnerChosenInTheProfileIsShownInTheShrineRoom()
		{
			var h = shrineRoom();
			said();
			Assert.True(press(h, "onMikoListButtonPressed"));
			Assert.True(GameRun.reach("mikoListScene"));
			const string row = "mikoListScene/scrollViewParent_/mikoWakuPrefab_(Clone)[2]";
			Assert.True(GameRun.until(() => h.command("show").Contains(row + "/ui_txt_underline_left/miko_name_txt: ツバキ")));
			Assert.Contains(row + "/ui_txt_underline_left/ui_miko_heart_l/shinai_lv_num: 1", h.command("show"));
			// A tap while the list fades in is dropped.
			Assert.True(GameRun.tap(h, "click " + row + "/leader_w", "mikoDetailScene2"));
			Assert.True(GameRun.until(() => h.command("show").Contains("mikoNameParent_: ツバキ")));
			Assert.True(press(h, "onPartnerButtonPressed"));
			Assert.True(GameRun.reach("dialog_one_button_s"));
			Assert.Equal("ツバキをパートナーにしました。", text("dialog_one_button_s/textArea_"));
			Assert.Equal(2, user.partner);
			h.command("click dialog_one_button_s/okButton_");
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("dialog_one_button_s")));

			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("mikoListScene"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.reach("mikoTopScene"));
			Assert.True(GameRun.until(() => active("mikoTopScene/mikoParent_/1")));
			Assert.False(active("mikoTopScene/mikoParent_/0"));
			Assert.Equal(2, game.data.PlayerParam.instance().getPartnerMikoId());
		}

		// The present's rule: a present with none in stock is refused by the server, the affection
		// unchanged.
		[Fact]
		public void PresentWithNoneInStockIsRefused()
		{
			GameRun.partyUser();
			var api = new game.net.WebAPI();
			new game.net.api.Shrine(api).present(1, 2);
			int code = 0;
			api.connect(game.Constant.Net.kAPIURL, null, (c, r, b) => code = -1, (c, e, r) => code = c);
			Assert.True(GameRun.until(() => code != 0, 10));
			Assert.Equal(402, code);
			Assert.Equal(0, user.amity[1]);
		}

		// The laboratory from the shrine room, its hint closed.
		static host.Host laboratory()
		{
			var h = shrineRoom();
			said();
			Assert.True(press(h, "onLaboratoryButtonPressed"));
			closeHint(h, "ui_miko_labo");
			return h;
		}

		// Taps an object until the window opens (taps are dropped while the screen fades).
		static bool tap(host.Host h, string path, string window)
		{
			return GameRun.until(() => {
				h.command("click " + path);
				return GameRun.reach(window, 0.5);
			}, 10);
		}

		// All four points of a new user are ready; one is harvested into its materials and
		// then waits an hour.
		[Fact]
		public void ReadyLaboratoryPointIsHarvested()
		{
			var h = laboratory();
			Assert.True(Enumerable.Range(0, 4).All(i => active("ui_miko_labo/PointMessageParentList_/" + i)));
			Assert.True(tap(h, "ui_miko_labo/PointButtonParentList_/0", "ui_miko_getitem_win"));
			Assert.Equal("鉱石x3を手に入れました！", text("ui_miko_getitem_win/messageParent_"));
			Assert.Equal(13, user.materials[1]);
			Assert.True(user.fountAt[1] > game.net.ServerTime.current + 59 * 60 * 1000L);
			Assert.True(GameRun.until(() => !active("ui_miko_labo/PointMessageParentList_/0")));
			Assert.True(active("ui_miko_labo/PointMessageParentList_/1"));
		}

		// The harvest's rule: a point not ready yet is not harvested; the alert tells the time left.
		[Fact]
		public void PointNotReadyShowsTheRemainingTime()
		{
			var h = laboratory();
			Assert.True(tap(h, "ui_miko_labo/PointButtonParentList_/2", "ui_miko_getitem_win"));
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(tap(h, "ui_miko_labo/PointButtonParentList_/2", "ui_miko_labo_alert"));
			Assert.Equal("あと 59 分後に\n入手できます", text("ui_miko_labo_alert/dialogTextParent_"));
			Assert.Equal(13, user.materials[3]);
			Assert.True(press(h, "onBackButtonPressed"));
			Assert.True(GameRun.until(() => !SceneLoader.names().Contains("ui_miko_labo_alert")));
		}

		// Taps the notebook's row of that id until the list shows the title.
		static void pick(host.Host h, int id, string title)
		{
			Assert.True(GameRun.until(() => {
				var row = UnityEngine.Object.FindObjectsOfType<IconParam>().FirstOrDefault(o => o.id_ == id && o.name == "leader_w" && o.gameObject.activeInHierarchy);
				if (row != null) {
					row.gameObject.SendMessage("OnClick");
				}
				return GameRun.until(() => h.command("show").Contains("scenario_title: " + title), 0.5);
			}, 10), title);
		}

		// Plays the chosen episode to its first line, skips it and is back at the notebook.
		static void play(host.Host h, int id, string line)
		{
			Assert.True(GameRun.until(() => {
				var row = UnityEngine.Object.FindObjectsOfType<IconParam>().FirstOrDefault(o => o.id_ == id && o.name == "leader_w" && o.gameObject.activeInHierarchy);
				if (row != null) {
					row.gameObject.SendMessage("OnClick");
				}
				return GameRun.reach("adventure", 0.5);
			}, 10));
			Assert.True(GameRun.until(() => {
				h.command("press onMessageButtonPressed");
				return GameRun.until(() => h.command("show").Contains(line), 1);
			}, 15), line);
			Assert.True(press(h, "onSkipButtonPressed"));
			Assert.True(GameRun.reach("mikoScenarioListScene"));
		}

		// After the first main quest and Sakuya's side story are cleared, the notebook lists
		// them as chapter, story and episode, plays each and comes back.
		[Fact]
		public void NotebookReplaysTheClearedStories()
		{
			var h = GameRun.partyUser();
			// What the two clears left (ClearResult saves the progress the server keeps).
			foreach (var q in new[] { 1, 30101 }) {
				user.progress[q] = "cleared";
				game.common.ISingleton<game.save.QuestProgress>.instance().setProgress(q, game.data.types.QuestStatus.kCleared);
			}
			shrineRoom(h);
			said();
			Assert.True(press(h, "onMikoNoteButtonPressed"));
			Assert.True(GameRun.reach("mikoScenarioListScene"));
			pick(h, -1, "エピソード２");
			Assert.True(press(h, "onBackButtonPressed"));
			pick(h, 0, "第一章　始まりの森");
			pick(h, 0, "エピソード１");
			Assert.DoesNotContain("エピソード２", h.command("show"));
			play(h, 0, "（第1章 第1話 1）");

			Assert.True(press(h, "onSubScenarioButtonPressed"));
			Assert.True(GameRun.until(() => h.command("show").Contains("scenario_title: サブシナリオ【サクヤ】")));
			pick(h, 1, "外伝 第一話");
			pick(h, 1, "エピソード２");
			play(h, 1, "（外伝 B 1）");
			Assert.True(GameRun.until(() => h.command("show").Contains("scenario_title: プロローグ")));
		}
	}
}
