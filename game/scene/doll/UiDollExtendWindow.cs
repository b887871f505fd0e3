/*
 * Plays a dialog that shows a doll's extension upgrade. The caller passes the already upgraded
 * doll and the amount added to play, which hides the UI and starts the wait coroutine. wait fills
 * the labels through initialize, fades the dialog in and preloads two SpriteStudio animations. It
 * then slides two copies of the doll's cut-in image together and swaps to a centre image and a
 * growing effect with sounds. Pressing back runs the callback given to setCallbackBack and then
 * destroys the scene object; onDestroy unloads the preloaded animations.
 */
namespace game.scene.doll
{
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;

	using game.character;
	using game.common;
	using game.common.delivery;
	using game.common.signal;
	using game.common.spritestudio;
	using game.data;
	using game.scene.loading;
	using game.scene.loader;
	using game.scene.main;
	using game.util;

	using Color = UnityEngine.Color;

	public class UiDollExtendWindow : SceneBase<UiDollExtendWindow>
	{
		/// <summary>
		/// Scene name used to open this window and to find it by name.
		/// </summary>
		public static readonly SceneName moniker =
			(SceneName)"ui_doll_extend_win";

		private game.common.Gauge expGauge_;
		private game.character.Kajitama selectDoll_;
		private int addExtend_;
		private int pageIndex_;
		private bool storyFlg_;
		private bool charaFlg_;
		private System.Action callbackBack_;

		private Texture2D texture_;
		private GameObject left_;
		private GameObject right_;
		private GameObject center_;
		private GameObject effect_;

		/// <summary>
		/// Returns false, so this dialog does not require the resident scene; onStart also hides
		/// the resident UI.
		/// </summary>
		protected override bool isRequireResident
		{
			get {
				return(false);
			}
		}

		/// <summary>
		/// Sets dialog depth on the NGUI root and clears isAnimatedDialog_; the fade-in itself is
		/// started later by wait.
		/// </summary>
		protected override void onStart(Parcels parcels) {
			UiResidentScene.hide(false);

			DialogDepthSetter depthSetter = new DialogDepthSetter();
			depthSetter.setup(ngui);

			isAnimatedDialog_ = false;
		}

		protected override void onUpdate()
		{

		}

		protected override void onLeave()
		{
		}

		/// <summary>
		/// Unloads both SpriteStudio animations by the same names that wait preloads, so the two
		/// lists must stay in step.
		/// </summary>
		protected override void onDestroy()
		{
			Object.Destroy(texture_);
			spritestudio.unload("sp_set_sp_set_ssa");
			spritestudio.unload("sp_set_sp_set_another_ssa");
		}

		/// <summary>
		/// kajitama must already carry the new extension, because initialize finds the old stats by
		/// subtracting addExtend. The UI stays hidden until wait has filled it in.
		/// </summary>
		public void play(game.character.Kajitama kajitama, int addExtend)
		{
			this.ngui.gameObject.SetActive(false);

			selectDoll_ = kajitama;
			addExtend_ = addExtend;
			this.StartCoroutine(this.wait());
		}

		public void initialize()
		{
			// Every label and sprite is found by child name under LeftTop, so a renamed prefab
			// node makes FindChild return null and the next call throw.
			Transform trans = ngui.transform.FindChild("LeftTop");
			UILabel dataNameNum = trans.FindChild("name").transform.FindChild("doll_name").GetComponent<UILabel>();
			dataNameNum.text = selectDoll_.getName();

			// Builds the cut-in asset name from the master id padded to four digits, e.g. id 12
			// gives doll_0012_cutin.
			string speciesName = "doll_" + string.Format("{0:0000}", selectDoll_.data.id_) + "_cutin";
			UI2DSprite image_0001 = trans.FindChild("chara").FindChild("real_center").GetComponent<UI2DSprite>();
			UI2DSprite image_0002 = trans.FindChild("chara").FindChild("real_left").GetComponent<UI2DSprite>();
			UI2DSprite image_0003 = trans.FindChild("chara").FindChild("real_right").GetComponent<UI2DSprite>();
			UI2DSprite image_0004 = trans.FindChild("chara").FindChild("real_effect").GetComponent<UI2DSprite>();

			// One sprite is shared by all four images; their objects are kept so wait can animate
			// them.
			Sprite sprite = createTexAndSprite(1024, speciesName, new Rect(0, 0, 512, 512));
			image_0001.sprite2D = sprite;
			image_0002.sprite2D = sprite;
			image_0003.sprite2D = sprite;
			image_0004.sprite2D = sprite;
			left_ = image_0002.gameObject;
			right_ = image_0003.gameObject;
			center_ = image_0001.gameObject;
			effect_ = image_0004.gameObject;

			// dataAfter keeps the current extension and dataBefore has addExtend_ taken off. For
			// example, extend 3 with addExtend_ 2 gives a before-state at extend 1, so each stat
			// row shows old then new.
			Kajitama dataBefore = new game.character.Kajitama(selectDoll_);
			Kajitama dataAfter = new game.character.Kajitama(selectDoll_);

			dataBefore.extend -= addExtend_;

			Transform status_attackTrans = trans.FindChild("attack");
			UILabel attackNumL = status_attackTrans.FindChild("attack_num").GetComponent<UILabel>();
			UILabel attackNumR = status_attackTrans.FindChild("attack_num_affter").GetComponent<UILabel>();
			attackNumL.text = dataBefore.attack.ToString();
			attackNumR.text = dataAfter.attack.ToString();

			Transform status_speedTrans = trans.FindChild("speed");
			UILabel speedNumL = status_speedTrans.FindChild("speed_num").GetComponent<UILabel>();
			UILabel speedNumR = status_speedTrans.FindChild("speed_num_affter").GetComponent<UILabel>();
			speedNumL.text = dataBefore.speed.ToString();
			speedNumR.text = dataAfter.speed.ToString();

			Transform status_hpTrans = trans.FindChild("hp");
			UILabel hpNumL = status_hpTrans.FindChild("hp_num").GetComponent<UILabel>();
			UILabel hpNumR = status_hpTrans.FindChild("hp_num_affter").GetComponent<UILabel>();
			hpNumL.text = dataBefore.maxHP.ToString();
			hpNumR.text = dataAfter.maxHP.ToString();

			Transform status_recoveryTrans = trans.FindChild("recovery");
			UILabel recoveryNumL = status_recoveryTrans.FindChild("recovery_num").GetComponent<UILabel>();
			UILabel recoveryNumR = status_recoveryTrans.FindChild("recovery_num_affter").GetComponent<UILabel>();
			recoveryNumL.text = dataBefore.heal.ToString();
			recoveryNumR.text = dataAfter.heal.ToString();

			Transform status_expTrans = trans.FindChild("exp");
			UILabel expLv = status_expTrans.FindChild("lv_num").GetComponent<UILabel>();
			expLv.text = dataAfter.level.level.ToString();
			UILabel expLvMax = status_expTrans.FindChild("lv_num_max").GetComponent<UILabel>();
			expLvMax.text = dataAfter.level.max.ToString();
			UILabel expNum = status_expTrans.FindChild("exp_num").GetComponent<UILabel>();
			// Experience is shown relative to the current level. With level start 1000, next level
			// 1500 and total 1200, progress is 200 of 500, the label shows 300 remaining and the
			// gauge rate is 0.4.
			long expLvMin = dataAfter.level.calculateLevelToExperience(dataAfter.level.level);
			long expPresent = dataAfter.level.totalExperience;
			float expPerformanceMin = expPresent - expLvMin;
			long expLvMax2 = dataAfter.level.calculateLevelToExperience(dataAfter.level.level + 1);
			float expPerformanceMax = expLvMax2 - expLvMin;
			expNum.text = "あと" + (expPerformanceMax - expPerformanceMin).ToString();
			UI2DSprite expBar = status_expTrans.FindChild("bar_exp").GetComponent<UI2DSprite>();
			Gauge expGauge = new Gauge(expBar, 378, 1, 1, false, false);
			expGauge.setRateInstantly((float)expPerformanceMin / expPerformanceMax);
			expGauge.update();

			GameObject weaponCategory = trans.FindChild("panel_fire").gameObject;
			WeaponParamSetter weaponParamSetter = new WeaponParamSetter();
			weaponParamSetter.setupWeaponCategorySprite(weaponCategory, dataAfter.data.weaponCategoryId_);

			GameObject rare = weaponCategory.transform.FindChild("txt_n").gameObject;
			RareSpriteSetter rareSetter = new RareSpriteSetter();
			rareSetter.setupRare(rare, dataAfter.data.rare_);
		}

		/// <summary>
		/// initialize runs while the connecting indicator is up, and one frame passes before the UI
		/// is shown. The effects start only after both animations have loaded, because playEffect
		/// is given their names.
		/// </summary>
		private IEnumerator wait()
		{
			Loading.showConnecting();
			initialize();
			yield return new WaitForEndOfFrame();
			Loading.hide();
			ngui.gameObject.SetActive(true);

			this.isDialogFade = false;
			yield return this.StartCoroutine(this.sceneDialogFadeIn());

			List<AsyncLoader.Information> targets = new List<AsyncLoader.Information>();
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath("sp_set_sp_set_ssa"), typeof(SsAnimation), true));
			targets.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath("sp_set_sp_set_another_ssa"), typeof(SsAnimation), true));

			// Polls once per frame until the loadAsync completion callback sets the flag.
			bool isPreloadEnd = false;
			this.loadAsync(
				targets,
				() => {
				isPreloadEnd = true;
			});
			while (!isPreloadEnd) {
				yield return new WaitForEndOfFrame();
			}
			left_.SetActive(true);
			right_.SetActive(true);

			UI2DSprite leftPanel = left_.GetComponent<UI2DSprite>();
			UI2DSprite rightPanel = right_.GetComponent<UI2DSprite>();

			float kTime = 0.50f;
			float time = kTime;

			// Both side images start transparent, 200 units to either side of the left image's
			// position. Over kTime (0.5 s) they fade up and move inward together as the eased
			// value t grows, reaching that position when t is 1.
			leftPanel.alpha = 0;
			rightPanel.alpha = 0;
			Vector3 position = leftPanel.transform.localPosition;
			leftPanel.transform.localPosition = new Vector3(position.x - 200.0f, position.y, position.z);
			rightPanel.transform.localPosition = new Vector3(position.x + 200.0f, position.y, position.z);

			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				leftPanel.alpha = t;
				rightPanel.alpha = t;
				leftPanel.transform.localPosition = new Vector3(position.x + (-200.0f * (1.0f - t)), position.y, position.z);
				rightPanel.transform.localPosition = new Vector3(position.x + (200.0f * (1.0f - t)), position.y, position.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			// When the slide ends, the side copies are hidden and the centre image and effect take
			// over.
			left_.SetActive(false);
			right_.SetActive(false);
			center_.SetActive(true);
			effect_.SetActive(true);

			playEffect(effect_.transform.parent.gameObject, "sp_set_sp_set_ssa", new Vector2(329, -417), 1);
			// The second effect is scaled by 1.5 and flipped vertically by the negative y scale.
			SsSprite effect = playEffect(effect_.transform.parent.gameObject, "sp_set_sp_set_another_ssa", new Vector2(299, -455), 1);
			effect.transform.localScale = new Vector3(1.5f, -1.5f, 1);

			// 効果音再生
			this.StartCoroutine(
				this.waitSignal(
					new SecondsSignal(0.1f),
					() => {
						this.playMetaSe("se_0050", true);
						this.playMetaSe("sse_0024", true);
						this.playMetaSe("sse_0025", true);
					}
				)
			);

			// The effect image fades as 1 - t while its scale blends toward twice the start, so
			// one eased value drives both changes; the sounds above run in their own coroutine
			// after 0.1 s.
			UI2DSprite effectPanel = effect_.GetComponent<UI2DSprite>();
			Vector3 startScale = effectPanel.transform.localScale;
			Vector3 endScale = effectPanel.transform.localScale * 2;
			time = 0.6f;

			while (time > 0) {
				float t = Easing.ease(Easing.time(time, kTime));
				effectPanel.alpha = 1.0f - t;
				effectPanel.transform.localScale = (startScale * (1.0f - t)) + (endScale * t);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			effect_.SetActive(false);
		}

		/// <summary>
		/// Cycles pageIndex_ through 0, 1 and 2, then back to 0.
		/// </summary>
		public void onChangeButtonPressed()
		{
			pageIndex_++;
			if (pageIndex_ > 2) {
				pageIndex_ = 0;
			}
		}

		/// <summary>
		/// The callback runs before the scene object is removed and destroyed.
		/// </summary>
		public void onBackButtonPressed()
		{
			if (callbackBack_ != null) {
				callbackBack_();
			}
			removeDestroySceneObject();
			destroySceneObject();
		}

		public void setCallbackBack(System.Action callback)
		{
			callbackBack_ = callback;
		}
	}
}
