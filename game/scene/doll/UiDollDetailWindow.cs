/*
 * Shows one doll's details in a dialog with three stat pages, a story page and a full-size image.
 * onStart only sets the dialog depth and the input guard and sets the static isOpen flag; the doll
 * itself arrives later through play, which stores it and runs the wait coroutine. That coroutine
 * fills every page from the doll and from master data, loads the image, and then shows the UI with
 * effects and a fade-in. After that, the button handlers change pageIndex_, storyFlg_ and
 * charaFlg_, and setupPage reads those three fields to decide which page object is active.
 * Pressing back runs the registered callback, destroys the scene and clears isOpen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace game.scene.doll
{
	/// <summary>
	/// UIドール詳細ウィンドウ.
	/// </summary>
	public class UiDollDetailWindow : game.common.SceneBase<UiDollDetailWindow>
	{
		/// <summary>
		/// Scene name for this dialog; it hides the base class's moniker through the new modifier.
		/// </summary>
		public new static readonly game.common.SceneName moniker = (game.common.SceneName)"ui_doll_detail_win";
		
		/// <summary>The page parent.</summary>
		[SerializeField]
		private List<GameObject> pageParent_;
		
		/// <summary>The doll name parent.</summary>
		[SerializeField]
		private GameObject dollNameParent_;
		
		/// <summary>The doll category parent.</summary>
		[SerializeField]
		private GameObject dollCategoryParent_;
		
		/// <summary>The doll rare waku parent.</summary>
		[SerializeField]
		private GameObject dollRareWakuParent_;
		
		/// <summary>The doll rare parent.</summary>
		[SerializeField]
		private GameObject dollRareParent_;
		
		/// <summary>The doll back ground parent.</summary>
		[SerializeField]
		private GameObject dollBackGroundParent_;
		
		/// <summary>The doll image parent.</summary>
		[SerializeField]
		private GameObject dollImageParent_;
		
		/// <summary>The page number parent.</summary>
		[SerializeField]
		private GameObject pageNumParent_;
		
		/// <summary>The story button label parent.</summary>
		[SerializeField]
		private List<GameObject> storyButtonLabelParent_;
		
		/// <summary>
		/// ドール現在のレベル
		/// </summary>
		[SerializeField]
		private GameObject dollLevelNowParent_;
		
		/// <summary>
		/// ドールレベルの最大値
		/// </summary>
		[SerializeField]
		private GameObject dollLevelMaxParent_;
		
		/// <summary>
		/// ドール次のレベルに必要な経験値
		/// </summary>
		[SerializeField]
		private GameObject dollExpNextParent_;
		
		/// <summary>
		/// ドール経験値ゲージ
		/// </summary>
		[SerializeField]
		private GameObject dollGaugeSpriteParent_;
		
		/// <summary>
		/// ドール武器タイプ名
		/// </summary>
		[SerializeField]
		private GameObject dollWeaponTypeNameParent_;

		/// <summary>
		/// ドール攻撃力
		/// </summary>
		[SerializeField]
		private GameObject dollAttackParent_;
		
		/// <summary>
		/// ドール体力
		/// </summary>
		[SerializeField]
		private GameObject dollHPParent_;
		
		/// <summary>
		/// ドールスピード
		/// </summary>
		[SerializeField]
		private GameObject dollSpeedParent_;
		
		/// <summary>
		/// ドール回復量
		/// </summary>
		[SerializeField]
		private GameObject dollHealParent_;
				
		/// <summary>
		/// ドール武器アイコン(てて時有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponIconParent_;
		
		/// <summary>
		/// ドール武器名(てて時有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponNameParent_;
		
		/// <summary>
		/// ドール武器装備中文字(てて時有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipNowTextParent_;
		
		/// <summary>
		/// ドール武器アイコン(てて時無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponIconNoneParent_;
		
		/// <summary>
		/// ドール武器名(てて時無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponNameNoneParent_;
		
		/// <summary>
		/// ドール武器アイコン(メイン有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainIconParent_;
		
		/// <summary>
		/// ドール武器名(メイン有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainNameParent_;
		
		/// <summary>
		/// ドール武器アイコン(メイン無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainIconNoneParent_;
		
		/// <summary>
		/// ドール武器名(メイン無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainNameNoneParent_;
		
		/// <summary>
		/// とどめ名(メイン有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainDeathBlowNameParent_;

		/// <summary>
		/// とどめ名(メイン無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainDeathBlowNameNoneParent_;
		
		/// <summary>
		/// とどめ説明(メイン有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainDeathBlowTextParent_;
		
		/// <summary>
		/// とどめ説明(メイン無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponMainDeathBlowTextNoneParent_;
		
		/// <summary>
		/// ドール武器アイコン(サブ有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponSubIconParent_;
		
		/// <summary>
		/// ドール武器名(サブ有)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponSubNameParent_;
		
		/// <summary>
		/// ドール武器アイコン(サブ無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponSubIconNoneParent_;

		/// <summary>
		/// ドール武器名(サブ無)
		/// </summary>
		[SerializeField]
		private GameObject dollEquipWeaponSubNameNoneParent_;
		
		/// <summary>
		/// ドールアクセサリアイコン(アクセ有)
		/// </summary>
		[SerializeField]
		private GameObject dollAccessoriesIconParent_;
		
		/// <summary>
		/// ドールアクセサリ名(アクセ有)
		/// </summary>
		[SerializeField]
		private GameObject dollAccessoriesNameParent_;

		/// <summary>
		/// リーダースキル名
		/// </summary>
		[SerializeField]
		private GameObject dollLeaderSkillNameParent_;

		/// <summary>
		/// リーダースキル説明
		/// </summary>
		[SerializeField]
		private GameObject dollLeaderSkillTextParent_;

		/// <summary>
		/// 戦闘用スキル名
		/// </summary>
		[SerializeField]
		private GameObject dollActiveSkillNameParent_;

		/// <summary>
		/// 戦闘用スキル説明
		/// </summary>
		[SerializeField]
		private GameObject dollActiveSkillTextParent_;

		/// <summary>
		/// 戦闘用スキルコスト
		/// </summary>
		[SerializeField]
		private GameObject dollActiveSkillCostParent_;
		
		/// <summary>
		/// カジタマのあらすじ
		/// </summary>
		[SerializeField]
		private GameObject dollStoryLabelParent_;
		
		/// <summary>
		/// 強化済みカジタマ非表示オブジェクト
		/// </summary>
		[SerializeField]
		private List<GameObject> inactiveObjList_;
		
		/// <summary>
		/// あらすじボタン
		/// </summary>
		[SerializeField]
		private GameObject changeButtonParent_;
		
		/// <summary>
		/// あらすじボタンシェーダ
		/// </summary>
		[SerializeField]
		private List<Shader> changeButtonShader_;
		
		/// <summary>
		/// カジタマ花形エフェクト
		/// </summary>
		[SerializeField]
		private List<GameObject> effects_;

		/// <summary>
		/// 経験値ゲージ
		/// </summary>
		private game.common.Gauge expGauge_;

		/// <summary>
		/// 詳細表示中のドール
		/// </summary>
		private game.character.Kajitama selectDoll_;

		/// <summary>
		/// 現在表示しているページ
		/// </summary>
		private int pageIndex_;

		/// <summary>
		/// あらすじ表示flg
		/// </summary>
		private bool storyFlg_;
		
		/// <summary>
		/// イラストのみ表示flg
		/// </summary>
		private bool charaFlg_;

		/// <summary>
		/// 戻るボタン押下時のコールバック
		/// </summary>
		private Action callbackBack_;
		
		/// <summary>
		/// ドールリアル画像
		/// </summary>
		private Texture2D realTexture_;
		
		/// <summary>
		/// ウィンドウが開いているか
		/// </summary>
		public static bool isOpen = false; 

		/// <summary>
		/// 外部から常駐が必須かどうかを取得する。
		/// </summary>
		protected override bool isRequireResident {
			get {
				// Returning false marks this dialog as not resident, so it is not kept loaded
				// between uses.
				return false;
			}
		}

		/// <summary>
		/// 開始時に呼ばれる.
		/// </summary>
		/// <param name="parcels">Parcels.</param>
		protected override void onStart(game.common.delivery.Parcels parcels)
		{	
			// ダイアログの深度を設定
			var dialogDepth = new DialogDepthSetter();
			// Sets the dialog depth before anything is shown, so that the window is drawn above
			// the scene that opened it.
			dialogDepth.setup( this.ngui );
			
			// The flag inherited from the base scene is cleared here; the fade-in is instead
			// started by hand in wait through sceneDialogFadeIn.
			this.isAnimatedDialog_ = false;
			
			// Creates an object that blocks input to the scene behind, so only this dialog's
			// buttons can be pressed while it is open.
			this.createButtonGuarderToBack();
			// isOpen is static and so is shared by every instance. In the code here only
			// onBackButtonPressed sets it back to false.
			UiDollDetailWindow.isOpen = true; 
		}

		/// <summary>
		/// 更新時に呼ばれる.
		/// </summary>
		protected override void onUpdate()
		{
		}
		
		/// <summary>
		/// 終了時に呼ばれる.
		/// </summary>
		protected override void onLeave()
		{
		}
		
		/// <summary>
		/// シーンが破棄された時に呼ばれる。
		/// </summary>
		protected override void onDestroy()
		{
			 // Releases the texture stored in realTexture_ when the scene is destroyed, because a
			 // Texture2D is not freed just by destroying the scene's GameObjects.
			 UnityEngine.Object.Destroy(this.realTexture_);
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name = "kajitama"> カジタマ </param>
		public void play(game.character.Kajitama kajitama)
		{
			// selectDoll_ has to be set before the coroutine starts, because init and every setup
			// method read it straight away.
			this.selectDoll_ = kajitama;
			this.gameObject.SetActive(true);
			// Hides the NGUI root while the labels and image are filled in; wait turns it back on
			// two frames later.
			this.ngui.gameObject.SetActive(false);
			
			// The doll is set up in a coroutine so that its steps can wait for the end of a frame
			// between filling the pages, loading the image and showing the UI.
			this.StartCoroutine(this.wait());
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		/// <returns> IEnumerator </returns>
		private System.Collections.IEnumerator wait()
		{
			// Fills all pages and the header first, while the NGUI root is still inactive.
			this.init();
			yield return new WaitForEndOfFrame();
			// This is the same sound that the page-change and story buttons play.
			this.playMetaSe( "sse_0017", true );
			// The image is loaded one frame after init rather than inside it.
			this.setupDollImage();
			
			yield return new WaitForEndOfFrame();
			// The UI becomes visible only now, after both end-of-frame waits, with the data and
			// image already in place.
			this.ngui.gameObject.SetActive(true);
			
			// カジタマフェードアウト
			List<GameObject> imgs = new List<GameObject>();
			imgs.Add(this.dollImageParent_);
			// Which effect is shown depends on rarity: rare_ 3 always uses effects_[0], and rare_
			// 4 or higher uses effects_[weaponCategoryId_ + 1]. Rarity below 3 activates no
			// effect.
			if(this.selectDoll_.data.rare_ == 3){
				this.effects_[0].gameObject.SetActive(true);
			} else if(this.selectDoll_.data.rare_ >= 4){
				// Worked case: rare_ 4 with weaponCategoryId_ 2 gives category 3, so effects_[3]
				// is activated. effects_ therefore needs one more entry than the highest category
				// id.
				int category = this.selectDoll_.data.weaponCategoryId_+1;
				this.effects_[category].gameObject.SetActive(true);
			}
			// Starts the image fade-in as its own coroutine, so it runs alongside the dialog
			// fade-in started just below.
			this.StartCoroutine(fadeInObjects(imgs, new Vector2(-100f, 0), 0.3f, 0.5f, 0.1f));
			
			//ドール名、お話のウィンドウを表示してもよいかの判断コールバックをセット
			this.StartCoroutine( this.sceneDialogFadeIn() );
		}

		/// <summary>
		/// ページ変更ボタンを押したときのアクション
		/// </summary>
		public void onChangeButtonPressed()
		{
			// Cycles through the three stat pages: 0 to 1 to 2 and back to 0. Index 3 is the story
			// page, which is reached only through storyFlg_.
			this.pageIndex_++;
			if(this.pageIndex_ > 2) {
				this.pageIndex_ = 0;
			}
			
			// Re-shows the pages after the index changes; the page label is updated as part of the
			// same call.
			this.setupPage();
			
			this.playMetaSe ("sse_0017", true);
		}
		
		/// <summary>
		/// 戻るボタンを押したときのアクション
		/// </summary>
		public void onBackButtonPressed()
		{
			// The callback is optional. When none was registered through setCallbackBack, the
			// window just closes.
			if(this.callbackBack_ != null) {
				this.callbackBack_();
			}
			
			// 破棄
			this.removeDestroySceneObject();
			// The callback runs before the scene is destroyed, so it still sees the window alive.
			this.destroySceneObject();
			// Cleared after destruction, so other code reads isOpen as false from here on.
			UiDollDetailWindow.isOpen = false;
		}
		
		/// <summary>
		/// イラストボタンを押したときのアクション
		/// </summary>
		public void onDollImageButtonPressed()
		{
			// charaFlg_ toggles an image-only mode. Turning it on hides every page, every object
			// in inactiveObjList_ and the page-change button.
			charaFlg_ = !charaFlg_;
			if(charaFlg_) {
				foreach (GameObject page in this.pageParent_) {
					// All four page objects are hidden here, including the story page.
					page.SetActive(false);
				}
				foreach (GameObject page in this.inactiveObjList_) {
					page.SetActive(false);
				}
				this.changeButtonParent_.SetActive(false);
			} else {
				foreach (GameObject page in this.inactiveObjList_) {
					page.SetActive(true);
				}
				// Turning the mode off shows the hidden objects again, resets the change button
				// sprite to plain white, and lets setupPage bring back the page chosen by
				// pageIndex_ and storyFlg_.
				this.changeButtonParent_.SetActive(true);
				UI2DSprite UIEffect = this.changeButtonParent_.GetComponent<UI2DSprite>();
		        UIEffect.color = new Color(1.0f, 1.0f, 1.0f);
				this.setupPage();
			}
		}
		
		/// <summary>
		/// あらすじボタンを押したときのアクション
		/// </summary>
		public void onStoryButtonPressed()
		{
			// storyFlg_ switches between the story page and the stat pages.
			// storyButtonLabelParent_ needs at least two entries, and changeButtonShader_ needs
			// two: index 1 is used while the story is shown and index 0 otherwise.
			this.storyFlg_ = !this.storyFlg_;
			if(this.storyFlg_) {
				this.storyButtonLabelParent_[0].SetActive(false);
				this.storyButtonLabelParent_[1].SetActive(true);
				BoxCollider changeBtnBox = this.changeButtonParent_.GetComponent<BoxCollider>();
				// The page-change button's collider is turned off, so it cannot be pressed while
				// the story is shown and pageIndex_ does not change then.
				changeBtnBox.enabled = false;
				UI2DSprite changeBtnSprite = this.changeButtonParent_.GetComponent<UI2DSprite>();
				changeBtnSprite.shader = this.changeButtonShader_[1];
				
				GameObject txtObj = this.changeButtonParent_.transform.FindChild("txt").gameObject;
				UILabel txtLabel = txtObj.GetComponent<UILabel>();
				// In story mode the outline colour of both the button text and the page number
				// turns black.
				txtLabel.effectColor = new Color(0, 0, 0);
				
				UILabel pageNum = this.pageNumParent_.GetComponent<UILabel>();
				//色
				pageNum.effectColor = new Color(0, 0, 0);
			} else {
				this.storyButtonLabelParent_[0].SetActive(true);
				this.storyButtonLabelParent_[1].SetActive(false);
				BoxCollider changeBtnBox = this.changeButtonParent_.GetComponent<BoxCollider>();
				// Leaving story mode turns the collider back on and restores shader 0.
				changeBtnBox.enabled = true;
				UI2DSprite changeBtnSprite = this.changeButtonParent_.GetComponent<UI2DSprite>();
				changeBtnSprite.shader = this.changeButtonShader_[0];
				
				GameObject txtObj = this.changeButtonParent_.transform.FindChild("txt").gameObject;
				UILabel txtLabel = txtObj.GetComponent<UILabel>();
				// The outline colour goes back to 56/34/69 out of 255 on the button text and on
				// the page number.
				txtLabel.effectColor = new Color(56f/255f, 34f/255f, 69f/255f);
				
				UILabel pageNum = this.pageNumParent_.GetComponent<UILabel>();
				//色
				pageNum.effectColor = new Color(56f/255f, 34f/255f, 69f/255f);
			}
			
			// Updates which page is active after the flag flips, so that either the story page or
			// pageIndex_'s stat page shows.
			this.setupPage();
			
			this.playMetaSe ("sse_0017", true);
		}
		
		/// <summary>
		/// 初期化
		/// </summary>
		private void init()
		{
			// Every page is filled up front, including pages not yet shown, so later page changes
			// only switch objects on and off.
			this.setupPage1();
			this.setupPage2();
			this.setupPage3();
			this.setupStoryPage();
			// Each time init runs it opens on the first stat page; storyFlg_ and charaFlg_ are not
			// reset here.
			this.pageIndex_ = 0;
			this.setupPage();
			// The header (name, weapon category, rarity and background) is filled after the pages.
			this.setupDollData();
		}
		
		/// <summary>
		/// ドール情報の設定
		/// </summary>
		private void setupDollData()
		{
				// ドール名の設定
				UILabel name = this.dollNameParent_.GetComponent<UILabel>();
				// The name comes from the doll's getName rather than from its data record.
				name.text = this.selectDoll_.getName ();

				// 武器タイプスプライトの設定
				var setter = new WeaponParamSetter();
				var weaponCategoryId = this.selectDoll_.data.weaponCategoryId_;
				// The weapon category id chooses both the category sprite here and the background
				// image further down.
				setter.setupWeaponCategorySprite( this.dollCategoryParent_, weaponCategoryId );
				
				//レア度_加工後
				var rareSetter = new RareSpriteSetter();
				var rare = this.selectDoll_.data.rare_;
				// The same rarity value drives both the rarity sprite and its frame.
				rareSetter.setupRare( this.dollRareParent_, rare );
				rareSetter.setupRareWaku( this.dollRareWakuParent_, rare );
				
				
				//背景画像_加工後
				string path = "textures/chara/bg/";
				string bgName = string.Empty;
				// Only category ids 0, 1 and 2 have a background file name. bgName is used both as
				// the end of the resource path and as the sprite name passed to loadSprite.
				switch(weaponCategoryId)
				{
					case 0: bgName = "zokusei_bg_zan"; break;
					case 1: bgName = "zokusei_bg_da"; break;
					case 2: bgName = "zokusei_bg_totsu"; break;
				}
				// Worked case: category 1 gives the path textures/chara/bg/zokusei_bg_da.
				path = path + bgName;
				UI2DSprite dollBgSprite = this.dollBackGroundParent_.GetComponent<UI2DSprite>();
				dollBgSprite.sprite2D = CommonSceneFunc.loadSprite( path, bgName );
				
		}
		
		//ドールのイメージを設定
		private void setupDollImage()
		{
			// 選択中カジタマの読み込み
			var dollImage = this.dollImageParent_.GetComponent<UI2DSprite>();
			
			// The id is zero-padded to four digits; for example id 7 gives doll_0007_real.
			string realTexFileName = "doll_" + string.Format("{0:0000}", this.selectDoll_.data.id_) +"_real";
			// The size 1024 and the rectangle are passed to createTexAndSprite unchanged; the
			// sprite it returns becomes the image.
			Sprite sprite = createTexAndSprite(1024, realTexFileName, new Rect(180, 1, 682, 1022));
			dollImage.sprite2D = sprite;
			// The sprite component is enabled explicitly once its image is assigned.
			dollImage.enabled = true;
		}

		/// <summary>
		/// 表示させるページを設定する
		/// </summary>
		private void setupPage()
		{
			// In story mode only page 3 is shown, whatever pageIndex_ is.
			if( this.storyFlg_ == true ){
				this.pageParent_[0].SetActive(false);
				this.pageParent_[1].SetActive(false);
				this.pageParent_[2].SetActive(false);
				this.pageParent_[3].SetActive(true);
			} else {
				// Shows exactly the page whose index equals pageIndex_. Because pageIndex_ only
				// goes from 0 to 2, the loop keeps page 3 (the story page) hidden, and pageParent_
				// must hold at least four entries.
				for(int i = 0; i < 4; i++) {
					this.pageParent_[i].SetActive(i == this.pageIndex_);
				}
			}
			UILabel pageNumberLabel = this.pageNumParent_.GetComponent<UILabel>();
			// The label shows pageIndex_ plus 1 out of 3, for example 2/3 on index 1. It keeps
			// showing the stat page number while the story page is open.
			pageNumberLabel.text = (this.pageIndex_+1) + "/3";
		}

		//ページ1の設定
		private void setupPage1()
		{
			// Page 1 holds level and experience, weapon type, stats and the equipped weapon.
			this.setupDollExp();
			this.setupWeaponTypeName();
			this.setupDollParam();
			this.setupEquipWeaponIcon();
		}

		//ページ2の設定
		private void setupPage2()
		{
			// Page 2 holds the main weapon, its finishing move, the sub weapon and accessories.
			this.setupMainWeapon();
			this.setupDeathBlow();
			this.setupSubWeapon();
			this.setupAccessories();
		}

		//ページ3の設定
		private void setupPage3()
		{
			this.setupLeaderSkill();
			this.setupActiveSkill();
		}

		//ドール経験値
		private void setupDollExp()
		{
			UILabel levelNow = this.dollLevelNowParent_.GetComponent<UILabel>();
			// Shows both the current level and the maximum level from the doll's Level object.
			levelNow.text = this.selectDoll_.level.level.ToString();
			UILabel levelMax = this.dollLevelMaxParent_.GetComponent<UILabel>();
			levelMax.text = this.selectDoll_.level.max.ToString();

			//経験値 次のレベルに必要な経験値を算出
			game.common.Level stutusLevel = this.selectDoll_.level;
			// calculateLevelToExperience returns the total experience at which a level starts. The
			// current level's start and the next level's start bound this level's progress.
			long currentLevelExperience = stutusLevel.calculateLevelToExperience( stutusLevel.level );
			long nowExp = stutusLevel.totalExperience;
			long nextLevelExperience = stutusLevel.calculateLevelToExperience( stutusLevel.level + 1 );
			long nextRequireExperience = nextLevelExperience - currentLevelExperience;

			UILabel expNext = this.dollExpNextParent_.GetComponent<UILabel>();
			// Remaining experience is the next level's start minus the total so far. Worked case:
			// with starts of 100 for level 5 and 250 for level 6 and a total of 160, the label
			// shows あと90.
			expNext.text = "あと" + (nextLevelExperience - nowExp);

			//経験値ゲージ
			if( this.expGauge_ == null )
			{	//初回呼び出し時はGaugeの初期化
				var uiSprite = this.dollGaugeSpriteParent_.GetComponent<UI2DSprite>();
				// The gauge is created only on the first call and then reused, so calling this
				// again only changes its rate.
				this.expGauge_ = new game.common.Gauge( uiSprite, uiSprite.width, 40f, 40f, false, false );
			}
			float setExpRate = 0f;
			// Below the maximum level the rate is progress within the current level. In the case
			// above that is (160 − 100) / (250 − 100) = 0.4.
			if( stutusLevel.level < stutusLevel.max )
			{	//最大レベルに達していなければ割合を算出
				float b = (float)nowExp -(float) currentLevelExperience;
				float a = (float)nextLevelExperience - (float)currentLevelExperience;
				setExpRate = b / a;
			}
			else
			{	//上記以外はゲージを100%に
				// At the maximum level the gauge is shown full and the division is skipped.
				setExpRate = 1;
			}
			
			// The rate is applied without animation, and then the UV width is set to 378 after it.
			this.expGauge_.setRateInstantly( setExpRate );
			game.common.ngui.UI2DSpriteModifier modifier = this.dollGaugeSpriteParent_.GetComponent<game.common.ngui.UI2DSpriteModifier>();
			Rect uv = modifier.uv;
			uv.width = 378f;
			modifier.uv = uv;
		}
		
		//装備可能武器タイプ
		private void setupWeaponTypeName()
		{
			WeaponParamSetter setter = new WeaponParamSetter ();
			// The label comes from the doll's weapon type id, not from its category id.
			setter.setupWeaponTypeNameLabel( this.dollWeaponTypeNameParent_,
				this.selectDoll_.data.weaponTypeId_);
		}
		
		//ドールステータス
		private void setupDollParam()
		{
			UILabel attackNow = this.dollAttackParent_.GetComponent<UILabel>();
			attackNow.text = this.selectDoll_.attack.ToString();
			UILabel hpNow = this.dollHPParent_.GetComponent<UILabel>();
			// HP shows maxHP rather than current HP.
			hpNow.text = this.selectDoll_.maxHP.ToString();
			UILabel speedNow = this.dollSpeedParent_.GetComponent<UILabel>();
			speedNow.text = this.selectDoll_.speed.ToString();
			UILabel healNow = this.dollHealParent_.GetComponent<UILabel>();
			healNow.text = this.selectDoll_.heal.ToString();
		}
		
		//装備武器　てて
		private void setupEquipWeaponIcon()
		{
			//てて武器
			var weapon = this.selectDoll_.weapon;
			
			// 体 ドールの場合、てて処理は行わない
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				// For doll ids 217 through 252 inclusive the weapon is treated as missing, so the
				// placeholder objects show even if the doll has a weapon. The same range check
				// appears in each weapon and skill setup method below.
				weapon = null;
			}
			// ーーーーーーーーーーー
			
			if(weapon != null){
				// Each slot has two sets of objects: one set for when a weapon is present and one
				// for when it is not. Exactly one set is active at a time.
				this.dollEquipWeaponIconParent_.SetActive(true);
				this.dollEquipWeaponNameParent_.SetActive(true);
				this.dollEquipNowTextParent_.SetActive(true);
				this.dollEquipWeaponIconNoneParent_.SetActive(false);
				this.dollEquipWeaponNameNoneParent_.SetActive(false);
				
				//装備武器アイコン
				var iconSetter = new WeaponIconSetter();
				// The icon map is built from a list that holds only this weapon, which is enough
				// for the single icon set up here.
				iconSetter.setupIconMap( new List<game.character.Weapon>(){ weapon  }, this.createSceneTexture2d);

				var equip = this.dollEquipWeaponIconParent_.GetComponent<WeaponIconParam>();
				// Reuses a WeaponIconParam if one is already on the object, so repeated setup does
				// not stack components.
				if(equip==  null)
				{
					equip = this.dollEquipWeaponIconParent_.AddComponent<WeaponIconParam>();
				}
				equip.id_ = 0;
				equip.weapon_ = weapon;
				// The icon carries the weapon only: no equipping doll and no check mark.
				equip.equipDoll_ = null;
				equip.isCheck_ = false;
				iconSetter.setup( this.dollEquipWeaponIconParent_, equip, true );

				//Depthの調整
				iconSetter.setupDepth( this.dollEquipWeaponIconParent_, 32 );
				
				//装備武器名
				UILabel weaponName = this.dollEquipWeaponNameParent_.GetComponent<UILabel>();
				// The label shows the weapon's master-data name.
				weaponName.text = weapon.data.name_;
				
			} else {
				// With no weapon, or for a doll in the id range, only the placeholder objects are
				// shown.
				this.dollEquipWeaponIconParent_.SetActive(false);
				this.dollEquipWeaponNameParent_.SetActive(false);
				this.dollEquipNowTextParent_.SetActive(false);
				this.dollEquipWeaponIconNoneParent_.SetActive(true);
				this.dollEquipWeaponNameNoneParent_.SetActive(true);
			}
		}
		
		//装備武器　メイン
		private void setupMainWeapon()
		{
			// The main weapon slot reads the same weapon property as page 1's equipped-weapon slot
			// and follows the same steps on its own objects.
			var weapon = this.selectDoll_.weapon;
			
			// 体 ドールの場合、てて処理は行わない
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				// The same doll id range as above forces the placeholder objects on.
				weapon = null;
			}
			// ーーーーーーーーーーー
			
			if(weapon != null){
				this.dollEquipWeaponMainIconParent_.SetActive(true);
				this.dollEquipWeaponMainNameParent_.SetActive(true);
				this.dollEquipWeaponMainIconNoneParent_.SetActive(false);
				this.dollEquipWeaponMainNameNoneParent_.SetActive(false);
				
				//装備武器アイコン
				var iconSetter = new WeaponIconSetter();
				iconSetter.setupIconMap( new List<game.character.Weapon>(){ weapon  }, this.createSceneTexture2d);

				// Reuses an existing parameter component, as in the page 1 slot.
				var equip = this.dollEquipWeaponMainIconParent_.GetComponent<WeaponIconParam>();
				if(equip==  null)
				{
					equip = this.dollEquipWeaponMainIconParent_.AddComponent<WeaponIconParam>();
				}
				equip.id_ = 0;
				equip.weapon_ = weapon;
				equip.equipDoll_ = null;
				equip.isCheck_ = false;
				// The depth set just below for this icon is 37, while the page 1 icon uses 32.
				iconSetter.setup( this.dollEquipWeaponMainIconParent_, equip, true );

				//Depthの調整
				iconSetter.setupDepth( this.dollEquipWeaponMainIconParent_, 37 );
				
				//装備武器名
				UILabel weaponName = this.dollEquipWeaponMainNameParent_.GetComponent<UILabel>();
				weaponName.text = weapon.data.name_;
			}else{
				this.dollEquipWeaponMainIconParent_.SetActive(false);
				this.dollEquipWeaponMainNameParent_.SetActive(false);
				this.dollEquipWeaponMainIconNoneParent_.SetActive(true);
				this.dollEquipWeaponMainNameNoneParent_.SetActive(true);
			}
		}
		
		//とどめ
		private void setupDeathBlow()
		{
			// The finishing move is taken from the main weapon's specialBlowId_.
			var weapon = this.selectDoll_.weapon;
			
			// 体 ドールの場合、てて処理は行わない
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				// The doll id range shows the placeholders here too.
				weapon = null;
			}
			// ーーーーーーーーーーー
			
			if(weapon != null){
				//とどめ
				int id = this.selectDoll_.weapon.data.specialBlowId_;
				game.data.SpecialBlowData sbData = null;
				// TryGetValue means an id missing from master data is handled the same way as
				// having no weapon: the placeholder objects are shown.
				if( game.data.MasterParam.instance().GetMasterSpecialBlowData().TryGetValue(id, out sbData))
				{
					this.dollEquipWeaponMainDeathBlowNameParent_.SetActive(true);
					this.dollEquipWeaponMainDeathBlowTextParent_.SetActive(true);
					this.dollEquipWeaponMainDeathBlowNameNoneParent_.SetActive(false);
					this.dollEquipWeaponMainDeathBlowTextNoneParent_.SetActive(false);
					UILabel deathBlowName = this.dollEquipWeaponMainDeathBlowNameParent_.GetComponent<UILabel>();
					// Both the name and the description text come from the same master-data
					// record.
					deathBlowName.text = sbData.name;
					UILabel deathBlowText = this.dollEquipWeaponMainDeathBlowTextParent_.GetComponent<UILabel>();
					deathBlowText.text = sbData.text;
				}else{
					// Shown when the weapon exists but its special move id has no master entry.
					this.dollEquipWeaponMainDeathBlowNameParent_.SetActive(false);
					this.dollEquipWeaponMainDeathBlowTextParent_.SetActive(false);
					this.dollEquipWeaponMainDeathBlowNameNoneParent_.SetActive(true);
					this.dollEquipWeaponMainDeathBlowTextNoneParent_.SetActive(true);
				}
			} else {
				// Shown when there is no weapon or the doll id is in the range.
				this.dollEquipWeaponMainDeathBlowNameParent_.SetActive(false);
				this.dollEquipWeaponMainDeathBlowTextParent_.SetActive(false);
				this.dollEquipWeaponMainDeathBlowNameNoneParent_.SetActive(true);
				this.dollEquipWeaponMainDeathBlowTextNoneParent_.SetActive(true);
			}
		}
		
		//装備武器　サブ
		private void setupSubWeapon()
		{
			// Same steps as the main weapon, but reading weaponSub and using the sub slot's
			// objects.
			var weapon = this.selectDoll_.weaponSub;
			
			// 体 ドールの場合、てて処理は行わない
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				// The doll id range hides the sub weapon as well.
				weapon = null;
			}
			// ーーーーーーーーーーー
			
			if(weapon != null){
				this.dollEquipWeaponSubIconParent_.SetActive(true);
				this.dollEquipWeaponSubNameParent_.SetActive(true);
				this.dollEquipWeaponSubIconNoneParent_.SetActive(false);
				this.dollEquipWeaponSubNameNoneParent_.SetActive(false);
				
				//装備武器アイコン
				var iconSetter = new WeaponIconSetter();
				iconSetter.setupIconMap( new List<game.character.Weapon>(){ weapon  }, this.createSceneTexture2d);

				var equip = this.dollEquipWeaponSubIconParent_.GetComponent<WeaponIconParam>();
				if(equip==  null)
				{
					equip = this.dollEquipWeaponSubIconParent_.AddComponent<WeaponIconParam>();
				}
				equip.id_ = 0;
				equip.weapon_ = weapon;
				equip.equipDoll_ = null;
				equip.isCheck_ = false;
				iconSetter.setup( this.dollEquipWeaponSubIconParent_, equip, true );

				//Depthの調整
				iconSetter.setupDepth( this.dollEquipWeaponSubIconParent_, 37 );
				
				//装備武器名
				UILabel weaponName = this.dollEquipWeaponSubNameParent_.GetComponent<UILabel>();
				weaponName.text = weapon.data.name_;
			}else{
				this.dollEquipWeaponSubIconParent_.SetActive(false);
				this.dollEquipWeaponSubNameParent_.SetActive(false);
				this.dollEquipWeaponSubIconNoneParent_.SetActive(true);
				this.dollEquipWeaponSubNameNoneParent_.SetActive(true);
			}
		}
		
		//アクセサリ
		private void setupAccessories()
		{
		}

		//リーダースキル
		private void setupLeaderSkill()
		{
			// 体 ドールの場合、てて処理は行わない
			bool flg = false;
			// Dolls with ids 217 through 252 show a dash instead of skill data.
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				flg = true;
			}
			// ーーーーーーーーーーー
			
			if( flg==false ){
				int id = this.selectDoll_.data.passiveSkillId_;
				// Uses a direct index lookup instead of TryGetValue, so this step relies on
				// passiveSkillId_ being present in the master data.
				game.data.PassiveSkillData psData = game.data.MasterParam.instance().GetMasterPassiveSkillData()[id];
				UILabel leaderSkillName = this.dollLeaderSkillNameParent_.GetComponent<UILabel>();
				leaderSkillName.text = psData.name;
				UILabel leaderSkillText = this.dollLeaderSkillTextParent_.GetComponent<UILabel>();
				leaderSkillText.text = psData.text;
			}else{
				UILabel leaderSkillName = this.dollLeaderSkillNameParent_.GetComponent<UILabel>();
				// A dash fills both the name and the text, so no label keeps an earlier doll's
				// skill.
				leaderSkillName.text = "-";
				UILabel leaderSkillText = this.dollLeaderSkillTextParent_.GetComponent<UILabel>();
				leaderSkillText.text = "-";
			}
		}

		//戦闘用スキル
		private void setupActiveSkill()
		{
			// 体 ドールの場合、てて処理は行わない
			bool flg = false;
			// Same id range check as setupLeaderSkill.
			if( ( this.selectDoll_.data.id_ >= 217 ) &&
			    ( this.selectDoll_.data.id_ <= 252 ) ){
				flg = true;
			}
			// ーーーーーーーーーーー
			
			if( flg==false ){
				int id = this.selectDoll_.data.activeSkillId_;
				// Also a direct index lookup, so activeSkillId_ must exist in the active skill
				// master data.
				game.data.ActiveSkillData asData = game.data.MasterParam.instance().GetMasterActiveSkillData()[id];
				UILabel battleSkillName = this.dollActiveSkillNameParent_.GetComponent<UILabel>();
				battleSkillName.text = asData.name;
				UILabel battleSkillText = this.dollActiveSkillTextParent_.GetComponent<UILabel>();
				battleSkillText.text = asData.text;
				UILabel battleSkillCost = this.dollActiveSkillCostParent_.GetComponent<UILabel>();
				// Shows the skill's conditionCost as its cost.
				battleSkillCost.text = asData.conditionCost.ToString();
			}else{
				// All three labels get a dash for dolls in the range.
				UILabel battleSkillName = this.dollActiveSkillNameParent_.GetComponent<UILabel>();
				battleSkillName.text = "-";
				UILabel battleSkillText = this.dollActiveSkillTextParent_.GetComponent<UILabel>();
				battleSkillText.text = "-";
				UILabel battleSkillCost = this.dollActiveSkillCostParent_.GetComponent<UILabel>();
				battleSkillCost.text = "-";
			}
		}

		//カジタマのあらすじ
		private void setupStoryPage()
		{
			// The story page text comes straight from the doll's data text.
			UILabel storyLabel =this.dollStoryLabelParent_.GetComponent<UILabel>();
			storyLabel.text = this.selectDoll_.data.text_;
		}
		
		/// <summary>
		/// 戻るボタン押下時のコールバック処理を登録
		/// </summary>
		/// <param name="callback">押下時のコールバック。</param>
		public void setCallbackBack(Action callback)
		{
			// Only one callback is kept; a later call replaces the earlier one, and it is read
			// only when back is pressed.
			this.callbackBack_ = callback;
		}
	}
}
