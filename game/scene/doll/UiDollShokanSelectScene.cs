/*
 * Runs the screen for picking which summon creature a chosen party uses, or for removing it. On
 * start it reads the party index, then lays out one icon per owned creature in a scroll view. Icon
 * objects are reused from a pool that the shared object loader keeps under the summon tag, and the
 * pool is handed back on leave. Tapping an icon fills the detail panel and enables OK. OK or
 * take-off sends a set-deck request with the party's five doll IDs and the creature ID, with 0 for
 * none. After success it writes the choice into the local party and returns to the party screen.
 * isConnecting_ is true while icons are built or a request is running, and every button handler
 * does nothing in that time.
 */
using game.common;
using game.common.delivery;
using game.common.signal;
using game.scene.loading;
using game.scene.loader;
using game.data;
using game.util;
using game.save;
using game.net;
using game.net.api;
using game.common.language;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace game.scene.doll
{
	public class UiDollShokanSelectScene : SceneBase<UiDollShokanSelectScene>
	{
		public static readonly SceneName moniker = (SceneName)"ui_doll_shokan_select";
		protected override bool isRequireResident { get { return true; } }
		protected override string bgm { get { return "coach"; } }

		/// <summary>
		/// Blocks all button handlers while true. It is set during the icon-building coroutine and
		/// during a set-deck request.
		/// </summary>
		bool isConnecting_;

		[SerializeField] GameObject summonBeastIconPrefab_;

		[SerializeField] GameObject scrollViewParent_;
		[SerializeField] GameObject shokanHaveNumParent_;
		[SerializeField] GameObject shokanHaveMaxParent_;
		[SerializeField] GameObject shokanNameParent_;
		[SerializeField] GameObject shokanNameNoneParent_;
		[SerializeField] GameObject shokanInfoParent_;
		[SerializeField] GameObject shokanCostParent_;
		[SerializeField] GameObject shokanCostNoneParent_;
		[SerializeField] GameObject shokanIconParent_;
		[SerializeField] GameObject shokanIconNoneParent_;
		[SerializeField] GameObject takeOffIconParent_;
		[SerializeField] GameObject okButtonParent_;
		[SerializeField] GameObject corsolParent_;
		[SerializeField] GameObject scrollViewInPanelParent_;

		/// <summary>
		/// Icons taken from the pooled parent plus any new ones made because the pool was short.
		/// Index i matches the i-th entry of GetSummons().
		/// </summary>
		List<GameObject> summonBeastIconList_;

		/// <summary>
		/// Index into GetParties() for the party being edited. It comes from the "selectPartyIndex"
		/// parcel and defaults to 0.
		/// </summary>
		int selectPartyIndex_;
		/// <summary>
		/// Creature the player has tapped, or null when none is chosen. Null means OK stays
		/// disabled and a set-deck request sends creature ID 0.
		/// </summary>
		SummonBeastIconParam changeSummonBeastIconParam_;

		protected override void onStart(Parcels parcels)
		{
			this.selectPartyIndex_ = parcels.get("selectPartyIndex").obtain(0);

			this.init();
		}

		/// <summary>
		/// Moves the scroll area's box collider to follow the panel's clip offset, so drags still
		/// land on the visible region. For example, a clip y of -100 gives a centre of (154, -250).
		/// </summary>
		protected override void onUpdate()
		{
			UIPanel panel = scrollViewParent_.GetComponent<UIPanel>();
			BoxCollider box = scrollViewInPanelParent_.GetComponent<BoxCollider>();
			float clipY = panel.clipOffset.y;
			Vector3 temp = new Vector3( 0f + 154f, -150f + clipY, 0f );
			box.center = temp;
		}

		/// <summary>
		/// Hands the pooled icon parent back to the loader so the icons can be reused next time
		/// this screen opens.
		/// </summary>
		protected override void onLeave()
		{
			string tag = GameObjectLoader.kTagSummon;
			GameObjectLoader.saveMasterParent(tag);
		}

		public void onBackButtonPressed()
		{
			// Ignored while a request or the icon build is running.
			if (!this.isConnecting_)
			{
				this.changeScene( UiDollPartyScene.moniker, false );
			}
		}

		public void onOKButtonPressed()
		{
			if (!this.isConnecting_)
			{
				// Before sending anything, the current party is compared with the selection.
				// Nothing happens if the tapped creature is already equipped, or if nothing is
				// selected and the party has no creature.
				PlayerPartyData beforePartyData = PlayerParam.instance().GetParties()[selectPartyIndex_];
				if( changeSummonBeastIconParam_ != null )
				{
					if( beforePartyData.summonBeast_ == changeSummonBeastIconParam_.summonBeast_.id )
					{
						return;
					}
				}
				else
				{
					if(beforePartyData.summonBeast_<= 0 )
					{
						return;
					}
				}
				// Runs before the request or dialog, so the party screen reloads its summon data
				// once this screen returns.
				UiDollPartyScene.requireUpdateCacheSummon();
				SummonBeastData beforeSummonBeast = PlayerParam.instance().getSummonBeast( beforePartyData.summonBeast_ );
				// When the party already holds a creature, a confirm window shows the old and new
				// IDs and the request runs only from its change callback. Otherwise the request
				// starts at once.
				if( beforeSummonBeast != null )
				{
					Parcels parcels = new Parcels();
					parcels.add(Parcel.create("selectSummonBefore", beforeSummonBeast.id));
					// changeSummonBeastIconParam_ cannot be null here, because the OK button is
					// disabled whenever no creature is chosen.
					parcels.add(Parcel.create("selectSummonAfter", changeSummonBeastIconParam_.summonBeast_.id));
					// Parcels are delivered before the dialog opens so the window can read both
					// IDs when it starts.
					delivery( UiDollShokanChangeWindow.moniker, parcels );
					openDialog
					( UiDollShokanChangeWindow.moniker, () => {
						
						// Runs once the dialog has loaded. The window is found by its scene name
						// to hook its callbacks.
						GameObject parentObj = GameObject.Find( UiDollShokanChangeWindow.moniker.name );
						UiDollShokanChangeWindow window = parentObj.GetComponent<UiDollShokanChangeWindow>();
						window.setCallbackChange( () =>
						                         {
							setupConnectSetDeck();
						});
						// Backing out of the confirm window does nothing, so the current selection
						// stays.
						window.setCallbackBack( () =>
						                       {
						});
					});
				}
				else
				{
					setupConnectSetDeck();
				}
			}
		}

		/// <summary>
		/// Clears the selection so the request sends creature ID 0, which removes the party's
		/// creature.
		/// </summary>
		public void onTakeOffButtonPressed()
		{
			if (!this.isConnecting_)
			{
				changeSummonBeastIconParam_ = null;
				setupOKButton();
				setupConnectSetDeck();
			}
		}

		public void onShokanIconButtonPressed( SummonBeastIconParam iconParam )
		{
			if (!this.isConnecting_)
			{
				playMetaSe("sse_0011", true);
				playMetaSe("sse_0032", true);

				// The cursor uses the same grid formula as the icons, shifted left by 6 and up by
				// 4. Icon id 0 gives (-22, 52), and id 4 wraps to the next row at (-142, -68).
				int beastId = iconParam.summonBeast_.beastId;
				changeSummonBeastIconParam_ = iconParam;
				setupShokanParam();
				setupOKButton();

				corsolParent_.SetActive(true);
				int x = -136 + (iconParam.id_ + 1) % 5 * 120 - 6;
				int y = 48 - (iconParam.id_ + 1) / 5 * 120 + 4;
				corsolParent_.transform.localPosition = new Vector3(x, y, 0);
			}
		}

		void init()
		{
			this.isConnecting_ = false;
			corsolParent_.SetActive(false);
			// Icons build in a coroutine that yields a frame. The label, detail panel and OK
			// button below are set up at once, without waiting for it.
			StartCoroutine( this.setupShokanIconAll() );

			setupShokanHaveLabel();
			changeSummonBeastIconParam_ = null;
			setupShokanParam();
			setupOKButton();
		}

		/// <summary>
		/// Waits one frame, then shows the connecting overlay and locks the handlers. On success
		/// the party is updated locally and the screen returns to the party screen. On failure an
		/// error dialog opens. In both cases the lock clears only after WaitLoadLevelSignal fires.
		/// </summary>
		void setupConnectSetDeck()
		{
			StartCoroutine
			(waitSignal(new FrameSignal(1), () =>
			            {
				Loading.showConnecting();
				this.isConnecting_ = true;
				connectSetDeck
				( () =>
				 {
					resultSetDeck
					( () =>
					 {
						StartCoroutine
							(
								waitSignal
									(
										new WaitLoadLevelSignal
										(), () =>
										{
											Loading.destroy();
											// Must be cleared before onBackButtonPressed, or that
											// call would ignore the request and the screen would
											// stay.
											this.isConnecting_ = false;
											this.onBackButtonPressed();
										}
									)
							);
					});
				}, ( error ) => {
					StartCoroutine
						(
							waitSignal
								(
									new WaitLoadLevelSignal
									(), () =>
									{
										Loading.destroy();
										this.isConnecting_ = false;
										openConnectErrorDialog( error );
									}
								)
						);
				});
			}));
		}

		void connectSetDeck( Action resultFunc, Action<string> errorFunc )
		{
			PlayerPartyData selectPartyData = PlayerParam.instance().GetParties()[selectPartyIndex_];
			// setDeck reads indexes 0 to 4, so the party must list at least five doll IDs.
			List<long> selectDollIDs_ = selectPartyData.getDollIDs();
			long summonbeastId = 0;
			if( changeSummonBeastIconParam_ != null )
			{
				summonbeastId = changeSummonBeastIconParam_.summonBeast_.id;
			}
			
			// Turns a failed call into a message. It uses Deck.getErrorData for known codes and
			// falls back to Language.text(8) for any other code.
			Action<int, string, Dictionary<string, object>> error = (int code, string message, Dictionary<string, object> result) =>
			{
				string networkMessage = string.Empty;
				if(Deck.getErrorData.ContainsKey(code) == true)
				{
					networkMessage = Deck.getErrorData[code];
				}
				else
				{
					networkMessage	= Language.text( 8 );
				}
				errorFunc( networkMessage );
			};
			WebAPI webApi = new WebAPI();
			Deck deckApi = new Deck(webApi);
			deckApi.setDeck( selectPartyIndex_, selectDollIDs_[0], selectDollIDs_[1], selectDollIDs_[2], selectDollIDs_[3], selectDollIDs_[4],summonbeastId );

			webApi.connect
			( Constant.Net.kAPIURL
			  , null
			  , (int code, Dictionary<string, object> data, byte[] raw) => {
				// The success path ignores the response data. resultSetDeck updates local state
				// from this screen's own selection.
				if( resultFunc != null )
				{
					resultFunc();
				}
			},
			error
			);
		}

		void resultSetDeck( Action finishFunc )
		{
			// Repeats the ID choice made in connectSetDeck, so the local party gets the same value
			// that was sent.
			long summonbeastId = 0;
			if( changeSummonBeastIconParam_ != null )
			{
				summonbeastId = changeSummonBeastIconParam_.summonBeast_.id;
			}
			PlayerParam.instance().setPartySummonBeast( selectPartyIndex_, summonbeastId );
			
			if( finishFunc != null )
			{
				finishFunc();
			}
		}

		/// <summary>
		/// Builds the icon grid while the handlers are locked. The take-off button is greyed out
		/// and its collider disabled when the party has no creature.
		/// </summary>
		IEnumerator setupShokanIconAll()
		{
			Loading.showConnecting();
			this.isConnecting_ = true;
			if( PlayerParam.instance().GetParties()[selectPartyIndex_].summonBeast_ == 0 )
			{
				UIButton button = takeOffIconParent_.GetComponent<UIButton>();
				button.enabled = false;
				BoxCollider collider = takeOffIconParent_.GetComponent<BoxCollider>();
				collider.enabled = false;
				UI2DSprite sprite = takeOffIconParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5f,0.5f,0.5f);
				GameObject textObj = takeOffIconParent_.transform.FindChild("txt").gameObject;
				UILabel errorLabel = textObj.GetComponent<UILabel>();
				errorLabel.color = new Color(0.5f,0.5f,0.5f);
			}
			SummonBeastIconSetter sumonBeastIconSetter = new SummonBeastIconSetter();
			string tag = GameObjectLoader.kTagSummon;
			// The pooled parent is moved under the scroll view and reset to zero position and unit
			// scale, so icon positions are relative to the scroll view.
			GameObjectPreItem preItem = GameObjectLoader.getMasterParent(tag);
			Utility.setLayer( preItem.Parent_, scrollViewParent_.layer );
			preItem.Parent_.transform.parent = scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = Vector3.zero;
			preItem.Parent_.transform.localScale = Vector3.one;
			
			// Yields a frame before taking icons from the pool, after the reparenting is done.
			yield return new WaitForEndOfFrame();
			int summonBeastNum = PlayerParam.instance().GetSummons().Count;
			summonBeastIconList_ = preItem.getUseList( summonBeastNum );
			
			for (int i = 0; i < summonBeastNum; i++)
			{
				SummonBeastData summonBeast = PlayerParam.instance().GetSummons()[i];
				// Icons fill rows of five starting in the second column, because i+1 is used. i=0
				// gives (-16, 48), i=3 gives (224, 48), and i=4 gives (-136, -72) in the next row.
				int x = -136 + (i + 1) % 5 * 120;
				int y = 48 - (i + 1) / 5 * 120;
				Vector3 iconPos = new Vector3(x, y, 0);
				GameObject summonBeastIconObj = null;
				// Pool objects are reused first. Any shortfall is created from the prefab and
				// added both to the pooled parent and to the list.
				if( i < summonBeastIconList_.Count )
				{
					summonBeastIconObj = summonBeastIconList_[i];
				}
				else
				{
					summonBeastIconObj = UnityEngine.Object.Instantiate(summonBeastIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					summonBeastIconObj.transform.parent = preItem.Parent_.transform;
					summonBeastIconList_.Add( summonBeastIconObj );
				}
				summonBeastIconObj.transform.localPosition = iconPos;
				summonBeastIconObj.transform.localScale = new Vector3(0.9f,0.9f,0.9f);
				
				SummonBeastIconParam iconParam = summonBeastIconObj.GetComponent<SummonBeastIconParam>();
				if (iconParam == null)
				{
					iconParam = summonBeastIconObj.AddComponent<SummonBeastIconParam>();
				}
				iconParam.id_ = i;
				iconParam.isEquip_ = PlayerParam.instance().getIsPartyMember( summonBeast );
				iconParam.summonBeast_ = summonBeast;
				
				UIButton button = summonBeastIconObj.GetComponent<UIButton>();
				// Clears old click handlers, since a pooled icon may still hold callbacks from
				// earlier use.
				button.onClick.Clear();
				setButtonCallback( button, "onShokanIconButtonPressed", iconParam, 1 );
				
				if( summonBeastIconObj.GetComponent<UIDragScrollView>() == null )
				{
					UIDragScrollView dragScrollView = summonBeastIconObj.AddComponent<UIDragScrollView>();
				}
				
				sumonBeastIconSetter.setup
				(
					createTexAndSprite,
					summonBeastIconObj,
					iconParam,
					preItem.IsSetting_
				);
				
				bool isDisable = false;
				// The creature already in this party is greyed out and made inactive, so it cannot
				// be picked again.
				if( iconParam.summonBeast_ != null && iconParam.summonBeast_.id == PlayerParam.instance().GetParties()[selectPartyIndex_].summonBeast_ )
				{
					isDisable = true;
				}
				if( isDisable )
				{
					sumonBeastIconSetter.setupColor( summonBeastIconObj, new Color(0.5f,0.5f,0.5f) );
					sumonBeastIconSetter.setupActive( summonBeastIconObj, false );
				}
				else
				{
					sumonBeastIconSetter.setupColor( summonBeastIconObj, new Color(1f,1f,1f) );
					sumonBeastIconSetter.setupActive( summonBeastIconObj, true );
				}
				// The scroll position is reset once, while the first icon is placed.
				if( i == 0 )
				{
					UIScrollView scrollview = scrollViewParent_.GetComponent<UIScrollView>();
					scrollview.ResetPosition();
				}
			}
			// Saves new-content data only when the setter reports that some new-item mark was
			// cleared.
			if( sumonBeastIconSetter.IsClearNew_ )
			{
				NewContentSaveData newContent = ISingleton<NewContentSaveData>.instance();
				newContent.save();
			}
			// With 14 or fewer icons, scrolling is turned off.
			if( summonBeastIconList_.Count <= 5 * 2 + 4 )
			{
				UIScrollView scrollView = scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}
			Loading.destroy();
			this.isConnecting_ = false;
		}

		/// <summary>
		/// Grows each icon in turn from zero scale to 0.9 over about 0.04 seconds of frame time,
		/// using Easing. Each icon ends at exactly 0.9.
		/// </summary>
		IEnumerator setupSummonBeastIconAnimationAll()
		{
			foreach( GameObject obj in summonBeastIconList_ )
			{
				obj.transform.localScale = Vector3.zero;
				obj.SetActive( true );
				yield return new WaitForEndOfFrame();
				float time = 0.04f;
				while (time > 0f)
				{
					float t = Easing.ease(Easing.time(time, 0.04f));
					time -= Time.deltaTime;
					obj.transform.localScale = new Vector3(0.9f,0.9f,0.9f) * t;					
					yield return new WaitForEndOfFrame();
				}
				obj.transform.localScale = new Vector3(0.9f,0.9f,0.9f);
			}
		}

		/// <summary>
		/// With no selection it shows the placeholder name, cost and icon and empties the info
		/// text. When the creature's beastId is missing from the master summon data, the panel is
		/// left as it was.
		/// </summary>
		void setupShokanParam()
		{
			if( changeSummonBeastIconParam_ == null )
			{
				shokanNameParent_.SetActive( false );
				shokanNameNoneParent_.SetActive( true );
				UILabel msg = shokanInfoParent_.GetComponent<UILabel>();
				msg.text = string.Empty;
				shokanCostParent_.SetActive( false );
				shokanCostNoneParent_.SetActive( true );
				shokanIconParent_.SetActive( false );
				shokanIconNoneParent_.SetActive( true );
			}
			else
			{
				int beastId = changeSummonBeastIconParam_.summonBeast_.beastId;
				Dictionary<int, SummonData> summonDict = MasterParam.instance().GetMasterSummonData();
				if (summonDict.ContainsKey(beastId))
				{
					SummonData summonData = summonDict[beastId];

					shokanNameParent_.SetActive( true );
					shokanNameNoneParent_.SetActive( false );
					UILabel name = shokanNameParent_.GetComponent<UILabel>();
					name.text = summonData.name;
					
					UILabel msg = shokanInfoParent_.GetComponent<UILabel>();
					msg.text = summonData.text;
					msg.SetDirty();

					shokanCostParent_.SetActive( true );
					shokanCostNoneParent_.SetActive( false );
					UILabel cost = shokanCostParent_.GetComponent<UILabel>();
					cost.text = summonData.conditionCost.ToString();

					shokanIconParent_.SetActive( true );
					shokanIconNoneParent_.SetActive( false );
					SummonBeastIconSetter sumonBeastIconSetter = new SummonBeastIconSetter();
					sumonBeastIconSetter.setup
					(
						createTexAndSprite,
						shokanIconParent_,
						changeSummonBeastIconParam_,
						true
					);
					// Depth 46 is applied after setup so the detail icon sits at that fixed draw
					// depth.
					sumonBeastIconSetter.setupDepth( shokanIconParent_, 46 );
				}
			}
		}

		void setupShokanHaveLabel()
		{
			UILabel haveNum = shokanHaveNumParent_.GetComponent<UILabel>();
			haveNum.text = PlayerParam.instance().GetSummons().Count.ToString();
			UILabel haveMax = shokanHaveMaxParent_.GetComponent<UILabel>();
			haveMax.text = PlayerParam.instance().getHaveMaxSummon().ToString();
		}

		void setupOKButton()
		{

			// Tinted and clickable only when a creature is selected. Otherwise it is grey and its
			// collider is off.
			if( changeSummonBeastIconParam_ != null )
			{
				BoxCollider collider = okButtonParent_.GetComponent<BoxCollider>();
				collider.enabled = true;
				UI2DSprite sprite = okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5803922f,1f,0.7764706f);
			}
			else
			{
				BoxCollider collider = okButtonParent_.GetComponent<BoxCollider>();
				collider.enabled = false;
				UI2DSprite sprite = okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5f,0.5f,0.5f);
			}

		}
	}
}
