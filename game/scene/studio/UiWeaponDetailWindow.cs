/*
 * Shows a two-page popup for the one weapon delivered under the "selectWeapon" parcel key. onStart
 * reads the parcel, raises the static isOpen flag, hides the panel and starts the wait coroutine.
 * That coroutine runs init, then fades the window in on the next end of frame. init fills both
 * pages and the shared header, and pageId_ then only decides which page root is active. Going back
 * runs the caller's callback, destroys this scene object and lowers isOpen, which the weapon list
 * also checks before opening another detail window.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using game.scene;
using game.scene.studio;
using game.scene.loader;
using game.scene.loading;
using game.dialog;
using game.net;
using game.net.api;
using game.common;
using game.common.delivery;
using game.common.language;
using game.common.ngui;
using game.common.scene;
using game.character;
using game.data;
using game.util;
using game.save;

namespace game.scene.studio
{
	/// <summary>
	/// Two-page popup for one weapon. Page one shows level, experience, stats and the equipped
	/// character. Page two shows the special move and the story.
	/// </summary>
	public class UiWeaponDetailWindow : SceneBase<UiWeaponDetailWindow>
	{
		/// <summary>
		/// Used to deliver parcels to this window, to open it, to find its object by name and as
		/// the owner name for sprites registered with SpriteDestroyer.
		/// </summary>
		public static readonly SceneName moniker = (SceneName)"ui_weapon_detail_win";

		/// <summary>
		/// setupPage indexes entries 0 and 1 directly, so the list needs at least two page roots.
		/// </summary>
		[SerializeField]
		private List<GameObject> pageParent_ = null;
		[SerializeField]
		private GameObject weaponNameParent_ = null;
		[SerializeField]
		private GameObject weaponCategoryParent_ = null;
		[SerializeField]
		private GameObject weaponRareParent_ = null;
		[SerializeField]
		private GameObject weaponRareWakuParent_ = null;
		[SerializeField]
		private GameObject weaponBackGroundParent_ = null;
		[SerializeField]
		private GameObject pageNumParent_ = null;
		/// <summary>
		/// Indexed by weapon type id minus one, and one prefab is instantiated each time the window
		/// opens.
		/// </summary>
		[SerializeField]
		private List<GameObject> weaponTypeImagePrefabList_ = null;
		[SerializeField]
		private GameObject weaponTypeImageParent_ = null;
		[SerializeField]
		private GameObject weaponLevelNowParent_ = null;
		[SerializeField]
		private GameObject weaponLevelMaxParent_ = null;
		[SerializeField]
		private GameObject weaponExpNextParent_ = null;
		[SerializeField]
		private GameObject weaponGaugeSpriteParent_ = null;
		[SerializeField]
		private GameObject weaponTypeNameParent_ = null;
		[SerializeField]
		private GameObject weaponAttackParent_ = null;
		[SerializeField]
		private GameObject weaponHPParent_ = null;
		[SerializeField]
		private GameObject weaponSpeedParent_ = null;
		[SerializeField]
		private GameObject weaponHealParent_ = null;
		[SerializeField]
		private GameObject equipDollIconParent_ = null;
		[SerializeField]
		private GameObject equipDollNameParent_ = null;
		[SerializeField]
		private GameObject equipNowTextParent_ = null;
		[SerializeField]
		private GameObject equipDollIconNoneParent_ = null;
		[SerializeField]
		private GameObject equipDollNameNoneParent_ = null;
		[SerializeField]
		private GameObject deathBlowNameParent_ = null;
		[SerializeField]
		private GameObject deathBlowTextParent_ = null;
		[SerializeField]
		private GameObject discoveryPlayerNameParent_ = null;
		[SerializeField]
		private GameObject weaponStoryTextParent_ = null;

		/// <summary>
		/// Built on the first call to setupWeaponExp and kept for the window's lifetime.
		/// </summary>
		private Gauge expGauge_ = null;
		/// <summary>
		/// Set only from the parcel in onStart, and read by every setup method, so the parcel has
		/// to be delivered before the window opens.
		/// </summary>
		private game.character.Weapon selectWeapon_ = null;

		/// <summary>
		/// Index of the visible page. It is kept at 0 or 1, and init resets it to 0.
		/// </summary>
		private int pageId_ = 0;
		// dialog
		private Action callbackBack_	= null;

		// 画面を操作中かどうか
		public static bool isOpen = false;

		////////////////////////////////////////////////////////////////
		protected override bool isRequireResident { get { return false; } }

		protected override void onStart (Parcels parcels)
		{
			// パーセルを受け取る
			if (parcels != null) {
				Parcel parcel = parcels.get ("selectWeapon");
				// The weapon list puts the tapped icon's weapon_ under this key.
				this.selectWeapon_ = parcel.obtain <game.character.Weapon> ();
			}

			// 画面が起動中
			UiWeaponDetailWindow.isOpen = true;

			// Starts fully transparent. The fade-in runs a frame after init, so layout work does
			// not drop display frames.
			this.ngui.GetComponent <UIPanel> ().alpha = 0.0f;
			isAnimatedDialog_ = false;
			this.StartCoroutine (this.wait ());
		}

		/// <summary>
		/// Runs init in the same frame as onStart, then starts the fade and plays the opening sound
		/// after the end-of-frame wait.
		/// </summary>
		private IEnumerator wait ()
		{
			this.init ();
			yield return new WaitForEndOfFrame ();
			// 処理順を入れ替えて表示のフレーム落ちを減らす
			this.StartCoroutine (this.sceneDialogFadeIn ());
			this.playMetaSe ("sse_0017", true);
		}

		protected override void onUpdate ()
		{
		}

		protected override void onLeave ()
		{
		}
		
		public void onBackButtonPressed ()
		{
			// The callback is optional. The weapon list's callback lowers isOpen.
			if (this.callbackBack_ != null) {
				this.callbackBack_ ();
			}
			// The callback runs before destruction, so the caller can clear its own state first.
			this.removeDestroySceneObject ();
			this.destroySceneObject ();

			// 画面が停止中
			UiWeaponDetailWindow.isOpen = false;
		}

		/// <summary>
		/// Both pages are already filled, so a page switch only toggles the page roots and the
		/// "n/2" label.
		/// </summary>
		public void onViewChangeButtonPressed ()
		{
			++this.pageId_;
			// The page cycles 0→1→0.
			if (this.pageId_ > 1) {
				this.pageId_ = 0;
			}
			this.setupPage ();
			this.playMetaSe ("sse_0017", true);
		}

		////////////////////////////////////////////////////////////////
		private void init ()
		{
			// Each opening starts on the first page, whatever page was shown last time.
			this.pageId_ = 0;
			this.setupPage ();
			// Both pages are filled up front. Switching pages later only toggles visibility.
			this.setupPage1 ();
			this.setupPage2 ();
			this.setupWeaponData ();
			
			DialogDepthSetter depthSetter = new DialogDepthSetter ();
			depthSetter.setup (this.ngui);

			// 戻るボタンを一回実行中に他が押されないボタン
			this.createButtonGuarderToBack ();
		}

		/// <summary>
		/// Fills the header shared by both pages: name, weapon image, category sprite, rarity
		/// sprite and frame, and a category-specific background.
		/// </summary>
		private void setupWeaponData ()
		{
			// 武器の名称を表示
			UILabel weaponNameLabel = this.weaponNameParent_.GetComponent <UILabel> ();
			weaponNameLabel.text = this.selectWeapon_.data.name_;

			// インスタンス生成
			this.setupWeaponImage ();

			WeaponParamSetter weaponParamSetter = new WeaponParamSetter ();
			// ワザ属性の画像描画
			int weaponCategoryId = this.selectWeapon_.data.weaponCategoryId_;
			weaponParamSetter.setupWeaponCategorySprite (this.weaponCategoryParent_, weaponCategoryId);

			// レア度の画像
			RareSpriteSetter rareSpriteSetter = new RareSpriteSetter ();
			// One rarity id drives both the rarity sprite and its frame.
			int weaponRareId = this.selectWeapon_.data.rare_;
			rareSpriteSetter.setupRare (this.weaponRareParent_, weaponRareId);
			rareSpriteSetter.setupRareWaku (this.weaponRareWakuParent_, weaponRareId);

			// 背景画像
			string path = "textures/chara/bg/";
			string file = string.Empty;
			// Background by category: 0, 1 and 2 have images. Any other id leaves the file name
			// empty.
			switch (weaponCategoryId) {
				case 0:
					file = "zokusei_bg_zan";
					break;
				case 1:
					file = "zokusei_bg_da";
					break;
				case 2:
					file = "zokusei_bg_totsu";
					break;
				default:
					break;
			}
			path = path + file;
			UI2DSprite weaponBackGroundSprite = this.weaponBackGroundParent_.GetComponent <UI2DSprite> ();
			weaponBackGroundSprite.sprite2D = CommonSceneFunc.loadSprite (path, file);
		}

		/// <summary>
		/// Instantiates the type-specific prefab, loads the weapon texture at size 512 and cuts one
		/// or two sprites out of it.
		/// </summary>
		private void setupWeaponImage ()
		{
			int weaponTypeId = this.selectWeapon_.data.weaponTypeId_;
			int texture = this.selectWeapon_.data.texture_;
			// weaponTypeId_ is 1-based: type 1 uses prefab index 0. A type outside the list's
			// range throws.
			GameObject instanceObj = Instantiate (this.weaponTypeImagePrefabList_ [weaponTypeId - 1], Vector3.zero, Quaternion.identity) as GameObject;
			// Matches the parent's layer, so the image is drawn together with the rest of the
			// window.
			instanceObj.layer = this.weaponTypeImageParent_.layer;
			instanceObj.transform.parent = this.weaponTypeImageParent_.transform;
			instanceObj.transform.localPosition = Vector3.zero;
			instanceObj.transform.localScale = Vector3.one;

			// スプライト設定
			string name = string.Format ("weapon_{0:00000}", texture);
			// The name pads the texture number to five digits. For example, texture 1001 gives
			// "weapon_01001", which is passed for both name arguments.
			Texture2D tex = this.createSceneTexture2d (512, name, name);

			// FindChild searches direct children by name, so the prefab needs a direct child
			// called weapon_1_img.
			GameObject weaponMainObj = instanceObj.transform.FindChild ("weapon_1_img").gameObject;
			UI2DSprite weaponMain2dSprite = weaponMainObj.GetComponent <UI2DSprite> ();
			// Sprite.Create reads the rect in texture pixels from the bottom-left corner. This
			// region is 510 by 387 from the origin, with a bottom-left pivot and 100 pixels per
			// unit.
			Rect rect = new Rect (0.0f, 0.0f, 510.0f, 387.0f);
			// The sprites are registered so they are destroyed along with this scene's name.
			Sprite sprite = Sprite.Create (tex, rect, Vector2.zero, 100.0f);
			weaponMain2dSprite.sprite2D = sprite;
			ISingleton <SpriteDestroyer>.instance ().register (moniker.name, sprite);

			// Only these texture ranges also fill the second image child from the lower area of
			// the same texture.
			if (texture >= 1001 && texture < 2000 ||
			    texture >= 10001 && texture < 11000 ||
			    texture == 1 || texture == 10) {
				// 武器モデルの矢印の部分
				GameObject weaponMainObj2 = weaponMainObj.transform.FindChild ("weapon_1_img2").gameObject;
				UI2DSprite weaponMain2dSprite2 = weaponMainObj2.GetComponent <UI2DSprite> ();
				// This region runs from x 130 to 511 and from y 383 to 511. It overlaps the top
				// four rows of the main region (383 to 387). For example, texture 1500 gets this
				// second sprite, while 2000 does not.
				Rect rect2 = new Rect (130.0f, 383.0f, 381.0f, 128.0f);
				Sprite sprite2 = Sprite.Create (tex, rect2, Vector2.zero, 100.0f);
				weaponMain2dSprite2.sprite2D = sprite2;
				ISingleton <SpriteDestroyer>.instance ().register (moniker.name, sprite2);
			}
		}

		/// <summary>
		/// Exactly one page root is active at a time, chosen by pageId_.
		/// </summary>
		private void setupPage ()
		{
			if (this.pageId_ == 0) {
				this.pageParent_ [0].SetActive (true);
				this.pageParent_ [1].SetActive (false);
			} else {
				this.pageParent_ [0].SetActive (false);
				this.pageParent_ [1].SetActive (true);
			}
			UILabel pageNumLabel = this.pageNumParent_.GetComponent <UILabel> ();
			// Shown 1-based, for example pageId_ 0 becomes "1/2".
			pageNumLabel.text = (this.pageId_ + 1) + "/2";
		}

		/// <summary>
		/// Fills the stats page: level and experience, weapon type, the four stat labels and the
		/// equipped character panel.
		/// </summary>
		private void setupPage1 ()
		{
			this.setupWeaponExp ();

			this.setupWeaponType ();
			this.setupWeaponAttack ();
			this.setupWeaponHP ();
			this.setupWeaponSpeed ();
			this.setupWeaponHeal ();
			this.setupEquipDoll ();
		}

		private void setupPage2 ()
		{
			this.setupDeathBlow ();
			this.setupDiscoveryPlayerName ();
			this.setupWeaponStoryText ();
		}

		/// <summary>
		/// Derives both the remaining-experience label and the gauge fill from the Level thresholds
		/// of the current and next level.
		/// </summary>
		private void setupWeaponExp ()
		{
			// レベル
			UILabel nowLevelLabel = this.weaponLevelNowParent_.GetComponent <UILabel> ();
			nowLevelLabel.text = this.selectWeapon_.level.level.ToString ();
			UILabel maxLevelLabel = this.weaponLevelMaxParent_.GetComponent <UILabel> ();
			maxLevelLabel.text = this.selectWeapon_.level.max.ToString ();

			// NEXT経験値
			Level level = this.selectWeapon_.level;
			// The threshold totals of the current and the next level come from the same
			// calculation, so the label and the gauge use one scale.
			long NowLevelExp = level.calculateLevelToExperience (level.level);
			// totalExperience is cumulative. Subtracting the thresholds gives a position inside
			// the current level.
			long nowExperience = level.totalExperience;
			long nextLevelExp = level.calculateLevelToExperience (level.level + 1);
			// Computed but not used. The label shows what remains to the next level.
			long nextExperience = nextLevelExp - NowLevelExp;

			UILabel expNextLabel = this.weaponExpNextParent_.GetComponent <UILabel> ();
			// For example, a next-level threshold of 300 and total experience of 250 give "あと50".
			expNextLabel.text = "あと" + (nextLevelExp - nowExperience);

			// 経験値のゲージ
			if (this.expGauge_ == null) {
				UI2DSprite gaugeSpirite = this.weaponGaugeSpriteParent_.GetComponent <UI2DSprite> ();
				// Created once and reused whenever this method runs again.
				this.expGauge_ = new Gauge (gaugeSpirite, gaugeSpirite.width, 40.0f, 40.0f, false, false);
			}
			// Converted to float before dividing, so the rate below keeps its fraction instead of
			// truncating.
			float exp = (float)nowExperience - (float)NowLevelExp;
			float nextExp = (float)nextLevelExp - (float)NowLevelExp;
			// The fraction of the current level reached. For example, thresholds of 200 and 300
			// with 250 experience give 0.5. It is NaN if both thresholds are equal.
			float rate = exp / nextExp;
			// Applies the fill without animation, because the window is opening.
			this.expGauge_.setRateInstantly (rate);

			// ゲージのUV幅を設定
			UI2DSpriteModifier gaugeSpiriteModifier = this.weaponGaugeSpriteParent_.GetComponent <UI2DSpriteModifier> ();
			// Rect is a struct. The uv is copied, its width forced to 378, and the copy assigned
			// back.
			Rect newRect = gaugeSpiriteModifier.uv;
			newRect.width = 378.0f;
			gaugeSpiriteModifier.uv = newRect;
		}

		private void setupWeaponType ()
		{
			WeaponParamSetter weaponParamSetter = new WeaponParamSetter ();
			// 武器タイプ
			weaponParamSetter.setupWeaponTypeNameLabel (this.weaponTypeNameParent_, this.selectWeapon_.data.weaponTypeId_);
		}

		/// <summary>
		/// This setter and the three after it each write one stat of the weapon straight into its
		/// label.
		/// </summary>
		private void setupWeaponAttack ()
		{
			UILabel weaponAttackLabel = this.weaponAttackParent_.GetComponent <UILabel> ();
			weaponAttackLabel.text = this.selectWeapon_.attack.ToString ();
		}

		private void setupWeaponHP ()
		{
			UILabel weaponHPLabel = this.weaponHPParent_.GetComponent <UILabel> ();
			weaponHPLabel.text = this.selectWeapon_.hp.ToString ();
		}

		private void setupWeaponSpeed ()
		{
			UILabel weaponSpeedLabel = this.weaponSpeedParent_.GetComponent <UILabel> ();
			weaponSpeedLabel.text = this.selectWeapon_.speed.ToString ();
		}

		private void setupWeaponHeal ()
		{
			UILabel weaponHealLabel = this.weaponHealParent_.GetComponent <UILabel> ();
			weaponHealLabel.text = this.selectWeapon_.heal.ToString ();
		}

		private void setupEquipDoll ()
		{
			// 装備中のカジタマ
			Kajitama kajitamaData = PlayerParam.instance ().getEquipped (this.selectWeapon_);
			// Whether a character is equipped decides which of the two panel sets is shown.
			if (kajitamaData != null) {
				// パネル表示
				this.equipDollIconParent_.SetActive (true);
				this.equipDollNameParent_.SetActive (true);
				this.equipNowTextParent_.SetActive (true);

				this.equipDollIconNoneParent_.SetActive (false);
				this.equipDollNameNoneParent_.SetActive (false);

				// 装備中のカジタマアイコン設定
				DollIconSetter dollIconSetter = new DollIconSetter ();
				dollIconSetter.setupIconMap (this.createSceneTexture2d);
				// The component is added only when absent, so an icon object that already has one
				// keeps it.
				DollIconParam iconParam = this.equipDollIconParent_.GetComponent <DollIconParam> ();
				if (iconParam == null) {
					iconParam = this.equipDollIconParent_.AddComponent <DollIconParam> ();
				}
				iconParam.id_ = 0;
				iconParam.doll_ = kajitamaData;
				iconParam.isEquip_ = false;
				iconParam.isCheck_ = false;

				// アイコン本文設定
				dollIconSetter.setup (this.equipDollIconParent_, iconParam, false, true);
				// Depth 22 is set so the character icon draws above this window's panel contents.
				dollIconSetter.setupDepth (this.equipDollIconParent_, 22);

				// 装備中のカジタマ名設定
				UILabel equipDollNameLabel = this.equipDollNameParent_.GetComponent <UILabel> ();
				equipDollNameLabel.text = kajitamaData.getName ();
			} else {
				// 何もなし表示
				this.equipDollIconParent_.SetActive (false);
				this.equipDollNameParent_.SetActive (false);
				this.equipNowTextParent_.SetActive (false);

				this.equipDollIconNoneParent_.SetActive (true);
				this.equipDollNameNoneParent_.SetActive (true);
			}
		}

		/// <summary>
		/// Looks up the special move in master data by the weapon's specialBlowId_ and fills its
		/// name and description labels.
		/// </summary>
		private void setupDeathBlow ()
		{
			// 必殺表示
			UILabel deathBlowNameLabel = this.deathBlowNameParent_.GetComponent <UILabel> ();
			UILabel deathBlowTextLabel = this.deathBlowTextParent_.GetComponent <UILabel> ();
			// 必殺技idの取得
			int specialId = this.selectWeapon_.data.specialBlowId_;
			SpecialBlowData current;
			// An unknown special move id shows an empty name and "-" instead of throwing.
			if (MasterParam.instance ().GetMasterSpecialBlowData ().TryGetValue (specialId, out current)) {
				deathBlowNameLabel.text = current.name;
				deathBlowTextLabel.text = current.text;
			} else {
				deathBlowNameLabel.text = string.Empty;
				deathBlowTextLabel.text = "-";
			}
		}

		private void setupDiscoveryPlayerName ()
		{
		}

		/// <summary>
		/// Shows the weapon's master text as the story on page two.
		/// </summary>
		private void setupWeaponStoryText ()
		{
			UILabel weaponStoryTextLabel = this.weaponStoryTextParent_.GetComponent <UILabel> ();
			weaponStoryTextLabel.text = this.selectWeapon_.data.text_;
		}

		////////////////////////////////////////////////////////////////
		public void setCallbackBack (Action callback)
		{
			// Replaces any earlier callback, so only the most recent one runs.
			this.callbackBack_ = callback;
		}
	}
}
