/*
 * Shows every owned doll as an icon in a scroll view so the player can put one into a slot of the
 * selected party, swap it within the party, or take it out. onStart reads the party index, the
 * doll in the slot and the slot index from parcels, then setupDollIconAll reuses pooled icon
 * objects, disables icons that may not be chosen and sorts them. Choosing an icon or pressing
 * take-off goes through setupConnectSetDeck. That method edits the party's doll-id list, sends it
 * with connectSetDeck, stores it with resultSetDeck and returns to the party scene. isConnecting_
 * is set while building, opening dialogs or communicating, and every button handler ignores input
 * while it is true.
 */
namespace game.scene.doll
{
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	using game.character;
	using game.common;
	using game.common.delivery;
	using game.common.language;
	using game.common.signal;
	using game.data;
	using game.net;
	using game.net.api;
	using game.save;
	using game.scene.loading;
	using game.scene.loader;
	using game.util;

	public class UiDollListChangeScene : SceneBase<UiDollListChangeScene>
	{
		public static readonly SceneName moniker =
			(SceneName)"ui_doll_list_change";

		/// <summary>
		/// True while icons are being built, a dialog is opening or a deck request is pending.
		/// </summary>
		private bool isConnecting_;

		// 内容：ドールアイコンプレハブ
		[SerializeField]
		private GameObject dollIconPrefab_;

		// 内容：ドールアイコンの親オブジェクト
		[SerializeField]
		private GameObject scrollViewParent_;

		// 内容：所持ドール数の親オブジェクト
		[SerializeField]
		private GameObject dollHaveNumParent_;
		
		// 内容：所持ドール数の最大値の親オブジェクト
		[SerializeField]
		private GameObject dollHaveMaxParent_;

		// 内容：ソート名の親オブジェクト
		[SerializeField]
		private GameObject sortNameParent_;

		// 内容：ドールの取り外しボタンの親オブジェクト
		[SerializeField]
		private GameObject takeOffIconParent_;

		// 内容：スクロールビューインパネルの親オブジェクト
		[SerializeField]
		private GameObject scrollViewInPanelParent_;

		// 内容：各ドールのゲームオブジェクトのList
		private List<GameObject> dollIconList_ = null;
		/// <summary>
		/// The party slot being edited; selectDoll_ is null when the slot is empty, and
		/// selectDollIndex_ 0 is handled as the leader slot.
		/// </summary>
		private int selectPartyIndex_;
		private Kajitama selectDoll_;
		private int selectDollIndex_;

		protected override bool isRequireResident
		{
			get { return(true); }
		}
		
		protected override string bgm
		{
			get { return("coach"); }
		}

		/// <summary>
		/// All three parcel values are read before init, because the icon setup depends on them.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			Parcel select = parcels.get("selectPartyIndex");
			selectPartyIndex_ = select.obtain(0);

			Parcel selectDollData = parcels.get("selectDoll");
			selectDoll_ = selectDollData.obtain<Kajitama>();

			Parcel selectDollIndexData = parcels.get("selectDollIndex");
			selectDollIndex_ = selectDollIndexData.obtain(0);

			init();
		}

		/// <summary>
		/// Each frame the scroll area's collider centre follows the panel's vertical clip offset,
		/// e.g. an offset of -300 puts the centre at y -521.
		/// </summary>
		protected override void onUpdate()
		{
			UIPanel scrollViewPanel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider scrollViewCollider = scrollViewInPanelParent_.GetComponent<BoxCollider>();
			float offset_y = scrollViewPanel.clipOffset.y;
			Vector3 vec = new Vector3(156.0f, -221.0f + offset_y, 0.0f);
			scrollViewCollider.center = vec;
		}

		/// <summary>
		/// Hands the icon parent back to GameObjectLoader under the doll tag, so setupDollIconAll
		/// can fetch the same pool next time.
		/// </summary>
		protected override void onLeave()
		{
			// ドールのアイコンのキー取得
			string kTag = GameObjectLoader.kTagDoll;
			GameObjectLoader.saveMasterParent(kTag);
		}

		/// <summary>
		/// Locks input and returns to the party scene.
		/// </summary>
		public void onBackButtonPressed()
		{
			if(isConnecting_ == false)
			{
				isConnecting_ = true;
				changeScene(UiDollPartyScene.moniker, false);
			}
		}

		/// <summary>
		/// Empties the slot by passing a null replacement doll; setupDollIconAll disables this
		/// button for slot 0 or an empty slot.
		/// </summary>
		public void onTakeOffButtonPressed()
		{
			if(isConnecting_ == false)
			{
				setupConnectSetDeck(selectDoll_ , selectDollIndex_, null , 0);
			}
		}

		/// <summary>
		/// The lock is released once the sort window is open. Choosing a sort type plays two
		/// sounds, updates the sort label and reorders the icons.
		/// </summary>
		public void onSortButtonPressed()
		{
			if(isConnecting_ == false)
			{
				isConnecting_ = true;
				openDialog(UiDollSortWindow.moniker , () => {
					isConnecting_ = false;
					GameObject obj = GameObject.Find(UiDollSortWindow.moniker.name);
					UiDollSortWindow uiDollSortWindow = obj.GetComponent<UiDollSortWindow>();
					uiDollSortWindow.setCallbackSetSortType(() => {
						playMetaSe("sse_0011", true);
						playMetaSe("sse_0032", true);
						setupSortName();
						setupSort();
					});
					                                        });
			}
		}

		/// <summary>
		/// With a doll in the slot, the before and after dolls are handed to the confirmation
		/// window through delivery before it opens, and the deck is sent only on OK. The lock is
		/// released first so the window's buttons still work. With an empty slot the chosen doll is
		/// placed at once.
		/// </summary>
		public void onDollIconButtonPressed(DollIconParam iconParam)
		{
			if(isConnecting_ == false)
			{
				isConnecting_ = true;
				if(selectDoll_ != null)
				{
					isConnecting_ = false;
					Parcels initialParameters = new Parcels();
					initialParameters.add(Parcel.create<Kajitama>("selectBeforeDoll",	selectDoll_));
					initialParameters.add(Parcel.create<Kajitama>("selectAfterDoll",	iconParam.doll_));
					delivery(UiDollChangeWindow.moniker, initialParameters);
					openDialog(UiDollChangeWindow.moniker, () => {
						GameObject obj = GameObject.Find(UiDollChangeWindow.moniker.name);
						UiDollChangeWindow uiDollChangeWindow = obj.GetComponent<UiDollChangeWindow>();
						uiDollChangeWindow.setCallbackBack(() => {
							Debug.Log("setCallBackBack");
						});
						uiDollChangeWindow.setCallbackOK(() => {
							Debug.Log("setCallBackOK");
							// ドール取り替えの通信へ
							setupConnectSetDeck(selectDoll_ , selectDollIndex_ , iconParam.doll_ , selectDollIndex_);
						});
					});
				}
				else
				{
					setupConnectSetDeck(selectDoll_ , selectDollIndex_ , iconParam.doll_ , selectDollIndex_);
				}
			}
		}

		
		/// <summary>
		/// Opens the detail window on a long press, but not while the list is being dragged. Both
		/// the GameObject.Find check and the static isOpen flag stop a second window from opening;
		/// the window's back callback clears the flag.
		/// </summary>
		public void onDollIconButtonHoldPressed(GameObject obj)
		{
			if(isConnecting_ == false)
			{
				UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
				bool result = dragScrollView.scrollView.isDragging;
				if(result == false)
				{
					GameObject objDoll = GameObject.Find(UiDollDetailWindow.moniker.name);
					if(objDoll == null)
					{
						if(UiDollDetailWindow.isOpen == false) {
							UiDollDetailWindow.isOpen = true;
							DollIconParam param = obj.GetComponent<DollIconParam>();
							openDialog(UiDollDetailWindow.moniker, () => {
								GameObject tmpObj = GameObject.Find(UiDollDetailWindow.moniker.name);
								UiDollDetailWindow uiDollDetailWindow = tmpObj.GetComponent<UiDollDetailWindow>();
								uiDollDetailWindow.play(param.doll_);
								uiDollDetailWindow.setCallbackBack(() => {
									UiDollDetailWindow.isOpen = false;
								});
							});
						}
					}
				}
			}
		}
		
		/// <summary>
		/// setupDollIconAll runs as a coroutine, so the count and sort labels are filled while the
		/// icons are still being built.
		/// </summary>
		private void init()
		{
			this.isConnecting_ = false;
			base.StartCoroutine(setupDollIconAll());
			setupDollHaveLabel();
			setupSortName();
		}

		/// <summary>
		/// Runs the change one frame later with the connecting indicator shown and the lock set. On
		/// success it stores the ids and returns to the party scene; on failure it shows the error.
		/// Both paths wait for WaitLoadLevelSignal before clearing the lock.
		/// </summary>
		private void setupConnectSetDeck(Kajitama beforeDoll , int beforeDollIndex , Kajitama afterDoll , int afterDollIndex)
		{
			base.StartCoroutine(
				waitSignal(
					new FrameSignal(1),
					() =>
					{
						Loading.showConnecting();
						isConnecting_ = true;
						
						PlayerPartyData partyData = PlayerParam.instance().GetParties()[selectPartyIndex_];
						List<long> dollIDs = partyData.getDollIDs();
						if(afterDoll != null)
						{
							// A doll already in this party swaps places with the slot, and the
							// afterDollIndex that was passed in is replaced by its found index.
							// For example, ids [5,8,3,0,0] with slot 0 and doll 3 become
							// [3,8,5,0,0].
							if(dollIDs.Contains(afterDoll.id))
							{
								for(int i = 0 ; i < dollIDs.Count ; i++)
								{
									if(dollIDs[i] == afterDoll.id)
									{
										afterDollIndex = i;
									}
								}
								long tmpDollID = dollIDs[beforeDollIndex];
								dollIDs[beforeDollIndex] = dollIDs[afterDollIndex];
								dollIDs[afterDollIndex] = tmpDollID;
								UiDollPartyScene.requireUpdateCacheUnit();
							}
							else
							{
								// A doll from outside the party overwrites the slot; slot 0 flags
								// the party scene's leader cache, and any other slot flags its
								// unit cache.
								dollIDs[beforeDollIndex] = afterDoll.id;
								if(beforeDollIndex == 0)
								{
									UiDollPartyScene.requireUpdateCacheLeader();
								}
								else
								{
									UiDollPartyScene.requireUpdateCacheUnit();
								}
							}
						}
						else
						{
							// A null afterDoll takes the doll off; id 0 marks the slot as empty.
							dollIDs[beforeDollIndex] = 0;
						}
						connectSetDeck(dollIDs,
				                       (List<long> result) =>
						               {
										resultSetDeck(result,
								                      ()=>
										              {
												        	base.StartCoroutine(
																waitSignal(
																	new WaitLoadLevelSignal(),
																	()=>
																	{
																        Loading.destroy();
																		isConnecting_ = false;
																		changeScene(UiDollPartyScene.moniker, false);
																	}
																)
															);
												        });
										               },
										               (string error)=>
										               {
										                   base.StartCoroutine(
																waitSignal(
																	new WaitLoadLevelSignal(),
																	()=>
																	{
																        Loading.destroy();
																		isConnecting_ = false;
																		openConnectErrorDialog(error, null);
																	}
																)
															);
										               });
					}
				)
			);
		}

		/// <summary>
		/// Sends slots 0 to 4 of dollIDs with the party index, so the list must hold at least five
		/// ids. On success the same list goes to resultFunc. On failure the response code is looked
		/// up in Deck.getErrorData, falling back to the localized unknown_error text.
		/// </summary>
		private void connectSetDeck(List<long> dollIDs , System.Action<List<long>> resultFunc , System.Action<string> errorFunc)
		{
			WebAPI webApi = new WebAPI();
			Deck connectDollData = new Deck(webApi);
			connectDollData.setDeck(selectPartyIndex_,
				                    dollIDs[0],
				                    dollIDs[1],
				                    dollIDs[2],
				                    dollIDs[3],
				                    dollIDs[4],
				                    0);
			webApi.connect(
				Constant.Net.kAPIURL,
				null,
				(int code,
				 Dictionary<string, object> result,
				 byte[] raw) => {
					if (resultFunc != null) {
						resultFunc(dollIDs);
					}
				},
				(int code,
				 string error,
				 Dictionary<string, object> result) => {
					string errorText = string.Empty;
					if(Deck.getErrorData.ContainsKey(code))
					{
						errorText = Deck.getErrorData[code];
					}
					else
					{
						errorText = Language.text("unknown_error");
					}
					errorFunc(errorText);
				}
			);
		}

		/// <summary>
		/// Writes the new ids into PlayerParam for this party before finishFunc runs, so the next
		/// scene sees the updated members.
		/// </summary>
		private void resultSetDeck(List<long> dollIDs , System.Action finishFunc)
		{
			PlayerParam.instance().setPartyMenber(selectPartyIndex_, dollIDs);
			if(finishFunc != null)
			{
				finishFunc();
			}
		}

		/// <summary>
		/// Builds the icon list with the connecting indicator shown and the lock set, and yields
		/// one frame after reparenting the pool. The lock is released only after sorting.
		/// </summary>
		private IEnumerator setupDollIconAll()
		{
			Loading.showConnecting();

			isConnecting_ = true;
			// Slot 0 and an empty slot cannot be emptied, so the take-off button is made inert and
			// greyed.
			if(selectDollIndex_ == 0 || selectDoll_ == null)
			{
				// 外すボタンを無効化する
				UIButton takeOffButton = takeOffIconParent_.GetComponent<UIButton>();
				takeOffButton.enabled = false;
				BoxCollider takeOffCollider = takeOffIconParent_.GetComponent<BoxCollider>();
				takeOffCollider.enabled = false;
				UI2DSprite takeOffSprite = takeOffIconParent_.GetComponent<UI2DSprite>();
				takeOffSprite.color = new Color(0.5f, 0.5f, 0.5f);
				GameObject takeOffTextObj = takeOffIconParent_.transform.FindChild("txt").gameObject;
				UILabel takeOffText = takeOffTextObj.GetComponent<UILabel>();
				takeOffText.color = new Color(0.5f, 0.5f, 0.5f);
			}

			DollIconSetter dollIconSetter = new DollIconSetter();

			// ドールのアイコンを作成する
			// ドールのアイコンのキー取得
			string kTag = GameObjectLoader.kTagDoll;
			// ドールのアイコンの親オブジェクト取得
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent(kTag);
			// The pooled parent is moved under the scroll view with its layer, position and scale
			// reset, so reused icons render in this panel.
			Utility.setLayer(preItem.Parent_, scrollViewParent_.layer);
			preItem.Parent_.transform.parent = scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;

			yield return new WaitForEndOfFrame();

			// ドールの所持数オブジェクトを取得
			int dollNum = PlayerParam.instance().GetDolls().Count;
			// getUseList supplies pooled icons, and new ones are instantiated from the prefab only
			// when the pool has fewer icons than there are dolls.
			dollIconList_ = preItem.getUseList(dollNum);
			for(int i = 0 ; i < dollNum ; i++)
			{
				Kajitama doll = PlayerParam.instance().GetDolls()[i];
				// Five columns 120 units apart, shifted by one so the first cell stays free. Index
				// 0 goes to (-16, 48), index 3 to (344, 48), and index 4 wraps to (-136, -72).
				int iconPosx = -136 + ((i + 1) % 5) * 120;
				int iconPosy = 48 - ((i + 1) / 5) * 120;
				Vector3 iconPos = new Vector3(iconPosx , iconPosy , 0.0f);
				GameObject dollIconObj = null;
				if(i < dollIconList_.Count)
				{
					dollIconObj = dollIconList_[i];
				}
				else
				{
					dollIconObj = Instantiate(dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					dollIconObj.transform.parent = preItem.Parent_.transform;
					dollIconList_.Add(dollIconObj);
				}
				dollIconObj.transform.localPosition = iconPos;
				dollIconObj.transform.localScale = new Vector3(0.9f , 0.9f , 0.9f);

				DollIconParam iconParam = dollIconObj.GetComponent<DollIconParam>();
				if(iconParam == null)
				{
					iconParam = dollIconObj.AddComponent<DollIconParam>();
				}
				iconParam.id_ = i;
				iconParam.doll_ = doll;
				iconParam.isEquip_ = PlayerParam.instance().getIsPartyMember(doll);
				iconParam.isCheck_ = false;
				
				UIButton button = dollIconObj.GetComponent<UIButton>();
				button.onClick.Clear();
				// onClick is cleared first because a pooled icon may still hold its handler from
				// an earlier visit.
				this.setButtonCallback(button, "onDollIconButtonPressed", iconParam);
				// Viewパネル上にあったらスクロールされないので対策 
				UIDragScrollView dragScrollView = dollIconObj.GetComponent<UIDragScrollView>();
				if(dragScrollView == null)
				{
					dragScrollView = dollIconObj.AddComponent<UIDragScrollView>();
				}
				dragScrollView.scrollView = scrollViewParent_.GetComponent<UIScrollView>();

				dollIconSetter.setup(dollIconObj, iconParam, true, preItem.IsSetting_);
				// 長押しボタンのセットアップ
				dollIconSetter.setupHoldButton(dollIconObj, this.onDollIconButtonHoldPressed);

				// 選択中のドールは押せないように
				bool isDisable = false;
				// An icon is greyed and unpressable if it is the doll already in the slot, if its
				// master id is from 217 to 252, or, for an empty slot, if it is the party's first
				// member.
				if(selectDoll_ != null)
				{
					if(doll.id == selectDoll_.id)
					{
						isDisable = true;
					}
				}
				if(doll.data.id_ >= 217 && doll.data.id_ <= 252)
				{
					isDisable = true;
				}
				if(selectDoll_ == null)
				{
					if(doll.id == PlayerParam.instance().getPartyMember()[0].id)
					{
						isDisable = true;
					}
				}

				if(isDisable)
				{
					dollIconSetter.setupColor(dollIconObj , new Color(0.5f , 0.5f , 0.5f));
					dollIconSetter.setupButtonActive(dollIconObj , false);
				}
				else
				{
					dollIconSetter.setupColor(dollIconObj , new Color(1.0f , 1.0f , 1.0f));
					dollIconSetter.setupActive(dollIconObj , true);
				}
			}
			// NEWマーク表示するドールがいたら保存しておく
			if(dollIconSetter.IsClearNew_)
			{
				// When IsClearNew_ is true after the loop, NewContentSaveData is saved once rather
				// than per icon.
				NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
				newContent.save();
			}

			// Marks the pool as set up; dollIconSetter.setup receives this flag on later visits.
			preItem.IsSetting_ = true;

			// ドールアイコンのソート
			setupSort();

			// アイコンがスクリーンサイズ以下になったらドラッグ不可にする
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			// The scroll position is reset first, and with 20 or fewer icons the scroll view is
			// then disabled.
			scrollView.ResetPosition ();
			if(dollIconList_.Count <= 20)
			{
				scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}

			Loading.destroy();

			isConnecting_ = false;
		}

		/// <summary>
		/// Pops the icons in one at a time. Each is shown at zero scale and grows to 0.9 over 0.04
		/// s before the next one starts.
		/// </summary>
		IEnumerator setupDollIconAnimationAll()
		{
			foreach(GameObject obj in dollIconList_)
			{
				obj.transform.localScale = Vector3.zero;
				obj.SetActive(true);
				
				yield return new WaitForEndOfFrame();
				
				float time = 0.04f;
				while(time > 0.0f)
				{
					float t = Easing.ease(Easing.time(time, 0.04f));
					time -= Time.deltaTime;
					obj.transform.localScale = new Vector3(0.9f , 0.9f , 0.9f) * t;
					yield return new WaitForEndOfFrame();
				}
				obj.transform.localScale = new Vector3(0.9f , 0.9f , 0.9f);
			}
		}

		/// <summary>
		/// Fills the owned-doll count and the maximum doll count labels from PlayerParam.
		/// </summary>
		private void setupDollHaveLabel()
		{
			// 所持しているドール数を入れる
			UILabel dollHaveNum = dollHaveNumParent_.GetComponent<UILabel>();
			dollHaveNum.text = PlayerParam.instance().GetDolls().Count.ToString();
			// 最大数を入れる
			UILabel dollHaveMax = dollHaveMaxParent_.GetComponent<UILabel>();
			dollHaveMax.text = PlayerParam.instance().getHaveMaxDoll().ToString();
		}
		
		/// <summary>
		/// Shows the name of the current shared sort type, SortSupporter.DollSortType_.
		/// </summary>
		private void setupSortName()
		{
			// ソートの名前
			SortSupporter sortSupporter = new SortSupporter();
			UILabel sortName = sortNameParent_.GetComponent<UILabel>();
			sortName.text = sortSupporter.getSortTypeName(SortSupporter.DollSortType_);
		}

		// ソートを行う
		private void setupSort()
		{
			// Lays the icons out in sorted order on the same grid as setupDollIconAll and
			// renumbers id_ to match. The sorted list then replaces dollIconList_, so later passes
			// use the new order.
			SortSupporter sortSupporter = new SortSupporter();
			List<GameObject> sortList = sortSupporter.getSortDollIconObjectList(dollIconList_);
			for(int i = 0 ; i < sortList.Count ; i++)
			{
				int iconPosx = -136 + ((i + 1) % 5) * 120;
				int iconPosy = 48 - ((i + 1) / 5) * 120;
				sortList[i].transform.localPosition = new Vector3(iconPosx , iconPosy , 0.0f);
				DollIconParam param = sortList[i].GetComponent<DollIconParam>();
				param.id_ = i;
			}
			this.dollIconList_ = sortList;
		}
	}
}
