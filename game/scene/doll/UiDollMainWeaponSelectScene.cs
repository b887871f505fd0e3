/*
 * Lets the player pick one of their owned weapons for a doll's main or sub slot. It previews how
 * the stats would change against the weapon now in that slot, then sends the equip request to the
 * server. onStart reads the doll and the sub-slot flag from parcels, and init builds the icon grid
 * in the setupWeaponIconAll coroutine and fills the labels and buttons. Tapping an icon stores
 * selectWeapon_, redraws the preview and moves the cursor. OK, take-off and the change-window
 * callback all lead to setupConnectEquipWeapon or setupConnectEquipWeaponChange, which update the
 * local doll once the server replies and then leave through onBackButtonPressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.common.signal;
using game.character;
using game.util;
using game.data;
using game.net;
using game.scene.loader;
using game.scene.loading;
using game.scene.studio;
using game.save;
using game.net.api;
using Weapon = game.character.Weapon;

namespace game.scene.doll
{
	public class UiDollMainWeaponSelectScene : SceneBase<UiDollMainWeaponSelectScene>
	{
		/// <summary>
		/// Name under which parcels are delivered to this scene and under which it is opened.
		/// </summary>
		public static readonly SceneName moniker = "ui_doll_main_weapon_select";

		//-------------------------------------

		protected override bool isRequireResident
		{
			get { return true; }
		}

		protected override string bgm
		{
			get { return "coach"; }
		}
		
		[SerializeField]
		private GameObject weaponIconPrefab_ = null;
		[SerializeField]
		private GameObject scrollViewParent_ = null;
		[SerializeField]
		private GameObject weaponHaveNumParent_ = null;
		[SerializeField]
		private GameObject weaponHaveMaxParent_ = null;
		[SerializeField]
		private GameObject sortNameParent_ = null;
		[SerializeField]
		private GameObject selectWeaponNameParent_ = null;
		[SerializeField]
		private GameObject selectWeaponNameNoneParent_ = null;
		[SerializeField]
		private GameObject selectWeaponIconParent_ = null;
		[SerializeField]
		private GameObject selectWeaponIconNoneParent_ = null;
		[SerializeField]
		private GameObject selectWeaponRareParent_ = null;
		[SerializeField]
		private GameObject selectWeaponRareNoneParent_ = null;
		[SerializeField]
		private GameObject selectWeaponTypeParent_ = null;
		[SerializeField]
		private GameObject selectWeaponTypeNoneParent_ = null;
		/// <summary>
		/// Each of the four stat lists holds six objects that setupSelectWeapon toggles by index: 0
		/// is shown on an increase, 1 on a decrease, 2 is the value label, 3 the increase amount
		/// label, 4 the decrease amount label, and 5 is shown alone when no weapon is selected.
		/// </summary>
		[SerializeField]
		private List<GameObject> selectWeaponParamAttack_ = null;
		[SerializeField]
		private List<GameObject> selectWeaponParamHP_ = null;
		[SerializeField]
		private List<GameObject> selectWeaponParamSpeed_ = null;
		[SerializeField]
		private List<GameObject> selectWeaponParamHeal_ = null;
		[SerializeField]
		private GameObject okButtonParent_ = null;
		[SerializeField]
		private GameObject takeOffButtonParent_ = null;
		[SerializeField]
		private GameObject titleLabelParent_ = null;
		[SerializeField]
		private GameObject corsolParent_ = null;
		[SerializeField]
		private GameObject scrollViewInPanelParent_ = null;
		[SerializeField]
		private GameObject helpTextParent_ = null;
		
		/// <summary>
		/// Re-entry guard for the button handlers. It is set while the icons are built, while a
		/// dialog is opening and while an equip request runs, and it is cleared on every completion
		/// path, including errors.
		/// </summary>
		private bool isConnecting_ = false;
		/// <summary>
		/// True when editing the doll's sub slot. It changes the title, which icons are disabled,
		/// which API call is sent, the halving in the preview and which slot the result updates.
		/// </summary>
		private bool isSubWeaponView_ = false;
		/// <summary>
		/// Icons in display order. setupSort replaces this list with the sorted one, so its order
		/// and each icon's id_ match the grid positions.
		/// </summary>
		private List<GameObject> weaponIconList_ = null;
		private Kajitama selectDoll_ = null;
		/// <summary>
		/// Weapon tapped in the grid, or null until one is tapped. While it is null, OK is disabled
		/// and the preview shows its empty objects.
		/// </summary>
		private Weapon selectWeapon_ = null;
		private WeaponIconSetter weaponIconSetter_ = null;
		/// <summary>
		/// Set by onBackButtonPressed after it has already called reset, so onLeave does not call
		/// reset a second time.
		/// </summary>
		private bool isBack_ = false;

		/// <summary>
		/// Reads the doll being edited and the sub-slot flag, which defaults to false when the
		/// parcel lacks it. In dialog mode init runs inside onStartDialog, so the grid is built
		/// while the panel is still transparent.
		/// </summary>
		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			var selectDollParcel = parcels.get("selectDoll");
			selectDoll_ = selectDollParcel.obtain<Kajitama>();

			var isSubWeaponViewParcel = parcels.get("isSubWeaponView");
			isSubWeaponView_ = isSubWeaponViewParcel.obtain<bool>(false);

			if (isDialog_)
			{
				StartCoroutine(onStartDialog(() =>
				{
					init();
				}));
			}
			else
			{
				init();
			}
		}
		
		/// <summary>
		/// Makes the panel transparent and hides the doll list scene, which onBackButtonPressed
		/// shows again. It blocks the back button with a guarder and runs finishFunc, then waits
		/// for the end of the frame plus 0.1 seconds before fading in, so the fade starts after
		/// init has laid out the grid. The guarder is removed only after the fade finishes.
		/// </summary>
		private System.Collections.IEnumerator onStartDialog(System.Action finishFunc)
		{
			isAnimatedDialog_ = false;
			isNotScaling = true;
			ngui.GetComponent<UIPanel>().alpha = 0.0f;
			
			if (SceneBase<UiDollListScene>.instance() != null)
			{
				SceneBase<UiDollListScene>.instance().gameObject.SetActive(false);
			}

			createButtonGuarderToBack();

			if (finishFunc != null)
			{
				finishFunc();
			}

			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.1f);

			yield return StartCoroutine(sceneDialogFadeIn());

			removeButtonGuarder();
		}

		/// <summary>
		/// Runs every frame to keep the scroll area's collider on the visible region: the collider
		/// centre follows the panel's clip offset. For example, clipOffset.y = -200 gives the
		/// centre (154, -350, 0).
		/// </summary>
		protected override void onUpdate()
		{
			UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider col = scrollViewInPanelParent_.GetComponent<BoxCollider>();
			float offset = panel.clipOffset.y;
			Vector3 center = new Vector3(154, -150 + offset, 0);
			
			col.center = center;
		}

		protected override void onLeave()
		{
			if (!isBack_)
			{
				reset();
			}
		}
		
		/// <summary>
		/// Hands the pooled weapon-icon parent back to GameObjectLoader under the weapon tag;
		/// setupWeaponIconAll borrows it with getMasterParent.
		/// </summary>
		private void reset()
		{
			string tag = GameObjectLoader.kTagWeapon;
			GameObjectLoader.saveMasterParent(tag);
		}

		/// <summary>
		/// Returns to UiDollWeaponEquipWindow with the same doll, shows again the doll list that
		/// onStartDialog hid, and destroys this scene. The equip completion callbacks call this
		/// method after clearing isConnecting_, so the guard lets them through.
		/// </summary>
		public void onBackButtonPressed()
		{
			if (!isConnecting_)
			{
				isConnecting_ = true;
				reset();
				isBack_ = true;
				SceneBase<UiDollListScene>.instance().gameObject.SetActive(true);
				var parcels = new game.common.delivery.Parcels();
				parcels.add(game.common.delivery.Parcel.create("selectDoll", selectDoll_));
				delivery(UiDollWeaponEquipWindow.moniker, parcels);
				switchDialog(UiDollWeaponEquipWindow.moniker);
				removeDestroySceneObject();
				destroySceneObject();
			}
		}

		/// <summary>
		/// If the chosen weapon is already on some doll, the change window confirms before a
		/// two-doll request; otherwise the weapon is equipped directly.
		/// </summary>
		public void onOkButtonPressed()
		{
			if (!isConnecting_)
			{
				var equipDoll = PlayerParam.instance().getEquipped(selectWeapon_);
				if (equipDoll != null)
				{
					isConnecting_ = true;
					var parcels = new game.common.delivery.Parcels();
					parcels.add(game.common.delivery.Parcel.create("selectWeapon", selectWeapon_));
					delivery(UiDollEquipChangeWindow.moniker, parcels);
					openDialog(UiDollEquipChangeWindow.moniker, () =>
					{
						// The guard is released once the window is open, and the window's own
						// buttons drive the next step.
						isConnecting_ = false;
						GameObject obj = GameObject.Find(UiDollEquipChangeWindow.moniker.name);
						UiDollEquipChangeWindow scene = obj.GetComponent<UiDollEquipChangeWindow>();
						scene.setCallbackChange(() =>
						{
							// weapon is what goes into the slot the chosen weapon leaves. When the
							// holder is this same doll, it is this doll's current weapon in the
							// slot being edited, so the two slots swap. When the holder is another
							// doll, it stays null and that doll's slot is emptied.
							Weapon weapon = null;
							if (selectDoll_.id == equipDoll.id)
							{
								if (isSubWeaponView_)
								{
									weapon = selectDoll_.weaponSub;
								}
								else
								{
									weapon = selectDoll_.weapon;
								}
							}
							setupConnectEquipWeaponChange(selectDoll_, selectWeapon_, equipDoll, weapon);
						});
						// Cancelling the change window leaves the selection as it is.
						scene.setCallbackBack(() =>
						{
						});
					});
				}
				else
				{
					setupConnectEquipWeapon(selectDoll_, selectWeapon_);
				}
			}
		}

		public void onSortButtonPressed()
		{
			if (!isConnecting_)
			{
				isConnecting_ = true;
				openDialog(UiWeaponSortWindow.moniker, () =>
				{
					isConnecting_ = false;
					GameObject obj = GameObject.Find(UiWeaponSortWindow.moniker.name);
					UiWeaponSortWindow scene = obj.GetComponent<UiWeaponSortWindow>();
					// After the sort window picks a type, the sort name label is refreshed and the
					// grid is laid out again in the new order.
					scene.setCallbackSetSortType(() =>
					{
						playMetaSe("sse_0011", true);
						playMetaSe("sse_0032", true);
						setupSortName();
						setupSort();
					});
				});
			}
		}

		public void onTakeOffButtonPressed()
		{
			if (!isConnecting_)
			{
				// A null weapon becomes id -1 in connectEquipWeapon. On success the main slot
				// receives a DefaultWeapon for the doll, while the sub slot is set to null.
				Weapon weapon = null;
				setupConnectEquipWeapon(selectDoll_, weapon);
			}
		}

		/// <summary>
		/// Opens the detail window for a held icon unless the scroll view is being dragged. Both
		/// the scene lookup and the static isOpen flag must show no window. The flag is set before
		/// opening and cleared only by the window's back callback, so repeated holds while it opens
		/// cannot stack windows.
		/// </summary>
		public void onWeaponIconButtonHoldPressed(GameObject obj)
		{
			UIDragScrollView dragScrollView = obj.GetComponent<UIDragScrollView>();
			if (!dragScrollView.scrollView.isDragging)
			{
				GameObject objChk = GameObject.Find(UiWeaponDetailWindow.moniker.name);
				if ((objChk == null) && (!UiWeaponDetailWindow.isOpen))
				{
					UiWeaponDetailWindow.isOpen = true;
					var weaponIconParam = obj.GetComponent<WeaponIconParam>();
					var parcels = new game.common.delivery.Parcels();
					parcels.add(game.common.delivery.Parcel.create("selectWeapon", weaponIconParam.weapon_));
					delivery(UiWeaponDetailWindow.moniker, parcels);
					openDialog(UiWeaponDetailWindow.moniker, () =>
					{
						GameObject objInfo = GameObject.Find(UiWeaponDetailWindow.moniker.name);
						UiWeaponDetailWindow info = objInfo.GetComponent<UiWeaponDetailWindow>();
						info.setCallbackBack(() =>
						{
							UiWeaponDetailWindow.isOpen = false;
						});
					});
				}
			}
		}

		public void onEquipWeaponIconButtonPressed(WeaponIconParam iconParam)
		{
			if (!isConnecting_)
			{
				playMetaSe("sse_0011", true);
				playMetaSe("sse_0032", true);
				// The previous selection's cheakIsStorong mark is cleared with -1 before the new
				// selection is marked with the doll's weaponTypeId_.
				if (selectWeapon_ != null)
				{
					selectWeapon_.cheakIsStorong(-1);
				}
				selectWeapon_ = iconParam.weapon_;
				selectWeapon_.cheakIsStorong(selectDoll_.data.weaponTypeId_);

				setupSelectWeapon();
				setupOkButton();
				corsolParent_.SetActive(true);

				// The cursor uses the same grid formula as the icons, shifted by (-6, +4). id_ 0
				// lands at x = -136 + 120 - 6 = -22, y = 48 + 4 = 52; id_ 4 wraps to column 0 of
				// the second row, at x = -142, y = -68.
				int x = -136 + (((iconParam.id_ + 1) % 5) * 120) - 6;
				int y = 48 - (((iconParam.id_ + 1) / 5) * 120) + 4;

				corsolParent_.transform.localPosition = new Vector3(x, y);
			}
		}
		
		/// <summary>
		/// StartCoroutine runs setupWeaponIconAll up to its first yield before returning. So
		/// weaponIconSetter_ exists and isConnecting_ is true again when the setup calls below run;
		/// the grid itself is finished a frame later.
		/// </summary>
		private void init()
		{
			isConnecting_ = false;

			corsolParent_.SetActive(false);

			// Sub-slot mode replaces the title and help text; in main-slot mode the labels keep
			// the text set in the scene.
			if (isSubWeaponView_)
			{
				UILabel title = titleLabelParent_.GetComponent<UILabel>();
				title.text = "サブ武器選択";

				UILabel help = helpTextParent_.GetComponent<UILabel>();
				help.text = "サブ武器にはすべての属性武器を装備できます";
			}

			StartCoroutine(setupWeaponIconAll());
			setupWeaponHaveLabel();
			setupSelectWeapon();
			setupSortName();
			setupTakeOffButton();
			setupOkButton();
		}

		/// <summary>
		/// Single-doll equip or take-off. The request is deferred through a FrameSignal, shows the
		/// connecting overlay, and on success writes the result into the local doll through the sub
		/// or main result method. Both success and failure wait on WaitLoadLevelSignal before
		/// removing the overlay and clearing isConnecting_. Success then leaves through
		/// onBackButtonPressed, while failure shows the error dialog and keeps this scene open for
		/// another try.
		/// </summary>
		private void setupConnectEquipWeapon(Kajitama doll, Weapon weapon)
		{
			StartCoroutine(waitSignal(new FrameSignal(1), () =>
			{
				Loading.showConnecting();
				isConnecting_ = true;
				connectEquipWeapon(doll, weapon, (resultDoll, resultWeapon) =>
				{
					if (isSubWeaponView_)
					{
						resultEquipWeaponSub(resultDoll, resultWeapon, () =>
						{
							StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
							{
								Loading.destroy();
								isConnecting_ = false;
								onBackButtonPressed();
							}));
						});
					}
					else
					{
						resultEquipWeaponMain(resultDoll, resultWeapon, () =>
						{
							StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
							{
								Loading.destroy();
								isConnecting_ = false;
								onBackButtonPressed();
							}));
						});
					}
				}, (error) =>
				{
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
					{
						Loading.destroy();
						isConnecting_ = false;
						
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}

		/// <summary>
		/// Two-doll exchange after the change window. Locally, weapon1 first goes into doll1's
		/// edited slot, then doll2 receives weapon2. It goes into the opposite slot when both dolls
		/// are the same (a main/sub swap), into the main slot when doll2's main weapon is weapon1,
		/// and otherwise into the sub slot. doll2's main weapon is compared before doll2 itself is
		/// updated.
		/// </summary>
		private void setupConnectEquipWeaponChange(Kajitama doll1, Weapon weapon1, Kajitama doll2, Weapon weapon2)
		{
			StartCoroutine(waitSignal(new FrameSignal(1), () =>
			{
				Loading.showConnecting();
				isConnecting_ = true;
				connectEquipWeapon(doll1, weapon1, doll2, weapon2, (resultDoll1, resultWeapon1, resultDoll2, resultWeapon2) =>
				{
					// Shared finish step, run after the second local update, whichever branch
					// performed it.
					System.Action endResultFunc = () =>
					{
						StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
						{
							Loading.destroy();
							isConnecting_ = false;
							onBackButtonPressed();
						}));
					};

					if (isSubWeaponView_)
					{
						resultEquipWeaponSub(resultDoll1, resultWeapon1, () =>
						{
							if (resultDoll1.id == resultDoll2.id)
							{
								resultEquipWeaponMain(resultDoll2, resultWeapon2, endResultFunc);
							}
							else if (resultDoll2.weapon == resultWeapon1)
							{
								resultEquipWeaponMain(resultDoll2, resultWeapon2, endResultFunc);
							}
							else
							{
								resultEquipWeaponSub(resultDoll2, resultWeapon2, endResultFunc);
							}
						});
					}
					else
					{
						resultEquipWeaponMain(resultDoll1, resultWeapon1, () =>
						{
							if (resultDoll1.id == resultDoll2.id)
							{
								resultEquipWeaponSub(resultDoll2, resultWeapon2, endResultFunc);
							}
							else if (resultDoll2.weapon == resultWeapon1)
							{
								resultEquipWeaponMain(resultDoll2, resultWeapon2, endResultFunc);
							}
							else
							{
								resultEquipWeaponSub(doll2, weapon2, endResultFunc);
							}
						});
					}
				}, (error) =>
				{
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
					{
						Loading.destroy();
						isConnecting_ = false;
						
						openConnectErrorDialog(error, null);
					}));
				});
			}));
		}
		
		/// <summary>
		/// Queues equipSubWeapon or equipWeapon for this doll on a new WebAPI, then connects. The
		/// success callback ignores the response and hands back the same doll and weapon it was
		/// given. On failure the code is looked up in Unit.getErrorData, with Language.text(8) as
		/// the fallback, and the text goes to errorFunc, which must not be null.
		/// </summary>
		private void connectEquipWeapon(game.character.Kajitama doll, Weapon weapon, System.Action<game.character.Kajitama, Weapon> resultFunc, System.Action<string> errorFunc)
		{
			long dollId = doll.id;
			long weaponId = (weapon != null) ? weapon.id : -1;

			var webAPI = new game.net.WebAPI();
			var api = new game.net.api.Unit(webAPI);
			if (isSubWeaponView_)
			{
				api.equipSubWeapon(dollId, weaponId);
			}
			else
			{
				api.equipWeapon(dollId, weaponId);
			}

			webAPI.connect(Constant.Net.kAPIURL, null,
			(
				int code,
				Dictionary<string, System.Object> result,
				byte[] raw
			) =>
			{
				if (resultFunc != null)
				{
					resultFunc(doll, weapon);
				}
			},
			(
				int code,
				string error,
				Dictionary<string, System.Object> result
			) =>
			{
				string resultFailStr = string.Empty;
				if (game.net.api.Unit.getErrorData.ContainsKey(code))
				{
					resultFailStr = game.net.api.Unit.getErrorData[code];
				}
				else
				{
					resultFailStr = game.common.language.Language.text(8);
				}
				errorFunc(resultFailStr);
			});
		}
		
		/// <summary>
		/// Sends both dolls' new loadouts in one equipWeaponAny request. Each
		/// buildForEquipWeaponAny entry takes a doll, then its main weapon, then its sub weapon, as
		/// the calls with doll1.weapon and doll1.weaponSub show.
		/// </summary>
		private void connectEquipWeapon(game.character.Kajitama doll1, Weapon weapon1, game.character.Kajitama doll2, Weapon weapon2, System.Action<game.character.Kajitama, Weapon, game.character.Kajitama, Weapon> resultFunc, System.Action<string> errorFunc)
		{
			var webAPI = new game.net.WebAPI();
			var api = new game.net.api.Unit(webAPI);

			var buildParamList = new List<Dictionary<string, System.Object>>();

			// Same doll: a single entry swaps the slots. In sub view weapon1 goes to the sub slot
			// and weapon2, the doll's previous sub, to the main slot; in main view it is the other
			// way round.
			if (doll1.id == doll2.id)
			{
				if (isSubWeaponView_)
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll1, weapon2, weapon1));
				}
				else
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll1, weapon1, weapon2));
				}
			}
			else
			{
				// Different dolls: doll1 gets weapon1 in the edited slot and keeps its other slot
				// unchanged.
				if (isSubWeaponView_)
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll1, doll1.weapon, weapon1));
				}
				else
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll1, weapon1, doll1.weaponSub));
				}

				// doll2 gives up weapon1 from whichever slot holds it and receives weapon2 there;
				// coming from onOkButtonPressed, weapon2 is null here. Example: doll A in main
				// view picks W, which doll B holds as sub, giving the entries (A, W, A.weaponSub)
				// and (B, B.weapon, null).
				if (doll2.weapon.id == weapon1.id)
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll2, weapon2, doll2.weaponSub));
				}
				else if (doll2.weaponSub.id == weapon1.id)
				{
					buildParamList.Add(game.net.api.Unit.buildForEquipWeaponAny(doll2, doll2.weapon, weapon2));
				}
			}
			api.equipWeaponAny(buildParamList);

			webAPI.connect(Constant.Net.kAPIURL, null,
			(
				int code,
				Dictionary<string, System.Object> result,
				byte[] raw
			) =>
			{
				if (resultFunc != null)
				{
					// Callers receive their own arguments back; the response body is not read.
					resultFunc(doll1, weapon1, doll2, weapon2);
				}
			},
			(
				int code,
				string error,
				Dictionary<string, System.Object> result
			) =>
			{
				string resultFailStr = string.Empty;
				if (game.net.api.Unit.getErrorData.ContainsKey(code))
				{
					resultFailStr = game.net.api.Unit.getErrorData[code];
				}
				else
				{
					resultFailStr = game.common.language.Language.text(8);
				}
				errorFunc(resultFailStr);
			});
		}
		
		/// <summary>
		/// Applies the server result locally. A null main weapon is replaced by a new
		/// DefaultWeapon, so taking off a main weapon leaves the doll holding a DefaultWeapon
		/// rather than null.
		/// </summary>
		private void resultEquipWeaponMain(Kajitama doll, Weapon weapon, System.Action finishFunc)
		{
			doll.equipWeapon((weapon != null) ? weapon : new DefaultWeapon(doll));
			if (finishFunc != null)
			{
				finishFunc();
			}
		}
		
		/// <summary>
		/// Unlike the main slot, null is passed through as it is, leaving the sub slot empty.
		/// </summary>
		private void resultEquipWeaponSub(Kajitama doll, Weapon weapon, System.Action finishFunc)
		{
			doll.equipWeaponSub(weapon);
			if (finishFunc != null)
			{
				finishFunc();
			}
		}

		/// <summary>
		/// Builds the grid from the player's weapons. It borrows the pooled icon parent from
		/// GameObjectLoader and reparents it under the scroll view with the scroll view's layer.
		/// After one frame it takes weaponNum icons from the pool and creates the prefab for any
		/// shortfall. The connecting overlay and isConnecting_ stay up until the icons, sort and
		/// scroll state are all done.
		/// </summary>
		private System.Collections.IEnumerator setupWeaponIconAll()
		{
			Loading.showConnecting();
			isConnecting_ = true;

			weaponIconSetter_ = new WeaponIconSetter();
			weaponIconSetter_.setupIconMap(PlayerParam.instance().GetWeapons(), createSceneTexture2d);
			
			string tag = GameObjectLoader.kTagWeapon;
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
			Utility.setLayer(preItem.Parent_, scrollViewParent_.layer);
			preItem.Parent_.transform.parent = scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;

			yield return new WaitForEndOfFrame();

			int weaponNum = PlayerParam.instance().GetWeapons().Count;
			weaponIconList_ = preItem.getUseList(weaponNum);
			for (int i = 0; i < weaponNum; i++)
			{
				Weapon weapon = PlayerParam.instance().GetWeapons()[i];
				// Icons fill a five-column grid 120 units apart, starting at column 1 of the top
				// row because of the i + 1 offset: i = 0 sits at (-16, 48), i = 3 at (344, 48),
				// and i = 4 wraps to (-136, -72).
				int x = -136 + (((i + 1) % 5) * 120);
				int y = 48 - (((i + 1) / 5) * 120);
				Vector3 iconPos = new Vector3(x, y, 0);
				GameObject weaponIconObj = null;
				if (i < weaponIconList_.Count)
				{
					weaponIconObj = weaponIconList_[i];
				}
				else
				{
					weaponIconObj = Instantiate(weaponIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					weaponIconObj.transform.parent = preItem.Parent_.transform;
					weaponIconList_.Add(weaponIconObj);
				}
				weaponIconObj.transform.localPosition = iconPos;
				weaponIconObj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);

				WeaponIconParam iconParam = weaponIconObj.GetComponent<WeaponIconParam>();
				if (iconParam == null)
				{
					iconParam = weaponIconObj.AddComponent<WeaponIconParam>();
				}
				iconParam.id_ = i;
				iconParam.weapon_ = weapon;
				iconParam.equipDoll_ = PlayerParam.instance().getEquipped(weapon);
				iconParam.isCheck_ = false;

				UIButton button = weaponIconObj.GetComponent<UIButton>();
				// Pooled icons can carry a click handler from an earlier build, so the list is
				// cleared before this scene's handler is added.
				button.onClick.Clear();
				setButtonCallback(button, "onEquipWeaponIconButtonPressed", iconParam, 1, 0);

				UIDragScrollView dragScrollView = weaponIconObj.GetComponent<UIDragScrollView>();
				if (dragScrollView == null)
				{
					dragScrollView = weaponIconObj.AddComponent<UIDragScrollView>();
				}
				dragScrollView.scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				
				// preItem.IsSetting_ is passed as it stood before this method sets it true at the
				// end.
				weaponIconSetter_.setup(weaponIconObj, iconParam, preItem.IsSetting_);
				weaponIconSetter_.setupHoldButton(weaponIconObj, onWeaponIconButtonHoldPressed);

				// Sub view disables only the doll's current sub weapon. Main view disables the
				// current main weapon and every weapon whose weaponCategoryId_ differs from the
				// doll's. Disabled icons are grayed to half brightness and their button is turned
				// off; the others are restored to white and active, since pooled icons may still
				// be gray.
				bool isDisable = false;
				if (isSubWeaponView_)
				{
					if (selectDoll_.weaponSub == weapon)
					{
						isDisable = true;
					}
				}
				else
				{
					if (selectDoll_.weapon == weapon)
					{
						isDisable = true;
					}
					
					if (selectDoll_.data.weaponCategoryId_ != weapon.data.weaponCategoryId_)
					{
						isDisable = true;
					}
				}

				if (isDisable)
				{
					weaponIconSetter_.setupColor(weaponIconObj, new Color(0.5f, 0.5f, 0.5f));
					weaponIconSetter_.setupButtonActive(weaponIconObj, false);
				}
				else
				{
					weaponIconSetter_.setupColor(weaponIconObj, new Color(1.0f, 1.0f, 1.0f));
					weaponIconSetter_.setupActive(weaponIconObj, true);
				}
			}

			if (weaponIconSetter_.IsClearNew_)
			{
				NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
				newContent.save();
			}

			// Marks the pool as set up, so later builds pass true to weaponIconSetter_.setup.
			preItem.IsSetting_ = true;
			
			// Sorting runs after every icon has its WeaponIconParam, since setupSort reads and
			// rewrites id_ on each one.
			setupSort();

			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			// With 14 or fewer icons, scrolling is turned off after ResetPosition. Fourteen icons
			// reach column 4 of the third row (i = 13).
			if (weaponIconList_.Count <= 14)
			{
				scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}

			Loading.destroy();
			isConnecting_ = false;
		}

		/// <summary>
		/// Pops the icons in one at a time. Each starts at scale zero and is activated, then grows
		/// toward 0.9 while its countdown of 0.04 seconds is reduced by Time.deltaTime each frame.
		/// The final assignment sets it to exactly 0.9 after the loop.
		/// </summary>
		private System.Collections.IEnumerator setupWeaponIconAnimationAll()
		{
			foreach (GameObject obj in weaponIconList_)
			{
				obj.transform.localScale = Vector3.zero;
				obj.SetActive(true);
				
				yield return new WaitForEndOfFrame();
				
				float time = 0.04f;
				while (time > 0.0f)
				{
					float down = 0.04f;
					float t = Easing.ease(Easing.time(time, down));
					time -= Time.deltaTime;
					obj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f) * t;
					
					yield return new WaitForEndOfFrame();
				}
				obj.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
			}
		}
		
		/// <summary>
		/// Shows how many weapons the player owns next to the player's maximum.
		/// </summary>
		private void setupWeaponHaveLabel()
		{
			UILabel haveNumLabel = weaponHaveNumParent_.GetComponent<UILabel>();
			haveNumLabel.text = PlayerParam.instance().GetWeapons().Count.ToString();

			UILabel haveMaxLabel = weaponHaveMaxParent_.GetComponent<UILabel>();
			haveMaxLabel.text = PlayerParam.instance().getHaveMaxWeapon().ToString();
		}

		/// <summary>
		/// Refreshes the preview. With no selection each part switches to its "none" object;
		/// otherwise the name, icon (drawn at depth 8), rarity and type label come from
		/// selectWeapon_.
		/// </summary>
		private void setupSelectWeapon()
		{
			if (selectWeapon_ != null)
			{
				selectWeaponNameParent_.SetActive(true);
				selectWeaponNameNoneParent_.SetActive(false);
				UILabel nameLabel = selectWeaponNameParent_.GetComponent<UILabel>();
				nameLabel.text = selectWeapon_.data.name_;
			}
			else
			{
				selectWeaponNameParent_.SetActive(false);
				selectWeaponNameNoneParent_.SetActive(true);
			}

			if (selectWeapon_ != null)
			{
				selectWeaponIconParent_.SetActive(true);
				selectWeaponIconNoneParent_.SetActive(false);
				WeaponIconParam iconParam = selectWeaponIconParent_.GetComponent<WeaponIconParam>();
				if (iconParam == null)
				{
					iconParam = selectWeaponIconParent_.AddComponent<WeaponIconParam>();
				}
				iconParam.weapon_ = selectWeapon_;
				weaponIconSetter_.setup(selectWeaponIconParent_, iconParam, false);
				weaponIconSetter_.setupDepth(selectWeaponIconParent_, 8);
			}
			else
			{
				selectWeaponIconParent_.SetActive(false);
				selectWeaponIconNoneParent_.SetActive(true);
			}

			if (selectWeapon_ != null)
			{
				selectWeaponRareParent_.SetActive(true);
				RareSpriteSetter setter = new RareSpriteSetter();
				int rare = selectWeapon_.data.rare_;
				setter.setupRare(selectWeaponRareParent_, rare);
			}
			else
			{
				selectWeaponRareParent_.SetActive(false);
			}

			if (selectWeapon_ != null)
			{
				selectWeaponTypeParent_.SetActive(true);
				selectWeaponTypeNoneParent_.SetActive(false);
				WeaponParamSetter setter = new WeaponParamSetter();
				int typeID = selectWeapon_.data.weaponTypeId_;
				setter.setupWeaponTypeNameLabel(selectWeaponTypeParent_, typeID);
			}
			else
			{
				selectWeaponTypeParent_.SetActive(false);
				selectWeaponTypeNoneParent_.SetActive(true);
			}
			
			// Stats compare the weapon now in the edited slot (before) with the selection (after);
			// a missing before weapon counts as 0.
			Weapon beforeWeapon = ((isSubWeaponView_) ? selectDoll_.weaponSub : selectDoll_.weapon);
			Weapon afterWeapon = selectWeapon_;
			
			if (afterWeapon == null)
			{
				selectWeaponParamAttack_[0].SetActive(false);
				selectWeaponParamAttack_[1].SetActive(false);
				selectWeaponParamAttack_[2].SetActive(false);
				selectWeaponParamAttack_[3].SetActive(false);
				selectWeaponParamAttack_[4].SetActive(false);
				selectWeaponParamAttack_[5].SetActive(true);
			}
			else
			{
				int beforeA = ((beforeWeapon != null) ? beforeWeapon.attack : 0);
				int afterA = ((afterWeapon != null) ? afterWeapon.attack : 0);
				// In sub view both values are halved and truncated: attack 125 and attack 124 both
				// become 62. So two weapons can show as equal here even when their raw stats
				// differ.
				if (isSubWeaponView_)
				{
					beforeA = (int)(beforeA * 0.5f);
					afterA = (int)(afterA * 0.5f);
				}
				// Higher shows index 0 with the index 3 amount, equal shows only the value, and
				// lower shows index 1 with the index 4 amount; index 2 always carries the after
				// value.
				if (beforeA < afterA)
				{
					selectWeaponParamAttack_[0].SetActive(true);
					selectWeaponParamAttack_[1].SetActive(false);
					selectWeaponParamAttack_[2].SetActive(true);
					selectWeaponParamAttack_[3].SetActive(true);
					selectWeaponParamAttack_[4].SetActive(false);
					selectWeaponParamAttack_[5].SetActive(false);
					UILabel attackLabel = selectWeaponParamAttack_[2].GetComponent<UILabel>();
					UILabel attackChangeLabel = selectWeaponParamAttack_[3].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(attackLabel, attackChangeLabel, beforeA, afterA);
				}
				else if (beforeA == afterA)
				{
					selectWeaponParamAttack_[0].SetActive(false);
					selectWeaponParamAttack_[1].SetActive(false);
					selectWeaponParamAttack_[2].SetActive(true);
					selectWeaponParamAttack_[3].SetActive(false);
					selectWeaponParamAttack_[4].SetActive(false);
					selectWeaponParamAttack_[5].SetActive(false);
					UILabel attackLabel = selectWeaponParamAttack_[2].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(attackLabel, null, beforeA, afterA);
				}
				else
				{
					selectWeaponParamAttack_[0].SetActive(false);
					selectWeaponParamAttack_[1].SetActive(true);
					selectWeaponParamAttack_[2].SetActive(true);
					selectWeaponParamAttack_[3].SetActive(false);
					selectWeaponParamAttack_[4].SetActive(true);
					selectWeaponParamAttack_[5].SetActive(false);
					UILabel attackLabel = selectWeaponParamAttack_[2].GetComponent<UILabel>();
					UILabel attackChangeLabel = selectWeaponParamAttack_[4].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(attackLabel, attackChangeLabel, beforeA, afterA);
				}
			}

			// HP uses the same six-object layout, halving and three cases as attack.
			if (afterWeapon == null)
			{
				selectWeaponParamHP_[0].SetActive(false);
				selectWeaponParamHP_[1].SetActive(false);
				selectWeaponParamHP_[2].SetActive(false);
				selectWeaponParamHP_[3].SetActive(false);
				selectWeaponParamHP_[4].SetActive(false);
				selectWeaponParamHP_[5].SetActive(true);
			}
			else
			{
				int beforeH = ((beforeWeapon != null) ? beforeWeapon.hp : 0);
				int afterH = ((afterWeapon != null) ? afterWeapon.hp : 0);
				if (isSubWeaponView_)
				{
					beforeH = (int)(beforeH * 0.5f);
					afterH = (int)(afterH * 0.5f);
				}
				if (beforeH < afterH)
				{
					selectWeaponParamHP_[0].SetActive(true);
					selectWeaponParamHP_[1].SetActive(false);
					selectWeaponParamHP_[2].SetActive(true);
					selectWeaponParamHP_[3].SetActive(true);
					selectWeaponParamHP_[4].SetActive(false);
					selectWeaponParamHP_[5].SetActive(false);
					UILabel hpLabel = selectWeaponParamHP_[2].GetComponent<UILabel>();
					UILabel hpChangeLabel = selectWeaponParamHP_[3].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(hpLabel, hpChangeLabel, beforeH, afterH);
				}
				else if (beforeH == afterH)
				{
					selectWeaponParamHP_[0].SetActive(false);
					selectWeaponParamHP_[1].SetActive(false);
					selectWeaponParamHP_[2].SetActive(true);
					selectWeaponParamHP_[3].SetActive(false);
					selectWeaponParamHP_[4].SetActive(false);
					selectWeaponParamHP_[5].SetActive(false);
					UILabel hpLabel = selectWeaponParamHP_[2].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(hpLabel, null, beforeH, afterH);
				}
				else
				{
					selectWeaponParamHP_[0].SetActive(false);
					selectWeaponParamHP_[1].SetActive(true);
					selectWeaponParamHP_[2].SetActive(true);
					selectWeaponParamHP_[3].SetActive(false);
					selectWeaponParamHP_[4].SetActive(true);
					selectWeaponParamHP_[5].SetActive(false);
					UILabel hpLabel = selectWeaponParamHP_[2].GetComponent<UILabel>();
					UILabel hpChangeLabel = selectWeaponParamHP_[4].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(hpLabel, hpChangeLabel, beforeH, afterH);
				}
			}

			// Speed uses the same six-object layout, halving and three cases as attack.
			if (afterWeapon == null)
			{
				selectWeaponParamSpeed_[0].SetActive(false);
				selectWeaponParamSpeed_[1].SetActive(false);
				selectWeaponParamSpeed_[2].SetActive(false);
				selectWeaponParamSpeed_[3].SetActive(false);
				selectWeaponParamSpeed_[4].SetActive(false);
				selectWeaponParamSpeed_[5].SetActive(true);
			}
			else
			{
				int beforeS = ((beforeWeapon != null) ? beforeWeapon.speed : 0);
				int afterS = ((afterWeapon != null) ? afterWeapon.speed : 0);
				if (isSubWeaponView_)
				{
					beforeS = (int)(beforeS * 0.5f);
					afterS = (int)(afterS * 0.5f);
				}
				if (beforeS < afterS)
				{
					selectWeaponParamSpeed_[0].SetActive(true);
					selectWeaponParamSpeed_[1].SetActive(false);
					selectWeaponParamSpeed_[2].SetActive(true);
					selectWeaponParamSpeed_[3].SetActive(true);
					selectWeaponParamSpeed_[4].SetActive(false);
					selectWeaponParamSpeed_[5].SetActive(false);
					UILabel speedLabel = selectWeaponParamSpeed_[2].GetComponent<UILabel>();
					UILabel speedChangeLabel = selectWeaponParamSpeed_[3].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(speedLabel, speedChangeLabel, beforeS, afterS);
				}
				else if (beforeS == afterS)
				{
					selectWeaponParamSpeed_[0].SetActive(false);
					selectWeaponParamSpeed_[1].SetActive(false);
					selectWeaponParamSpeed_[2].SetActive(true);
					selectWeaponParamSpeed_[3].SetActive(false);
					selectWeaponParamSpeed_[4].SetActive(false);
					selectWeaponParamSpeed_[5].SetActive(false);
					UILabel speedLabel = selectWeaponParamSpeed_[2].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(speedLabel, null, beforeS, afterS);
				}
				else
				{
					selectWeaponParamSpeed_[0].SetActive(false);
					selectWeaponParamSpeed_[1].SetActive(true);
					selectWeaponParamSpeed_[2].SetActive(true);
					selectWeaponParamSpeed_[3].SetActive(false);
					selectWeaponParamSpeed_[4].SetActive(true);
					selectWeaponParamSpeed_[5].SetActive(false);
					UILabel speedLabel = selectWeaponParamSpeed_[2].GetComponent<UILabel>();
					UILabel speedChangeLabel = selectWeaponParamSpeed_[4].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(speedLabel, speedChangeLabel, beforeS, afterS);
				}
			}

			// Heal uses the same six-object layout, halving and three cases as attack.
			if (afterWeapon == null)
			{
				selectWeaponParamHeal_[0].SetActive(false);
				selectWeaponParamHeal_[1].SetActive(false);
				selectWeaponParamHeal_[2].SetActive(false);
				selectWeaponParamHeal_[3].SetActive(false);
				selectWeaponParamHeal_[4].SetActive(false);
				selectWeaponParamHeal_[5].SetActive(true);
			}
			else
			{
				int beforeH = ((beforeWeapon != null) ? beforeWeapon.heal : 0);
				int afterH = ((afterWeapon != null) ? afterWeapon.heal : 0);
				if (isSubWeaponView_)
				{
					beforeH = (int)(beforeH * 0.5f);
					afterH = (int)(afterH * 0.5f);
				}
				if (beforeH < afterH)
				{
					selectWeaponParamHeal_[0].SetActive(true);
					selectWeaponParamHeal_[1].SetActive(false);
					selectWeaponParamHeal_[2].SetActive(true);
					selectWeaponParamHeal_[3].SetActive(true);
					selectWeaponParamHeal_[4].SetActive(false);
					selectWeaponParamHeal_[5].SetActive(false);
					UILabel healLabel = selectWeaponParamHeal_[2].GetComponent<UILabel>();
					UILabel healChangeLabel = selectWeaponParamHeal_[3].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(healLabel, healChangeLabel, beforeH, afterH);
				}
				else if (beforeH == afterH)
				{
					selectWeaponParamHeal_[0].SetActive(false);
					selectWeaponParamHeal_[1].SetActive(false);
					selectWeaponParamHeal_[2].SetActive(true);
					selectWeaponParamHeal_[3].SetActive(false);
					selectWeaponParamHeal_[4].SetActive(false);
					selectWeaponParamHeal_[5].SetActive(false);
					UILabel healLabel = selectWeaponParamHeal_[2].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(healLabel, null, beforeH, afterH);
				}
				else
				{
					selectWeaponParamHeal_[0].SetActive(false);
					selectWeaponParamHeal_[1].SetActive(true);
					selectWeaponParamHeal_[2].SetActive(true);
					selectWeaponParamHeal_[3].SetActive(false);
					selectWeaponParamHeal_[4].SetActive(true);
					selectWeaponParamHeal_[5].SetActive(false);
					UILabel healLabel = selectWeaponParamHeal_[2].GetComponent<UILabel>();
					UILabel healChangeLabel = selectWeaponParamHeal_[4].GetComponent<UILabel>();
					setupSelectWeaponParamLabel(healLabel, healChangeLabel, beforeH, afterH);
				}
			}
		}
		
		/// <summary>
		/// Writes after as the value and, when a change label is given, the signed difference.
		/// Before 100 and after 120 gives "+20"; before 100 and after 80 gives "－20" with the
		/// full-width minus. A change of zero would also take the minus branch, but in this scene
		/// the equal case always passes a null change label.
		/// </summary>
		private void setupSelectWeaponParamLabel(UILabel paramLabel, UILabel changeParamLabel, int before, int after)
		{
			int change = after - before;
			string paramStr = after.ToString();
			paramLabel.text = paramStr;
			if (changeParamLabel != null)
			{
				string changeStr = string.Empty;
				if (change > 0)
				{
					changeStr = "+" + change.ToString();
				}
				else
				{
					changeStr = "－" + Mathf.Abs(change).ToString();
				}
				changeParamLabel.text = changeStr;
			}
		}
		
		private void setupSortName()
		{
			SortSupporter supporter = new SortSupporter();
			UILabel sortLabel = sortNameParent_.GetComponent<UILabel>();
			sortLabel.text = supporter.getSortTypeName(SortSupporter.WeaponSortType_);
		}

		/// <summary>
		/// OK is clickable and tinted only while a weapon is selected; otherwise its collider is
		/// off and the button is grayed.
		/// </summary>
		private void setupOkButton()
		{
			if (selectWeapon_ != null)
			{
				BoxCollider boxCollider = okButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = true;
				UI2DSprite sprite = okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(148.0f / 255.0f, 1.0f, 198.0f / 255.0f);
			}
			else
			{
				BoxCollider boxCollider = okButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = false;
				UI2DSprite sprite = okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5f, 0.5f, 0.5f);
			}
		}

		/// <summary>
		/// Take-off is disabled only in sub view when the doll has no sub weapon; in main view it
		/// stays enabled. The sprite and its "txt" child label are recolored together.
		/// </summary>
		private void setupTakeOffButton()
		{
			bool flag = !(isSubWeaponView_ && (selectDoll_.weaponSub == null));
			if (flag)
			{
				BoxCollider boxCollider = takeOffButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = true;
				UI2DSprite sprite = takeOffButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(1.0f, 1.0f, 1.0f);
				GameObject txtObjectP = takeOffButtonParent_.transform.FindChild("txt").gameObject;
				UILabel txtLabel = txtObjectP.GetComponent<UILabel>();
				txtLabel.color = new Color(1.0f, 1.0f, 1.0f);
			}
			else
			{
				BoxCollider boxCollider = takeOffButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = false;
				UI2DSprite sprite = takeOffButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5f, 0.5f, 0.5f);
				GameObject txtObjectP = takeOffButtonParent_.transform.FindChild("txt").gameObject;
				UILabel txtLabel = txtObjectP.GetComponent<UILabel>();
				txtLabel.color = new Color(0.5f, 0.5f, 0.5f);
			}
		}

		/// <summary>
		/// Reorders the icons with SortSupporter and lays them out with the same grid formula as
		/// setupWeaponIconAll. It rewrites each id_ to the icon's new index, which
		/// onEquipWeaponIconButtonPressed uses to place the cursor.
		/// </summary>
		private void setupSort()
		{
			SortSupporter sortSupporter = new SortSupporter();
			List<GameObject> sortList = sortSupporter.getSortWeaponIconObjectList(weaponIconList_);
			for (int i = 0; i < sortList.Count; i++)
			{
				int x = -136 + (((i + 1) % 5) * 120);
				int y = 48 - (((i + 1) / 5) * 120);
				sortList[i].transform.localPosition = new Vector3(x, y, 0);

				WeaponIconParam iconParam = sortList[i].GetComponent<WeaponIconParam>();
				iconParam.id_ = i;
			}
			weaponIconList_ = sortList;
		}
	}
}
