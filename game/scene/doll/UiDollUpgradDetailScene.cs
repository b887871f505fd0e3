/*
 * Shows one selected doll (a Kajitama) with its level, experience gauge and stats, lets the player
 * spend a list of material dolls on it, and plays an animated sequence of the experience gained.
 * onStart reads the doll and material ids from parcels, and init builds the labels, picks the
 * layout with or without materials and preloads the SpriteStudio animations. Confirming an upgrade
 * sends a reinforce request; resultUpgrad then applies money, removes the consumed dolls and runs
 * the setupProduction coroutine, which steps the gauge through each level gained. isConnecting_
 * blocks the back, upgrade and material-icon handlers, skipFlg_ lets the skip button cut the
 * animation short, and upgradExp_ keeps the server's total experience so a skip or leaving the
 * scene can jump straight to the final state.
 */
namespace game.scene.doll
{
	using dialog;
	using game.character;
	using game.common;
	using game.common.delivery;
	using game.common.language;
	using game.common.ngui;
	using game.common.signal;
	using game.common.spritestudio;
	using game.data;
	using game.net;
	using game.net.api;
	using game.save;
	using game.scene.loader;
	using game.scene.loading;
	using game.scene.main;
	using game.util;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	using Math = System.Math;
	using Random = UnityEngine.Random;

	public class UiDollUpgradDetailScene : SceneBase<UiDollUpgradDetailScene>
	{
		public static readonly SceneName moniker = "ui_doll_upgrad_detail";

		protected override bool isRequireResident
		{
			get
			{
				return true;
			}
		}

		protected override string bgm
		{
			get
			{
				return "coach";
			}
		}

		/// <summary>
		/// When parcels are present, both "selectDoll" and "selectDollIdList" are read, with an
		/// empty array passed as the fallback for the id list; checkDollIdList_ is therefore a
		/// list, possibly empty, on every path. In dialog mode the panel starts at alpha 0 and init
		/// runs inside onStartDialog before the fade-in.
		/// </summary>
		protected override void onStart(Parcels parcels)
		{
			if (parcels != null)
			{
				Parcel dollParcel = parcels.get("selectDoll");
				selectDoll_ = dollParcel.obtain<Kajitama>();
				Parcel idListParcel = parcels.get("selectDollIdList");
				checkDollIdList_ = new List<long>(idListParcel.obtain<long[]>(new long[0]));
			}
			else
			{
				checkDollIdList_ = new List<long>();
			}

			if (isDialog_)
			{
				isAnimatedDialog_ = false;
				isNotScaling = true;
				ngui.GetComponent<UIPanel>().alpha = 0f;
				StartCoroutine(onStartDialog(init));
			}
			else
			{
				init();
			}
		}

		/// <summary>
		/// Hides the doll list scene's object while this dialog is up and runs finishFunc (init) at
		/// once. It then waits one end of frame plus 0.1 s before fading in, so the labels and
		/// sprites are already built when the panel becomes visible.
		/// </summary>
		private IEnumerator onStartDialog(Action finishFunc)
		{
			if (SceneBase<UiDollListScene>.instance() != null)
			{
				SceneBase<UiDollListScene>.instance().gameObject.SetActive(false);
			}
			if (finishFunc != null)
			{
				finishFunc();
			}
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(0.1f);
			yield return StartCoroutine(sceneDialogFadeIn());
		}

		/// <summary>
		/// Advances the main gauge animation each frame and keeps the sprite's UV width in step
		/// with it; 378 is the full width, so a rate of 0.5 gives 189.
		/// </summary>
		protected override void onUpdate()
		{
			if (expGauge_ != null)
			{
				expGauge_.update();
				Rect uv = expModifier_.uv;
				uv.width = 378f * expGauge_.rate;
				expModifier_.uv = uv;
			}
		}

		/// <summary>
		/// isBack_ is set only on the dialog back path, which has already called reset. A nonzero
		/// upgradExp_ means a server result is held, so setupProductionSkip writes it into the doll
		/// even when the animation was still running.
		/// </summary>
		protected override void onLeave()
		{
			if (!isBack_)
			{
				reset();
			}
			if (upgradExp_ > 0L)
			{
				setupProductionSkip(null);
			}
		}

		/// <summary>
		/// Index 0 of ssSpriteList_ is the base character sprite, because createSS creates it
		/// first. Releases the "upgrad" texture slot, the preloaded character motion and each
		/// production animation that setupSpriteStudio loaded.
		/// </summary>
		private void reset()
		{
			if (ssSpriteList_ != null && ssSpriteList_[0] != null)
			{
				ssSpriteList_[0].gameObject.SetActive(false);
			}
			TextureHolder.instance().remove("upgrad", true);
			string motion = baseDoll_.getFlatMotion();
			PreloadHolder.remove(motion);
			if (ssProductionName_ != null)
			{
				foreach (string productionName in ssProductionName_)
				{
					spritestudio.unload(productionName);
				}
			}
		}

		/// <summary>
		/// In dialog mode it re-activates the list scene hidden by onStartDialog, hands the doll to
		/// the weapon equip window and destroys this scene object. Otherwise it returns to the list
		/// scene with a fade. Both paths pass the selected doll along.
		/// </summary>
		public void onBackButtonPressed()
		{
			if (isConnecting_)
			{
				return;
			}
			reset();
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<Kajitama>("selectDoll", selectDoll_));
			if (isDialog_)
			{
				isBack_ = true;
				SceneBase<UiDollListScene>.instance().gameObject.SetActive(true);
				delivery(UiDollWeaponEquipWindow.moniker, parcels);
				switchDialog(UiDollWeaponEquipWindow.moniker);
				removeDestroySceneObject();
				destroySceneObject();
			}
			else
			{
				delivery(UiDollListScene.moniker, parcels);
				changeSceneFade(UiDollListScene.moniker);
			}
		}

		public void onUpgradButtonPressed()
		{
			if (isConnecting_)
			{
				return;
			}
			// The confirm window is located by its scene name after it opens. Yes plays a sound
			// and starts the request; No leaves the scene unchanged.
			openDialog(UiDollMixconfWindow.moniker, () =>
			{
				GameObject windowObject = GameObject.Find(UiDollMixconfWindow.moniker.name);
				UiDollMixconfWindow window = windowObject.GetComponent<UiDollMixconfWindow>();
				window.setCallBackYes(() =>
				{
					playMetaSe("sse_0041", true);
					setupConnectUpgrad();
				});
				window.setCallBackNo(() =>
				{
				});
			});
		}

		/// <summary>
		/// The current selection is passed to the material select scene. The id list is added only
		/// when it is non-empty, which matches the empty fallback in onStart.
		/// </summary>
		public void onCostDollIconButtonPressed()
		{
			if (isConnecting_)
			{
				return;
			}
			Parcels parcels = new Parcels();
			parcels.add(Parcel.create<Kajitama>("selectDoll", selectDoll_));
			if (checkDollIdList_.Count > 0)
			{
				parcels.add(Parcel.create<long[]>("selectDollIdList", checkDollIdList_.ToArray()));
			}
			delivery(UiDollSozaiSelectScene.moniker, parcels);
			changeScene(UiDollSozaiSelectScene.moniker, false);
		}

		/// <summary>
		/// Only raises the flag; waitPlayingAnime stops waiting on it, and setupProduction checks
		/// it after each wait.
		/// </summary>
		public void onProductionSkipButtonPressed()
		{
			UnityEngine.Debug.Log("skip");
			skipFlg_ = true;
		}

		/// <summary>
		/// setupDollData must run first, because it creates the gauges that setupDollExpGet reads
		/// through expGauge_.rate. Resetting upgradExp_ to 0 stops onLeave from applying an old
		/// result.
		/// </summary>
		private void init()
		{
			isConnecting_ = false;
			setupDollData();
			if (checkDollIdList_.Count > 0)
			{
				setupEnableCostDoll();
			}
			else
			{
				setupDisableCostDoll();
			}
			setupSpriteStudio();
			productionSkipButtonParent_.SetActive(false);
			skipFlg_ = false;
			upgradExp_ = 0L;
		}

		/// <summary>
		/// The request starts one frame later. isConnecting_ stays true until the animation
		/// finishes or an error arrives. On error, the indicator is removed only after a
		/// WaitLoadLevelSignal, and then the error dialog opens.
		/// </summary>
		private void setupConnectUpgrad()
		{
			StartCoroutine(waitSignal(new FrameSignal(1), () =>
			{
				Loading.showConnecting();
				isConnecting_ = true;
				connectUpgrad(
					(Dictionary<string, object> result) =>
					{
						resultUpgrad(result, onUpgradResultFinished);
					},
					(string error) =>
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
		/// Each material id is resolved to its Kajitama from the player's doll list; List.Find
		/// yields null for an id that is no longer in that list. On success the "reinforce" entry
		/// of the unit's result is passed on. On failure the HTTP code is mapped through
		/// Unit.getErrorData, falling back to Language.text(8).
		/// </summary>
		private void connectUpgrad(Action<Dictionary<string, object>> resultFunc, Action<string> errorFunc)
		{
			WebAPI api = new WebAPI();
			Unit unit = new Unit(api);
			long baseDollId = selectDoll_.id;
			List<Kajitama> materialDolls = new List<Kajitama>();
			foreach (long checkId in checkDollIdList_)
			{
				long dollId = checkId;
				Kajitama doll = PlayerParam.instance().GetDolls().Find((Kajitama o) => o.id == dollId);
				materialDolls.Add(doll);
			}
			unit.reinforce(baseDollId, materialDolls);
			api.connect(Constant.Net.kAPIURL, null,
				(int code, Dictionary<string, object> result, byte[] raw) =>
				{
					if (resultFunc != null)
					{
						resultFunc(unit.result("reinforce"));
					}
				},
				(int code, string error, Dictionary<string, object> result) =>
				{
					string message = string.Empty;
					if (Unit.getErrorData.ContainsKey(code))
					{
						message = Unit.getErrorData[code];
					}
					else
					{
						message = Language.text(8);
					}
					if (errorFunc != null)
					{
						errorFunc(message);
					}
				});
		}

		/// <summary>
		/// "exp" is the doll's new total experience and "m" the player's new money; both are
		/// unboxed directly as long. Each consumed doll is removed from the new-content save data
		/// and from the player's doll list, and the save data is written once after the loop. The
		/// material icons and raw effects stay on screen until setupProduction destroys them.
		/// </summary>
		private void resultUpgrad(Dictionary<string, object> result, Action finishFunc)
		{
			upgradExp_ = (long)result["exp"];
			long money = (long)result["m"];
			Dictionary<string, object> moneyData = new Dictionary<string, object>();
			moneyData.Add("money", money);
			PlayerParam.instance().setMoney(moneyData);
			SceneBase<UiResidentScene>.instance().updateMoneyNum();

			NewContentSaveData saveData = ISingleton<NewContentSaveData>.instance();
			foreach (long checkId in checkDollIdList_)
			{
				long dollId = checkId;
				saveData.removeUnit(dollId);
				Kajitama doll = PlayerParam.instance().GetDolls().Find((Kajitama o) => o.id == dollId);
				PlayerParam.instance().GetDolls().Remove(doll);
			}
			checkDollIdList_.Clear();
			saveData.save();

			string tag = GameObjectLoader.kTagDoll;
			GameObjectLoader.getMasterParent(tag).IsSetting_ = false;
			setupDisableCostDoll();
			if (finishFunc != null)
			{
				finishFunc();
			}
			// When the animation ends, connections are allowed again. A doll that has reached its
			// max level leaves this scene automatically, since nothing more can be added to it.
			StartCoroutine(setupProduction(() =>
			{
				isConnecting_ = false;
				if (selectDoll_.level.level == selectDoll_.level.max)
				{
					onBackButtonPressed();
				}
			}));
		}

		private void setupDollData()
		{
			UILabel nameLabel = dollNameParent_.GetComponent<UILabel>();
			nameLabel.text = selectDoll_.getName();
			WeaponParamSetter weaponSetter = new WeaponParamSetter();
			weaponSetter.setupWeaponCategorySprite(dollCategoryParent_, selectDoll_.data.weaponCategoryId_);
			RareSpriteSetter rareSetter = new RareSpriteSetter();
			rareSetter.setupRare(dollRareParent_, selectDoll_.data.rare_);
			setupDollLevelAndExp();
		}

		/// <summary>
		/// Experience values are cumulative thresholds. Example: threshold(level) = 100,
		/// threshold(level + 1) = 250 and total = 160 give a remaining label of 90 and a rate of
		/// (160 - 100) / (250 - 100) = 0.4, so the UV width is 151.2. At max level the gauge is
		/// simply full.
		/// </summary>
		private void setupDollLevelAndExp()
		{
			UILabel levelNowLabel = dollLevelNowParent_.GetComponent<UILabel>();
			levelNowLabel.text = selectDoll_.level.level.ToString();
			UILabel levelMaxLabel = dollLevelMaxParent_.GetComponent<UILabel>();
			levelMaxLabel.text = selectDoll_.level.max.ToString();

			Level level = selectDoll_.level;
			long expBefore = level.calculateLevelToExperience(level.level);
			long expNow = level.totalExperience;
			long expAfter = level.calculateLevelToExperience(level.level + 1);
			UILabel expNextLabel = dollExpNextParent_.GetComponent<UILabel>();
			expNextLabel.text = "あと" + (expAfter - expNow);

			// Gauges are created only on the first call, so the repeated refreshes during the
			// animation reuse the same objects.
			if (expGauge_ == null)
			{
				UI2DSprite gaugeSprite = dollGaugeSpriteParent_.GetComponent<UI2DSprite>();
				expGauge_ = new Gauge(gaugeSprite, gaugeSprite.width, 4f, 8f, false, false);
				expModifier_ = dollGaugeSpriteParent_.GetComponent<UI2DSpriteModifier>();
				UI2DSprite addSprite = dollGaugeAddSpriteParent_.GetComponent<UI2DSprite>();
				expGaugeAdd_ = new Gauge(addSprite, addSprite.width, 40f, 40f, false, false);
				expAddModifier_ = dollGaugeAddSpriteParent_.GetComponent<UI2DSpriteModifier>();
				UI2DSprite addEffectSprite = dollGaugeAddEffectSpriteParent_.GetComponent<UI2DSprite>();
				expGaugeAddEffect_ = new Gauge(addEffectSprite, addEffectSprite.width, 40f, 40f, false, false);
				expAddEffectModifier_ = dollGaugeAddEffectSpriteParent_.GetComponent<UI2DSpriteModifier>();
			}

			float rate = 0f;
			if (level.level < level.max)
			{
				float gained = (float)expNow - (float)expBefore;
				float needed = (float)expAfter - (float)expBefore;
				rate = gained / needed;
			}
			else
			{
				rate = 1f;
			}
			expGauge_.setRateInstantly(rate);
			Rect uv = expModifier_.uv;
			uv.width = 378f * rate;
			expModifier_.uv = uv;

			// Both preview gauges are emptied here; setupDollExpGet fills them again when
			// materials are selected.
			expGaugeAdd_.setRateInstantly(0f);
			Rect addUv = expAddModifier_.uv;
			addUv.width = 0f;
			expAddModifier_.uv = addUv;

			expGaugeAddEffect_.setRateInstantly(0f);
			Rect addEffectUv = expAddEffectModifier_.uv;
			addEffectUv.width = 0f;
			expAddEffectModifier_.uv = addEffectUv;
		}

		/// <summary>
		/// The coin cost must be computed before setupNeedCoinParent shows it. The upgrade button
		/// is disabled when the player's money is below that cost.
		/// </summary>
		private void setupEnableCostDoll()
		{
			foreach (GameObject parent in enableCostDollParentList_)
			{
				parent.SetActive(true);
			}
			foreach (GameObject parent in disableCostDollParentList_)
			{
				parent.SetActive(false);
			}
			needValue_ = Calculation.getUpgradDollCoin(selectDoll_, checkDollIdList_);
			setupCostDollIconAll();
			setupDollExpGet();
			setupNeedCoinParent();
			if (PlayerParam.instance().GetMoney() < needValue_)
			{
				setupUpgradButton(false);
			}
		}

		/// <summary>
		/// With no materials, the stat panel shows instead of the preview, and upgrading is always
		/// disabled.
		/// </summary>
		private void setupDisableCostDoll()
		{
			foreach (GameObject parent in enableCostDollParentList_)
			{
				parent.SetActive(false);
			}
			foreach (GameObject parent in disableCostDollParentList_)
			{
				parent.SetActive(true);
			}
			setupDollAttack();
			setupDollHP();
			setupDollSpeed();
			setupDollHeal();
			setupDollPassiveSkill();
			setupDollActiveSkill();
			setupUpgradButton(false);
		}

		/// <summary>
		/// One icon per material id goes into slot i of costDollIconParentList_, so there must be
		/// at least as many slots as ids. The button and collider are turned off, which makes the
		/// icons display-only. id_ holds the slot index, not the doll id.
		/// </summary>
		private void setupCostDollIconAll()
		{
			DollIconSetter iconSetter = new DollIconSetter();
			iconSetter.setupIconMap(new Func<int, string, string, Texture2D>(createSceneTexture2d));
			costDollIconList_ = new List<GameObject>();
			int count = checkDollIdList_.Count;
			for (int i = 0; i < count; i++)
			{
				GameObject icon = Instantiate(dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				icon.layer = costDollIconParentList_[i].layer;
				icon.transform.parent = costDollIconParentList_[i].transform;
				icon.transform.localPosition = Vector3.zero;
				icon.transform.localScale = Vector3.one;
				costDollIconList_.Add(icon);

				UIButton button = icon.GetComponent<UIButton>();
				button.enabled = false;
				BoxCollider boxCollider = icon.GetComponent<BoxCollider>();
				boxCollider.enabled = false;

				long dollId = checkDollIdList_[i];
				Kajitama doll = PlayerParam.instance().GetDolls().Find((Kajitama o) => o.id == dollId);
				DollIconParam iconParam = icon.GetComponent<DollIconParam>();
				if (iconParam == null)
				{
					iconParam = icon.AddComponent<DollIconParam>();
				}
				iconParam.id_ = i;
				iconParam.doll_ = doll;
				iconParam.isEquip_ = false;
				iconParam.isCheck_ = false;
				iconSetter.setup(icon, iconParam, false, true);
				iconSetter.setupDepth(icon, 20);
			}
		}

		/// <summary>
		/// The preview is measured against the current level's span only and is clamped so that
		/// current fill plus preview never passes 1. Example: current rate 0.4, span 150 and expGet
		/// 120 give 0.8, clamped to 0.6. The UV then takes the rightmost 226.8 of the 378 width (x
		/// = 151.2), and the segment sits 15 units right of the main gauge's x dimension.
		/// </summary>
		private void setupDollExpGet()
		{
			Level level = selectDoll_.level;
			long expBefore = level.calculateLevelToExperience(level.level);
			long expAfter = level.calculateLevelToExperience(level.level + 1);
			long expGet = Calculation.getUpgradDollExp(selectDoll_, checkDollIdList_);
			UILabel expGetLabel = dollExpGetParent_.GetComponent<UILabel>();
			expGetLabel.text = expGet.ToString();

			float gained = expGet;
			float needed = (float)expAfter - (float)expBefore;
			float rate = 0f;
			if (gained > 0f && needed > 0f)
			{
				rate = gained / needed;
			}
			if (rate + expGauge_.rate > 1f)
			{
				rate = 1f - expGauge_.rate;
			}
			float positionX = expModifier_.dimensions.x + 15f;

			expGaugeAdd_.setRateInstantly(rate);
			Rect addUv = expAddModifier_.uv;
			addUv.x = 378f - 378f * rate;
			addUv.width = 378f * rate;
			expAddModifier_.uv = addUv;
			Vector3 addPosition = expAddModifier_.gameObject.transform.localPosition;
			addPosition.x = positionX;
			expAddModifier_.gameObject.transform.localPosition = addPosition;

			expGaugeAddEffect_.setRateInstantly(rate);
			Rect addEffectUv = expAddEffectModifier_.uv;
			addEffectUv.x = 378f - 378f * rate;
			addEffectUv.width = 378f * rate;
			expAddEffectModifier_.uv = addEffectUv;
			Vector3 addEffectPosition = expAddEffectModifier_.gameObject.transform.localPosition;
			addEffectPosition.x = positionX;
			expAddEffectModifier_.gameObject.transform.localPosition = addEffectPosition;
		}

		/// <summary>
		/// The cost is comma-formatted and turns red with a black outline when the player cannot
		/// afford it.
		/// </summary>
		private void setupNeedCoinParent()
		{
			UILabel coinLabel = needCoinParent_.GetComponent<UILabel>();
			coinLabel.text = Number.makeCommaValue(needValue_);
			if (PlayerParam.instance().GetMoney() < needValue_)
			{
				coinLabel.color = Color.red;
				coinLabel.effectColor = Color.black;
			}
		}

		private void setupDollAttack()
		{
			UILabel label = dollAttackParent_.GetComponent<UILabel>();
			label.text = selectDoll_.attack.ToString();
		}

		private void setupDollHP()
		{
			UILabel label = dollHPParent_.GetComponent<UILabel>();
			label.text = selectDoll_.maxHP.ToString();
		}

		private void setupDollSpeed()
		{
			UILabel label = dollSpeedParent_.GetComponent<UILabel>();
			label.text = selectDoll_.speed.ToString();
		}

		private void setupDollHeal()
		{
			UILabel label = dollHealParent_.GetComponent<UILabel>();
			label.text = selectDoll_.heal.ToString();
		}

		/// <summary>
		/// The skill name is looked up by the doll's passive skill id in the master data.
		/// </summary>
		private void setupDollPassiveSkill()
		{
			UILabel label = dollReaderSkillNameParent_.GetComponent<UILabel>();
			int skillId = selectDoll_.data.passiveSkillId_;
			PassiveSkillData skill = MasterParam.instance().GetMasterPassiveSkillData()[skillId];
			label.text = skill.name;
		}

		private void setupDollActiveSkill()
		{
			UILabel label = dollActiveSkillNameParent_.GetComponent<UILabel>();
			int skillId = selectDoll_.data.activeSkillId_;
			ActiveSkillData skill = MasterParam.instance().GetMasterActiveSkillData()[skillId];
			label.text = skill.name;
		}

		/// <summary>
		/// baseDoll_ is the player's unit for the same data id, tagged with the "upgrad" uid that
		/// reset later releases. Its motion and packed texture are queued only when the texture
		/// slot is not already registered; the three production animations are always queued.
		/// </summary>
		private void setupSpriteStudio()
		{
			ssProductionName_ = new List<string>();
			ssProductionName_.Add("power_up_doll_expup_ssa");
			ssProductionName_.Add("power_up_doll_lvup_ssa");
			ssProductionName_.Add("power_up_powerup_raw_ssa");

			List<AsyncLoader.Information> infoList = new List<AsyncLoader.Information>();
			List<AsyncLoader.TexturePack> textureList = new List<AsyncLoader.TexturePack>();
			int dollDataId = selectDoll_.data.id_;
			baseDoll_ = PlayerParam.instance().getUnitKajitama(dollDataId);
			string uid = "upgrad";
			baseDoll_.uid = uid;
			if (TextureHolder.instance().find(uid) == null)
			{
				string motion = baseDoll_.getFlatMotion();
				infoList.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(motion), typeof(SsAnimation), true));
				TextureHolder.instance().add(uid, AsyncLoader.TexturePack.defaultTexture);
				textureList.Add(makePackedGachaTextureRule(baseDoll_));
			}
			foreach (string productionName in ssProductionName_)
			{
				infoList.Add(new AsyncLoader.Information(CustomSsAssetDataBase.getPath(productionName), typeof(SsAnimation), true));
			}

			if (infoList.Count > 0)
			{
				UnityEngine.Debug.Log("begin preload.");
				loadAsync(infoList, textureList, createSS);
			}
			else
			{
				createSS();
			}
		}

		/// <summary>
		/// The order fixes the indexes in ssSpriteList_: 0 is the base character, 1 the
		/// experience-up effect and 2 the level-up effect. The raw effects go into their own list.
		/// </summary>
		private void createSS()
		{
			ssSpriteList_ = new List<SsSprite>();
			ssSpriteRawList_ = new List<SsSprite>();
			createSSBaseChara();
			createSSProduction();
		}

		private void createSSBaseChara()
		{
			SsSprite sprite = playEffect(spriteStudioParent_, baseDoll_.getFlatMotion(), Vector2.zero, 0);
			sprite.transform.localPosition = new Vector3(180f, 520f, 10f);
			sprite.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f) * baseDoll_.baseScale;
			setupMaterial(sprite, baseDoll_.uid);
			sprite.DestroyAtEnd = false;
			ssSpriteList_.Add(sprite);
		}

		/// <summary>
		/// One raw effect is placed over each material icon in a grid of three columns spaced 109
		/// apart. Example: i = 4 gives x = 352 + 1*109 = 461 and y = 278 + 1*109 = 387. Every
		/// effect is created inactive and paused. The shader swap applies to the first material
		/// whose texture is named "battle_effect".
		/// </summary>
		private void createSSProduction()
		{
			foreach (string productionName in ssProductionName_)
			{
				if (productionName == "power_up_powerup_raw_ssa")
				{
					for (int i = 0; i < checkDollIdList_.Count; i++)
					{
						int x = 352 + i % 3 * 109;
						int y = 278 + i / 3 * 109;
						SsSprite rawSprite = playEffect(spriteStudioEffectParent_, productionName, Vector2.zero, 1);
						rawSprite.transform.localPosition = new Vector3((float)x, (float)y, 1f);
						rawSprite.transform.localScale = Vector3.one;
						rawSprite.gameObject.SetActive(false);
						rawSprite.Pause();
						rawSprite.DestroyAtEnd = false;
						ssSpriteRawList_.Add(rawSprite);
					}
				}
				else
				{
					SsSprite sprite = playEffect(spriteStudioEffectParent_, productionName, Vector2.zero, 1);
					sprite.transform.localPosition = new Vector3(320f, 480f, 1f);
					sprite.transform.localScale = Vector3.one;
					sprite.gameObject.SetActive(false);
					sprite.Pause();
					sprite.DestroyAtEnd = false;
					ssSpriteList_.Add(sprite);
					foreach (var material in sprite._materials)
					{
						if (material != null && material.mainTexture.name == "battle_effect")
						{
							Texture texture = material.mainTexture;
							changeSpriteMaterial(sprite, "MixColorAddAlpha", texture);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Plays all raw effects over the material icons and waits on the last one, so
		/// ssSpriteRawList_ needs at least one entry. Once they finish, or on a skip, the icons and
		/// raw effects are destroyed. The resident scene's buttons stay disabled until the sequence
		/// or the skip path re-enables them.
		/// </summary>
		private IEnumerator setupProduction(Action finishFunc)
		{
			productionSkipButtonParent_.SetActive(true);
			skipFlg_ = false;
			SceneBase<UiResidentScene>.instance().setEnableButton(false);
			playMetaSe("sse_0030", true);
			foreach (SsSprite sprite in ssSpriteRawList_)
			{
				sprite.gameObject.SetActive(true);
				sprite.Play();
			}
			SsSprite lastRawSprite = ssSpriteRawList_[ssSpriteRawList_.Count - 1];
			yield return StartCoroutine(waitPlayingAnime(lastRawSprite, () =>
			{
				foreach (GameObject icon in costDollIconList_)
				{
					Destroy(icon);
				}
				costDollIconList_.Clear();
				foreach (SsSprite rawSprite in ssSpriteRawList_)
				{
					Destroy(rawSprite.gameObject);
				}
				ssSpriteRawList_.Clear();
			}));
			if (skipFlg_)
			{
				setupProductionSkip(finishFunc);
				yield break;
			}

			expGaugeAdd_.setRateInstantly(0f);
			Rect expAddUv = expAddModifier_.uv;
			expAddUv.width = 0f;
			expAddModifier_.uv = expAddUv;
			expGaugeAddEffect_.setRateInstantly(0f);
			Rect expEffectUv = expAddEffectModifier_.uv;
			expEffectUv.width = 0f;
			expAddEffectModifier_.uv = expEffectUv;

			// expList holds each level threshold reached below max, then the final total. Example:
			// level 3, threshold(4) = 300, threshold(5) = 600, threshold(6) = 1000 and upgradExp_
			// = 700 give [300, 600, 700]: two level-ups and a partial fill. The loop also stops
			// when the next level is the max level.
			Level dollLevel = selectDoll_.level;
			List<long> expList = new List<long>();
			while (true)
			{
				int levelAfter = dollLevel.level + 1 + expList.Count;
				long levelAfterExp = dollLevel.calculateLevelToExperience(levelAfter);
				if (upgradExp_ >= levelAfterExp && levelAfter != dollLevel.max)
				{
					expList.Add(levelAfterExp);
				}
				else
				{
					expList.Add(upgradExp_);
					break;
				}
			}

			// One is added when the total reaches the max-level threshold. In the example above,
			// playCount 3 gives the level-up effect a PlayCount of 2.
			int playCount = expList.Count;
			if (dollLevel.calculateLevelToExperience(dollLevel.max) <= upgradExp_)
			{
				UnityEngine.Debug.Log("レベルMAX");
				playCount++;
			}
			ssSpriteList_[2].PlayCount = playCount - 1;

			// Every entry except the last raises the level by one. The last sets the total
			// experience, and the level follows from it.
			for (int i = 0; i < expList.Count; i++)
			{
				dollLevel = selectDoll_.level;
				if (i == expList.Count - 1)
				{
					dollLevel.setExperience(upgradExp_);
				}
				else
				{
					int nextLevel = dollLevel.level + 1;
					dollLevel.setLevel(nextLevel);
				}

				// The final entry below max fills the gauge to its fractional rate and plays the
				// experience-up effect (index 1).
				if (i == expList.Count - 1 && dollLevel.level < dollLevel.max)
				{
					long expBefore = dollLevel.calculateLevelToExperience(dollLevel.level);
					long expNow = dollLevel.totalExperience;
					long expAfter = dollLevel.calculateLevelToExperience(dollLevel.level + 1);
					float par1 = (float)expNow - (float)expBefore;
					float par2 = (float)expAfter - (float)expBefore;
					float par = par1 / par2;
					expGauge_.setRate(par);
					ssSpriteList_[1].gameObject.SetActive(true);
					ssSpriteList_[1].Play();
					yield return StartCoroutine(waitPlayingAnime(ssSpriteList_[1], null));
					ssSpriteList_[1].gameObject.SetActive(false);
					if (skipFlg_)
					{
						setupProductionSkip(finishFunc);
						yield break;
					}
				}
				else
				{
					// Level-up steps fill the gauge, play three sounds one second later in a
					// separate coroutine, and play the level-up effect (index 2). The gauge is
					// emptied afterwards unless max level was reached.
					expGauge_.setRate(1f);
					StartCoroutine(waitSignal(new SecondsSignal(1f), () =>
					{
						playMetaSe("se_0050", true);
						playMetaSe("sse_0024", true);
						playMetaSe("sse_0025", true);
					}));
					ssSpriteList_[2].gameObject.SetActive(true);
					ssSpriteList_[2].Play();
					yield return new WaitForEndOfFrame();
					yield return StartCoroutine(waitPlayingAnime(ssSpriteList_[2], null));
					ssSpriteList_[2].gameObject.SetActive(false);
					if (dollLevel.level < dollLevel.max)
					{
						expGauge_.setRateInstantly(0f);
					}
					if (skipFlg_)
					{
						setupProductionSkip(finishFunc);
						yield break;
					}
				}
				// Refreshes labels and stats after each step, so the displayed level climbs one at
				// a time.
				setupDollLevelAndExp();
				setupDisableCostDoll();
				yield return new WaitForEndOfFrame();
			}

			if (finishFunc != null)
			{
				finishFunc();
			}
			productionSkipButtonParent_.SetActive(false);
			skipFlg_ = false;
			SceneBase<UiResidentScene>.instance().setEnableButton(true);
		}

		/// <summary>
		/// Jumps straight to the final total experience and refreshes every label, then restores
		/// the skip button and the resident buttons. onLeave calls it with no callback, and
		/// upgradExp_ is left as it is.
		/// </summary>
		private void setupProductionSkip(Action finishFunc)
		{
			UnityEngine.Debug.Log("skip");
			expGaugeAdd_.setRateInstantly(0f);
			Rect addUv = expAddModifier_.uv;
			addUv.width = 0f;
			expAddModifier_.uv = addUv;
			expGaugeAddEffect_.setRateInstantly(0f);
			Rect addEffectUv = expAddEffectModifier_.uv;
			addEffectUv.width = 0f;
			expAddEffectModifier_.uv = addEffectUv;
			Level level = selectDoll_.level;
			level.setExperience(upgradExp_);
			setupDollLevelAndExp();
			setupDisableCostDoll();
			productionSkipButtonParent_.SetActive(false);
			skipFlg_ = false;
			SceneBase<UiResidentScene>.instance().setEnableButton(true);
			if (finishFunc != null)
			{
				finishFunc();
			}
		}

		/// <summary>
		/// finishFunc runs whether the animation reached its last frame or skip was pressed, so the
		/// cleanup passed in by setupProduction happens either way.
		/// </summary>
		private IEnumerator waitPlayingAnime(SsSprite sprite, Action finishFunc)
		{
			while (!sprite.IsLastFrame() && !skipFlg_)
			{
				yield return new WaitForEndOfFrame();
			}
			if (finishFunc != null)
			{
				finishFunc();
			}
		}

		/// <summary>
		/// Disabled means the collider is off and the button is tinted half grey; enabled restores
		/// white.
		/// </summary>
		private void setupUpgradButton(bool enable)
		{
			if (!enable)
			{
				BoxCollider boxCollider = upgradButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = false;
				UI2DSprite sprite = upgradButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(0.5f, 0.5f, 0.5f);
			}
			else
			{
				BoxCollider boxCollider = upgradButtonParent_.GetComponent<BoxCollider>();
				boxCollider.enabled = true;
				UI2DSprite sprite = upgradButtonParent_.GetComponent<UI2DSprite>();
				sprite.color = new Color(1f, 1f, 1f);
			}
		}

		/// <summary>
		/// Removes the connecting indicator only after a WaitLoadLevelSignal, the same signal the
		/// error path waits on.
		/// </summary>
		private void onUpgradResultFinished()
		{
			StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () =>
			{
				Loading.destroy();
			}));
		}

		/// <summary>
		/// True from the moment the request starts until the animation finishes or an error
		/// returns.
		/// </summary>
		private bool isConnecting_;

		[SerializeField]
		private GameObject dollIconPrefab_;

		[SerializeField]
		private GameObject dollNameParent_;

		[SerializeField]
		private GameObject dollCategoryParent_;

		[SerializeField]
		private GameObject dollRareParent_;

		[SerializeField]
		private GameObject dollLevelNowParent_;

		[SerializeField]
		private GameObject dollLevelMaxParent_;

		[SerializeField]
		private GameObject dollExpNextParent_;

		/// <summary>
		/// Icon slots indexed by material position; there must be at least as many as selected
		/// materials.
		/// </summary>
		[SerializeField]
		private List<GameObject> costDollIconParentList_;

		[SerializeField]
		private GameObject dollGaugeSpriteParent_;

		[SerializeField]
		private GameObject dollGaugeAddSpriteParent_;

		[SerializeField]
		private GameObject dollGaugeAddEffectSpriteParent_;

		/// <summary>
		/// Objects shown only while materials are selected; disableCostDollParentList_ is shown
		/// otherwise.
		/// </summary>
		[SerializeField]
		private List<GameObject> enableCostDollParentList_;

		[SerializeField]
		private List<GameObject> disableCostDollParentList_;

		[SerializeField]
		private GameObject dollReaderSkillNameParent_;

		[SerializeField]
		private GameObject dollActiveSkillNameParent_;

		[SerializeField]
		private GameObject dollAttackParent_;

		[SerializeField]
		private GameObject dollHPParent_;

		[SerializeField]
		private GameObject dollSpeedParent_;

		[SerializeField]
		private GameObject dollHealParent_;

		[SerializeField]
		private GameObject dollExpGetParent_;

		[SerializeField]
		private GameObject needCoinParent_;

		[SerializeField]
		private GameObject upgradButtonParent_;

		[SerializeField]
		private GameObject spriteStudioParent_;

		[SerializeField]
		private GameObject spriteStudioEffectParent_;

		[SerializeField]
		private GameObject productionSkipButtonParent_;

		/// <summary>
		/// Main experience gauge; expGaugeAdd_ and expGaugeAddEffect_ draw the preview segment, and
		/// the matching modifiers set each sprite's UV width out of 378.
		/// </summary>
		private Gauge expGauge_;

		private Gauge expGaugeAdd_;

		private Gauge expGaugeAddEffect_;

		private UI2DSpriteModifier expModifier_;

		private UI2DSpriteModifier expAddModifier_;

		private UI2DSpriteModifier expAddEffectModifier_;

		private Kajitama selectDoll_;

		/// <summary>
		/// Ids of the material dolls; cleared once the server confirms they were consumed.
		/// </summary>
		private List<long> checkDollIdList_;

		private List<GameObject> costDollIconList_;

		private List<string> ssProductionName_;

		/// <summary>
		/// Index layout is fixed by createSS: 0 base character, 1 experience-up effect, 2 level-up
		/// effect.
		/// </summary>
		private List<SsSprite> ssSpriteList_;

		private List<SsSprite> ssSpriteRawList_;

		private Kajitama baseDoll_;

		/// <summary>
		/// Coin cost of the current material selection, compared with the player's money.
		/// </summary>
		private int needValue_;

		private bool skipFlg_;

		/// <summary>
		/// Total experience returned by the server; 0 means no result is pending.
		/// </summary>
		private long upgradExp_;

		private bool isBack_;

		public UiDollUpgradDetailScene()
		{
		}
	}
}
