/*
 * Picks the weapon sort order: each sort button writes a value into the static
 * SortSupporter.WeaponSortType_, which UiWeaponSaleScene reads later. After every change, one
 * highlight object from buttonActiveParentList_ is shown for the current type and the callback set
 * by the opening scene is invoked so that scene can refresh its list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.character;
using game.dialog;
using game.scene.doll;
using game.scene.loader;
using game.scene.studio;

namespace game.scene.studio {
	public class UiWeaponSortWindow : SceneBase<UiWeaponSortWindow> {
		public static readonly new SceneName moniker = "ui_weapon_sort_win";

		protected override bool isRequireResident { get { return false; } }

		// 各ソートの親ボタンリスト.
		[SerializeField]
		private List<GameObject> buttonActiveParentList_;

		// ソートタイプ変更時に呼ばれるコールバック.
		private Action callbackSetSortType_;

		protected override void onStart(Parcels parcels) {
			init();
		}

		protected override void onUpdate() {
		}

		protected override void onLeave() {
		}

		// レベルボタンが押されたことを通知する.
		public void onSortLevelButtonPressed() {
			// The value is static, so it stays in effect after this window closes and is read by
			// UiWeaponSaleScene's setupSortName and setupSort.
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kLevel;
			setupSelectButtonActive();
		}

		// HPボタンが押されたことを通知する.
		public void onSortHPButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kHP;
			setupSelectButtonActive();
		}

		// 攻撃力ボタンが押されたことを通知する.
		public void onSortAttackButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kAttack;
			setupSelectButtonActive();
		}

		// スピードボタンが押されたことを通知する.
		public void onSortSpeedButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kSpeed;
			setupSelectButtonActive();
		}

		// 回復力ボタンが押されたことを通知する.
		public void onSortHealButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kHeal;
			setupSelectButtonActive();
		}

		// レアリティボタンが押されたことを通知する.
		public void onSortRareButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kRare;
			setupSelectButtonActive();
		}

		// 獲得日ボタンが押されたことを通知する.
		public void onSortGetButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kGet;
			setupSelectButtonActive();
		}

		// お気に入りボタンが押されたことを通知する.
		public void onSortFavoriteButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kFavorite;
			setupSelectButtonActive();
		}

		// カテゴリボタンが押されたことを通知する.
		public void onSortCategoryButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kCategory;
			setupSelectButtonActive();
		}

		// ID順が押されたことを通知する.
		public void onSortIDButtonPressed() {
			SortSupporter.WeaponSortType_ = SortSupporter.SortType.kID;
			setupSelectButtonActive();
		}

		// 戻るボタンが押されたことを通知する.
		public void onBackButtonPressed() {
			// Removes the window's scene object and destroys it; the chosen sort type has already
			// been applied.
			removeDestroySceneObject();
			destroySceneObject();
		}

		// 初期化.
		private void init() {
			// ボタン選択.
			setupSelectButtonActive();

			// 深度を背面に.
			DialogDepthSetter depthSetter = new DialogDepthSetter();
			depthSetter.setup(ngui);

			// 戻るボタン拡張.
			createButtonGuarderToBack();

			// 背面暗転.
			createBlackFade();
		}

		private void setupSelectButtonActive() {
			// All highlights are hidden first, so exactly one entry, the one for the current sort
			// type, ends up active.
			foreach(GameObject obj in buttonActiveParentList_) {
				obj.SetActive(false);
			}
			buttonActiveParentList_[getButtonActiveListIndex()].SetActive(true);
			if(callbackSetSortType_ != null) {
				callbackSetSortType_();
			}
		}

		private int getButtonActiveListIndex() {
			int index = 0;
			// Maps each sort type to its highlight index, 0 for kLevel up to 9 for kID; a type not
			// listed falls back to 0. The list therefore needs at least ten entries for kID to
			// work.
			switch(SortSupporter.WeaponSortType_) {
			case SortSupporter.SortType.kLevel:    index = 0; break;
			case SortSupporter.SortType.kHP:       index = 1; break;
			case SortSupporter.SortType.kAttack:   index = 2; break;
			case SortSupporter.SortType.kSpeed:    index = 3; break;
			case SortSupporter.SortType.kHeal:     index = 4; break;
			case SortSupporter.SortType.kRare:     index = 5; break;
			case SortSupporter.SortType.kGet:      index = 6; break;
			case SortSupporter.SortType.kFavorite: index = 7; break;
			case SortSupporter.SortType.kCategory: index = 8; break;
			case SortSupporter.SortType.kID:       index = 9; break;
			}
			return index;
		}

		public void setCallbackSetSortType(Action callback) {
			// Replaces any earlier callback.
			callbackSetSortType_ = callback;
		}
	}
}
