/*
 * Shows a scrolling list of gacha banners and runs a two-step server draw when a banner's button
 * is pressed. setupGachaBanner filters the master gacha table by cost, time window and play limit,
 * creates an inactive banner for each entry that remains, and counts pending texture loads;
 * onUpdate reveals them all once that count reaches zero. A draw button checks the player's
 * balance and unit capacity, then calls setupConnectBegin, which fetches a token into nance_. It
 * then chains into setupConnectDoGacha, which sends that token and the set id. The drawn units are
 * collected in drawingDollList_, balances and play counts are updated locally, and the parcel is
 * handed to the result scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.scene.main;
using game.scene.mainmenu;
using game.scene.loading;
using game.dialog;
using game.character;
using game.data;
using game.net;
using game.net.api;
using game.common.language;


namespace game.scene.gacha {
public class UiGachaTopBScene : SceneBase<UiGachaTopBScene> {
	public static readonly SceneName moniker = (SceneName)"ui_gacha_top_b";
	
	protected override bool isRequireResident {get{return true;}}
	
	protected override string bgm {get{return "shrine";}}
	
	
	private bool isConnecting_;
	
	[SerializeField]
	private GameObject scrollViewParent_;
	[SerializeField]
	private GameObject bannerPrefab_;
	private List<GameObject> bannerList_;

	private int selectGachaIndex_;
	
	private long drawingDollID_;
	
	[SerializeField]
	private GameObject loading_;
	
	/// <summary>
	/// Token read from key "n" of the begin response and sent with the doGacha request, so a draw
	/// is only valid after a begin call has succeeded.
	/// </summary>
	private string nance_;

	/// <summary>
	/// Filled by resultDoNormal and delivered under the key "dolls" to GachaResultScene; created
	/// once in onStart.
	/// </summary>
	private List<Kajitama> drawingDollList_;
	
	/// <summary>
	/// Set once by onUpdate so the reveal happens a single time; bannerLoadCount_ is the number of
	/// banner textures still loading.
	/// </summary>
	private bool bannerLoadEnd_;
	private int bannerLoadCount_;
	
	
	/// <summary>
	/// The list must exist before any draw can append to it; building the banners is deferred to
	/// the wait coroutine.
	/// </summary>
	protected override void onStart(Parcels parcels) {
		drawingDollList_ = new List<Kajitama>();
		
		StartCoroutine(wait());
	}
	
	/// <summary>
	/// Waits 0.1 seconds of scaled time before building banners through init.
	/// </summary>
	public IEnumerator wait() {
		yield return new WaitForSeconds(0.1f);

		init();

		yield return new WaitForEndOfFrame();
	}
	
	
	/// <summary>
	/// If every gacha is filtered out, no load is started, so the count stays zero and the first
	/// update after init hides the loading indicator over an empty list.
	/// </summary>
	protected override void onUpdate() {
		// Runs once, after every banner texture has loaded: banners are kept inactive until then
		// so the list appears all at once, and ResetPosition recomputes scroll bounds over the
		// now-active children.
		// Before init (wait) there is no banner list yet.
		if(bannerList_ != null && !bannerLoadEnd_ && bannerLoadCount_ <= 0) {
			foreach(GameObject go in bannerList_) {
				go.SetActive(true);
			}
			
			UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			loading_.SetActive(false);
			
			bannerLoadEnd_ = true;
		}
	}
	
	
	protected override void onLeave() {}
	
	
	/// <summary>
	/// Delivers selectGachaIndex_ to the main scene before the change so it is waiting there under
	/// "selectGachaIndex".
	/// </summary>
	public void onBackButtonPressed() {
		var parcels = new Parcels();
		parcels.add(Parcel.create("selectGachaIndex", selectGachaIndex_));
		delivery(MainScene2.moniker, parcels);
		changeScene(MainScene2.moniker, false);
	}
	
	public void onPremiumTabButtonPressed() {
		changeScene(UiGachaTopScene.moniker, false);
	}
	
	/// <summary>
	/// The title is set inside the open callback because the dialog instance only exists once
	/// openDialog has created it.
	/// </summary>
	public void onCautionInfoButtonPressed() {
		var param = new Parcels();
		param.add(Parcel.create("webviewHost", "http://shop.example/ingame/tokutei.html"));
		delivery(OneButtonWebviewDialog.moniker, param);
		openDialog(OneButtonWebviewDialog.moniker, delegate() {
			OneButtonWebviewDialog dialog = OneButtonWebviewDialog.instance();
			dialog.setTitle("特定商取引に関する法律");
		});
	}
	
	/// <summary>
	/// iconParam.id_ is the gacha base id that setupGachaBanner stored on the banner, and it
	/// selects which information page is loaded.
	/// </summary>
	public void onDetailButtonPressed(IconParam iconParam) {
		var param = new Parcels();
		param.add(Parcel.create("webviewHost", Constant.Net.getGachaInformationURL(iconParam.id_)));
		delivery(OneButtonWebviewDialog.moniker, param);
		openDialog(OneButtonWebviewDialog.moniker, delegate() {
			OneButtonWebviewDialog dialog = OneButtonWebviewDialog.instance();
			dialog.setTitle("詳細");
		});
	}
	
	/// <summary>
	/// Finds the single-draw set (repeat == 1) for the banner's base gacha, checks its cost, and
	/// starts the draw if the player can pay and has room for another unit.
	/// </summary>
	public void onOnePlayGachaButtonPressed(IconParam iconParam) {
		GachaData gachaData = MasterParam.instance().GetMasterGacha()[iconParam.id_];
		int setId = 0;
		// Scans every set; if several match, the last one iterated wins, and if none match setId
		// stays 0 and set 0 is looked up.
		foreach(System.Collections.Generic.KeyValuePair<int, GachaSetData>  kvp in MasterParam.instance().GetMasterGechaSet()) {
			if(kvp.Value.repeat == 1 && kvp.Value.gatyaBaseId == gachaData.id) {
				setId = kvp.Value.id;
			}
		}
		GachaSetData gachaSet = MasterParam.instance().GetMasterGechaSet()[setId];
		
		// Cost id 2 is paid in friend points; here the draw starts without a confirmation dialog,
		// unlike the item-cost branch below.
		if(gachaSet.costId == 2) {
			if(PlayerParam.instance().GetFreindPoint() < gachaSet.ticketCount) {
				openDialog(OneButtonDialogS.moniker, delegate() {
					OneButtonDialogS dialoge = OneButtonDialogS.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText("フレンドポイントが不足しています。");
					dialoge.setOKButtonLabel("戻る");
				});
			}
			
			else {
				int haveKajitamaCount = PlayerParam.instance().GetDolls().Count;
				int maxKajitamaCount = PlayerParam.instance().getHaveMaxDoll();
				// A draw is refused with the unit dialog once owned units reach the maximum, e.g.
				// 100 owned against a cap of 100.
				if (haveKajitamaCount < maxKajitamaCount) {
					setupConnectBegin(setId);
				} else {
					openUnitDialog();
				}
			}
		}
		
		else {
			if(PlayerParam.instance().GetItemAmount(gachaSet.costId) < gachaSet.ticketCount) {
				openDialog(OneButtonDialogS.moniker, delegate() {
					OneButtonDialogS dialoge = OneButtonDialogS.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText(MasterParam.instance().GetItemData()[gachaSet.costId].name + "が不足しています。");
					dialoge.setOKButtonLabel("戻る");
				});
			}
			
			else {
				// The capacity check runs inside onOK, so it uses the unit count at the time of
				// confirmation, not when the button was pressed.
				openDialog(TwoButtonDialog.moniker, delegate() {
					TwoButtonDialog dialoge = TwoButtonDialog.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText(MasterParam.instance().GetItemData()[gachaSet.costId].name + "を" + gachaSet.ticketCount + "消費して\nガチャをまわします");
					dialoge.setOKButtonLabel("決定");
					dialoge.setNGButtonLabel("キャンセル");
					dialoge.onOK += delegate(MonoBehaviour button) {
						
						int haveKajitamaCount = PlayerParam.instance().GetDolls().Count;
						int maxKajitamaCount = PlayerParam.instance().getHaveMaxDoll();
						if (haveKajitamaCount < maxKajitamaCount) {
							setupConnectBegin(setId);
						} else {
							openUnitDialog();
						}
					};
				});
			}
		}
	}
	
	/// <summary>
	/// Same flow as the single draw but picks a set with repeat &gt; 1, and friend-point draws also
	/// ask for confirmation here.
	/// </summary>
	public void onRepeatPlayGachaButtonPressed(IconParam iconParam) {
		
		GachaData gachaData = MasterParam.instance().GetMasterGacha()[iconParam.id_];
		int setId = 0;
		foreach(System.Collections.Generic.KeyValuePair<int, GachaSetData>  kvp in MasterParam.instance().GetMasterGechaSet()) {
			if(kvp.Value.repeat > 1 && kvp.Value.gatyaBaseId == gachaData.id) {
				setId = kvp.Value.id;
			}
		}
		GachaSetData gachaSet = MasterParam.instance().GetMasterGechaSet()[setId];
		
		if(gachaSet.costId == 2) {
			if(PlayerParam.instance().GetFreindPoint() < gachaSet.ticketCount) {
				openDialog(OneButtonDialogS.moniker, delegate() {
					OneButtonDialogS dialoge = OneButtonDialogS.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText("フレンドポイントが不足しています。");
					dialoge.setOKButtonLabel("戻る");
				});
			}

			else {
				openDialog(TwoButtonDialog.moniker, delegate() {
					TwoButtonDialog dialoge = TwoButtonDialog.instance();
					dialoge.setTitle(Language.text(3));
					// Shows the balance before and after, e.g. 500 points and a cost of 200 give
					// "500FP → 300FP".
					dialoge.setText("フレンドポイントを" + gachaSet.ticketCount + "消費して\nガチャをまわします" + "\n\n" + PlayerParam.instance().GetFreindPoint() + "FP\u3000→\u3000" + 
							(PlayerParam.instance().GetFreindPoint() - gachaSet.ticketCount).ToString() + "FP");
					dialoge.setOKButtonLabel("決定");
					dialoge.setNGButtonLabel("キャンセル");
					dialoge.onOK += delegate(MonoBehaviour button) {
						
						int haveKajitamaCount = PlayerParam.instance().GetDolls().Count;
						int maxKajitamaCount = PlayerParam.instance().getHaveMaxDoll();
						if (haveKajitamaCount < maxKajitamaCount) {
							setupConnectBegin(setId);
						} else {
							openUnitDialog();
						}
					};
				});
			}
		}
		
		else {
			if(PlayerParam.instance().GetItemAmount(gachaSet.costId) < gachaSet.ticketCount) {
				openDialog(OneButtonDialogS.moniker, delegate() {
					OneButtonDialogS dialoge = OneButtonDialogS.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText(MasterParam.instance().GetItemData()[gachaSet.costId].name + "が不足しています。");
					dialoge.setOKButtonLabel("戻る");
				});
			}
			
			else {
				openDialog(TwoButtonDialog.moniker, delegate() {
					TwoButtonDialog dialoge = TwoButtonDialog.instance();
					dialoge.setTitle(Language.text(3));
					dialoge.setText(MasterParam.instance().GetItemData()[gachaSet.costId].name + "を" + gachaSet.ticketCount + "消費して\nガチャをまわします");
					dialoge.setOKButtonLabel("決定");
					dialoge.setNGButtonLabel("キャンセル");
					dialoge.onOK += delegate(MonoBehaviour button) {
						
						int haveKajitamaCount = PlayerParam.instance().GetDolls().Count;
						int maxKajitamaCount = PlayerParam.instance().getHaveMaxDoll();
						if (haveKajitamaCount < maxKajitamaCount) {
							setupConnectBegin(setId);
						} else {
							openUnitDialog();
						}
					};
				});
			}
		}
	}

	
	/// <summary>
	/// Clears the connecting flag and builds the banners; called once from wait.
	/// </summary>
	private void init() {
		isConnecting_ = false;
		setBannerWait();
	}
	
	private void setBannerWait() {
		setupGachaBanner();
	}
	
	private void setupGachaDataList() {}
	
	
	/// <summary>
	/// Waits one frame, then runs the begin call. On success it waits for WaitLoadLevelSignal,
	/// stores the token and only then starts the draw; on failure it removes the loading display
	/// and shows the error.
	/// </summary>
	private void setupConnectBegin(int setId) {
		
		StartCoroutine(waitSignal(new FrameSignal(1), delegate() {
			Loading.showConnecting();
			isConnecting_ = true;
			connectBegin(delegate(Dictionary<string,object> result) {
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate() {
					
					resultBegin(result, delegate(){
						isConnecting_ = false;
						setupConnectDoGacha(setId);
					});
				}));
			},
			delegate(string error) {
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate() {
					Loading.destroy();
					isConnecting_ = false;
					string errorMessage = error;
					openConnectErrorDialog(errorMessage, null);
				}));
			});
		}));
	}
	
	/// <summary>
	/// Each request uses a fresh WebAPI; the success callback passes on the parsed "begin" entry
	/// from the Gacha wrapper, not the raw response dictionary.
	/// </summary>
	private void connectBegin(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc) {
		
		WebAPI webapi = new WebAPI();
		game.net.api.Gacha gacha = new game.net.api.Gacha(webapi);
		gacha.begin();
		webapi.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
			if(resultFunc != null) {
				Debug.Log(WebAPI.dump(result));
				resultFunc(gacha.result("begin"));
			}
		}, delegate(int code, string error, Dictionary<string, object> result) {
			string mes = string.Empty;
			// Known error codes map to a message from Gacha.getErrorData; any other code falls
			// back to the generic Language.text(8).
			if(game.net.api.Gacha.getErrorData.ContainsKey(code)) {
				mes = game.net.api.Gacha.getErrorData[code];
			} else {
				mes = Language.text(8);
			}
			errorFunc(mes);
		});
	}
	
	/// <summary>
	/// Throws if the response lacks "n" or holds a non-string there, and in that case finishFunc is
	/// not reached.
	/// </summary>
	private void resultBegin(Dictionary<string, object> result, Action finishFunc) {
		nance_ = (string)result["n"];
		Debug.Log("nance_:" + nance_);
		if(finishFunc != null) {
			finishFunc();
		}
	}
	
	/// <summary>
	/// Second step of a draw; it relies on nance_ having been set by the begin step. After the
	/// results are parsed it updates the local balances and the play count, then switches to the
	/// result scene.
	/// </summary>
	private void setupConnectDoGacha(int setId) {
		
		StartCoroutine(waitSignal(new FrameSignal(1), delegate() {
			
			Loading.showConnecting();
			isConnecting_ = true;
			connectDoGacha(setId, delegate(Dictionary<string,object> result) {
				Debug.Log(WebAPI.dump(result));
				resultDoNormal(result, delegate(){
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate() {
						
						Loading.destroy();
						isConnecting_ = false;
						
						GachaSetData gachaSetData = MasterParam.instance().GetMasterGechaSet()[setId];
						// The cost is deducted locally to mirror the server, e.g. 500 friend
						// points minus 200 gives 300; item costs above id 2 reduce the held item
						// amount the same way.
						if(gachaSetData.costId == 2) {
							int pointCost = gachaSetData.ticketCount;
							long currentPoint = PlayerParam.instance().GetFreindPoint();
							PlayerParam.instance().setFriendPoint((int)(currentPoint - pointCost));
						}
						
						else if(gachaSetData.costId > 2) {
							int itemCost = gachaSetData.ticketCount;
							int haveItemCount = PlayerParam.instance().GetItemAmount(gachaSetData.costId);
							PlayerParam.instance().updateItem(gachaSetData.costId, haveItemCount - itemCost);
						}
						
						GachaData gachaData = MasterParam.instance().GetMasterGacha()[gachaSetData.gatyaBaseId];
						// Only limited gachas (time > 0) count plays, matching the play-limit
						// filter in setupGachaBanner.
						if(gachaData.time > 0) {
							PlayerParam.instance().GetGachaItemData().addPlayCount(gachaSetData.id);
						}
						
						//resultScene
						UiResidentScene.hide(false);
						Parcels parcels = new Parcels();
						parcels.add(Parcel.create<bool>("isPremium", false));
						parcels.add(Parcel.create<List<Kajitama>>("dolls", drawingDollList_));
						delivery(GachaResultScene.moniker, parcels);
						changeScene(GachaResultScene.moniker, true);
					}));
				});
				
			},
			delegate(string error) {
				StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate() {
					Loading.destroy();
					isConnecting_ = false;
					string errorMessage = error;
					openConnectErrorDialog(errorMessage, null);
				}));
			});
		}));
	}
	
	/// <summary>
	/// Sends the token from the begin step with the chosen set id and passes on the "doNormal"
	/// entry of the response.
	/// </summary>
	private void connectDoGacha(int setId, Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc) {
		Debug.Log("setId:" + setId);
		WebAPI webapi = new WebAPI();
		game.net.api.Gacha gacha = new game.net.api.Gacha(webapi);
		gacha.doGacha(nance_, setId);
		webapi.connect(Constant.Net.kAPIURL, null, delegate(int code, Dictionary<string, object> result, byte[] raw) {
			if(resultFunc != null) {
				resultFunc(gacha.result("doNormal"));
			}
		}, delegate(int code, string error, Dictionary<string, object> result) {
			string mes = string.Empty;
			if(game.net.api.Gacha.getErrorData.ContainsKey(code)) {
				mes = game.net.api.Gacha.getErrorData[code];
			} else {
				mes = Language.text(8);
			}
			errorFunc(mes);
		});
	}
	
	/// <summary>
	/// Walks the drawn units in "us"; each one is appended to drawingDollList_ in server order, and
	/// a missing key or wrong boxed type throws before finishFunc runs.
	/// </summary>
	private void resultDoNormal(Dictionary<string, object> result, Action finishFunc) {
		Dictionary<string, object>[] dollDataArray = (Dictionary<string, object>[])result["us"];
		foreach(Dictionary<string, object> dollData in dollDataArray) {
			long id = (long)dollData["id"];
			int sid = (int)dollData["sid"];
			// An id of 0 marks a unit the player already owns. Its extend value is written both to
			// the unit from getUnitKajitama and to the matching entry in GetDolls, and the first
			// match by data id is used.
			if(id == 0) {
				int extend = (int)dollData["e"];
				Kajitama kajitamaA = PlayerParam.instance().getUnitKajitama(sid);
				kajitamaA.extend = extend;
				foreach(var kajitama in PlayerParam.instance().GetDolls()) {
					if(kajitama.data.id_ == sid) {
						kajitama.extend = extend;
						break;
					}
				}
				// A copy with weapon 0 equipped is shown in the results, so the owned unit's own
				// equipment is left unchanged.
				Kajitama kajitamaB = new Kajitama(kajitamaA);
				kajitamaB.equipWeapon(0);
				drawingDollList_.Add(kajitamaB);
			} else {
				// A new unit is registered with its server id and a fresh display instance;
				// experience is applied only when "exp" is present.
				PlayerParam.instance().addUnit(id, sid);
				Kajitama kajitama = new Kajitama(sid);
				if(dollData.ContainsKey("exp")) {
					long exp = (long)dollData["exp"];
					kajitama.level.setExperience(exp);
				}
				drawingDollList_.Add(kajitama);
			}
		}
		
		if(finishFunc != null) {
			finishFunc();
		}
	}
	
	
	/// <summary>
	/// Rebuilds bannerList_ from the master data each time; banner order follows dictionary
	/// iteration, and each surviving gacha is placed 400 units below the previous one.
	/// </summary>
	private void setupGachaBanner() {
		bannerList_ = new List<GameObject>();
		Dictionary<int, GachaData> gachaData = MasterParam.instance().GetMasterGacha();
		int gameObjectCount = 0;
		foreach(System.Collections.Generic.KeyValuePair<int, GachaData> gachaKVP in gachaData) {
			Dictionary<int, GachaSetData> gachaSetData = MasterParam.instance().GetMasterGechaSet();
			// Any set with cost id 1 under this base drops the whole base from the list, even if
			// other sets for it use another cost.
			bool isNormalGacha = true;
			GachaSetData gachaSet = null;
			foreach(System.Collections.Generic.KeyValuePair<int, GachaSetData> gachaSetKVP in gachaSetData) {
				if(gachaSetKVP.Value.gatyaBaseId == gachaKVP.Value.id) {
					// When several sets share a base id, the last one iterated is kept.
					gachaSet = gachaSetKVP.Value;
					if(gachaSetKVP.Value.costId == 1) {
						isNormalGacha = false;
					}
				}
			}
			
			if(!isNormalGacha) {
				continue;
			}
			
			long startDate = gachaKVP.Value.startDate;
			// endDate is a length in hours added to a millisecond start, e.g. 24 adds 86,400,000;
			// the window excludes the start instant and includes the end.
			long endDate = startDate + gachaKVP.Value.endDate * 1000L * 60L * 60L;	//x時間幅
			if(startDate >= ServerTime.current || ServerTime.current > endDate) {
				continue;
			}
			
			// A time of 0 means unlimited; otherwise plays of every set of this base are summed,
			// e.g. 2 single plus 1 repeat against a limit of 3 hides the banner.
			int playCountLimit = gachaKVP.Value.time;
			if(playCountLimit != 0) {
				Dictionary<int, int>playCountList = PlayerParam.instance().GetGachaItemData().playCountList_;
				int playCount = 0;
				foreach(System.Collections.Generic.KeyValuePair<int, GachaSetData> countKVP in gachaSetData) {
					if(countKVP.Value.gatyaBaseId == gachaKVP.Value.id && playCountList.ContainsKey(countKVP.Value.id)) {
						playCount += playCountList[countKVP.Value.id];
					}
				}
				if(playCountLimit <= playCount) {
					continue;
				}
			}
			
			GameObject gameObject = Instantiate(bannerPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
			gameObject.layer = scrollViewParent_.layer;
			gameObject.transform.parent = scrollViewParent_.transform;
			// Places banners in a column, e.g. the third one (index 2) at y = -800.
			gameObject.transform.localPosition = new Vector3(-133f, -400 * gameObjectCount, 0);
			gameObject.SetActive(false);
			gameObjectCount++;
			
			gameObject.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
			
			bannerList_.Add(gameObject);
			
			IconParam bannerIconParam = gameObject.AddComponent<IconParam>();
			bannerIconParam.id_ = gachaKVP.Value.id;
			
			GachaBannerItem item = gameObject.GetComponent<GachaBannerItem>();
			// The texture number is zero-padded to four digits, e.g. 7 becomes
			// "banner_gacha_0007".
			string textureKey = "banner_gacha_" + string.Format("{0:0000}", gachaKVP.Value.texture);
			int gachaBaseId = gachaKVP.Value.id;
			// Incremented before the load starts so onUpdate cannot see zero while any banner
			// texture is still pending; each success or error callback decrements it.
			bannerLoadCount_++;
			// The sprite and button callbacks are attached only once the texture is found in
			// TextureHolder; until then the banner has no handlers.
			loadTextureURL(Constant.Net.kResourceURL + "banner/" + textureKey + ".png", textureKey, delegate() {
				--bannerLoadCount_;
				UnityEngine.Sprite sprite = this.createSprite(TextureHolder.instance().find(textureKey), new Rect(1f, 175f, 510f, 336f),
				                                    Vector2.zero, 100f, 0, true);
				item.setup(gachaBaseId, sprite, 
				           delegate(UIButton button, IconParam iconParam) {
					setButtonCallback(button, "onDetailButtonPressed", iconParam);
				},//detailButtonCallback
				           delegate(UIButton button, IconParam iconParam) {
					setButtonCallback(button, "onOnePlayGachaButtonPressed", iconParam);
				},//onePlayButtonCallback
				           delegate(UIButton button, IconParam iconParam) {
					setButtonCallback(button, "onRepeatPlayGachaButtonPressed", iconParam);
				}//repeatPlayButtonCallback
				          );
			}, delegate(string error) {
				// A failed load still decrements the count so the reveal can happen, and that
				// banner stays without a sprite or callbacks.
				--bannerLoadCount_;
				string errorMessage = Language.text(8);
				openConnectErrorDialog(errorMessage, null);
			});
		}
	}
}
}
