/*
 * Drives a party-editing screen that shows each of the player's parties as a frame in a
 * horizontally looping carousel. From a frame the player can open the doll, summon and detail
 * views, and can apply recommended or removed equipment to the selected party. Startup builds the
 * carousel in a coroutine, and button and drag handlers then move selectPartyIndex_ and snap the
 * carousel across its wrap copies. Leaving by the back button or by scene exit sends a cache
 * update request and then a selected-deck request, but only when the chosen party changed or a
 * static cache flag was raised. Every request shows the connecting overlay and sets isConnecting_,
 * which makes all input handlers return early until the reply is handled.
 */
namespace game.scene.doll {
	/// <summary>
	/// Scene for the party carousel. Its static members outlive each instance, so flags and return
	/// parcels set during one visit are still seen by later ones.
	/// </summary>
	public class UiDollPartyScene : game.common.SceneBase<game.scene.doll.UiDollPartyScene> {
		public static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_doll_party";
		/// <summary>
		/// Return parcels from the scene that first opened this screen. onStart replaces them only
		/// with non-null parcels, so coming back from the doll or summon scene without parcels
		/// keeps the original return target until backScene consumes and clears it.
		/// </summary>
		private static game.common.delivery.Parcels backParcels_ = null;
		/// <summary>
		/// Each flag marks one kind of cached data to refresh on leaving. The flags stay set across
		/// visits until resultUpdateCache clears them after a successful cache request.
		/// </summary>
		private static bool requireUpdateCacheUnit_ = false;
		private static bool requireUpdateCacheLeader_ = false;
		private static bool requireUpdateCacheSummon_ = false;
		protected override bool isRequireResident  { get { return true; } }
		protected override string bgm  { get { return "coach"; } }

		/// <summary>
		/// Lets other code mark unit data dirty without an instance; the request itself is only
		/// sent when this screen is next left.
		/// </summary>
		public static void requireUpdateCacheUnit() {
			requireUpdateCacheUnit_ = true;
		}

		public static void requireUpdateCacheLeader() {
			requireUpdateCacheLeader_ = true;
		}

		public static void requireUpdateCacheSummon() {
			requireUpdateCacheSummon_ = true;
		}

		/// <summary>
		/// True while a request or the carousel setup runs. Every handler checks it first, so taps
		/// cannot start a second request or move the carousel mid-update.
		/// </summary>
		private bool isConnecting_;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject partyWakuPrefab_;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject partyWakuParent_;
		/// <summary>
		/// Template that initArrayMark clones once per real party for the page-indicator dots.
		/// </summary>
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject markPointPrefab_;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject markPointParent_;
		/// <summary>
		/// Holds the UILabel that setupPartyNumber fills with the selected party's name.
		/// </summary>
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject partyNameParent_;

		/// <summary>
		/// Carousel frames. Index 0 shows the last party, indices 1 to N show parties 0 to N-1, and
		/// index N+1 shows party 0 again, so party p always sits at index p+1 and Count-3 is the
		/// last party index.
		/// </summary>
		private System.Collections.Generic.List<UnityEngine.GameObject> partyWakuObjList_;
		/// <summary>
		/// One dot per real party, indexed by party number rather than by frame index.
		/// </summary>
		private System.Collections.Generic.List<UnityEngine.GameObject> markPointList_;
		private game.MoveToCenterScroll moveToCenter;
/** 選択中のパーティー番号 */
		private int selectPartyIndex_;
		/// <summary>
		/// Set when a move was aimed at a wrap copy. onMoveCenterFinished then jumps the panel to
		/// the real frame of the same party: Right means the last party, Left means party 0.
		/// </summary>
		private bool enableWarpRight_;
		private bool enableWarpLeft_;

		/// <summary>
		/// init runs before the parcels are stored, and the tutorial check runs last, after the
		/// carousel coroutine has been started.
		/// </summary>
		protected override void onStart(game.common.delivery.Parcels parcels) {
			this.init();
			if (parcels != null) {
				game.scene.doll.UiDollPartyScene.backParcels_ = parcels;
			}
			this.setupTutorial();
		}

		protected override void onUpdate() { }

		/// <summary>
		/// Same decision as onBackButtonPressed, but it passes false so the requests run without
		/// navigating, because the scene is already being left. A changed party forces all three
		/// flags, so the cache update covers leader, summon and unit data.
		/// </summary>
		protected override void onLeave() {
			if (this.selectPartyIndex_ != game.data.PlayerParam.instance().GetUsePartyID()) {
				game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_ = true;
				game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_ = true;
				game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_ = true;
				this.setupConnectUpdateCache(false);
			} else if (game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_ || game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_ || game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_) {
				this.setupConnectUpdateCache(false);
			}
			// Gives the party-frame parent back to the loader under the same tag that
			// setupPartyWakuObjAll fetched it with.
			string key = game.scene.loader.GameObjectLoader.kTagParty;
			game.scene.loader.GameObjectLoader.saveMasterParent(key);
		}

		// [ログイン通信] UpdateCache
		private void setupConnectUpdateCache(bool isChangeScene) {
			// Starts one frame later. It chains the cache update, the flag reset, a wait for
			// WaitLoadLevelSignal and finally the selected-deck request, which gets the same
			// isChangeScene flag and alone decides whether to navigate back.
			this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
				game.scene.loading.Loading.showConnecting();
				this.isConnecting_ = true;
				this.connectUpdateCache(isChangeScene, (bool isChangeScene2) => {
					this.resultUpdateCache(isChangeScene2, () => {
						this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), () => {
							game.scene.loading.Loading.destroy();
							this.isConnecting_ = false;
							this.setupConnectSetSelectedDeckId(isChangeScene);
						}));
					});
				}, (bool isChangeScene2, string error) => {
					this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), () => {
						game.scene.loading.Loading.destroy();
						this.isConnecting_ = false;
						this.openConnectErrorDialog(error, () => {
							// The retry keeps the original flag, so a successful retry navigates
							// back only if the first attempt would have.
							this.setupConnectUpdateCache(isChangeScene);
						});
					}));
				});
			}));
		}

		// [ログイン通信] 擬似的に cache/update を通す
		private void connectUpdateCache(bool isChangeScene, System.Action<bool> resultFunc, System.Action<bool, string> errorFunc) {
			game.net.WebAPI api = new game.net.WebAPI();
			game.net.api.Cache cache = new game.net.api.Cache(api);
			// The flags and the selected index are read here, when the request is built. They are
			// cleared only on success, so a retry after a failure sends the same request.
			game.util.Utility.setupCache(cache, this.selectPartyIndex_, game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_, game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_, game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_);
			api.connect(Constant.Net.kAPIURL, null
				, (int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) => {
					// The reply is ignored; only isChangeScene is passed on.
					if (resultFunc != null) {resultFunc(isChangeScene);}
				}
				, (int code, string error, System.Collections.Generic.Dictionary<string, object> result) => {
					// The error text comes from the Cache error table when the code is listed
					// there, and otherwise from the generic text 8.
					string str = string.Empty;
					if (game.net.api.Cache.getErrorData.ContainsKey(code))
						str = game.net.api.Cache.getErrorData[code];
					else
						str = game.common.language.Language.text(8);
					errorFunc(isChangeScene, str);
				}
			);
		}

		// [ログイン通信] 通信結果を処理
		private void resultUpdateCache(bool isChangeScene, System.Action finishFunc) {
			// Only reached after the server accepted the update, so a failed request never loses a
			// flag.
			game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_ = false;
			game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_ = false;
			game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_ = false;
			if (finishFunc != null) {finishFunc();}
		}

		public void onBackButtonPressed() {
			if (this.isConnecting_) {return;}
			// Three outcomes. A changed party forces a full cache update, then the deck request,
			// then going back. Raised flags alone run the update with those flags, then the deck
			// request and going back. With nothing pending the screen goes back at once with no
			// request.
			if (this.selectPartyIndex_ != game.data.PlayerParam.instance().GetUsePartyID()) {
				game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_ = true;
				game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_ = true;
				game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_ = true;
				this.setupConnectUpdateCache(true);
			} else if (game.scene.doll.UiDollPartyScene.requireUpdateCacheLeader_ || game.scene.doll.UiDollPartyScene.requireUpdateCacheSummon_ || game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_) {
				this.setupConnectUpdateCache(true);
			} else {
				this.backScene();
			}
		}

		// おすすめ装備
		public void onRecommendedEquipButtonPressed() {
			if (this.isConnecting_) {return;}
			this.openDialog(UiDollRecoEquipWindow.moniker, () => {
				// The window is looked up by name inside openDialog's callback, so it must exist
				// under its moniker name by then.
				UnityEngine.GameObject dialogObj = UnityEngine.GameObject.Find(UiDollRecoEquipWindow.moniker.name);
				UiDollRecoEquipWindow dialog = dialogObj.GetComponent<UiDollRecoEquipWindow>();
				dialog.setCallbackRecommend((RecommendWeaponSetter.kRecommendType type) => {
					// Removing all equipment first asks for confirmation, and only OK starts the
					// request; every other recommendation type starts it right away.
					if (type == RecommendWeaponSetter.kRecommendType.kTakeOff) {
						this.openDialog(game.dialog.TwoButtonDialog.moniker, () => {
							string message = "所持している\nすべてのドールの装備を\n外しますか？";
							game.dialog.TwoButtonDialog instance = game.common.SceneBase<game.dialog.TwoButtonDialog>.instance();
							instance.setTitle(game.common.language.Language.text(3));
							instance.setText(message);
							instance.setOKButtonLabel(game.common.language.Language.text(0));
							instance.setNGButtonLabel(game.common.language.Language.text(1));
							instance.onOK += (button) => {
								this.setupConnectEquipWeapon(type);
							};
						});
					} else {
						this.setupConnectEquipWeapon(type);
					}
				});
			});
		}

		// 右押下
		public void onChangeRightButtonPressed() {
			if (this.isConnecting_) {return;}
			// A pending wrap is finished first, so the index math below starts from a real frame
			// rather than a copy.
			if (this.enableWarpRight_ || this.enableWarpLeft_) {this.onMoveCenterFinished();}
			// Example with 3 parties at index 2: next_index is 3, past the last index 2. The
			// selection wraps to 0 while the scroll goes to frame 4, the copy of party 0 to the
			// right of the last party, and the pending left warp then snaps to the real frame 1.
			int next_index = this.selectPartyIndex_ + 1;
			if (next_index > this.partyWakuObjList_.Count - 3) {
				this.selectPartyIndex_ = 0;
				this.enableWarpLeft_ = true;
			} else {
				this.selectPartyIndex_ = next_index;
			}
			// next_index+1 is used even when wrapping, so the scroll targets the copy frame and
			// keeps moving in the pressed direction.
			this.moveToCenter.update(this.partyWakuObjList_[next_index + 1]);
			this.setupScrollDragEnd();
		}

		// 左押下
		public void onChangeLeftButtonPressed() {
			if (this.isConnecting_) {return;}
			if (this.enableWarpRight_ || this.enableWarpLeft_) {this.onMoveCenterFinished();}
			// Mirror of the right button. From party 0, next_index is -1, so the target is frame 0
			// (the copy of the last party) and the selection becomes Count-3.
			int next_index = this.selectPartyIndex_ - 1;
			if (next_index < 0) {
				this.selectPartyIndex_ = this.partyWakuObjList_.Count - 3;
				this.enableWarpRight_ = true;
			} else {
				this.selectPartyIndex_ = next_index;
			}
			this.moveToCenter.update(this.partyWakuObjList_[next_index + 1]);
			this.setupScrollDragEnd();
		}

		// スクロールドラッグ終了
		private void onScrollDragFinished() {
			if (this.isConnecting_) {return;}
			if (this.enableWarpRight_ || this.enableWarpLeft_) {this.onMoveCenterFinished();}
			// The panel's x falls as later frames come into view, and the threshold for index n is
			// -640*n. With index 1, a release at x=-650 advances to party 2, a release at -620
			// goes back to party 0, and exactly -640 changes nothing.
			float posx = this.partyWakuParent_.transform.localPosition.x;
			int num = this.selectPartyIndex_;
			if (posx < -640 * num) {
				num++;
				// Same wrap rules as the buttons, with frame num+1 as the scroll target, copy
				// frames included.
				if (num > this.partyWakuObjList_.Count - 3) {
					this.selectPartyIndex_ = 0;
					this.enableWarpLeft_ = true;
				} else {
					this.selectPartyIndex_ = num;
				}
				this.moveToCenter.update(this.partyWakuObjList_[num + 1]);
				this.setupScrollDragEnd();
			} else if (posx > -640 * num) {
				num--;
				if (num < 0) {
					this.selectPartyIndex_ = this.partyWakuObjList_.Count - 3;
					this.enableWarpRight_ = true;
				} else {
					this.selectPartyIndex_ = num;
				}
				this.moveToCenter.update(this.partyWakuObjList_[num + 1]);
				this.setupScrollDragEnd();
			}
		}

		// 選択中枠が中央に来た後の後処理
		private void onMoveCenterFinished() {
			if (this.isConnecting_) {return;}
			// At rest the panel x is 29 minus 640 per party index, and clipOffset moves opposite
			// to the panel. With 4 parties, the right warp puts x at -1891 and clipOffset at 1920,
			// the real frame of party 3; the left warp returns to 29 and zero for party 0.
			if (this.enableWarpRight_) {
				this.enableWarpRight_ = false;
				UnityEngine.Vector3 panelVec = this.partyWakuParent_.transform.localPosition;
				panelVec.x = -640 * (this.partyWakuObjList_.Count - 3) + 29;
				this.partyWakuParent_.transform.localPosition = panelVec;
				UIPanel p = this.partyWakuParent_.GetComponent<UIPanel>();
				p.clipOffset = new UnityEngine.Vector2(640 * (this.partyWakuObjList_.Count - 3), 0);
			} else if (this.enableWarpLeft_) {
				this.enableWarpLeft_ = false;
				UnityEngine.Vector3 panelVec = this.partyWakuParent_.transform.localPosition;
				panelVec.x = 29;
				this.partyWakuParent_.transform.localPosition = panelVec;
				UIPanel p = this.partyWakuParent_.GetComponent<UIPanel>();
				p.clipOffset = new UnityEngine.Vector2(0, 0);
			}
		}

		// ドール選択
		public void onPartyDollIconButtonPressed(DollIconParam iconParam) {
			if (this.isConnecting_) {return;}
			// Stores the selected party as the used party before leaving. The parcels are
			// delivered under the target's moniker ahead of changeScene.
			game.data.PlayerParam.instance().SetUsePartyID(this.selectPartyIndex_);
			game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
			parcels.add(game.common.delivery.Parcel.create<int>("selectPartyIndex", this.selectPartyIndex_));
			parcels.add(game.common.delivery.Parcel.create<game.character.Kajitama>("selectDoll", iconParam.doll_));
			parcels.add(game.common.delivery.Parcel.create<int>("selectDollIndex", iconParam.id_));
			this.delivery(game.scene.doll.UiDollListChangeScene.moniker, parcels);
			this.changeScene(game.scene.doll.UiDollListChangeScene.moniker, false);
		}

		// ドール情報
		public void onPartyDollIconButtonHoldPressed(UnityEngine.GameObject obj) {
			if (this.isConnecting_) {return;}
			UnityEngine.GameObject dialogObj = UnityEngine.GameObject.Find(game.scene.doll.UiDollDetailWindow.moniker.name);
			// Opens the detail only when no detail window exists, the static isOpen flag is clear
			// and the icon holds a doll. isOpen is set before openDialog, so repeated hold events
			// while the window opens are ignored, and the window's back callback clears it.
			if (dialogObj == null) {
				DollIconParam param = obj.GetComponent<DollIconParam>();
				if (param.doll_ != null && !game.scene.doll.UiDollDetailWindow.isOpen) {
					game.scene.doll.UiDollDetailWindow.isOpen = true;
					this.openDialog(game.scene.doll.UiDollDetailWindow.moniker, () => {
						dialogObj = UnityEngine.GameObject.Find(game.scene.doll.UiDollDetailWindow.moniker.name);
						game.scene.doll.UiDollDetailWindow dialog = dialogObj.GetComponent<game.scene.doll.UiDollDetailWindow>();
						dialog.play(param.doll_);
						dialog.setCallbackBack(() => {
							game.scene.doll.UiDollDetailWindow.isOpen = false;
						});
					});
				}
			}
		}

		// 召喚獣選択
		public void onSummonIconButtonPressed(SummonBeastIconParam iconParam) {
			if (this.isConnecting_) {return;}
			int num = game.data.PlayerParam.instance().GetSummons().Count;
			// With no summons owned, the player gets a notice dialog instead of the selection
			// scene.
			if (num > 0) {
				game.data.PlayerParam.instance().SetUsePartyID(this.selectPartyIndex_);
				game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
				parcels.add(game.common.delivery.Parcel.create<int>("selectPartyIndex", this.selectPartyIndex_));
				parcels.add(game.common.delivery.Parcel.create<SummonBeastIconParam>("selectSummonBeastIconParam", iconParam));
				this.delivery(game.scene.doll.UiDollShokanSelectScene.moniker, parcels);
				this.changeScene(game.scene.doll.UiDollShokanSelectScene.moniker, false);
			} else {
				this.openDialog(game.dialog.OneButtonDialogS.moniker, () => {
					game.dialog.OneButtonDialogS instance = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
					instance.setTitle(game.common.language.Language.text(3));
					instance.setText("召喚獣を\n所持していません");
					instance.setOKButtonLabel(game.common.language.Language.text(2));
				});
			}
		}

		// 初期化
		private void init() {
			this.isConnecting_ = false;
			// selectPartyIndex_ must be set before setupPartyNumber and the coroutine, because
			// both index by it. The coroutine itself completes over later frames.
			this.selectPartyIndex_ = game.data.PlayerParam.instance().GetUsePartyID();
			this.setupPartyNumber();
			this.StartCoroutine(this.setupPartyWakuObjAll());
		}

		private void setupConnectSetSelectedDeckId(bool isChangeScene) {
			// Second step of leaving. It sends the selected deck id, stores it locally on success,
			// and navigates back only when isChangeScene is true. A failure offers a retry with
			// the same flag.
			this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
				game.scene.loading.Loading.showConnecting();
				this.isConnecting_ = true;
				this.connectSetSelectedDeckId((System.Collections.Generic.Dictionary<string, object> result) => {
					this.resultSetSelectedDeckId(result, () => {
						game.scene.loading.Loading.destroy();
						this.isConnecting_ = false;
						if (isChangeScene) {
							this.backScene();
						}
					});
				}, (string error) => {
					game.scene.loading.Loading.destroy();
					this.isConnecting_ = false;
					this.openConnectErrorDialog(error, () => {
						this.setupConnectSetSelectedDeckId(isChangeScene);
					});
				});
			}));
		}

		private void connectSetSelectedDeckId(System.Action<System.Collections.Generic.Dictionary<string, object>> resultFunc, System.Action<string> errorFunc) {
			game.net.WebAPI api = new game.net.WebAPI();
			game.net.api.User user = new game.net.api.User(api);
			// The request carries selectPartyIndex_ as it is when built, and
			// resultSetSelectedDeckId writes that same field to PlayerParam on success.
			user.setSelectedDeckId(this.selectPartyIndex_);
			api.connect(Constant.Net.kAPIURL, null
			, (int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) => {
				// Passes on only the setSelectedDeckId part of the reply, which
				// resultSetSelectedDeckId does not read.
				if (resultFunc != null) {resultFunc(user.result("setSelectedDeckId"));}
			}
			, (int code, string error, System.Collections.Generic.Dictionary<string, object> result) => {
				string str = string.Empty;
				if (game.net.api.User.getErrorData.ContainsKey(code))
					str = game.net.api.User.getErrorData[code];
				else
					str = game.common.language.Language.text(8);
				errorFunc(str);
			});
		}

		// [ログイン通信] 通信結果を処理
		private void resultSetSelectedDeckId(System.Collections.Generic.Dictionary<string, object> result, System.Action finishFunc) {
			// After this, onLeave and onBackButtonPressed see no party change, so only raised
			// flags would trigger another update.
			game.data.PlayerParam.instance().SetUsePartyID(this.selectPartyIndex_);
			if (finishFunc != null) {finishFunc();}
		}

		// [おすすめ装備通信]  おすすめ装備を設定
		private void setupConnectEquipWeapon(RecommendWeaponSetter.kRecommendType type) {
			// Starts one frame later; the weapon choice, the request and the rollback all happen
			// inside this callback.
			this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
				game.scene.loading.Loading.showConnecting();
				this.isConnecting_ = true;
				System.Collections.Generic.List<game.character.Kajitama> dollsData = new System.Collections.Generic.List<game.character.Kajitama>();
				System.Collections.Generic.List<game.character.Weapon> prevWeaponsMain = new System.Collections.Generic.List<game.character.Weapon>();
				System.Collections.Generic.List<game.character.Weapon> prevWeaponsSub = new System.Collections.Generic.List<game.character.Weapon>();
				// Reads all five slots of the selected party, keeping empty slots as nulls so
				// every list below stays index-aligned with dollsData. Each present member's
				// weapons are saved for rollback and reset to a DefaultWeapon main and no sub,
				// before the scan below that keeps only weapons getEquipped reports as null.
				for (int i = 0; i < 5; ++i) {
					game.character.Kajitama d = game.data.PlayerParam.instance().getPartyMember(this.selectPartyIndex_, i);
					dollsData.Add(d);
					prevWeaponsMain.Add(d != null ? d.weapon : null);
					prevWeaponsSub.Add(d != null ? d.weaponSub : null);
					if (d != null) {
						d.equipWeapon(new game.character.DefaultWeapon(d));
						d.equipWeaponSub(null);
					}
				}
				System.Collections.Generic.List<game.character.Weapon> weaponsDataMain = new System.Collections.Generic.List<game.character.Weapon>();
				System.Collections.Generic.List<game.character.Weapon> weaponsDataSub = new System.Collections.Generic.List<game.character.Weapon>();
				// 外すボタン押下時
				if (type == RecommendWeaponSetter.kRecommendType.kTakeOff) {
					for (int i = 0; i < 5; ++i) {
						weaponsDataMain.Add(null);
						weaponsDataSub.Add(null);
					}
				} else {
					// 装備武器を属性毎に分ける
					System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<game.character.Weapon>> weaponDataDict = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<game.character.Weapon>>();	// <kajitama属性, 武器データ配列>
					// Candidate buckets are keyed by weaponCategoryId_ 0 to 2; a weapon with any
					// other id would make the indexer throw KeyNotFoundException.
					weaponDataDict.Add(0, new System.Collections.Generic.List<game.character.Weapon>());
					weaponDataDict.Add(1, new System.Collections.Generic.List<game.character.Weapon>());
					weaponDataDict.Add(2, new System.Collections.Generic.List<game.character.Weapon>());
					foreach (game.character.Weapon w in game.data.PlayerParam.instance().GetWeapons()) {
						if (game.data.PlayerParam.instance().getEquipped(w) == null) {
							weaponDataDict[w.data.weaponCategoryId_].Add(w);
						}
					}
					// 武器『メイン』抽出
					RecommendWeaponSetter s = new RecommendWeaponSetter();
					// Each member picks from the bucket matching its own weaponCategoryId_. The
					// chosen weapon is removed so no later member gets it, and a member with no
					// pick gets a new DefaultWeapon.
					foreach (game.character.Kajitama d in dollsData) {
						if (d != null) {
							System.Collections.Generic.List<game.character.Weapon> useWeapons = weaponDataDict[d.data.weaponCategoryId_];
							game.character.Weapon w = s.getBestWeapon(type, d, useWeapons);
							if (w == null) {
								w = new game.character.DefaultWeapon(d);
							}
							weaponsDataMain.Add(w);
							if (w != null) {
								useWeapons.Remove(w);
							}
						} else {
							weaponsDataMain.Add(null);
						}
					}
					// 武器『サブ』抽出
					System.Collections.Generic.List<game.character.Weapon> useWeaponsSub = new System.Collections.Generic.List<game.character.Weapon>();
					// Subs are picked after the mains from whatever is left in all three buckets,
					// so no weapon is both a main and a sub. A member may end up with a null sub.
					useWeaponsSub.AddRange(weaponDataDict[0].ToArray());
					useWeaponsSub.AddRange(weaponDataDict[1].ToArray());
					useWeaponsSub.AddRange(weaponDataDict[2].ToArray());
					foreach (game.character.Kajitama d in dollsData) {
						if (d != null) {
							game.character.Weapon w = s.getBestWeapon(type, d, useWeaponsSub);
							weaponsDataSub.Add(w);
							if (w != null) {
								useWeaponsSub.Remove(w);
							}
						} else {
							weaponsDataSub.Add(null);
						}
					}
				}
				this.connectEquipWeapon(dollsData, weaponsDataMain, weaponsDataSub, (System.Collections.Generic.List<game.character.Kajitama> resultDolls, System.Collections.Generic.List<game.character.Weapon> resultWeaponsMain, System.Collections.Generic.List<game.character.Weapon> resultWeaponsSub) => {
					// Flags the unit cache so the next leave sends a cache update for the new
					// equipment.
					game.scene.doll.UiDollPartyScene.requireUpdateCacheUnit_ = true;
					this.resultEquipWeapon(resultDolls, resultWeaponsMain, resultWeaponsSub, () => {
						this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
							game.scene.loading.Loading.destroy();
							this.isConnecting_ = false;
							// Only recommendation types show the result notice, whose OK closes
							// the recommendation window through that window's own back handler.
							if (type != RecommendWeaponSetter.kRecommendType.kTakeOff) {
								this.openDialog(game.dialog.OneButtonDialog.moniker, () => {
									string message = "現在\u3000装備されていない武器から\nパーティー全員を\nおすすめ装備設定に\n変更しました";
									game.dialog.OneButtonDialog instance = game.common.SceneBase<game.dialog.OneButtonDialog>.instance();
									instance.setTitle(game.common.language.Language.text(3));
									instance.setText(message);
									instance.setOKButtonLabel(game.common.language.Language.text(2));
									instance.onOK += (button) => {
										game.common.SceneBase<UiDollRecoEquipWindow>.instance().onBackButtonPressed();
									};
								});
							}
						}));
					});
				}, (string error) => {
					// On failure the members get back the weapons they had before the reset.
					for (int i = 0; i < dollsData.Count; ++i) {
						if (dollsData[i] != null) {
							dollsData[i].equipWeapon(prevWeaponsMain[i]);
							dollsData[i].equipWeaponSub(prevWeaponsSub[i]);
						}
					}
					// No retry is offered here, since the members already hold their previous
					// weapons again.
					this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
						game.scene.loading.Loading.destroy();
						this.isConnecting_ = false;
						this.openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		// [おすすめ装備通信] ドール装備設定
		private void connectEquipWeapon(System.Collections.Generic.List<game.character.Kajitama> dolls, System.Collections.Generic.List<game.character.Weapon> weaponMain, System.Collections.Generic.List<game.character.Weapon> weaponSub, System.Action<System.Collections.Generic.List<game.character.Kajitama>, System.Collections.Generic.List<game.character.Weapon>, System.Collections.Generic.List<game.character.Weapon>> resultFunc, System.Action<string> errorFunc) {
			game.net.WebAPI api = new game.net.WebAPI();
			game.net.api.Unit unit = new game.net.api.Unit(api);
			System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, System.Object>> list = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, System.Object>>();
			// One request entry per present member, built from the main and sub in the same slot.
			// On success the same lists are handed back unchanged.
			for (int i = 0; i < dolls.Count; ++i) {
				if (dolls[i] != null) {
					list.Add(game.net.api.Unit.buildForEquipWeaponAny(dolls[i], weaponMain[i], weaponSub[i]));
				}
			}
			unit.equipWeaponAny(list);
			api.connect(Constant.Net.kAPIURL, null
			, (int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) => {
				if (resultFunc != null) {resultFunc(dolls, weaponMain, weaponSub);}
			}
			, (int code, string error, System.Collections.Generic.Dictionary<string, object> result) => {
				// Same error-text lookup as the other requests, using the Unit error table.
				string str = string.Empty;
				if (game.net.api.Unit.getErrorData.ContainsKey(code)) {
					str = game.net.api.Unit.getErrorData[code];
				} else {
					str = game.common.language.Language.text(8);
				}
				errorFunc(str);
			});
		}

		// [おすすめ装備通信] 通信結果を処理
		private void resultEquipWeapon(System.Collections.Generic.List<game.character.Kajitama> dolls, System.Collections.Generic.List<game.character.Weapon> weaponsMain, System.Collections.Generic.List<game.character.Weapon> weaponsSub, System.Action finishFunc) {
			// ローカルの装備を更新
			for (int i = 0; i < 5; i++) {
				// Applies the choices locally with the request's null rules: a null main becomes a
				// new DefaultWeapon, and a null sub stays empty.
				if (dolls[i] != null) {
					dolls[i].equipWeapon((weaponsMain[i] != null) ? weaponsMain[i] : (new game.character.DefaultWeapon(dolls[i])));
					dolls[i].equipWeaponSub((weaponsSub[i] != null) ? weaponsSub[i] : (null));
				}
			}
			// Redraws the selected party's frame and also any wrap copy of it: party 0 is copied
			// on frame N+1 and the last party on frame 0. With a single party, both copies are
			// redrawn.
			System.Action action = () => {
				this.setupPartyWakuObj(this.partyWakuObjList_[this.selectPartyIndex_ + 1], this.selectPartyIndex_);
				int num = game.data.PlayerParam.instance().GetParties().Count;
				if (this.selectPartyIndex_ == 0) {
					this.setupPartyWakuObj(this.partyWakuObjList_[num + 1], this.selectPartyIndex_);
				}
				if (this.selectPartyIndex_ == num - 1) {
					this.setupPartyWakuObj(this.partyWakuObjList_[0], this.selectPartyIndex_);
				}
				if (finishFunc != null) {finishFunc();}
			};
			action();
		}

		// パーティー一覧リストアップ
		private System.Collections.IEnumerator setupPartyWakuObjAll() {
			// The overlay and isConnecting_ block input until setup ends at the bottom, because
			// the frame list and moveToCenter are not built until then.
			game.scene.loading.Loading.showConnecting();
			this.isConnecting_ = true;
			this.enableWarpRight_ = false;
			this.enableWarpLeft_ = false;
			// ゲームオブジェクトのアイテム
			string tag = game.scene.loader.GameObjectLoader.kTagParty;
			game.scene.loader.GameObjectPreItem preItem = game.scene.loader.GameObjectLoader.getMasterParent(tag);
			// The pooled parent from the loader is re-layered and placed under partyWakuParent_ at
			// zero position and unit scale. One frame is awaited before frames are taken from it.
			game.util.Utility.setLayer(preItem.Parent_, this.partyWakuParent_.layer);
			preItem.Parent_.transform.parent = this.partyWakuParent_.transform;
			preItem.Parent_.transform.localPosition = UnityEngine.Vector3.zero;
			preItem.Parent_.transform.localScale = UnityEngine.Vector3.one;
			yield return new UnityEngine.WaitForEndOfFrame();
			// パーティー数に応じた枠数
			int num = game.data.PlayerParam.instance().GetParties().Count;
			// N parties need N+2 frames for the two wrap copies. Frames are 640 apart at y=-41, so
			// with 3 parties they sit at x = -640, 0, 640, 1280 and 1920.
			this.partyWakuObjList_ = preItem.getUseList(num + 2);
			DollIconSetter iconSetter = new DollIconSetter();
			iconSetter.setupIconMap(this.createSceneTexture2d);
			// Copy前のパーティー
			this.setupPartyWakuObj(this.partyWakuObjList_[0], new UnityEngine.Vector3(-640, -41, 0), num - 1);
			// Copyしたパーティー
			for (int i = 0; i < num; ++i) {
				this.setupPartyWakuObj(this.partyWakuObjList_[i + 1], new UnityEngine.Vector3(640 * i, -41, 0), i);
			}
			// Copy後のパーティー
			this.setupPartyWakuObj(this.partyWakuObjList_[num + 1], new UnityEngine.Vector3(640 * num, -41, 0), 0);
			// Copy前後と連続していないものにコライダーを付けない
			UnityEngine.BoxCollider boxCollider = this.partyWakuObjList_[0].GetComponent<UnityEngine.BoxCollider>();
			// The BoxCollider is disabled on both copy frames, leaving it enabled only on the real
			// party frames.
			boxCollider.enabled = false;
			UnityEngine.BoxCollider boxCollider2 = this.partyWakuObjList_[num + 1].GetComponent<UnityEngine.BoxCollider>();
			boxCollider2.enabled = false;
			// Scroll移動関連
			this.moveToCenter = new game.MoveToCenterScroll(this.partyWakuParent_, new UIScrollView.OnDragFinished(this.onScrollDragFinished), new System.Action(this.onMoveCenterFinished));
			this.moveToCenter.init(this.partyWakuObjList_[this.selectPartyIndex_ + 1]);
			// マーク初期化
			this.initArrayMark();
			this.setupArrayMark();
			// 終了
			game.scene.loading.Loading.destroy();
			this.isConnecting_ = false;
		}

		// パーティー一覧リストアップ
		private void setupPartyWakuObj(UnityEngine.GameObject obj, UnityEngine.Vector3 pos, int partyIndex) {
			obj.transform.localPosition = pos;
			obj.transform.localScale = UnityEngine.Vector3.one;
			this.setupPartyWakuObj(obj, partyIndex);
		}

		private void setupPartyWakuObj(UnityEngine.GameObject obj, int partyIndex) {
			// Rebuilds a frame's contents from the party data only. Icon taps are routed by method
			// name to onPartyDollIconButtonPressed and onSummonIconButtonPressed with their icon
			// parameters, while holds call onPartyDollIconButtonHoldPressed directly.
			game.data.PlayerPartyData d = game.data.PlayerParam.instance().GetParties()[partyIndex];
			DollPartyItem obj_param = obj.GetComponent<DollPartyItem>();
			obj_param.setup(d, this.createTexAndSprite, (UIButton button, DollIconParam iconParam) => {
				this.setButtonCallback(button, "onPartyDollIconButtonPressed", iconParam);
			}, this.onPartyDollIconButtonHoldPressed, (UIButton button, SummonBeastIconParam iconParam) => {
				this.setButtonCallback(button, "onSummonIconButtonPressed", iconParam);
			});
		}

		private void initArrayMark() {
			// Count-2 is the number of real parties. Dots are 24 apart and centered on the parent,
			// so with 3 parties they sit at -24, 0 and 24, using the integer 24/2 = 12.
			int max = this.partyWakuObjList_.Count - 2;
			this.markPointList_ = new System.Collections.Generic.List<UnityEngine.GameObject>();
			for (int i = 0; i < max; ++i) {
				UnityEngine.GameObject dpObj = UnityEngine.GameObject.Instantiate(this.markPointPrefab_, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
				game.util.Utility.setLayer(dpObj, this.markPointParent_.layer);
				dpObj.transform.parent = this.markPointParent_.transform;
				UnityEngine.Vector3 dpObjPos = UnityEngine.Vector3.zero;
				dpObjPos.x += i * 24 - (max - 1) * (24/2);
				dpObj.transform.localPosition = dpObjPos;
				dpObj.transform.localScale = UnityEngine.Vector3.one;
				this.markPointList_.Add(dpObj);
				UnityEngine.GameObject dp_on = dpObj.transform.FindChild("mark_on").gameObject;
				// Every dot starts off, and setupArrayMark then turns on the selected one.
				dp_on.SetActive (false);
				UI2DSprite sprite_on = dp_on.GetComponent<UI2DSprite>();
				sprite_on.depth = 6;
				UnityEngine.GameObject dp_off = dpObj.transform.FindChild("mark_off").gameObject;
				dp_off.SetActive (true);
				UI2DSprite sprite_off = dp_off.GetComponent<UI2DSprite>();
				sprite_off.depth = 6;
			}
		}

		private void setupArrayMark() {
			UnityEngine.GameObject mark_on = null;
			UnityEngine.GameObject mark_off = null;
			// All dots are switched off first and then the one at selectPartyIndex_ is turned on,
			// so exactly one shows as on.
			foreach (UnityEngine.GameObject dpObj in this.markPointList_) {
				mark_on = dpObj.transform.FindChild("mark_on").gameObject;
				mark_on.SetActive(false);
				mark_off = dpObj.transform.FindChild("mark_off").gameObject;
				mark_off.SetActive(true);
			}
			mark_on = this.markPointList_[this.selectPartyIndex_].transform.FindChild("mark_on").gameObject;
			mark_on.SetActive(true);
			mark_off = this.markPointList_[this.selectPartyIndex_].transform.FindChild("mark_off").gameObject;
			mark_off.SetActive(false);
		}

		// パーティー数
		private void setupPartyNumber() {
			System.Collections.Generic.List<game.data.PlayerPartyData> data = game.data.PlayerParam.instance().GetParties();
			UILabel party_name = this.partyNameParent_.GetComponent<UILabel>();
			// Shows the selected party's name_; runs at start and after each selection change.
			party_name.text = data[this.selectPartyIndex_].name_;
		}

		// スクロールの後処理
		private void setupScrollDragEnd() {
			// Refreshes only the label and the dots; the carousel itself moves separately through
			// moveToCenter.
			this.setupPartyNumber();
			this.setupArrayMark();
		}

		// 戻る
		private void backScene () {
			// backParcels_ is used once. A coach entry returns to CoachTop, and any other entry
			// returns to the map area with the quest-party-window flag plus the forwarded questID,
			// questType and friendDoll parcels. The field is cleared afterwards, and isCoachIn is
			// read with false as its default.
			if (game.scene.doll.UiDollPartyScene.backParcels_ != null) {
				game.common.delivery.Parcel isCoachInParcel = game.scene.doll.UiDollPartyScene.backParcels_.get("isCoachIn");
				bool isCoach = isCoachInParcel.obtain<bool>(false);
				if (isCoach) {
					this.changeScene(game.scene.coach.CoachTop.moniker, false);
				} else {
					game.common.delivery.Parcels parcels = new game.common.delivery.Parcels();
					parcels.add(game.common.delivery.Parcel.create<bool>("isQuestPartyWindow", true));
					parcels.add(game.scene.doll.UiDollPartyScene.backParcels_.get("questID"));
					parcels.add(game.scene.doll.UiDollPartyScene.backParcels_.get("questType"));
					parcels.add(game.scene.doll.UiDollPartyScene.backParcels_.get("friendDoll"));
					this.delivery(game.scene.map.UiMapArea.moniker, parcels);
					this.changeScene(game.scene.map.UiMapArea.moniker, false);
				}
				game.scene.doll.UiDollPartyScene.backParcels_ = null;
			} else {
				// With no stored parcels, the screen always returns to CoachTop.
				this.changeScene(game.scene.coach.CoachTop.moniker, false);
			}
		}

		//---------------------------------------------
		// チュートリアル
		//---------------------------------------------
		private int kTutorialId = 3;

		// ネットワーク設定
		private void setupConnectTutorial() {
			// Reports the tutorial as viewed. Only on success is it marked seen in the save and
			// the explanation dialog shown, so a failure leaves the save data unchanged.
			this.StartCoroutine(this.waitSignal(new game.common.signal.FrameSignal(1), () => {
				game.scene.loading.Loading.showConnecting();
				this.isConnecting_ = true;
				this.connectTutorial(() => {
					this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), () => {
						game.scene.loading.Loading.destroy();
						this.isConnecting_ = false;
						// セーブ更新
						game.common.ISingleton<game.save.TutorialSaveData>.instance().updateNewTutorial(UiDollPartyScene.moniker);
						game.common.ISingleton<game.save.TutorialSaveData>.instance().save();
						// ダイアログ表示
						this.openDialog(game.dialog.OneButtonDialog.moniker, () => {
							string message = "所持しているドールと召喚獣で\nパーティーを編成できます。\n\n※召喚獣はクエストで稀に入手できます。";
							game.dialog.OneButtonDialog instance = game.common.SceneBase<game.dialog.OneButtonDialog>.instance();
							instance.setTitle("パーティー編成");
							instance.setText(message);
							instance.setOKButtonLabel(game.common.language.Language.text(2));
						});
					}));
				}, (string error) => {
					this.StartCoroutine(this.waitSignal(new game.common.signal.WaitLoadLevelSignal(), () => {
						game.scene.loading.Loading.destroy();
						this.isConnecting_ = false;
						this.openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		private void connectTutorial(System.Action resutlFunc, System.Action<string> errorFunc) {
			// WebAPI作成
			game.net.WebAPI api = new game.net.WebAPI();
			game.net.api.Tutorial tutorial = new game.net.api.Tutorial(api);
			// The view call is queued on the WebAPI before connect sends it.
			tutorial.view(kTutorialId);
			// 接続
			api.connect(Constant.Net.kAPIURL, null
			, (int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) => {
				// 通信結果
				if (resutlFunc != null) {resutlFunc();}
			}
			, (int code, string error, System.Collections.Generic.Dictionary<string, object> result) => {
				string str = string.Empty;
				if (game.net.api.Tutorial.getErrorData.ContainsKey(code))
					str = game.net.api.Tutorial.getErrorData[code];
				else
					str = game.common.language.Language.text(8);
				// Same error-text lookup as the other requests, using the Tutorial error table.
				errorFunc(str);
			});
		}

		// チュートリアルのセット
		private void setupTutorial() {
			game.save.TutorialSaveData tutorialSave = game.common.ISingleton<game.save.TutorialSaveData>.instance();
			// Runs at every start, but sends the request only while getNewTutorial reports this
			// scene's tutorial as new.
			if (tutorialSave.getNewTutorial(UiDollPartyScene.moniker)) {
				this.setupConnectTutorial();
			}
		}
	}
}
