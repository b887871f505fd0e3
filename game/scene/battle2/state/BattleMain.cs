/*
 * Runs the player's panel-tracing phase of a battle. onStart resets the board, per-turn flags,
 * effects and skill buttons, then subscribes onTouch and onUp to touch input. Each frame, onUpdate
 * follows the finger: it extends the chain through findPanel, canConnectPanel and selectPanel, or
 * steps back through playBack when the finger returns to the previous panel. onUp either discards
 * the chain and restores the board, or hands touchedHistory_ and chainObj_ to a CheckPanel state.
 * touchedPanel_, touchedHistory_ and activeFinger_ are the shared tracing state. onExit
 * unsubscribes the handlers and sets isBattleMainExit_, which ends the updatePlayerColor
 * coroutines.
 */
using game.character;
using game.common;
using game.common.ngui;
using game.util;
using lib;
using lib.input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game.scene.battle2.state
{
	/// <summary>
	/// バトルメイン.
	/// </summary>
	public class BattleMain : State
	{
		/// <summary>
		/// 触ったマス.
		/// </summary>
		private Panel touchedPanel_;

		/// <summary>
		/// 選択エリア.
		/// </summary>
		private readonly Rect kArea_
			= new Rect(1.0f, 120.0f, 638.0f, 670.0f);

		/// <summary>
		/// マスが選択されている.
		/// </summary>
		private bool isSelectPanelActive_ = false;

		/// <summary>
		/// 履歴.
		/// </summary>
		private List<Panel> touchedHistory_
			= new List<Panel>();

		/// <summary>
		/// バトルメイン終了.
		/// </summary>
		private bool isBattleMainExit_ = false;

		/// <summary>
		/// ブレイクチェインを再生中.
		/// </summary>
		private bool isPlayBreakChain_ = false;

		/// <summary>
		/// エフェクトZ軸.
		/// </summary>
		private float effectZ_ = 0.0f;

		/// <summary>
		/// チェーンオブジェクト.
		/// </summary>
		private GameObject chainObj_;

		/// <summary>
		/// 操作中の指.
		/// </summary>
		private Finger activeFinger_;

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public BattleMain(Battle system)
			: base(system)
		{
		}

		/// <summary>
		/// 開始イベント.
		/// </summary>
		protected override void onStart()
		{
			// The speed and pause buttons are enabled for the phase; onExit turns the pause button
			// and the skill cost button off again.
			system.setSppedBtnActive(true);
			system.setPauseBtnActive(true);
			// When any of slots 0, 1 or 2 reports an attack scale-up, the board is changed first,
			// so the per-panel setup below works on the new panels.
			if(system.isPanelAttackScaleUp(0) || system.isPanelAttackScaleUp(1) ||
			   system.isPanelAttackScaleUp(2)){
				system.changePanel();
			}

			//フェーズ開始時のステータスクリア.
			system.activePlayerCharacter.clearNextTurnStatus();

			// 次のかじたまの前進バフのアイコンを表示する。
			system.setForwardKajitamaIcon();
			
			// アイコンのルートを表示。
			system.inspector.mainIconRoot.SetActive(true);

			// A fresh marker list is created on each start of the phase.
			buiMarkers_ = new List<SsSprite>();

			system.clearPlayerRemoved();
			Kajitama kajitama = (Kajitama)system.ctb.now.character;
			// 武器種が一致するマスにエフェクトを表示する。
			Panel panel;
			Panel[,] panels = system.panels;
			// Every panel is reset to bright with full line alpha and no back effect. A panel gets
			// its back effect again only when it is not isNext and its weapon category equals the
			// weapon category of at least one forward-target player.
			for(int x = 0, lengthX = panels.GetLength(0); x < lengthX; ++x){
				for(int y = 0, lengthY = panels.GetLength(1); y < lengthY; ++y){
					panel = panels[x, y];
					panel.setBlight();
					panel.setLineAlpha(1.0f);
					panel.HideBackEffect();
					foreach(CharacterObject character in system.forardTargetPlayerCharacters()){
						if(character.character.toKajitama().weapon.weaponCategory ==
						   panel.weaponCategory && !panel.isNext()){
							panel.ShowBackEffect();
						}
					}
				}
			}
			
			//再び行動時用にフラグを初期化.
			foreach(CharacterObject characterObject in system.getPlayerCharacters){
				// Per-action flags on every player character are cleared, so a later action in the
				// same round does not inherit attack, special, critical or absorption values.
				characterObject.setisAttack(false);
				characterObject.setisSpAttack(false);
				characterObject.setisCritical(false);
				characterObject.setAbsorptionHeal(0);
			}

			// The history is emptied before the handlers are attached, so the first touch always
			// starts a new chain.
			touchedHistory_.Clear();

			system.StartCoroutine(system.waitNoticeIconEnabled(false));

			// The handlers are removed again in onExit; without that, each re-entry of this state
			// would add another subscription.
			touch.onTouch += onTouch;
			touch.onUp += onUp;

			//固定エフェクト.
			system.inspector.bgDarkFilter.enabled = true;
			// The dark filter and the next-background object are shown for the whole phase, and
			// the pause filter is turned off.
			system.inspector.nextBG.gameObject.SetActive(true);
			system.inspector.bgPauseFilter.enabled = false;
			// 敵ゲージのHPセット.
			system.setEnemyHpTarget();

			//スキルの利用済み判定をクリアする.
			system.clearActiveSkillUsed();
			// Only forward-target players whose specialRaito is at least 1.0 get the pulsing
			// colour coroutine and the attached effect.
			foreach (CharacterObject characterObject in system.forardTargetPlayerCharacters())
			{
				Kajitama characterData = characterObject.character.toKajitama();
				if (characterData.specialRaito >= 1.0f)
				{
					// 光るかじたま向けの処理。
					system.StartCoroutine(updatePlayerColor(characterObject));
					// 前進可能のエフェクトを表示する。
					SsSprite effect = system.playEffect("sp_set_sp_set_another_ssa", new Vector2(0, 0), 1);
					effect.PlayCount = 0;
					effect.transform.parent = characterObject.sprite.transform;
					effect.transform.localPosition = new Vector3(-36.0f, 160.0f, 1.0f);
					effect.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					// onExit finds this child by the exact name "fix_effect" and destroys it, so
					// the two strings must stay equal.
					effect.name = "fix_effect";
				}
			}

			// 待機モーションの再開。
			system.setPlayerTaikiEnabled(true);

			// 消費ボタンを表示する。
			system.setSkillCostBtnActive(true);

			// ターゲットかじたまの選択。
			system.setTargetPlayerCharacter();

			// Danagerアイコン
			system.setDanagerEnabled(system.isDanager());

			// スキル
			if(!system.isTutorialQuest){//チュートリアル時は固定ボタンを表示しない.
				// スキル使用の条件を満たしているか判定と利用済み判定
				setActiveSkillUseBtn();
			}

			//チェインアニメは非表示.
			system.inspector.chainObjs[0].SetActive(false);
			// All three chain counters start hidden; playChainAnimation later picks one of them by
			// chain length.
			system.inspector.chainObjs[1].SetActive(false);
			system.inspector.chainObjs[2].SetActive(false);

			//チュートリアル時はマスを開閉する.
			if(system.isTutorialQuest){
				// In a tutorial, tutorialSet then limits which panels can be traced.
				tutorialSet();
			}
			//かじたまの3人目以降のskeletonAnimationComponentを非表示にする.バグの為.
			foreach(CharacterObject characterObject in system.getPlayerCharacters){
				// Sprites of characters at position 3 or higher are hidden here, and onExit
				// reactivates every player sprite.
				if(characterObject.positionNumber >= 3){
					characterObject.sprite.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// チュートリアル時は初めは使えるマスと使えないマスを明確にさせる.
		/// </summary>
		private void tutorialSet(){
			// Every panel's tutorialActive flag is cleared first. Each supported
			// tutorialPanelIndex from 1 to 12 then marks a fixed set of board coordinates active
			// and darkens the rest. Any other index leaves all panels inactive, and in tutorial
			// mode onTouch and onUpdate ignore inactive panels. Matching uses each panel's own x
			// and y, not the array indices.
			Panel panel;
			Panel[,] panels = system.panels;
			for(int x = 0, lengthX = panels.GetLength(0); x < lengthX; ++x){
				for(int y = 0, lengthY = panels.GetLength(1); y < lengthY; ++y){
					panel = panels[x, y];
					panel.tutorialActive = false;
				}
			}
			// Step 1 enables and brightens only the cell at (2,2). onUp sets no minimum chain
			// length for this step, so a chain of that single panel is passed on.
			if(system.tutorialPanelIndex == 1){
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(tmpPanel.x == 2 && tmpPanel.y == 2){
							tmpPanel.tutorialActive = true;
							tmpPanel.setBlight();
						} else {
							tmpPanel.tutorialActive = false;
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 2){
				// Step 2 enables and brightens only (2,1). Its other cells are darkened, but their
				// flags were already cleared above.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(tmpPanel.x == 2 && tmpPanel.y == 1){
							tmpPanel.tutorialActive = true;
							tmpPanel.setBlight();
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 3){
				// Step 3 enables five cells without brightening them, so they keep the bright
				// state from onStart. onUp discards any chain shorter than 5 in this step, so all
				// five cells must be traced.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 1 && tmpPanel.y == 1) ||
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 2 && tmpPanel.y == 3) ||
						(tmpPanel.x == 3 && tmpPanel.y == 3) ||
						(tmpPanel.x == 4 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 4){
				// Step 4 enables three cells, and onUp requires at least 3 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 1 && tmpPanel.y == 3) ||
						(tmpPanel.x == 2 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 5){
				// Step 5 enables three cells on a diagonal, and onUp requires at least 3 traced
				// panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 5 && tmpPanel.y == 1) ||
						(tmpPanel.x == 4 && tmpPanel.y == 2) ||
						(tmpPanel.x == 3 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 6){
				// Step 6 enables ten cells, and onUp requires a chain of at least 10.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 2 && tmpPanel.y == 0) ||
						(tmpPanel.x == 1 && tmpPanel.y == 1) ||
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 2 && tmpPanel.y == 2) ||
						(tmpPanel.x == 3 && tmpPanel.y == 2) ||
						(tmpPanel.x == 4 && tmpPanel.y == 2) ||
						(tmpPanel.x == 5 && tmpPanel.y == 2) ||
						(tmpPanel.x == 5 && tmpPanel.y == 1) ||
						(tmpPanel.x == 4 && tmpPanel.y == 3) ||
						(tmpPanel.x == 5 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 7){
				// Step 7 enables three cells, and onUp requires at least 3 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 3 && tmpPanel.y == 2) ||
						(tmpPanel.x == 4 && tmpPanel.y == 3) ||
						(tmpPanel.x == 5 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 8){
				// Step 8 enables the same three cells as step 4, with the same minimum of 3 in
				// onUp.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 1 && tmpPanel.y == 3) ||
						(tmpPanel.x == 2 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 9){
				// Step 9 enables three cells in the top-right corner area, and onUp requires at
				// least 3 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 4 && tmpPanel.y == 0) ||
						(tmpPanel.x == 5 && tmpPanel.y == 0) ||
						(tmpPanel.x == 5 && tmpPanel.y == 1)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 10){
				// Step 10 enables four cells, and onUp requires at least 4 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 2 && tmpPanel.y == 1) ||
						(tmpPanel.x == 2 && tmpPanel.y == 2) ||
						(tmpPanel.x == 3 && tmpPanel.y == 2) ||
						(tmpPanel.x == 4 && tmpPanel.y == 1)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 11){
				// Step 11 enables ten cells, and onUp requires at least 10 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 1 && tmpPanel.y == 1) ||
						(tmpPanel.x == 2 && tmpPanel.y == 1) ||
						(tmpPanel.x == 3 && tmpPanel.y == 0) ||
						(tmpPanel.x == 4 && tmpPanel.y == 0) ||
						(tmpPanel.x == 5 && tmpPanel.y == 0) ||
						(tmpPanel.x == 4 && tmpPanel.y == 1) ||
						(tmpPanel.x == 5 && tmpPanel.y == 1) ||
						(tmpPanel.x == 4 && tmpPanel.y == 2) ||
						(tmpPanel.x == 3 && tmpPanel.y == 3)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			} else if(system.tutorialPanelIndex == 12){
				// Step 12 enables ten cells, and onUp requires at least 10 traced panels.
				Panel tmpPanel;
				Panel[,] tmpPanels = system.panels;
				for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
					for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
						tmpPanel = tmpPanels[i, j];
						if(
						(tmpPanel.x == 1 && tmpPanel.y == 0) ||
						(tmpPanel.x == 2 && tmpPanel.y == 1) ||
						(tmpPanel.x == 1 && tmpPanel.y == 2) ||
						(tmpPanel.x == 2 && tmpPanel.y == 3) ||
						(tmpPanel.x == 3 && tmpPanel.y == 3) ||
						(tmpPanel.x == 4 && tmpPanel.y == 2) ||
						(tmpPanel.x == 4 && tmpPanel.y == 1) ||
						(tmpPanel.x == 5 && tmpPanel.y == 1) ||
						(tmpPanel.x == 4 && tmpPanel.y == 0) ||
						(tmpPanel.x == 5 && tmpPanel.y == 0)
						){
							tmpPanel.tutorialActive = true;
						} else {
							tmpPanel.setDark();
						}
					}
				}
			}
		}

		/// <summary>
		/// 毎フレーム更新.
		/// </summary>
		protected override void onUpdate()
		{
			// Every panel's line animation is advanced each frame, whether or not a chain is being
			// traced; null entries are skipped.
			Panel panel;
			Panel[,] panels = system.panels;
			for(int x =0, lengthX = panels.GetLength(0); x < lengthX; ++x){
				for(int y = 0, lengthY = panels.GetLength(1); y < lengthY; ++y){
					panel = panels[x, y];
					if(panel != null)
						panel.UpdateLineAnimation();
				}
			}

			// タッチされているフレームでの処理.
			if (this.touchedPanel_ != null)
			{
				// Tracking runs only while a panel is selected and some finger is down; the
				// position comes from any finger, not specifically activeFinger_.
				AnyFinger any = touch.getAnyFinger();
				if (any.isTouch())
				{
					// The y coordinate is negated, the same convention onTouch and onUp use, so
					// all three compare against kArea_ in the same space.
					Vector2 trans = new Vector2(any.touch.getPosition().now.x, -any.touch.getPosition().now.y);
					float xx = trans.x - 285.0f;
					float yy = -trans.y + 470.0f;
					// 選択エリアをとる.
					Rect area = this.kArea_;
					// The accepted area is kArea_ narrowed by 80 on both x sides and extended by
					// 80 past yMax. With kArea_ (1, 120, 638, 670), x must lie in 81..559 and y in
					// 120..870.
					if(!( trans.x >= (area.xMin + 80.0f) &&
						  trans.x <= (area.xMax - 80.0f) &&
						  trans.y >= (area.yMin) &&
						  trans.y <= (area.yMax + 80.0f) )){
						// On leaving the area, this branch runs once (guarded by the flag). It
						// dims the traced lines to 0.3, hides the current panel's line and hides
						// the multiplier labels. The chain itself is kept, so returning restores
						// it.
						if (this.isSelectPanelActive_)
						{
							this.isSelectPanelActive_ = false;
							//選択中のマスの線を薄くする.
							foreach (Panel tmpPanel in touchedHistory_)
							{
								tmpPanel.setLineAlpha(0.3f);
							}
							touchedPanel_.setLineAlpha(0);
							hideBairitsuFont();
						}
					}else{
						// On re-entering the area, line alpha is restored on every panel and the
						// labels are shown again, once per crossing.
						if (!isSelectPanelActive_)
						{
							this.isSelectPanelActive_ = true;
							Panel tmpPanel;
							Panel[,] tmpPanels = system.panels;
							for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
								for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
									tmpPanel = tmpPanels[i, j];
									tmpPanel.setLineAlpha(1.0f);
								}
							}
							this.showBairitsuFont();
						}
					}
					if (this.isSelectPanelActive_)
					{
						// The small search only tests the eight neighbours of the current panel,
						// so the chain can grow by at most one panel per frame.
						Panel nextPanel = this.findPanel(trans, true, false);
						if(system.isTutorialQuest && nextPanel != null && !nextPanel.tutorialActive){
							nextPanel = null; //チュートリアル時に使えないマスに触れても処理しない.
						}
						
						// The current panel's line is stretched to the finger, using the finger
						// position shifted by fixed offsets with y negated back.
						this.touchedPanel_.lineTo(new Vector2(trans.x - 249.0f, (trans.y - 359.0f) * -1.0f));
						this.system.updatePanelLine();
						// A connectable neighbour extends the chain. Otherwise, touching the
						// second-to-last panel undoes one step. For example, with history [A, B,
						// C], moving onto B calls playBack and removes C. B itself is never
						// connectable, because canConnectPanel rejects selected panels.
						if (this.canConnectPanel(nextPanel))
						{
							this.selectPanel(nextPanel);
						}
						else if (nextPanel != null && nextPanel == this.lastOf(this.touchedHistory_, 2))
						{
							this.playBack();
						}

					}
				}
			}
		}

		/// <summary>
		/// バトルメインの処理終了.
		/// </summary>
		protected override void onExit()
		{
			//非表示にしたかじたまを再表示する.
			foreach(CharacterObject player in system.getPlayerCharacters){
				// Sprites hidden in onStart, and any others, are made visible again.
				player.sprite.gameObject.SetActive(true);
			}

			// 前進可能のエフェクトを削除する。
			foreach (CharacterObject playerCharacterObject in system.getPlayerCharacters)
			{
				// This removes the effect that onStart attached under each qualifying player's
				// sprite.
				Transform child = playerCharacterObject.sprite.transform.FindChild("fix_effect");
				if (child != null)
					system.DestoryObject(child.gameObject);
			}

			this.touchedHistory_.Clear();

			// Unsubscribing here pairs with the subscription in onStart.
			this.touch.onTouch -= this.onTouch;
			this.touch.onUp -= this.onUp;

			system.clearTargetMarker();

			// Back effects shown in onStart are hidden on every panel.
			Panel tmp;
			Panel[,] tmpPanels = system.panels;
			for(int i = 0, lengthX = tmpPanels.GetLength(0); i < lengthX; ++i){
				for(int j = 0, lengthY = tmpPanels.GetLength(1); j < lengthY; ++j){
					tmp = tmpPanels[i, j];
					tmp.HideBackEffect();
				}
			}

			// Setting this flag ends every updatePlayerColor loop, and each loop then resets its
			// sprite colour offset to zero.
			isBattleMainExit_ = true;
			system.setSkillCostBtnActive(false);

			system.setPauseBtnActive(false);
		}

		/// <summary>
		/// アクティブスキルの使用ボタン初期化
		/// </summary>
		void setActiveSkillUseBtn()
		{
			//ボタンが使用可能か
			bool isActive = false;
			//コストボタンの光用
			bool isTelevisionActive = false;
			// Each button starts greyed (0.5) and disabled. It becomes white and interactive only
			// when its condition holds. isTelevisionActive becomes true as soon as any button is
			// enabled, and it drives the light on the footer cost button.
			Color colorMask = new Color(0.5f, 0.5f, 0.5f);

			//一番上の人
			if (system.canUseSkill(system.activePlayerCharacter.character) && !system.activePlayerCharacter.isRoundSkillUsed)
			{
				isActive = true;
				isTelevisionActive = true;
				colorMask = new Color(1.0f, 1.0f, 1.0f);
			}
			system.inspector.activeSkillBtns[0].GetComponent<BoxCollider>().enabled = isActive;
			system.inspector.activeSkillBtns[0].GetComponent<UIButton>().enabled = isActive;
			system.inspector.activeSkillBtns[0].GetComponent<UI2DSprite>().color = colorMask;
			system.inspector.activeSkillBtns[0].transform.FindChild("ui_b_light").GetComponent<UI2DSprite>().enabled = isActive;


			// Slots 1 and 2 map to the first two entries of nextPlayerCharacters, and the break
			// stops at slot 2. With fewer than two next characters, the remaining buttons are not
			// updated here.
			int index = 1;

			//2番目と3番目の人
			foreach (CharacterObject playerCharacterObject in system.nextPlayerCharacters)
			{
				if (index > 2) break;

				isActive = false;
				colorMask = new Color(0.5f, 0.5f, 0.5f);
				if (system.canUseSkill(playerCharacterObject.character) && !playerCharacterObject.isRoundSkillUsed)
				{
					isActive = true;
					isTelevisionActive = true;
					colorMask = new Color(1.0f, 1.0f, 1.0f);
				}
				system.inspector.activeSkillBtns[index].GetComponent<BoxCollider>().enabled = isActive;
				system.inspector.activeSkillBtns[index].GetComponent<UIButton>().enabled = isActive;
				system.inspector.activeSkillBtns[index].GetComponent<UI2DSprite>().color = colorMask;
				system.inspector.activeSkillBtns[index].transform.FindChild("ui_b_light").GetComponent<UI2DSprite>().enabled = isActive;

				++index;
			}

			//召喚
			colorMask = new Color(0.5f, 0.5f, 0.5f);
			isActive = false;
			// Summon requires that the player has a summon, that the current cost is at least the
			// summon's conditionCost, and that summon has not been used yet.
			if (system.player.isSummon && system.cost.current >= system.player.summon.conditionCost && !system.isSummonUsed)
			{
				isActive = true;
				isTelevisionActive = true;
				colorMask = new Color(1.0f, 1.0f, 1.0f);
			}
			system.inspector.shokanBtn.GetComponent<BoxCollider>().enabled = isActive;
			system.inspector.shokanBtn.GetComponent<UIButton>().enabled = isActive;
			system.inspector.shokanBtn.GetComponent<UI2DSprite>().color = colorMask;
			system.inspector.shokanBtn.transform.FindChild("ui_b_light").GetComponent<UI2DSprite>().enabled = isActive;

			GameObject footer = this.system.inspector.footer;
			Transform active_skill_group = footer.transform.FindChild("ui_b_cost_btn");
			// The footer light is on when at least one skill or summon button was enabled above.
			active_skill_group.FindChild("ui_b_light").GetComponent<UI2DSprite>().enabled = isTelevisionActive;
		}

		/// <summary>
		/// かじたまの色を明滅させる.
		/// </summary>
		IEnumerator updatePlayerColor(CharacterObject player)
		{
			// 色を変化させ続ける。
			while (!isBattleMainExit_)
			{
				// Each cycle lasts two ramps of 0.7 s. The colour offset rises from 0 to (0.3,
				// 0.5, 0.3), then falls back. For example, 0.35 s into the first ramp gives t =
				// 0.5 and an offset of (0.15, 0.25, 0.15). Both inner loops also check the exit
				// flag, so the pulse stops within a frame of onExit.
				float kTime = 0.7f;

				float time = kTime;
				ColorOffset color = null;
				float maxR = 0.3f;
				float maxG = 0.5f;
				float maxB = 0.3f;
				while (time > 0.0f && !isBattleMainExit_)
				{
					float t = time / kTime;
					color = new ColorOffset(maxR * (1.0f - t), maxG * (1.0f - t), maxB * (1.0f - t));
					SceneBase<Battle>.changeAnimationColor(player.sprite, color);
					yield return new WaitForEndOfFrame();
					// Elapsed time is taken from Time.deltaTime after each end-of-frame wait, so
					// the pulse speed does not depend on frame rate.
					time -= Time.deltaTime;
				}
				time = kTime;
				while (time > 0.0f && !isBattleMainExit_)
				{
					float t = time / kTime;
					color = new ColorOffset(maxR * t, maxG * t, maxB * t);
					SceneBase<Battle>.changeAnimationColor(player.sprite, color);
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}
			}

			// After the loops end, the offset is reset to zero so the sprite does not keep a
			// partial tint.
			SceneBase<Battle>.changeAnimationColor(player.sprite, new ColorOffset(0, 0, 0));
		} 

		/// <summary>
		/// 指が触れられた時.
		/// </summary>
		private void onTouch(Finger finger, int no)
		{
			// Clearing the flag makes the next onUpdate frame re-run the area check, which turns
			// line alpha and labels on when the finger is inside.
			this.isSelectPanelActive_ = false;
			Vector2 trans = new Vector2(finger.getPosition().now.x, -finger.getPosition().now.y);
			// Only the first finger down claims activeFinger_. Later fingers skip panel selection
			// while the first is held, and onUp ignores them.
			if (activeFinger_ == null) {
				// 指が触れられたマスの取得.
				activeFinger_ = finger;
				// The full search tests every panel with isCross, so a chain can start anywhere on
				// the board.
				Panel panel = this.findPanel(trans, false, true);
				if(system.isTutorialQuest && panel != null && !panel.tutorialActive){
					panel = null; //チュートリアル時に使えないマスに触れても処理しない.
				}
				// A valid start panel begins the chain and returns, so enemy targeting is skipped.
				// If no usable panel is hit, this finger still stays as activeFinger_ and the code
				// falls through to the enemy check.
				if (panel != null && !panel.isNext())
				{
					this.system.reserveCost(0);
					this.system.showPopupOnFinger();
					this.selectPanel(panel);
					this.system.createGuarderToFront();
					return;
				}
			}

			// Enemy targeting needs four things: not a tutorial, touch x of at least 440, no chain
			// in progress, and at least two living enemies.
			if(!system.isTutorialQuest){//チュートリアル時は敵の選択はしない.
				// 敵のタッチ判定.
				Vector2 lpos = trans;
				if( lpos.x < 440.0f ){
					return;
				}

				//touchedHistoryの中に要素がある場合はすでにマスを触っているので
				//敵を触って選択出来たら困るので処理を抜ける
				if(touchedHistory_.Count > 0){
					return;
				}

				int aliveEnemyCount = 0;
				foreach(game.character.Enemy enemy in system.enemies){
					if(!enemy.isDead){
						aliveEnemyCount++;
					}
				}

				if(aliveEnemyCount <= 1){
					return;
				}

				foreach(game.character.Enemy enemy in system.enemies){
					if(enemy.isDead){
						continue;
					}
					// IndexOf maps each enemy to its CharacterObject by list position. The hit
					// circle's centre is the sprite position halved, offset by enemyRoot's
					// position and the collider centre.
					int index = system.enemies.IndexOf(enemy);
					CharacterObject characterObject = system.enemyCharacters[index];
					CircleCollider2D circle = characterObject.sprite.GetComponent<CircleCollider2D>();
					Vector3 posv2 = system.inspector.enemyRoot.transform.localPosition;
					Vector3 pos = characterObject.sprite.transform.localPosition;
					pos = new Vector3(pos.x / 2.0f + posv2.x, pos.y / 2.0f - posv2.y - circle.center.y, pos.z);

					// The loop does not stop after a hit, so when circles overlap, the last
					// matching living enemy becomes the target.
					if(new Circle(pos, circle.radius).isCross(lpos)){
						system.onSe("sse_0011.akb");

						// Touching the current target again while a target is chosen toggles the
						// choice off and removes the marker.
						if(enemy.Equals(system.targetEnemy) && isChoiceTarget_){
							isChoiceTarget_ = false;
							system.clearTargetMarker();
							return;
						}

						isChoiceTarget_ = true;
						Vector3 petpos = characterObject.sprite.transform.localPosition;
						Vector2 newPosU2 = characterObject.sprite.GetComponent<CircleCollider2D>().center;
						Vector3 petscale = Battle.enemyScale[system.enemies.Count - 1][index];
						// The marker goes 150 units, scaled by the sprite's y scale, below the
						// enemy, and one unit nearer in z.
						system.setTargetMarker(new Vector3(petpos.x, petpos.y - 150.0f * characterObject.sprite.transform.localScale.y, petpos.z - 1.0f), new Vector3(1.5f, 1.5f, 1.5f));
						system.setTargetEnemy(enemy);
						// 敵ゲージのHPセット.
						system.setEnemyHpTarget();
					}
				}
			}
		}

		//ターゲットを選択しているか.
		private bool isChoiceTarget_ = false;

		/// <summary>
		/// 指が離された.
		/// </summary>
		private void onUp(Finger finger, int no)
		{
			// Releases from any finger other than activeFinger_ are ignored. activeFinger_ is
			// cleared at the end so the next touch can claim it.
			if (activeFinger_ == finger) {
				this.system.removeGuarder();
				// With no panel selected, the release only drops the guarder and frees the finger.
				if (touchedPanel_ != null)
				{
					// The finger popup, the current line, the multiplier labels and the HP
					// forecast bar are removed before deciding whether the chain is used.
					effectZ_ = 0;
					if(system.isBossBattle){
						clearBuiMarker();
					}
					this.system.setButtonEnabled(true);
					cancelBairitsuFont();
					this.system.hidePopupOnFinger();
					this.touchedPanel_.hideLine();
					this.touchedPanel_ = null;
					this.system.inspector.playerHPProspectBar.enabled = false;
					Vector2 lpos = new Vector2(finger.getPosition().now.x, -finger.getPosition().now.y);
					Rect area = this.kArea_;
					// A release outside the same widened area used by onUpdate discards the chain.
					// If the counter shows a positive number, its END animation is triggered, then
					// execution falls through to the full reset below.
					if(!( lpos.x >= (area.xMin + 80.0f) &&
						 lpos.x <= (area.xMax - 80.0f) &&
						 lpos.y >= (area.yMin) &&
						 lpos.y <= (area.yMax + 80.0f) )){
						if(this.chainObj_ != null){
							GameObject chainObj = this.chainObj_;
							// This value is the count playChainAnimation last wrote with
							// setValueImmidiate.
							long num = chainObj.transform.FindChild("ui_b_txt_round_num_1").GetComponent<game.common.ngui.SpriteNumber>().value;
							if(num > 0){
								chainObj.SetActive(false);			//これが原因でオブジェクトアクティブじゃないけど.
								chainObj.SetActive(true);			//リセットボタンを押した時にエラーが...な感じにする.
								Animator animator = chainObj.GetComponent<Animator>();
								animator.enabled = true;
								animator.SetTrigger("END");
							}
						}
					}else if(touchedHistory_.Count > 0){
						//チュートリアル時はチェインアニメを再生しない.
						if(system.isTutorialQuest){
							// In tutorial steps 3 to 12, a chain shorter than that step's required
							// length is discarded. The forecasts are cleared, the cost label is
							// restored and only the traced panels are reset, so panels darkened by
							// tutorialSet stay dark. Steps without an entry here accept any
							// non-empty chain.
							if( (system.tutorialPanelIndex == 3 && touchedHistory_.Count < 5) ||
							    (system.tutorialPanelIndex == 4 && touchedHistory_.Count < 3) ||
							    (system.tutorialPanelIndex == 5 && touchedHistory_.Count < 3) ||
							    (system.tutorialPanelIndex == 6 && touchedHistory_.Count < 10) ||
							    (system.tutorialPanelIndex == 7 && touchedHistory_.Count < 3) ||
							    (system.tutorialPanelIndex == 8 && touchedHistory_.Count < 3) ||
							    (system.tutorialPanelIndex == 9 && touchedHistory_.Count < 3) ||
							    (system.tutorialPanelIndex == 10 && touchedHistory_.Count < 4) ||
							    (system.tutorialPanelIndex == 11 && touchedHistory_.Count < 10) ||
							    (system.tutorialPanelIndex == 12 && touchedHistory_.Count < 10)
							  ){
								if(this.chainObj_ != null){
									GameObject chainObj = this.chainObj_;
									long num = chainObj.transform.FindChild("ui_b_txt_round_num_1").GetComponent<game.common.ngui.SpriteNumber>().value;
									if(num > 0){
										chainObj.SetActive(false);			//これが原因でオブジェクトアクティブじゃないけど.
										chainObj.SetActive(true);			//リセットボタンを押した時にエラーが...な感じにする.
										Animator animator = chainObj.GetComponent<Animator>();
										animator.enabled = true;
										animator.SetTrigger("END");
									}
								}
								
								foreach (Enemy enemyObj in this.system.enemies)
								{
									system.clearProspection(enemyObj);
								}
								// 予測ダメージ表示をクリア
								system.clearProspection(system.player);
								system.inspector.playerCost.text = system.cost.current.ToString();
								
								foreach (Panel t in this.touchedHistory_)
								{
									t.setDefault();
									t.clear();
									t.deselect();
								}
								this.touchedHistory_.Clear();
								this.system.updatePanelLine();
								this.system.reserveCost(0);
								activeFinger_ = null;
								return;
							}
						}


						//panel.effectを非表示にする.
						this.system.noticeIcons.ExitMain();
						this.system.changeState(new CheckPanel(this.system, this.touchedHistory_, this.chainObj_));
						this.touchedHistory_.Clear();
						this.system.updatePanelLine();
						return;
					}
					// Reached for a release outside the area. Every enemy's and the player's
					// forecasts are cleared, and the cost label shows the current cost again.
					foreach (Enemy enemyObj in this.system.enemies)
					{
						system.clearProspection(enemyObj);
					}
					// 予測ダメージ表示をクリア
					system.clearProspection(system.player);
					system.inspector.playerCost.text = system.cost.current.ToString();
					
					//ポインタから手を離した時の処理.
					if(!system.isTutorialQuest){
						foreach (Panel panel in this.system.panels)
						{
							panel.setDefault();
							panel.setBlight();
							panel.clear();
							panel.deselect();
						}
					}else{//チュートリアル時はかじたまが行動済の所以外を暗く.
						foreach (Panel panel in this.system.panels)
						{
							panel.setDefault();
							panel.clear();
							panel.deselect();
						}
					}
					this.touchedHistory_.Clear();
					this.system.updatePanelLine();
					this.system.reserveCost(0);
				}

				activeFinger_ = null;
			}
		}

		/// <summary>
		/// パネルのキャンセル
		/// </summary>
		private void panelCancel()
		{
			// Restores the board like onUp's reset path. It requires touchedPanel_ to be non-null,
			// hides only the first multiplier label and clears the forecast for the target enemy
			// and the player.
			this.system.setButtonEnabled(true);
			// 倍率ふぉんと
			system.inspector.bairitsuFont[0].SetActive(false);
			this.system.hidePopupOnFinger();
			this.touchedPanel_.hideLine();
			this.touchedPanel_ = null;
			// 予測ダメージ表示をクリア
			system.clearProspection(system.targetEnemy);
			system.clearProspection(system.player);

			foreach (Panel panel in this.system.panels)
			{
				panel.setBlight();
				panel.clear();
				panel.deselect();
			}
			this.touchedHistory_.Clear();
			this.system.updatePanelLine();
			this.system.reserveCost(0);
		}

		/// <summary>
		/// 選択.
		/// </summary>
		private void selectPanel(Panel panel)
		{
			// isNext panels are never added to a chain.
			if (panel.isNext()) return;

			if (this.touchedPanel_ != null)
			{
				// The previous current panel's line is fixed to the new panel's anchor point
				// before the new panel becomes current and starts its own line.
				this.touchedPanel_.lineTo(panel.getAnchorPoint(this.touchedPanel_.x, this.touchedPanel_.y));
			}
			panel.selected();
			this.touchedPanel_ = panel;
			this.touchedPanel_.beginLine();
			this.system.updatePanelLine();

			this.touchedHistory_.Add(this.touchedPanel_);

			updateTotalDamage();

			setHighlight();
			this.system.onSe("sse_0024.akb");


			// count is the number of traced panels whose category matches at least one
			// forward-target player; each panel counts once, because of the break. HealCount
			// counts kHeal panels. For example, with specialPanelCost 5, five sword panels traced
			// with a sword wielder give count 5 and a special attack.
			bool panel_Special = false;

			string effect = "effect_panel_normal_pop_ssa";
			int count = 0;
			int HealCount = 0;
			foreach (Panel panelOnHolder in this.touchedHistory_)
			{
				foreach (CharacterObject characterObject in system.forardTargetPlayerCharacters())
				{
					if (panelOnHolder.weaponCategory == characterObject.character.toKajitama().weapon.weaponCategory)
					{
						++count;
						break;
					}
				}

				if (panelOnHolder.weaponCategory == WeaponCategory.kHeal)
				{
					++HealCount;
				}
			}
			if(count >= system.inspector.specialPanelCost) {
				panel_Special = true;
			}

			// When the threshold is met and the newest panel is sword, hit or pierce and matches a
			// forward player, it is marked special and gets the perfect pop effect.
			if (count >= this.system.inspector.specialPanelCost)
			{
				if (
					panel.weaponCategory == WeaponCategory.kSword ||
					panel.weaponCategory == WeaponCategory.kHit ||
					panel.weaponCategory == WeaponCategory.kPierce
				)
				{
					foreach (CharacterObject characterObject in system.forardTargetPlayerCharacters())
					{
						if (panel.weaponCategory == characterObject.character.toKajitama().weapon.weaponCategory)
						{
							panel.setSpecial();
							panel_Special = true;
							effect = "effect_panel_perfect_pop_ssa";
							break;
						}
					}
				}
			}
			
			// For a special chain, each living enemy gets its own total, divided by
			// arriveEnemyCount with integer division. For example, 900 with three living enemies
			// gives 300 each. Otherwise only targetEnemy receives the full total.
			if(panel_Special) {
				foreach (game.character.Enemy t in this.system.enemies)
				{
					if (!t.isDead)
					{
						// 備考:複数体いる場合、特殊マスを踏んだ際に予測ダメージが1体分しか表示されない。(PlayerAttack.calculateTotalDamage)
						int subDamage = PlayerAttack.calculateTotalDamage(
							this.system,
							this.touchedHistory_,
							panel_Special,
							t
						);
						subDamage = subDamage / this.system.arriveEnemyCount();
						if (subDamage > 0)
						{
							this.system.prospectEnemyHP(t, subDamage);
							system.setHpProssBerEnabled(true);
						}
					}
				}
			}
			else
			{
				int damage = PlayerAttack.calculateTotalDamage(this.system, this.touchedHistory_, panel_Special, this.system.targetEnemy);
				if (damage > 0)
				{
					this.system.prospectEnemyHP(system.targetEnemy, damage);
					system.setHpProssBerEnabled(true);
				}
			}

			// The player HP forecast is updated only when the chain contains at least one heal
			// panel.
			if (HealCount > 0)
			{
				system.prospectPlayerHP(CheckPanel.calculateHealAmount(system, touchedHistory_));
			}

			// 各キャラクターの攻撃力を計算。
			GameObject[] bairitsus = this.system.inspector.bairitsuFont;
			// Slot 0 is the active player. Slots 1 and 2 use nextPlayerCharacters when present. A
			// missing slot falls back to the active player's data, but setBairitsuFont returns
			// early for that slot. Each multiplier is rounded to 2 decimals.
			for (int i = 0; i < 3; ++i)
			{
				Kajitama kajitama = this.system.activePlayerCharacter.character.toKajitama();
				if (i > 0 &&
					i - 1 < system.nextPlayerCharacters.Count)
				{
					kajitama = system.nextPlayerCharacters[i - 1].character.toKajitama();
				}

				double atk = PlayerAttack.calculateMainDamageScale(system,
					touchedHistory_, kajitama, false, false);

				atk = System.Math.Round(atk, 2);
				setBairitsuFont(i, atk, kajitama.weapon.weaponCategory, panel_Special);
			}

			{
				int coutMask = count;

				// The counter shows count (the matching panels), not the raw history length, so
				// unmatched panels do not raise it.
				playChainAnimation(coutMask, false);

			}
			{
				Vector3 posO = new Vector3(panel.parameter.Position.x, panel.parameter.Position.y, 0.0f);
				SsSprite uiEffect = system.playUiEffect(effect, system.inspector.mainIconRoot.transform, posO);
				// The pop effect is placed at the panel's position under mainIconRoot, with its z
				// set from effectZ_.
				Utility.setTransformZ(uiEffect, effectZ_ * -5.0f);
			}
		}

		/// <summary>
		/// チェインアニメーション再生
		/// </summary>
		void playChainAnimation(int count, bool isBack)
		{
			// A count of zero or less leaves the counter unchanged. Otherwise object 0 is used
			// below 10, object 1 from 10 to 14 and object 2 from 15. The break flag is set from 10
			// upward.
			if (count <= 0) return;

			this.system.inspector.chainObjs[0].SetActive(false);
			this.system.inspector.chainObjs[1].SetActive(false);
			this.system.inspector.chainObjs[2].SetActive(false);

			chainObj_ = this.system.inspector.chainObjs[0];
			isPlayBreakChain_ = false;
			if (count >= 15)
			{
				chainObj_.SetActive(false);
				chainObj_ = this.system.inspector.chainObjs[2];
				isPlayBreakChain_ = true;
			}
			else if (count >= 10)
			{
				chainObj_.SetActive(false);
				chainObj_ = this.system.inspector.chainObjs[1];
				isPlayBreakChain_ = true;
			}

			//パネルの枚数に応じて表示するエフェクトを変更.
			chainObj_.SetActive(true);
			chainObj_.GetComponent<UISprite>().color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			SpriteNumber sprite = chainObj_.transform.FindChild("ui_b_txt_round_num_1").GetComponent<SpriteNumber>();

			// 現在値をパネルの数に。
			sprite.setValueImmidiate(count);
			Animator animator = chainObj_.GetComponent<Animator>();
			animator.enabled = true;
			// START fires only when moving forward onto exactly 1, 10 or 15; larger counts fire
			// COUNT. Stepping back onto those exact values fires nothing. For example, a backward
			// count of 12 selects object 1 and fires COUNT, while a backward count of 10 fires no
			// trigger.
			if (isPlayBreakChain_)
			{
				// 現在値が15になったら。
				if (count == 15 && !isBack)
				{
					animator.SetTrigger("START");
				}
				// 現在値が10になったら。
				else if (count == 10 && !isBack)
				{
					animator.SetTrigger("START");
				}
				else if (count > 10)
				{
					animator.SetTrigger("COUNT");
				}
			}
			else
			{
				// 現在値が1になったら。
				if (count == 1 && !isBack)
				{
					animator.SetTrigger("START");
				}
				else if (count > 1)
				{
					animator.SetTrigger("COUNT");
				}
			}
		}

		/// <summary>
		/// 倍率表示の設定.
		/// </summary>
		private void setBairitsuFont(int no, double attackScale,
			WeaponCategory category, bool isBreakAttack)
		{
			// The method returns when slot no has no character. For example, with one next
			// character, no = 2 gives Count 1 <= 1 and returns.
			if (this.system.nextPlayerCharacters.Count <= (no - 1))
				return;

			// ひとつめは自分。
			CharacterObject character = this.system.activePlayerCharacter;
			if (no > 0) character = this.system.nextPlayerCharacters[no - 1];

			float subScale = PlayerAttack.calculateSubDamageScale(
				this.system, character, this.touchedHistory_, isBreakAttack);
			// A zero or negative sub-scale or attack scale hides this slot's label instead of
			// showing ×0.
			if (subScale <= 0.0f || attackScale <= 0.0f)
			{
				this.system.inspector.bairitsuFont[no].SetActive(false);
				return;
			}
			this.system.inspector.bairitsuFont[no].SetActive(true);
			Transform attr = this.system.inspector.bairitsuFont[no].transform.FindChild("num");
			this.system.inspector.bairitsuFont[no].transform.parent = character.sprite.transform;
			// The shown value is attackScale times subScale, rounded to 2 decimals. For example,
			// 1.5 × 1.2 shows 1.8.
			double scale = attackScale * subScale;
			scale = System.Math.Round(scale, 2);
			attr.GetComponent<UILabel>().text = scale.ToString();
			attr.FindChild("num").GetComponent<UILabel>().text = scale.ToString();
			// The label is positioned in the character sprite's local space, then re-parented to
			// mainIconRoot. Assigning Transform.parent keeps the world position, so the label
			// stays above that character.
			system.inspector.bairitsuFont[no].transform.localPosition = new Vector3(-50.0f, 340.0f, 0.0f);
			system.inspector.bairitsuFont[no].transform.parent = system.inspector.mainIconRoot.transform;
			system.inspector.bairitsuFont[no].transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
			this.system.inspector.bairitsuFont[no].transform.FindChild("num").GetComponent<Animator>().enabled = true;
			this.system.inspector.bairitsuFont[no].transform.FindChild("num").GetComponent<Animator>().SetTrigger("Play");
		}

		/// <summary>
		/// 倍率かくすんだよ
		/// </summary>
		void hideBairitsuFont()
		{
			// Only the label components are disabled and the objects stay active; showBairitsuFont
			// turns the same components back on. cancelBairitsuFont instead deactivates the
			// objects, which setBairitsuFont reactivates.
			GameObject[] bairitsus = this.system.inspector.bairitsuFont;
			for (int i = 0; i < bairitsus.Length; ++i)
			{
				Transform num = bairitsus[i].transform.FindChild("num");
				num.GetComponent<UILabel>().enabled = false;
				num.FindChild("num").GetComponent<UILabel>().enabled = false;
				Transform kakeru = bairitsus[i].transform.FindChild("kakeru");
				kakeru.GetComponent<UILabel>().enabled = false;
				kakeru.FindChild("kakeru").GetComponent<UILabel>().enabled = false;
			}
		}

		/// <summary>
		/// 倍率ひょうじだよ
		/// </summary>
		void showBairitsuFont()
		{

			GameObject[] bairitsus = this.system.inspector.bairitsuFont;
			for (int i = 0; i < bairitsus.Length; ++i)
			{
				Transform num = bairitsus[i].transform.FindChild("num");
				num.GetComponent<UILabel>().enabled = true;
				num.FindChild("num").GetComponent<UILabel>().enabled = true;
				Transform kakeru = bairitsus[i].transform.FindChild("kakeru");
				kakeru.GetComponent<UILabel>().enabled = true;
				kakeru.FindChild("kakeru").GetComponent<UILabel>().enabled = true;
			}
		}

		/// <summary>
		/// 倍率かくすんだよ
		/// </summary>
		void cancelBairitsuFont()
		{
			GameObject[] bairitsus = this.system.inspector.bairitsuFont;
			for (int i = 0; i < bairitsus.Length; ++i)
			{
				bairitsus[i].SetActive(false);
			}
		}

		/// <summary>
		/// ハイライト設定
		/// </summary>
		private void setHighlight()
		{
			// Tutorials skip highlighting so the brightness set by tutorialSet is kept.
			if(system.isTutorialQuest){//チュートリアル時はマスを切り替えないのでハイライトをつけない.
				return;
			}

			Panel[,] panels = this.system.panels;

			// Selected panels stay bright. An unselected, non-isNext neighbour of the current
			// panel is bright when it shares the current panel's category or either side is
			// kChain; every other panel is darkened.
			List<Panel.Coord> coords = this.touchedPanel_.getValidAroundCoords();
			foreach (Panel panel in panels)
			{
				bool isHighlight = false;
				if (panel.isSelected())
				{
					isHighlight = true;
				}
				else {
					foreach (Panel.Coord coord in coords)
					{
						if (!panel.isNext() && panel.x == coord.x && panel.y == coord.y)
						{
							if (panel.weaponCategory == this.touchedPanel_.weaponCategory ||
								this.touchedPanel_.weaponCategory == WeaponCategory.kChain || panel.weaponCategory == WeaponCategory.kChain)
							{
								isHighlight = true;
								break;
							}
						}
					}
				}
				if (isHighlight)
				{
					panel.setBlight();
				}
				else {
					panel.setDark();
				}
			}
		}

		/// <summary>
		/// 戻る
		/// </summary>
		private void playBack()
		{
			// The method needs at least two traced panels. The last panel, which is also
			// touchedPanel_, is reset and removed, and the second-to-last becomes current again.
			Panel lastIndexSecond = this.lastOf(this.touchedHistory_, 2);
			if (lastIndexSecond != null)
			{
				this.touchedHistory_[this.touchedHistory_.Count - 1].setDefault();
				this.touchedHistory_[this.touchedHistory_.Count - 1].setBlight();
				this.touchedHistory_.RemoveAt(this.touchedHistory_.Count - 1);
				this.touchedPanel_.clear();
				this.touchedPanel_.deselect();
				this.touchedPanel_ = lastIndexSecond;
				this.system.updatePanelLine();

				updateTotalDamage();

				setHighlight();

				bool isBreakPanelMask = false;
				CharacterObject characterObject = this.system.activePlayerCharacter;
				int count = 0;
				int HealCount = 0;
				foreach (Panel panel in this.touchedHistory_)
				{
					foreach (CharacterObject characterObjectOnModel in system.forardTargetPlayerCharacters())
					{
						if (panel.weaponCategory ==
							characterObjectOnModel.character.toKajitama().weapon.weaponCategory)
						{
							++count;
							break;
						}
					}

					if (panel.weaponCategory == WeaponCategory.kHeal)
					{
						++HealCount;
					}
				}
				// Unlike selectPanel, playBack does not mark panels special. Below the threshold
				// in a boss battle, the markers are cleared.
				if (count >= system.inspector.specialPanelCost)
				{
					isBreakPanelMask = true;
				}
				else if(system.isBossBattle){
					clearBuiMarker();
				}

				//オブジェクトを非表示にする.
				if(count <= 0 && this.chainObj_ != null){
					GameObject chainObj = this.chainObj_;
					long num = chainObj.transform.FindChild("ui_b_txt_round_num_1").GetComponent<game.common.ngui.SpriteNumber>().value;
					if(num > 0){
						chainObj.SetActive(false);
					}
				}

				// ダメージ予測
				foreach (Enemy t in this.system.enemies)
				{
					// Every enemy's forecast is cleared first, so values from the longer chain do
					// not linger before the shorter chain is recomputed.
					system.clearProspection(t);
				}
				if (isBreakPanelMask)
				{
					foreach (game.character.Enemy t in this.system.enemies)
					{
						if (!t.isDead)
						{
							// 備考:複数体いる場合、マスを戻した際に予測ダメージが1体分しか表示されない。(PlayerAttack.calculateTotalDamage)
							int subDamage = PlayerAttack.calculateTotalDamage(
								this.system,
								this.touchedHistory_,
								isBreakPanelMask,
								t
							);
							subDamage = subDamage / this.system.arriveEnemyCount();
							if (subDamage > 0)
							{
								this.system.prospectEnemyHP(t, subDamage);
								system.setHpProssBerEnabled(true);
							}
						}
					}
				}
				else
				{
					int damage = PlayerAttack.calculateTotalDamage(this.system, this.touchedHistory_, isBreakPanelMask, this.system.targetEnemy);
					if (damage > 0)
					{
						this.system.prospectEnemyHP(system.targetEnemy, damage);
						system.setHpProssBerEnabled(true);
					}
				}
				if (HealCount > 0)
				{
					system.prospectPlayerHP(CheckPanel.calculateHealAmount(system, touchedHistory_));
				}
				else
				{
					// With no heal panels left, the player's forecast from an earlier heal panel
					// is removed.
					system.clearProspection(system.player);
				}

				int coutMask = count;

				// isBack true keeps the counter from replaying START when stepping back onto 1, 10
				// or 15.
				playChainAnimation(coutMask, true);

				// 各キャラクターの攻撃力を計算。
				GameObject[] bairitsus = this.system.inspector.bairitsuFont;
				for (int i = 0; i < 3; ++i)
				{
					Kajitama kajitama = this.system.activePlayerCharacter.character.toKajitama();
					if (i > 0 &&
						i - 1 < system.nextPlayerCharacters.Count)
					{
						kajitama = system.nextPlayerCharacters[i - 1].character.toKajitama();
					}

					double atk = PlayerAttack.calculateMainDamageScale(system,
						touchedHistory_, kajitama, false, false);

					atk = System.Math.Round(atk, 2);
					this.setBairitsuFont(i, atk, kajitama.weapon.weaponCategory, isBreakPanelMask);
				}
			}
		}

		private void clearBuiMarker(){
		}
		
		private List<SsSprite> buiMarkers_;

		private void updateTotalDamage(){
		}

		/// <summary>
		/// パネルを繋げられるかどうか.
		/// </summary>
		private bool canConnectPanel(Panel panel)
		{
			// 繋げようとしているパネルの属性が異なる場合は繋げられない.
			if (panel != null && this.touchedPanel_ != null)
			{
				// kChain on either side connects to any category; otherwise both categories must
				// be equal.
				if (//チェインのカテゴリ.
					panel.weaponCategory != WeaponCategory.kChain &&
					this.touchedPanel_.weaponCategory != WeaponCategory.kChain)
				{
					//通常のカテゴリ.
					if (panel.weaponCategory != this.touchedPanel_.weaponCategory)
					{
						return false;
					}
				}
			}
			
			// The target must be unselected and one of the eight neighbours of touchedPanel_,
			// which must be non-null here. The offset picks direction index i in stx order. For
			// example, current (2,2) to panel (3,2) gives xx 1, yy 0 and i 4. Both the current
			// panel's can(i) and the target's could(i) must allow the move.
			if (panel != null && !panel.isSelected())
			{
				// 隣接しているマスか?!
				int[,] stx = new int[,] 
				{
					{-1, -1}, { 0, -1}, { 1, -1}, 
					{-1,  0},           { 1,  0}, 
					{-1,  1}, { 0,  1}, { 1,  1}, 
				};
				int xx = panel.x - this.touchedPanel_.x;
				int yy = panel.y - this.touchedPanel_.y;
				for (int i = 0; i < 8; ++i)
				{
					if (xx == stx[i, 0] && yy == stx[i, 1])
					{
						return this.touchedPanel_.can(i) && panel.could(i);
					}
				}
			}

			return false;
		}

		/// <summary>
		/// マスを探す.
		/// </summary>
		private Panel findPanel(Vector2 position, bool isSmall, bool isTouch)
		{
			// The small mode needs touchedPanel_. Its checks pass exactly the eight cells at
			// distance one, diagonals included, and it tests them with isSmallCross against the
			// current centre. The first hit in x-then-y scan order is returned.
			if (isSmall)
			{
				Panel p;
				Panel[,] panels = this.system.panels;
				int lengthX = panels.GetLength(0);
				int lengthY = panels.GetLength(1);
				for (int i = 0; i < lengthX; ++i)
				{
					for (int j = 0; j < lengthY; ++j)
					{
						p = panels[i, j];
						
						bool isCheck = false;
						
						int xx = Mathf.Abs(p.x - this.touchedPanel_.x);
						int yy = Mathf.Abs(p.y - this.touchedPanel_.y);
						
						if (xx == 0)
						{
							isCheck = yy == 1;
						}
						else if (yy == 0)
						{
							isCheck = xx == 1;
						}
						else
						{
							isCheck = xx == 1 && yy == 1;
						}
						
						if (isCheck)
						{
							if (p.isSmallCross(this.touchedPanel_.center, position))
							{
								return p;
							}
						}
					}
				}
			}
			else {
				// The full mode returns the first panel whose isCross contains the position, or
				// null when none does.
				Panel p;
				Panel[,] panels = this.system.panels;
				int lengthX = panels.GetLength(0);
				int lengthY = panels.GetLength(1);
				for (int i = 0; i < lengthX; ++i)
				{
					for (int j = 0; j < lengthY; ++j)
					{
						p = panels[i, j];
						if (p.isCross(position))
						{
							return p;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// 後ろから見る.
		/// </summary>
		private T lastOf<T>(List<T> list, int point) where T : class
		{
			// point 1 gives the last element and point 2 the second-to-last. For example, [A, B,
			// C] with point 2 gives B. A list shorter than point gives null.
			if (list.Count >= point)
			{
				return list[list.Count - point];
			}
			else {
				return null;
			}
		}
	}
}
