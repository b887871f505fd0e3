/*
 * A Unity scene where the player picks up to nine owned weapons as material for the weapon in
 * selectWeapon_, and sees the upgrade experience and coin cost that Calculation gives for those
 * picks. onStart reads the picks from parcels and keeps a copy, then init builds an icon grid in a
 * coroutine on a pooled parent from GameObjectLoader and fills the labels. Tapping an icon toggles
 * its id in checkWeaponIdList_, recolors icons and refreshes the labels. Back sends the kept copy
 * and OK sends the current picks to UiWeaponUpgradDetailScene. isConnecting_ ignores further taps
 * once a scene change or dialog starts.
 */
using game.common;
using game.common.delivery;
using game.data;

namespace game.scene.studio
{
	public class UiWeaponSozaiSelectScene : SceneBase<UiWeaponSozaiSelectScene>
	{
		/// <summary>
		/// Key that names this scene, in the same form as the other scenes' monikers passed to
		/// delivery, changeScene and openDialog below.
		/// </summary>
		static public readonly SceneName moniker = "ui_weapon_sozai_select";

		/// <summary>
		/// Instantiated only when the pooled list from getUseList holds fewer icons than the player
		/// owns weapons.
		/// </summary>
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject weaponIconPrefab_ = null;

		[UnityEngine.SerializeField]
		private UnityEngine.GameObject scrollViewParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject weaponHaveNumParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject weaponHaveMaxParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject selectSozaiNumParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject expNumParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject needCoinNumParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject sortNameParent_ = null;
		/// <summary>
		/// Its BoxCollider is recentred every frame in onUpdate to follow the scroll offset.
		/// </summary>
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject scrollViewInPanelParent_ = null;
		[UnityEngine.SerializeField]
		private UnityEngine.GameObject okButtonParent_ = null;

		/// <summary>
		/// Set before a scene change or dialog opens so repeated taps do nothing; only init and the
		/// sort dialog's open callback clear it.
		/// </summary>
		private bool isConnecting_ = false;

		/// <summary>
		/// Null until the coroutine runs; afterwards each icon's WeaponIconParam.id_ must equal its
		/// index here, because tap handling looks icons up by id_.
		/// </summary>
		private System.Collections.Generic.List<UnityEngine.GameObject> weaponIconList_ = null;

		private WeaponIconSetter				weaponIconSetter_			= null;

		/// <summary>
		/// Current picks, capped at 9, with no duplicate ids; sent on OK and read by the label and
		/// OK button setups.
		/// </summary>
		private System.Collections.Generic.List<long> checkWeaponIdList_ = null;
		/// <summary>
		/// Copy of the picks as they arrived, sent back on Back so picks made on this screen are
		/// dropped.
		/// </summary>
		private System.Collections.Generic.List<long> checkWeaponIdListBefore_ = null;

		/// <summary>
		/// The weapon being upgraded; its own icon is greyed and disabled so it can't pick itself.
		/// </summary>
		private game.character.Weapon selectWeapon_ = null;


		protected override bool isRequireResident
		{
			get { return true; }
		}


		protected override string bgm
		{
			get { return "coach"; }
		}


		/// <summary>
		/// With no parcels the screen starts with no picks; selectWeapon_ then stays null, and
		/// the code that reads its id skips it.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			if (parcels != null)
			{
				Parcel p1 = parcels.get("selectWeapon");
				this.selectWeapon_ = p1.obtain<game.character.Weapon>();

				Parcel p2 = parcels.get("selectWeaponIdList");
				// A missing id array becomes an empty list because obtain is given an empty
				// default.
				this.checkWeaponIdList_ = new System.Collections.Generic.List<long>(p2.obtain<long[]>(new long[0]));
				this.checkWeaponIdListBefore_ = new System.Collections.Generic.List<long>();
				// Copied element by element so later edits to checkWeaponIdList_ leave the Back
				// snapshot unchanged.
				foreach ( long id in this.checkWeaponIdList_ )
				{
					this.checkWeaponIdListBefore_.Add(id);
				}
			}
			else
			{
				this.checkWeaponIdList_             = new System.Collections.Generic.List<long>();
				this.checkWeaponIdListBefore_       = new System.Collections.Generic.List<long>();
			}

			init();
		}


		protected override void onUpdate()
		{
			UIPanel panel = this.scrollViewParent_.GetComponent<UIPanel>();
			UnityEngine.BoxCollider collider = this.scrollViewInPanelParent_.GetComponent<UnityEngine.BoxCollider>();

			// Example: with clipOffset.y of -240 the collider centre becomes (154, -423, 0),
			// keeping the touch area over the visible part of the scrolled grid.
			float num = panel.clipOffset.y;
			UnityEngine.Vector3 colPos = new UnityEngine.Vector3(154f, -183+num, 0f);
			collider.center = colPos;
		}




		protected override void onLeave ()
		{
			// Hands the pooled weapon icon parent back through saveMasterParent before clearing
			// its setup flag.
			string tag = game.scene.loader.GameObjectLoader.kTagWeapon;
			game.scene.loader.GameObjectLoader.saveMasterParent(tag);

			//他でも武器詳細レイアウトロード時に使用するのでフラグを消しておく.
			game.scene.loader.GameObjectPreItem preItem = game.scene.loader.GameObjectLoader.getMasterParent(tag);;
			preItem.IsSetting_ = false;
		}

		//========================================
		// Callback.
		//========================================
		public void onBackButtonPressed()
		{
			if ( isConnecting_ == false )
			{
				isConnecting_ = true;

				Parcels p = new Parcels();
				p.add(Parcel.create<game.character.Weapon>("selectWeapon", this.selectWeapon_));
				// Sends the snapshot from onStart, not the current picks.
				p.add(Parcel.create<long[]>("selectWeaponIdList", this.checkWeaponIdListBefore_.ToArray()));
				delivery(UiWeaponUpgradDetailScene.moniker, p);

				changeScene(UiWeaponUpgradDetailScene.moniker, false);
			}
		}


		public void onOkButtonPressed()
		{
			if ( isConnecting_ == false )
			{
				isConnecting_ = true;

				Parcels p = new Parcels();
				p.add(Parcel.create<game.character.Weapon>("selectWeapon", this.selectWeapon_));
				p.add(Parcel.create<long[]>("selectWeaponIdList", this.checkWeaponIdList_.ToArray()));
				delivery(UiWeaponUpgradDetailScene.moniker, p);

				changeScene(UiWeaponUpgradDetailScene.moniker, false);
			}
		}

		public void onSortButtonPressed()
		{
			if ( isConnecting_ == false )
			{
				isConnecting_ = true;
				// isConnecting_ is cleared once the dialog has opened, not when it closes; the
				// window is then found by name and given a callback that plays sounds, updates the
				// sort label and reorders the icons.
				openDialog(UiWeaponSortWindow.moniker, delegate()
				{
					this.isConnecting_ = false;

					UnityEngine.GameObject window = UnityEngine.GameObject.Find(UiWeaponSortWindow.moniker.name);
					UiWeaponSortWindow sortWindow = window.GetComponent<UiWeaponSortWindow>();
					sortWindow.setCallbackSetSortType(
						delegate()
						{
							playMetaSe( "sse_0011", true );
							playMetaSe( "sse_0032", true );
							setupSortName();
							setupSort();
						}
					);
				});
			}
		}

		public void onCostWeaponIconButtonPressed( WeaponIconParam iconParam )
		{
			// Equipped and favorite weapons ignore taps; the target weapon's icon is kept from
			// reaching here by disabling its button during setup.
			if ( isConnecting_ == false && iconParam.equipDoll_ == null && iconParam.weapon_.isFavorite == false )
			{
				if ( iconParam.isCheck_ == false )
				{
					// At 9 picks a new pick returns before any sound or change, while unpicking is
					// always allowed.
					if ( this.checkWeaponIdList_.Count >= 9 )
					{//最大数を超えるような場合はなにもしない用.
						return;
					}
				}

				//押されたものを判定して何かする.
				playMetaSe( "sse_0011", true );
				playMetaSe( "sse_0032", true );

				
				iconParam.isCheck_ = !iconParam.isCheck_;

				//押したアイコンから対象のIDを探して確認用リストから削除/追加する.
				int index = -1;
				int num = 0;
				foreach ( long id in this.checkWeaponIdList_ )
				{
					if ( id == iconParam.weapon_.id )
					{
						index = num;
						break;
					}

					++num;
				}

				if ( iconParam.isCheck_ == false )
				{
					if ( index >= 0 )
					{//対象IDがあれば => 削除.
						this.checkWeaponIdList_.RemoveAt(index);
					}
				}
				else
				{
					// The index check stops the same id from being added twice.
					if (iconParam.isCheck_ == true && index < 0 )
					{
						this.checkWeaponIdList_.Add(iconParam.weapon_.id);
					}
				}
				

				// Relies on id_ being the icon's current list position, which
				// setupCostWeaponIconAll and setupSort both keep.
				UnityEngine.GameObject iconObj = this.weaponIconList_[iconParam.id_];
				this.weaponIconSetter_.setupCheck( iconObj, iconParam.isCheck_ );
				
				if ( iconParam.isCheck_ == true )
				{
					// Reaching 9 greys every icon as a cue; only the return above actually blocks
					// further picks.
					if ( this.checkWeaponIdList_.Count >= 9 )
					{//ＭＡＸの時は全てのアイコンを押せないようにグレーアウトする.
						foreach ( UnityEngine.GameObject icon in this.weaponIconList_ )
						{
							this.weaponIconSetter_.setupColor( icon, new UnityEngine.Color(0.5f,0.5f,0.5f) );
						}
					}
					else
					{
						this.weaponIconSetter_.setupColor( iconObj, new UnityEngine.Color(0.5f, 0.5f, 0.5f) );
					}
				}
				else
				{
					// A count of 8 after unpicking means the list was full and every icon was
					// grey, so only selectable icons turn white again: not equipped, not favorite,
					// not picked and not the target. Example: with 9 picks, unpicking one leaves 8
					// and runs this loop; otherwise only the tapped icon is restored.
					if ( this.checkWeaponIdList_.Count == 8 )
					{//ＭＡＸの時は押せたアイコンだけを色をもとに戻しておく.
						foreach ( UnityEngine.GameObject icon in this.weaponIconList_ )
						{
							WeaponIconParam param = icon.GetComponent<WeaponIconParam>();
							if ( param.equipDoll_ == null && param.isCheck_ == false && param.weapon_.isFavorite == false )
							{
								if ( this.selectWeapon_ == null || param.weapon_.id != this.selectWeapon_.id )
								{
									this.weaponIconSetter_.setupColor( icon, new UnityEngine.Color(1f,1f,1f) );
								}
							}
						}
					}
					else
					{
						this.weaponIconSetter_.setupColor( iconObj, new UnityEngine.Color(1f, 1f, 1f) );
					}
				}

				//選考数表示更新.
				setupWeaponIconSelectNum();

				//取得経験値表示更新.
				setupGetExpNum();

				//必要金額表示更新.
				setupNeedCoin();

				//閉じるボタン更新.
				setupOkButton();
			}
		}

		/// <summary>
		/// A hold opens the weapon detail window only when the scroll view isn't dragging and no
		/// detail window exists; the static isOpen flag is set here and cleared by the window's
		/// back callback.
		/// </summary>
		public void onCostWeaponIconButtonHoldPressed( UnityEngine.GameObject obj )
		{
			if ( this.isConnecting_ == false )
			{
				UIDragScrollView dragScoll = obj.GetComponent<UIDragScrollView>();
				if ( dragScoll.scrollView.isDragging == false )
				{
					UnityEngine.GameObject window = UnityEngine.GameObject.Find(UiWeaponDetailWindow.moniker.name);
					if ( window == null && UiWeaponDetailWindow.isOpen == false )
					{
						UiWeaponDetailWindow.isOpen = true;
						WeaponIconParam param = obj.GetComponent<WeaponIconParam>();

						Parcels p = new Parcels();
						p.add(Parcel.create<game.character.Weapon>("selectWeapon", param.weapon_));
						delivery(UiWeaponDetailWindow.moniker, p);

						openDialog(UiWeaponDetailWindow.moniker, delegate()
						{
							UnityEngine.GameObject _window = UnityEngine.GameObject.Find(UiWeaponDetailWindow.moniker.name);
							UiWeaponDetailWindow detailWindow = _window.GetComponent<UiWeaponDetailWindow>();
							detailWindow.setCallbackBack(
								delegate()
								{
									UiWeaponDetailWindow.isOpen = false;
								}
							);
						});
					}
				}
			}
		}
		//========================================

		private void init()
		{
			// Unity runs the coroutine up to its first yield right away, so the pooled parent is
			// moved under the scroll view before the label setups run.
			this.isConnecting_ = false;
			StartCoroutine(setupCostWeaponIconAll());
			setupWeaponHaveLabel();
			setupWeaponIconSelectNum();
			setupGetExpNum();
			setupNeedCoin();
			setupSortName();
			setupOkButton();
		}


		private System.Collections.IEnumerator setupCostWeaponIconAll()
		{
			// The connecting indicator stays up until the grid is laid out, sorted and
			// scroll-checked.
			game.scene.loading.Loading.showConnecting();

			this.weaponIconSetter_			= new WeaponIconSetter();

			string tag = game.scene.loader.GameObjectLoader.kTagWeapon;
			game.scene.loader.GameObjectPreItem preItem = game.scene.loader.GameObjectLoader.getMasterParent(tag);;

			// The pooled parent is moved onto the scroll view's layer and transform so its icons
			// render and clip with it.
			game.util.Utility.setLayer( preItem.Parent_, this.scrollViewParent_.layer );
			preItem.Parent_.transform.parent = this.scrollViewParent_.transform;
			preItem.Parent_.transform.localPosition = UnityEngine.Vector3.zero;
			preItem.Parent_.transform.localScale = UnityEngine.Vector3.one;

			yield return new UnityEngine.WaitForEndOfFrame();

			int weaponNum = PlayerParam.instance().GetWeapons().Count;

			// The pool may return fewer icons than weapons; the loop instantiates the rest and
			// appends them.
			this.weaponIconList_ = preItem.getUseList(weaponNum);

			for ( int i= 0; i < weaponNum; ++i )
			{
				game.character.Weapon weapon = PlayerParam.instance().GetWeapons()[i];

				//数が変わってるかもしれないので必要な分だけ追加する.
				int x = -136+(i%5)*120;
				int y = 48-(i/5)*120;
				UnityEngine.Vector3 iconPos = new UnityEngine.Vector3( x, y, 0f );

				UnityEngine.GameObject weaponIconObj = null;
				if ( i < this.weaponIconList_.Count )
				{
					weaponIconObj = this.weaponIconList_[i];
				}
				else
				{
					weaponIconObj = UnityEngine.Object.Instantiate(this.weaponIconPrefab_, UnityEngine.Vector3.zero, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
					weaponIconObj.transform.parent = preItem.Parent_.transform;

					this.weaponIconList_.Add( weaponIconObj );
				}
				
				weaponIconObj.transform.localPosition = iconPos;
				weaponIconObj.transform.localScale = new UnityEngine.Vector3(0.9f,0.9f,0.9f);

				WeaponIconParam iconParam = weaponIconObj.GetComponent<WeaponIconParam>();
				if ( iconParam == null )
				{
					iconParam = weaponIconObj.AddComponent<WeaponIconParam>();
				}

				iconParam.id_ = i;
				iconParam.weapon_ = weapon;
				iconParam.equipDoll_ = PlayerParam.instance().getEquipped(weapon);
				iconParam.isCheck_ = false;
				// Icons whose weapon id is in the incoming picks start as picked.
				if ( this.checkWeaponIdList_.Count > 0 )
				{//使うリストに対象IDがあれば選択済みとする.
					foreach( long id in this.checkWeaponIdList_ )
					{
						if ( id == iconParam.weapon_.id )
						{
							iconParam.isCheck_ = true;
							break;
						}
					}
				}

				UIButton button = weaponIconObj.GetComponent<UIButton>();
				// Cleared first so a reused pooled icon doesn't keep its callback from an earlier
				// build.
				button.onClick.Clear();
				setButtonCallback(button, "onCostWeaponIconButtonPressed", iconParam, 1, 0 );
				
				UIDragScrollView dragScrollView = weaponIconObj.GetComponent<UIDragScrollView>();
				if ( dragScrollView == null )
				{
					dragScrollView = weaponIconObj.AddComponent<UIDragScrollView>();
				}				
				dragScrollView.scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();

				// IsSetting_ is false on the first build and true afterwards until onLeave clears
				// it.
				this.weaponIconSetter_.setup( weaponIconObj, iconParam, preItem.IsSetting_ );

				this.weaponIconSetter_.setupHoldButton( weaponIconObj, onCostWeaponIconButtonHoldPressed );

				//武器の状態をもとに色々設定
				bool isDisable = false;
				bool isGlayOut = false;
				// Equipped, favorite and target weapons are greyed and disabled; picked weapons
				// are only greyed, so they stay tappable to unpick.
				if ( iconParam.equipDoll_ != null || iconParam.weapon_.isFavorite == true )
				{
					isDisable = true;
					isGlayOut = true;
				}

				if ( this.selectWeapon_ != null && this.selectWeapon_.id == iconParam.weapon_.id )
				{
					isDisable = true;
					isGlayOut = true;
				}

				if ( iconParam.isCheck_ == true )
				{
					isGlayOut = true;
				}
				

				if ( isDisable == true )
				{//ボタン押せないようにしておく.
					this.weaponIconSetter_.setupButtonActive( weaponIconObj, false );
				}
				else
				{//武器が未装備状態ならアクティブにしておく.
					this.weaponIconSetter_.setupActive( weaponIconObj, true );
				}

				if ( isGlayOut == true )
				{//武器の状態によってはグレーアウトさせておく.
					this.weaponIconSetter_.setupColor( weaponIconObj, new UnityEngine.Color(0.5f, 0.5f, 0.5f) );
				}
				else
				{
					this.weaponIconSetter_.setupColor( weaponIconObj, new UnityEngine.Color(1f, 1f, 1f) );
				}
			}

			// Saves the new-content data when the setter reports that any new mark was cleared
			// during setup.
			if ( this.weaponIconSetter_.IsClearNew_ == true )
			{//Save.
				game.save.NewContentSaveData newContent = game.common.ISingleton<game.save.NewContentSaveData>.instance();
				newContent.save();
			}
			
			// Marks the pool as set up for later builds; onLeave resets it.
			preItem.IsSetting_		= true;

			// Sorting happens after every icon has its param, and reassigns positions and id_ to
			// match the sorted order.
			setupSort();
			
			UIScrollView scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
			scrollView.ResetPosition();

			// Twenty icons fill four rows of five, so with that many or fewer scrolling is
			// switched off.
			if ( this.weaponIconList_.Count <= 20 )
			{//アイコン数が少ないならスクロールさせない.
				scrollView = this.scrollViewParent_.GetComponent<UIScrollView>();
				scrollView.enabled = false;
			}

			game.scene.loading.Loading.destroy();
		}

		private void setupWeaponHaveLabel()
		{
			UILabel labelHaveNum = this.weaponHaveNumParent_.GetComponent<UILabel>();
			labelHaveNum.text = PlayerParam.instance().GetWeapons().Count.ToString();

			UILabel labelHaveMax = this.weaponHaveMaxParent_.GetComponent<UILabel>();
			labelHaveMax.text = PlayerParam.instance().getHaveMaxWeapon().ToString();
		}

		private void setupWeaponIconSelectNum()
		{
			UILabel label = this.selectSozaiNumParent_.GetComponent<UILabel>();
			// The 9 shown here matches the cap used in onCostWeaponIconButtonPressed.
			label.text = this.checkWeaponIdList_.Count + "/9";
		}

		private void setupGetExpNum()
		{
			// Called even when selectWeapon_ is null, unlike the coin calculation below.
			long getExp = Calculation.getUpgradWeaponExp( this.selectWeapon_, this.checkWeaponIdList_ );

			UILabel label = this.expNumParent_.GetComponent<UILabel>();
			label.text = getExp.ToString();

		}

		private void setupNeedCoin()
		{
			int needCoin = 0;
			// With no target weapon the cost stays 0.
			if ( this.selectWeapon_ != null )
			{
				needCoin = Calculation.getUpgradWeaponCoin( this.selectWeapon_, this.checkWeaponIdList_ );
			}

			UILabel label = this.needCoinNumParent_.GetComponent<UILabel>();
			label.text = game.common.ngui.Number.makeCommaValue( needCoin );
			// Red text when the player can't afford the cost; for example a cost of 1200 with 1000
			// money shows red.
			if ( PlayerParam.instance().GetMoney() < needCoin )
			{
				label.color = UnityEngine.Color.red;
				label.effectColor = UnityEngine.Color.black;
			}
			else
			{
				label.color = UnityEngine.Color.white;
				label.effectColor = new UnityEngine.Color( 0.88235295f, 0.63529414f, 0 );
			}
		}

		private void setupSortName()
		{
			SortSupporter sortSupporter = new SortSupporter();

			UILabel label = this.sortNameParent_.GetComponent<UILabel>();
			// Shows the name of the sort type held in the static SortSupporter.WeaponSortType_,
			// the same one setupSort orders by.
			label.text = sortSupporter.getSortTypeName(SortSupporter.WeaponSortType_);
		}


		private void setupOkButton()
		{
			// OK is tappable only with at least one pick; turning the collider off blocks taps and
			// the grey tint shows it.
			if ( this.checkWeaponIdList_.Count > 0 )
			{
				UnityEngine.BoxCollider collider = this.okButtonParent_.GetComponent<UnityEngine.BoxCollider>();
				collider.enabled = true;

				UI2DSprite sprite = this.okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new UnityEngine.Color(0.5803922f,1f,0.7764706f);//緑っぽい色.
			}
			else
			{
				UnityEngine.BoxCollider collider = this.okButtonParent_.GetComponent<UnityEngine.BoxCollider>();
				collider.enabled = false;

				UI2DSprite sprite = this.okButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new UnityEngine.Color(0.5f,0.5f,0.5f);//グレー
			}
		}

		private void setupSort()
		{
			SortSupporter sortSupporter = new SortSupporter();
			// The sorted list replaces weaponIconList_, so positions and id_ are rewritten here to
			// keep tap lookups pointing at the right icon.
			System.Collections.Generic.List<UnityEngine.GameObject> sortList = sortSupporter.getSortWeaponIconObjectList(this.weaponIconList_);
			for ( int i = 0; i < sortList.Count; ++i )
			{
				int x = -136+(i%5)*120;
				int y = 48-(i/5)*120;
				sortList[i].transform.localPosition = new UnityEngine.Vector3( x, y, 0f );

				WeaponIconParam param = sortList[i].GetComponent<WeaponIconParam>();
				param.id_ = i;
			}

			this.weaponIconList_ = sortList;
		}

	}
}
