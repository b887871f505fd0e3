/*
 * Pops up a window for choosing how dolls are sorted. Each sort button writes its choice to the
 * static SortSupporter.DollSortType_, which keeps it after the window closes. The button then
 * shows only the highlight matching that choice and calls the optional callback the opener
 * registered. Closing removes and destroys the window.
 */
using game.common;
using game.common.delivery;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace game.scene.doll
{
	public class UiDollSortWindow : SceneBase<UiDollSortWindow>
	{
		public static readonly SceneName moniker = (SceneName)"ui_doll_sort_win";
		protected override bool isRequireResident { get { return false; } }

		/// <summary>
		/// Highlight objects indexed as getButtonActiveListIndex returns them. The list needs ten
		/// entries ordered level, HP, attack, speed, heal, rare, get, favorite, weapon category,
		/// ID.
		/// </summary>
		[SerializeField] List<GameObject> buttonActiveParentList_;
		/// <summary>
		/// Optional. When null, a sort change only updates the highlights.
		/// </summary>
		Action callbackSetSortType_;

		protected override void onStart(Parcels parcels)
		{
			
			this.init();
		}
		
		protected override void onUpdate()
		{
		}
		
		protected override void onLeave()
		{
		}

		public void onSortLevelButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kLevel;
			this.setupSelectButtonActive();
		}

		public void onSortHPButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kHP;
			this.setupSelectButtonActive();
		}

		public void onSortAttackButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kAttack;
			this.setupSelectButtonActive();
		}

		public void onSortSpeedButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kSpeed;
			this.setupSelectButtonActive();
		}

		public void onSortHealButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kHeal;
			this.setupSelectButtonActive();
		}

		public void onSortRareButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kRare;
			this.setupSelectButtonActive();
		}

		public void onSortGetButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kGet;
			this.setupSelectButtonActive();
		}

		public void onSortFavoriteButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kFavorite;
			this.setupSelectButtonActive();
		}

		public void onSortForteWeaponCategoryButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kForteWeaponCategory;
			this.setupSelectButtonActive();
		}

		public void onSortIDButtonPressed()
		{
			SortSupporter.DollSortType_ = SortSupporter.SortType.kID;
			this.setupSelectButtonActive();
		}

		public void onBackButtonPressed()
		{
			this.removeDestroySceneObject();
			this.destroySceneObject();
		}

		void init()
		{
			this.setupSelectButtonActive();

			DialogDepthSetter dialogSetter = new DialogDepthSetter();
			// Sets up dialog depth, a guard that blocks input to the screens behind, and a black
			// fade behind the window.
			dialogSetter.setup( ngui );
			this.createButtonGuarderToBack();
			this.createBlackFade();
		}

		/// <summary>
		/// Hides every highlight, then shows the one for the current sort type. It also runs at
		/// start, when the callback is usually still unset.
		/// </summary>
		void setupSelectButtonActive()
		{
			foreach( GameObject obj in buttonActiveParentList_ )
			{
				obj.SetActive( false );
			}
			buttonActiveParentList_[getButtonActiveListIndex()].SetActive( true );

			if( callbackSetSortType_ != null )
			{
				this.callbackSetSortType_();
			}
		}

		int getButtonActiveListIndex()
		{
			// Any sort type not listed below keeps 0 and highlights the level button.
			int ret = 0;
			switch( SortSupporter.DollSortType_ )
			{
			case SortSupporter.SortType.kLevel:
				ret = 0;
				break;
			case SortSupporter.SortType.kHP:
				ret = 1;
				break;
			case SortSupporter.SortType.kAttack:
				ret = 2;
				break;
			case SortSupporter.SortType.kSpeed:
				ret = 3;
				break;
			case SortSupporter.SortType.kHeal:
				ret = 4;
				break;
			case SortSupporter.SortType.kRare:
				ret = 5;
				break;
			case SortSupporter.SortType.kGet:
				ret = 6;
				break;
			case SortSupporter.SortType.kFavorite:
				ret = 7;
				break;
			case SortSupporter.SortType.kForteWeaponCategory:
				ret = 8;
				break;
			case SortSupporter.SortType.kID:
				ret = 9;
				break;
			}
			return ret;
		}

		/// <summary>
		/// The callback runs after each sort button press, once the highlights are updated.
		/// </summary>
		public void setCallbackSetSortType( Action callback )
		{
			this.callbackSetSortType_ = callback;
		}
	}
}
