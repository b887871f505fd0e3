/*
 * Runs the weapon-crafting work list: six fixed slot rows built from a prefab and filled from a
 * server response whose "ss" array holds one entry per active slot. onStart either uses a "list"
 * parcel from the previous scene or fetches the list first. createWorksList then builds the rows,
 * and startWait either requests a slot extension or fades the rows in. Row buttons call back into
 * this scene by method name, and cancel, finish and extend requests lead to reloading this same
 * scene. kGetList_ keeps the raw response so that it can be forwarded and patched locally.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.dialog;
using game.character;
using game.scene.shop;
using game.data;
using game.common;
using game.common.language;
using game.common.signal;
using game.common.delivery;
using game.scene.coach;
using game.scene.loading;
using game.save;
using game.net.api;
using game.net;
using game.util;
using Weapon = game.character.Weapon;

namespace game.scene.studio
{
	public class UiWeaponWorkListScene : SceneBase<UiWeaponWorkListScene>
	{
		public static readonly SceneName moniker = "ui_weapon_work_list";
		/// <summary>
		/// Set true only while the tutorial view request is in flight, and reset in onStart and in
		/// both tutorial callbacks.
		/// </summary>
		private bool isConnecting_ = false;
		protected override bool isRequireResident { get { return true; } }
		protected override string bgm { get { return "coach"; } }

		protected override void onStart(Parcels parcels)
		{
			// A corrupted smithy cache is logged and ignored so that the scene still opens;
			// setWorksStop later calls clearHistory on the same singleton.
			try {
				ISingleton<SmithyCacheSaveData>.instance().load();
			} catch (DataCorruptedException) {
				Debug.Log("load error");
			}

			Dictionary<string, object> datas = null;
			if (parcels != null) {
				datas = parcels.get("list").obtain<Dictionary<string, object>>(datas);
			}

			isConnecting_ = false;

			// Delivered data skips the network entirely. On both paths setupTutorial runs before
			// createWorksList, and on the fetch path it runs only after a 200 response.
			if (datas == null) {
				connectGetList();
			} else {
				setupTutorial();
				createWorksList(datas);
			}
		}

		protected override void onUpdate()
		{
		}

		private int completeNum_ = 0;
		public void updateWorks()
		{
			completeNum_ ++;
			workComplete_.text = completeNum_.ToString();
		}

		[SerializeField] private UIPanel		scrollView_;
		[SerializeField] private GameObject		scrollItem_;
		[SerializeField] private UILabel		workComplete_;
		[SerializeField] private UILabel		workMax_;

		/// <summary>
		/// Holds the raw getList response: "ss" is the array of slot entries, and "a" is compared
		/// with that array's length in startWait. It is forwarded to UiWeaponMakeScene and edited
		/// in place by setWorksStop.
		/// </summary>
		private Dictionary<string, object> kGetList_;
		/// <summary>
		/// Holds the six rows in slot order, followed by the same components again for each server
		/// entry. A slot with an entry therefore appears twice, and setWorksStop stops at the first
		/// match.
		/// </summary>
		private List<WeaponWorkListItem> works_ = new List<WeaponWorkListItem>();

		protected override void onLeave()
		{
		}

		public void onBackButtonPressed()
		{
			changeScene(CoachTop.moniker, true);
		}

		public void onItemStartButtonPressed(WeaponWorkListItem item)
		{
			playMetaSeYes();
			Parcels p = new Parcels();
			p.add(Parcel.create<Dictionary<string, object>>("list", kGetList_));
			p.add(Parcel.create<int>("listIndex", item.id));
			delivery(UiWeaponMakeScene.moniker, p);
			changeScene(UiWeaponMakeScene.moniker, false);
		}

		/// <summary>
		/// Finishing goes ahead only when the player holds fewer weapons than getHaveMaxWeapon
		/// allows. With room, two sounds play and the server request is sent 0.5 seconds later;
		/// otherwise openWeaponDialog is shown and nothing is sent.
		/// </summary>
		public void onItemEndButtonPressed(WeaponWorkListItem item)
		{
			int wl = PlayerParam.instance().GetWeapons().Count;
			int wc = PlayerParam.instance().getHaveMaxWeapon();
			if (wl < wc) {
				playMetaSe("se_0050", true);
				playMetaSe("sse_0026", true);
				base.StartCoroutine(waitSignal(
					new SecondsSignal(0.5f),
					delegate {
						connectSlotFinish(item.slot);
					}));
			} else {
				openWeaponDialog();
			}
		}

		/// <summary>
		/// Nothing is sent until the confirmation dialog's OK fires. The warning says the materials
		/// used are lost and the planned weapon will not be obtained.
		/// </summary>
		public void onItemCancelButtonPressed(WeaponWorkListItem item)
		{
			playMetaSeYes();
			openDialog(TwoButtonDialog.moniker, delegate {
				TwoButtonDialog distance = TwoButtonDialog.instance();
				distance.setTitle("キャンセル");
				distance.setText("キャンセルを行う場合、製作に使用した素材は\n全て失われ予定されている武器も獲得できません\nキャンセルしますか？");
				distance.onOK += delegate(MonoBehaviour obj) {
					connectSlotCancel(item.slot);
				};
			});
		}

		/// <summary>
		/// Uses the same weapon-capacity check as finishing; with room, the shop charge dialog
		/// opens with type 105 and the row's slot.
		/// </summary>
		public void onItemBoostButtonPressed(WeaponWorkListItem item)
		{
			int wl = PlayerParam.instance().GetWeapons().Count;
			int wc = PlayerParam.instance().getHaveMaxWeapon();
			if (wl >= wc) {
				openWeaponDialog();
			} else {
				playMetaSeYes();
				Parcels p = new Parcels();
				p.add(Parcel.create<int>("type", 105));
				p.add(Parcel.create<int>("slot", item.slot));
				delivery(ShopDollFrameCharge.moniker, p);
				openDialog(ShopDollFrameCharge.moniker);
			}
		}

		/// <summary>
		/// Maps slot 4 to type 106 and slot 5 to type 107, and any other slot sends type 0. Unlike
		/// the boost handler, no slot parcel is delivered.
		/// </summary>
		public void onItemExtendButtonPressed(WeaponWorkListItem item)
		{
			int type = 0;
			if (item.slot == 4)
			{
				type = 106;
			}
			else if (item.slot == 5)
			{
				type = 107;
			}
			Debug.Log("type");
			Debug.Log("slot:" + item.slot);
			Parcels p = new Parcels();
			p.add(Parcel.create<int>("type", type));
			delivery(ShopDollFrameCharge.moniker, p);
			openDialog(ShopDollFrameCharge.moniker);
		}

		/// <summary>
		/// The casts are unchecked, so a response that is missing "ss" or "a", or holds other
		/// types, throws here before any row is shown.
		/// </summary>
		private void createWorksList(Dictionary<string, object> kgetlist)
		{
			kGetList_ = kgetlist;
			Dictionary<string, object>[] datas = (Dictionary<string, object>[])kgetlist["ss"];
			int amount = (int)kgetlist["a"];

			// 初期設定
			List<WeaponWorkListItem> outworks = new List<WeaponWorkListItem>();
			int itemcount = datas.Length;
			List<GameObject> objs = new List<GameObject>();
			// Always builds six inactive rows, however many entries arrived. Slots 0 and 1 take no
			// extra setup, and only slots 4 and 5 get the extend handler.
			for (int i = 0; i < 6; i ++) {
				GameObject item = Instantiate(scrollItem_) as GameObject;
				item.SetActive(false);
				Utility.setLayer(item, scrollView_.transform.gameObject.layer);
				WeaponWorkListItem comp = item.GetComponent<WeaponWorkListItem>();
				UIWidget widget = item.GetComponent<UIWidget>();
				if (comp != null && widget != null)
				{
					comp.setSlotNum(i);
					if (i == 2 || i == 3)
					{
						int slotId = 0;
						if (i == 2) {
							slotId = 10;
						}
						else if (i == 3) {
							slotId = 25;
						}
						comp.setRankSlot(slotId);
					}
					else if (i == 4 || i == 5)
					{
						comp.setMoneySlot(this, "onItemExtendButtonPressed");
					}
					else
					{

					}
					outworks.Add(comp);
					item.transform.parent = scrollView_.transform;
					item.transform.localScale = Vector3.one;
					// Rows stack downward from y = 54 with a 20-unit gap; with a widget height of
					// 100, slot 0 sits at 54, slot 1 at -66 and slot 2 at -186.
					item.transform.localPosition = new Vector3(-138.0f, (54 - ((widget.height + 20) * i)), 0);
				}
				// Added even when the row lacks its components, so objs[n] is always the row for
				// slot n.
				objs.Add(item);
			}

			// 行動予定
			for (int i = 0; i < itemcount; i ++) {
				// Each entry picks its row by "s", so entries may arrive in any order, but a slot
				// outside 0 to 5 throws. The "r" value is a long passed to setModeRunning.
				int slot = (int)datas[i]["s"];
				long t = (long)datas[i]["r"];
				string stt = (string)datas[i]["st"];
				GameObject item = objs[slot];
				Utility.setLayer(item, scrollView_.transform.gameObject.layer);
				WeaponWorkListItem comp = item.GetComponent<WeaponWorkListItem>();
				UIWidget widget = item.GetComponent<UIWidget>();
				if (comp != null && widget != null)
				{
					comp.setOpenStatus();
					// The first two arguments are the entry index, not the slot number.
					comp.setup(
						i, i,
						this, "onItemStartButtonPressed",
						"onItemEndButtonPressed",
						"onItemCancelButtonPressed",
						"onItemBoostButtonPressed"
					);
					// Every entry starts in running mode, and "st" then overrides it: "o" switches
					// to finished and counts toward completeNum_, "e" switches to ready, and "d"
					// or any other value stays running.
					comp.setModeRunning(4, 0, 1, 0, 3, 0, 2, 0, t);

					if (stt == "o") {
						comp.setModeFinished(1, 999, 2, 951, 3, 33, 4, 1);
						completeNum_ ++;
					}
					else if (stt == "d") {
					}
					else if (stt == "e") {
						comp.setModeReady();
					}
					outworks.Add(comp);
				}
			}
			works_ = outworks;

			workComplete_.text = completeNum_.ToString();
			// The maximum shown is the number of entries received, not the six rows built.
			workMax_.text = datas.Length.ToString();
			workComplete_.gameObject.SetActive(true);
			workComplete_.enabled = true;
			workMax_.gameObject.SetActive(true);
			workMax_.enabled = true;

			// 演出
			base.StartCoroutine(startWait(objs, amount, datas.Length));
		}

		/// <summary>
		/// When "a" exceeds the entry count, the first of rows 2 and 3 that is not open gets an
		/// extend request, and the coroutine ends without fading in. For example, with "a" = 3, two
		/// entries and row 2 not open, slot extension is requested for row 2.
		/// </summary>
		private IEnumerator startWait(List<GameObject> objs, int amount, int itemcount)
		{
			if (amount > itemcount) {
				int diff = amount - itemcount;
				for (int i = 0; i < diff; i ++) {
					WeaponWorkListItem itcmp = objs[2].GetComponent<WeaponWorkListItem>();
					if (!itcmp.isOpen) {
						connectSlotExtend(itcmp.slot);
						yield break;
					}
					itcmp = objs[3].GetComponent<WeaponWorkListItem>();
					if (!itcmp.isOpen) {
						connectSlotExtend(itcmp.slot);
						yield break;
					}
				}
			}

			yield return base.StartCoroutine(
				fadeInObjects(objs,
					new Vector2(200.0f, 0.0f),
					0.2f, 0.5f, 0.1f
				)
			);
			NGUITools.UpdateWidgetCollider(scrollView_.gameObject);
		}

		/// <summary>
		/// Resets the slot's row to ready, clears its cache history and patches the cached response
		/// at the same index to "r" = 0 and "st" = "e". This lets a later forward show the slot as
		/// ready; indices beyond the response's length are skipped.
		/// </summary>
		private void setWorksStop(int slot)
		{
			for (int i = 0; i < works_.Count; i ++) {
				if (works_[i].slot == slot) {
					ISingleton<SmithyCacheSaveData>.instance().clearHistory(slot);
					works_[i].setModeReady();
					Dictionary<string, object>[] datas = (Dictionary<string, object>[])kGetList_["ss"];
					if (i < datas.Length)
					{
						datas[i]["r"] = 0L;
						datas[i]["st"] = "e";
					}
					break;
				}
			}
		}

		/// <summary>
		/// getList is called on the wrapper before connect, and its result is read back by name.
		/// Any failure opens the error dialog with fatality true, whose OK leaves for the coach top
		/// scene.
		/// </summary>
		private void connectGetList()
		{
			WebAPI api = new WebAPI();
			Smithy cpi = new Smithy(api);
			cpi.getList();
			Loading.showConnecting();
			api.connect(Constant.Net.kAPIURL, null, 
				(int code, Dictionary<string, object> result, byte[] raw) => {
					Loading.destroy();
					if (code == 200) {
						setupTutorial();
						createWorksList(cpi.result("getList"));
					} else {
						connectErrorDialog(true);
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					Loading.destroy();
					connectErrorDialog(true);
				});
		}

		/// <summary>
		/// On success the slot is reset locally and this scene reloads. On failure the non-fatal
		/// error dialog is shown and the scene stays as it is.
		/// </summary>
		private void connectSlotCancel(int slot)
		{
			WebAPI api = new WebAPI();
			Smithy cpi = new Smithy(api);
			cpi.cancel(slot);
			Debug.Log("cancel");
			Loading.showConnecting();
			api.connect(Constant.Net.kAPIURL, null,
					(int code, Dictionary<string, object> result, byte[] raw) => {
					Loading.destroy();
					if (code == 200) {
						setWorksStop(slot);
						changeScene(moniker, true);
					} else {
						connectErrorDialog(false);
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					Loading.destroy();
					connectErrorDialog(false);
				});
		}

		/// <summary>
		/// On success the server's "i" and "wi" are added as an owned weapon, and a sound is chosen
		/// by rarity: rare_ 3 or below plays sse_0027, 4 plays sse_0028, and anything higher plays
		/// sse_0029. The detail window is then found by a GameObject named after its moniker, and
		/// its back callback reloads this scene.
		/// </summary>
		private void connectSlotFinish(int slot)
		{
			WebAPI api = new WebAPI();
			Smithy cpi = new Smithy(api);
			cpi.terminate(slot);
			Debug.Log("finish");
			Loading.showConnecting();
			api.connect(Constant.Net.kAPIURL, null,
					(int code, Dictionary<string, object> result, byte[] raw) => {
					Loading.destroy();
					if (code == 200) {
						Dictionary<string, object> r = cpi.result("terminate");
						long uniqid = (long)r["i"];
						int weaponid = (int)r["wi"];
						PlayerParam.instance().addWeapon(uniqid, weaponid);
						Weapon weapon = new Weapon(weaponid);
						string rareSe = string.Empty;
						if (weapon.data.rare_ <= 3) {
							rareSe = "sse_0027";
						}
						else if (weapon.data.rare_ <= 4) {
							rareSe = "sse_0028";
						}
						else {
							rareSe = "sse_0029";
						}
						playMetaSe(rareSe, true);
						playMetaSe("sse_0030", true);
						playMetaSe("sse_0024", true);
						setWorksStop(slot);
						Parcels parcels = new Parcels();
						parcels.add(Parcel.create<Weapon>("selectWeapon", weapon));
						delivery(UiWeaponDetailWindow.moniker, parcels);
						openDialog(UiWeaponDetailWindow.moniker, 
							delegate {
							var go = GameObject.Find(UiWeaponDetailWindow.moniker.name);
							var scene = go.GetComponent<UiWeaponDetailWindow>();
							scene.setCallbackBack(() => changeScene(moniker, true));
						} );
					} else {
						connectErrorDialog(false);
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					Loading.destroy();
					connectErrorDialog(false);
				});
		}

		/// <summary>
		/// Unlike cancel and finish, success only resets the slot locally and does not reload the
		/// scene.
		/// </summary>
		private void connectSlotBoost(int slot)
		{
			WebAPI api = new WebAPI();
			Smithy cpi = new Smithy(api);
			cpi.terminateForce(slot);
			Loading.showConnecting();
			api.connect(Constant.Net.kAPIURL, null,
					(int code, Dictionary<string, object> result, byte[] raw) => {
					Loading.destroy();
					if (code == 200) {
						setWorksStop(slot);
					} else {
						connectErrorDialog(false);
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					Loading.destroy();
					connectErrorDialog(false);
				});
		}

		/// <summary>
		/// A 200 shows the workbench-opened message and a non-200 shows the generic error, and both
		/// reload this scene on OK. A transport failure shows the non-fatal error with no reload.
		/// </summary>
		private void connectSlotExtend(int slot)
		{
			WebAPI api = new WebAPI();
			Smithy cpi = new Smithy(api);
			cpi.extend(slot);
			Loading.showConnecting();
			api.connect(Constant.Net.kAPIURL, null,
					(int code, Dictionary<string, object> result, byte[] raw) => {
					Loading.destroy();
					if (code == 200) {
						openDialog(OneButtonDialogS.moniker, delegate {
							OneButtonDialogS distance = OneButtonDialogS.instance();
							distance.setTitle(Language.text(3));
							distance.setText("ランクアップにより\n作業台が1台開放されました！");
							distance.setOKButtonLabel(Language.text(2));
							distance.onOK += delegate(MonoBehaviour obj) {
								changeScene(moniker, true);
							};
						} );
					} else {
						openDialog(OneButtonDialog.moniker, delegate {
							OneButtonDialog d = OneButtonDialog.instance();
							d.setTitle(Language.text(7));
							d.setText(Language.text(8));
							d.setOKButtonLabel(Language.text(2));
							d.onOK += delegate(MonoBehaviour obj) {
								changeScene(moniker, true);
							};
						} );
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					Loading.destroy();
					connectErrorDialog(false);
				});
		}

		/// <summary>
		/// With fatality true the OK button returns to the coach top scene; with false no OK
		/// handler is attached.
		/// </summary>
		private void connectErrorDialog(bool fatality)
		{
			openDialog(OneButtonDialog.moniker,	delegate {
				OneButtonDialog d = OneButtonDialog.instance();
				d.setTitle(Language.text(7));
				d.setText(Language.text(8));
				d.setOKButtonLabel(Language.text(2));
				if (fatality) {
					d.onOK += delegate(MonoBehaviour obj) {
						onBackButtonPressed();
					};
				}
			} );
		}

		#region Tutorial
		private int	kTutorialId = 5;
		private static Action			blf = null;

		/// <summary>
		/// isConnecting_ stays true from the request until a level-load wait completes, on both
		/// paths. The tutorial save data is updated and saved only on success, and the explanation
		/// dialog is raised to depth 40.
		/// </summary>
		private void setupConnectTutorial()
		{
			// MessageBoxが表示されないから1フレーム待つ
			StartCoroutine(waitSignal(new FrameSignal(1), delegate {
				Loading.showConnecting();
				isConnecting_ = true;
				connectTutorial(delegate {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate {
						Loading.destroy();
						isConnecting_ = false;
						ISingleton<TutorialSaveData>.instance().updateNewTutorial(moniker);
						ISingleton<TutorialSaveData>.instance().save();
						openDialog(OneButtonDialog.moniker, delegate {
							string dialogText = "所持している素材を使って" +
								"\n新しい[ff0000]武器を製作[-]できます。" +
								"\n\nレアリティの高い武器は、" +
								"\n[ff0000]強力な必殺技[-]を持っています。" +
								"\n\nさまざまな量・種類の組み合わせで" +
								"\n武器製作に挑戦してみましょう！";
							OneButtonDialog distance = OneButtonDialog.instance();
							distance.setTitle("武器製作");
							distance.setText(dialogText);
							distance.setOKButtonLabel(Language.text(2));
							var depth = new DialogDepthSetter();
							depth.setup(distance.ngui, 40);
						});
					}));
				}, delegate(string error) {
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate {
						Loading.destroy();
						isConnecting_ = false;
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		/// <summary>
		/// Any success response, whatever its code, runs resutlFunc if one is given. An error maps
		/// its code through Tutorial.getErrorData and falls back to the generic text.
		/// </summary>
		private void connectTutorial(Action resutlFunc, Action<string> errorFunc)
		{
			WebAPI api = new WebAPI();
			Tutorial cpi = new Tutorial(api);
			cpi.view(kTutorialId);
			api.connect(Constant.Net.kAPIURL, null, 
					(int code, Dictionary<string, object> result, byte[] raw) => {
					if (resutlFunc != null) {
						resutlFunc();
					}
				}, (int code, string error, Dictionary<string, object> result) => {
					string errorText = string.Empty;
					if (Tutorial.getErrorData.ContainsKey(code)) {
						errorText = Tutorial.getErrorData[code];
					} else {
						errorText = Language.text(8);
					}
					errorFunc(errorText);
				});
		}

		/// <summary>
		/// Runs only when the save data reports this scene's tutorial as new.
		/// </summary>
		private void setupTutorial()
		{
			if (ISingleton<TutorialSaveData>.instance().getNewTutorial(moniker)) {
				setupConnectTutorial();
			}
		}
		#endregion
	}
}
