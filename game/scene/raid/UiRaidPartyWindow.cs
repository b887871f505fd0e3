/*
 * Shows the player's parties one at a time as horizontally sliding pages. Each page is filled with
 * leader and friend skills, doll icons, total HP and attack, and the equipped summon beast, and a
 * row of dots marks the party shown. moveLeft and moveRight change selected_ and animate the
 * slide, guarded by isAnimation_. The start button either begins a new raid with startBattle or,
 * when a raid id came in the parcels, fetches BP and opens UiRaidBpSelect. The back button sends
 * the quest id, raid id and raid list index back to the friend window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.signal;
using game.common.scene;
using game.common.language;
using game.util;
using game.data;
using game.character;
using game.dialog;
using game.scene.doll;
using game.scene.quest;
using game.scene.loading;
using game.scene.main;
using game.scene.battle2;
using game.common.delivery;

namespace game.scene.raid {
	public class UiRaidPartyWindow : SceneBase<UiRaidPartyWindow> {
		/// <summary>
		/// Quest, raid and list-index values read from the parcels; a raid id of zero or less means
		/// no raid exists yet, which decides what the start button does.
		/// </summary>
		private int selectedQuestId_ = 0;
		private long selectedRaidId_ = 0;
		private int raidListIndex_ = 0;
		private Kajitama selectedFriendDoll_;

		#region Instance
		public static readonly SceneName moniker = (SceneName)"ui_raid_party";
		protected override bool isRequireResident {
			get {
				return true;
			}
		}
		#endregion Instance

		#region Field
		/// <summary>
		/// The party view.
		/// </summary>
		[SerializeField]
		private UIPanel partyView_;
		/**
		 * 武器タイプアイコン
		 */
		[SerializeField]
		private WeaponTypeIcon weaponIcon_;
		/**
		 * 生成するパーティアイテムベースオブジェクト
		 */
		[SerializeField]
		private GameObject itemBase_;
		/**
		 * 選択中のパーティのマーク
		 */
		[SerializeField]
		private UI2DSprite selectedMark_;
		/**
		 * 切り替えアローオブジェクト
		 */
		[SerializeField]
		private GameObject arrow_;
		/**
		 * 生成したパーティリスト
		 */
		private List<Transform> parties_;
		/**
		 * パーティ名ラベル
		 */
		[SerializeField]
		private UILabel partyName_;
		/**
		 * ボタンテキストラベル
		 */
		[SerializeField]
		private UILabel startTxt_;

		/// <summary>
		/// Index of the party page shown; it starts as the player's in-use party id and is used
		/// directly as an index into the party and dot lists.
		/// </summary>
		private int selected_;
		/// <summary>
		/// True while move runs; the scroll methods ignore presses until it clears.
		/// </summary>
		private bool isAnimation_;

		private List<UI2DSprite> selectedMarks_;
		#endregion Field

		#region MonoBehaviour functions
		protected override void onStart(Parcels parcels) {
			// Without parcels the window falls back to quest 1 and raid id -1, so the start button
			// will begin a new raid.
			if(parcels == null) {
				selectedQuestId_ = 1;
				selectedRaidId_ = -1;
				selectedFriendDoll_ = null;
			} else {
				var p = parcels.get("questID");
				this.selectedQuestId_ = p.obtain(1);	// universal

				p = parcels.get("raidID");
				this.selectedRaidId_ = p.obtain(-1L);

				p = parcels.get("raidList");
				this.raidListIndex_ = p.obtain(0);		// index of raid list widget.

				p = parcels.get("friendDoll");
				this.selectedFriendDoll_ = p.obtain<Kajitama>(null);

				Debug.Log("selectedQuestId_:" + selectedQuestId_);
			}

			// Only a new raid replaces the start label's text; otherwise the label keeps its
			// inspector text.
			if(this.selectedRaidId_ <= 0) {
				startTxt_.text = "出発";
			}

			parties_ = new List<Transform>();
			List<game.data.PlayerPartyData> parties = PlayerParam.instance().GetParties();
			Transform parent = this.partyView_.transform;

			selected_ = PlayerParam.instance().GetUsePartyID();
			foreach(var party in parties) {
				GameObject clone = UnityEngine.Object.Instantiate(this.itemBase_) as GameObject;
				PartyListItem item = clone.GetComponent<PartyListItem>();

				List<long> dolls = party.getDollIDs();

				Transform cTransform = clone.transform;

				parties_.Add(cTransform);

				Utility.setLayer(clone, parent.gameObject.layer);
				cTransform.parent = parent;
				// Every page starts off-screen at x = 640; only the selected one is moved to the
				// centre after the loop.
				cTransform.localPosition = new Vector3(640.0f, 0.0f, 0.0f);
				cTransform.localScale = Vector3.one;
				
				// リーダースキルのセット.
				var leader = PlayerParam.instance().GetDolls().Find(delegate(Kajitama o) {
					// The first doll id is taken as the leader; if no owned doll matches, both
					// leader skill texts show "-".
					return o.id == dolls[0];
				});
				if(leader != null) {
					item.setLeaderSkill(leader.passiveSkill.name, leader.passiveSkill.text);
				} else {
					item.setLeaderSkill("-","-");
				}

				// フレンドスキルのセット.
				if(selectedFriendDoll_ != null) {
					item.setFriendSkill(selectedFriendDoll_.passiveSkill.name, selectedFriendDoll_.passiveSkill.text);
				} else {
					item.setFriendSkill("-","-");
				}

				int hp		= 0;
				int attack	= 0;
				int unit	= 0;

				var iconSetter = new DollIconSetter();
				var dataIds    = new List<int>();
				// The first pass collects the master data ids of the owned dolls, so setupIconMap
				// can prepare their icons before any slot is filled.
				foreach(long id in dolls) {
					Kajitama doll = PlayerParam.instance ().GetDolls ().Find (delegate(Kajitama o) {
						return o.id == id;
					});
					if(doll != null) {
						dataIds.Add(doll.data.id_);
					}
				}
				iconSetter.setupIconMap(createSceneTexture2d, dataIds);

				foreach (long id in dolls) {
					Kajitama doll = PlayerParam.instance ().GetDolls ().Find (delegate(Kajitama o) {
						return o.id == id;
					});
					// The second pass fills slots 0 upward in party order; a doll id with no match
					// still gets its slot but adds nothing to the HP and attack totals.
					item.setUnit (unit, doll, onPartyDollIconButtonHoldPressed);
					if(doll != null) {
						hp += doll.maxHP;
						attack += doll.attack;
					}
					unit++;
				}
				// フレンドをセットする.
				item.setUnit (5, selectedFriendDoll_, null);

				SummonBeastData beast = PlayerParam.instance().getSummonBeast(party.summonBeast_);
				if(beast != null) {
					// The player's beast record points into the master summon data by beastId,
					// which supplies the name, cost and text.
					var baseBeast = MasterParam.instance().GetMasterSummonData()[beast.beastId];
					item.setBeast (baseBeast.name, baseBeast.conditionCost.ToString(), baseBeast.text);
					item.setSummonBeastIcon(createTexAndSprite, beast);
				} else {
					item.setBeast ("装備無し", "ー", string.Empty);
					item.setSummonBeastIcon(createTexAndSprite, null);
				}

				item.setParameter (hp, attack);

			}

			// Centres the selected page; selected_ must be a valid index into both lists or this
			// throws.
			parties_ [selected_].localPosition = Vector3.zero;

			partyName_.text = parties [selected_].name_;

			selectedMarks_ = new List<UI2DSprite> ();
			if(this.selectedMark_ != null) {
				Vector3 center = selectedMark_.transform.localPosition;
				selectedMarks_.Add (selectedMark_);
				// Dots are spaced 40 apart, starting left of the original mark: with 5 parties and
				// the mark at x = 0, they go to -80, -40, 0, 40 and 80.
				float pos = center.x - 40 * (parties_.Count >> 1);
				selectedMark_.transform.localPosition = new Vector3 (pos, center.y, center.z);
				selectedMark_.color = Color.gray;
				pos += 40.0f;

				for (int i = 1; i < parties_.Count; ++i) {
					GameObject clone = UnityEngine.Object.Instantiate (this.selectedMark_.gameObject) as GameObject;
					clone.transform.parent = selectedMark_.transform.parent;
					clone.transform.localPosition = new Vector3 (pos, center.y, center.z);
					clone.transform.localScale = Vector3.one;
					UI2DSprite sprite = clone.GetComponent<UI2DSprite> ();
					sprite.color = Color.gray;
					selectedMarks_.Add (sprite);
					pos += 40.0f;
				}

				// Only the selected party's dot is white; the rest stay gray.
				this.selectedMarks_ [selected_].color = Color.white;
			}

			// The arrow is shown only when there is another party to scroll to.
			arrow_.SetActive (parties_.Count > 1);

			createButtonGuarderToBack();
			createBlackFade();
		}

		protected override void onUpdate() {
		}

		protected override void onLeave()
		{
		}
		#endregion MonoBehaviour functions

		/**
		 * 左にスクロールします.
		 */
		public void moveLeft() {
			if(isAnimation_) {
				return;
			}

			// Wraps to the first party after the last: with 3 parties, selected 2 gives 0.
			int now 	= (selected_ + 1) % parties_.Count;

			// Before the slide, the next page is set at +640, the current one at 0 and the rest at
			// -640, so they are out of view.
			for (int i = 0; i < parties_.Count; ++i) {
				if(i == now) {
					parties_ [i].localPosition = new Vector3 (640.0f, 0.0f, 0.0f);
				} else if(i != selected_) {
					parties_ [i].localPosition = new Vector3 (-640.0f, 0.0f, 0.0f);
				}
				else {
					parties_ [i].localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
				}
			}

			StartCoroutine (this.move (-1.0f, 1.0f, selected_, now));

			// ドットの色を変更する.//
			if (selected_ >= 0 && selectedMarks_.Count > selected_) {
				selectedMarks_ [selected_].color = Color.gray;
			}
			if (now >= 0 && selectedMarks_.Count > now) {
				selectedMarks_ [now].color = Color.white;
			}

			// selected_ changes at once while the slide is still running; isAnimation_ keeps a
			// second press from starting from this half-moved state.
			selected_ = now;
		}

		/**
		 * 右にスクロールします.
		 */
		public void moveRight() {
			if(isAnimation_) {
				return;
			}

			// Adding the count keeps the value non-negative before the modulo: with 3 parties,
			// selected 0 gives 2.
			int now 	= (selected_ + parties_.Count - 1) % parties_.Count;

			for (int i = 0; i < parties_.Count; ++i) {
				if(i == now) {
					// Mirror of moveLeft: the next page waits at -640 and the view slides the
					// other way.
					parties_ [i].localPosition = new Vector3 (-640.0f, 0.0f, 0.0f);
				} else if(i != selected_) {
					parties_ [i].localPosition = new Vector3 (640.0f, 0.0f, 0.0f);
				}
				else {
					parties_ [i].localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
				}
			}

			StartCoroutine (this.move (1.0f, 1.0f, selected_, now));

			if (selected_ >= 0 && selectedMarks_.Count > selected_) {
				selectedMarks_ [selected_].color = Color.gray;
			}
			if (now >= 0 && selectedMarks_.Count > now) {
				selectedMarks_ [now].color = Color.white;
			}

			selected_ = now;
		}

		/// <summary>
		/// Shifts the whole party view by up to 640 in the given direction, scaled by Easing's
		/// value for the remaining time, once a frame until the time runs out. It then puts the
		/// view back at its old spot, centres the next page and parks the rest at +640, which is
		/// the layout both scroll methods expect on entry.
		/// </summary>
		public IEnumerator move(float direction, float time, int now, int next) {
			isAnimation_ = true;
			Vector3 old = this.partyView_.transform.localPosition;
			float d = direction < 0 ? -1 : 1;
			float current = time;
			while (current > 0.0f) {
				float t = Easing.ease (Easing.time (current, time));
				float movement = 640.0f * t * d;

				partyView_.transform.localPosition = new Vector3 (old.x + movement, old.y, old.z);
				yield return new WaitForEndOfFrame ();
				current -= Time.deltaTime;
			}
			partyView_.transform.localPosition = old;
			for (int i = 0; i < parties_.Count; ++i) {
				if(i == next) {
					parties_ [i].localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
				} else {
					parties_ [i].localPosition = new Vector3 (640.0f, 0.0f, 0.0f);
				}
			}
			isAnimation_ = false;
		}

		public void onBackButtonPressed() {
			var parcels = new Parcels();
			// Uses the same keys that onStart reads; the friend doll is not sent.
			parcels.add( Parcel.create( "questID", selectedQuestId_ ) );
			parcels.add( Parcel.create( "raidID", selectedRaidId_ ) );
			parcels.add( Parcel.create( "raidList", raidListIndex_ ) );
			delivery( UiQuestFriendWindow2.moniker, parcels );
			switchDialog(UiQuestFriendWindow2.moniker);
		}

		public void onStartButtonPressed() {
			// No raid id yet means a new raid begins; an existing raid first needs the current BP,
			// so UiRaidBpSelect can price the attack.
			if(this.selectedRaidId_ <= 0) {
				startBattle();
			} else {
				startGetBP();
			}
		}

		public void onPartyEditButtonPressed() {
			changeScene(UiDollPartyScene.moniker, false);
		}

		public void onPartyDollIconButtonHoldPressed(GameObject obj) {
			GameObject detail = GameObject.Find(UiDollDetailWindow.moniker.name);		// タッチとタッチの間に時間分布があったりするので、ここはsceneのNanじゃ無理.
			if(detail == null) {
				DollIconParam param = obj.GetComponent<DollIconParam>();
				// The static isOpen flag is set before the dialog opens and cleared only by the
				// window's back callback, so repeated hold presses while it opens open it only
				// once.
				if(param.doll_ != null && !UiDollDetailWindow.isOpen) {
					UiDollDetailWindow.isOpen = true;
					openDialog(UiDollDetailWindow.moniker, ()=> {
						GameObject o = GameObject.Find(UiDollDetailWindow.moniker.name);
						UiDollDetailWindow w = o.GetComponent<UiDollDetailWindow>();
						w.play(param.doll_);
						w.setCallbackBack(()=> {
							UiDollDetailWindow.isOpen = false;
						});
					});
				}
			}
		}

		private void startBattle() {
			var api = new game.net.WebAPI();
			var raid = new game.net.api.Raid(api);
			// Queues the begin request for the quest; the connecting overlay shown here is
			// destroyed on every path.
			raid.begin(selectedQuestId_);
			Loading.showConnecting();
			api.connect(
				Constant.Net.kAPIURL,
				null,
				(code, result, raw) => {
					if (code == 200) {
						// 通信成功.
						Debug.Log("通信成功");
						var test = raid.result("begin");
						var questId = (int)test["qi"];
						var bossId = (int)test["bi"];
						var level = (int)test["lv"];
						var remain = (int)test["rh"];
						var parts = (int[])test["rph"];
						var expireTime = (long)test["et"];
						var nonce   = (string)test["nn"];
						// The begin reply carries the new raid id, which replaces the value held
						// so far and is what the battle receives.
						selectedRaidId_ = (long)test["ri"];

						// Stamina更新.
						PlayerParam.instance().setAP(test);

						// active QuestIDの更新.
						PlayerParam.instance().activeQuest = selectedQuestId_;

						// Same two-signal hand-off as in UiRaidBpSelect: parcels go to the battle
						// after the first load signal, and the scene changes after the second.
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(),() => {
							// レジデントが起動してたら隠して OnPause にお任せ.
							if(SceneBase<UiResidentScene>.instance() != null) {
								SceneBase<UiResidentScene>.instance().gameObject.SendMessage("destroySceneObject", SendMessageOptions.DontRequireReceiver);
								UiResidentScene.hide(false);
							}

							var parcels = new Parcels();
							parcels.add(Parcel.create("raidId", selectedRaidId_));
							parcels.add(Parcel.create("questId", questId));
							parcels.add(Parcel.create("bossId",  bossId));
							parcels.add(Parcel.create("remainHp", remain));
							parcels.add(Parcel.create("remainPartsHp", parts));
							parcels.add(Parcel.create("level", level));
							parcels.add(Parcel.create("nonce", nonce));
							parcels.add(Parcel.create("friendDoll", selectedFriendDoll_));
							parcels.add(Parcel.create("questType", (int)Battle.QuestType.Raid));
							delivery(Battle.moniker, parcels);

							StartCoroutine(waitSignal(new WaitLoadLevelSignal(),() => {
								Loading.destroy();
								holdPartyTextures();
								changeScene(Battle.moniker, true);
							}));
						}));
					} else {
						Loading.destroy();
						openErrorDialog();
					}
				},
				(code, error, result)=>{
					Loading.destroy();
					openErrorDialog();
				}
			);
		}

		/// <summary>
		/// A raid goes to the battle without ui_load, so the party's texture entries ("chara:" and
		/// the party slot, as the battle names them) are registered here instead.
		/// </summary>
		public static void holdPartyTextures() {
			var party = PlayerParam.instance().GetParties()[PlayerParam.instance().GetUsePartyID()];
			List<long> dolls = party.getDollIDs();
			for(int i = 0; i < dolls.Count; ++i) {
				// Reads the in-use party id from PlayerParam; slots with a doll id of 0 or less
				// get no entry, and keys the holder already has are left as they are.
				if(dolls[i] > 0 && !TextureHolder.instance().isContain("chara:" + i)) {
					TextureHolder.instance().add("chara:" + i, AsyncLoader.TexturePack.defaultTexture);
				}
			}
		}

		private void startGetBP() {
			var api = new game.net.WebAPI();
			var user = new game.net.api.User(api);
			user.getBattlePoint();
			Loading.showConnecting();

			api.connect(
				Constant.Net.kAPIURL,
				null,
				(code, result, raw) => {
					// The overlay is closed before the code check, so the success path opens the
					// BP dialog with no overlay left.
					Loading.destroy();
					if(code == 200) {
						// 通信成功.
						PlayerParam.instance().setBP(user.result("getBattlePoint"));
						Parcels parcels = new Parcels();
						// These are the two keys UiRaidBpSelect reads in onStart.
						parcels.add(Parcel.create("raidID", selectedRaidId_));
						parcels.add(Parcel.create("friendDoll", this.selectedFriendDoll_));
						delivery(UiRaidBpSelect.moniker, parcels);
						openDialog(UiRaidBpSelect.moniker, () => {
						});
					} else {
						openErrorDialog();
					}
				},
				(code, error, result)=>{
					// 通信失敗.
					Loading.destroy();
					openErrorDialog();
				}
			);
		}

		private void openErrorDialog() {
			openDialog(OneButtonDialog.moniker, () => {
				var dialog = SceneBase<OneButtonDialog>.instance();
				dialog.setTitle(Language.text(7));
				dialog.setText(Language.text(8));
				dialog.setOKButtonLabel(Language.text(2));
			});
		}
	}
}
