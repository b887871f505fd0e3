/*
 * Resolves a finished panel chain. onStart removes leftover fix effects, hides the tutorial hint
 * for the current step and stops the panels' back effects. animate then rolls criticals and
 * special charge for each forward character, refunds cost by the number of matching panels,
 * deletes the panels with staggered effects and applies healing. The chosen follow-up state is
 * stored in next_ and reached through RunOutPanel. onUpdate keeps the line animation of the
 * chained panels running each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.common.ngui;
using game.util;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{

	/// <summary>
	/// 消去の状態、チェインアタックのステートをセットする
	/// </summary>
	public class CheckPanel : State
	{
		List<Panel> history_;
		Battle system_;
		State next_;
		GameObject chainObj_;

		public CheckPanel(Battle system, List<Panel> history, GameObject chainObj)
			: base (system)
		{
			system_ = system;
			// The history is copied, so later changes to the caller's list do not change which
			// panels this state deletes or passes on.
			history_ = new List<Panel> (history);
			chainObj_ = chainObj;
		}

		protected override void onStart()
		{
			foreach (CharacterObject character in system.getPlayerCharacters) {
				Transform root = character.sprite.transform.FindChild ("fix_effect");
				if( root != null ){
					system.DestoryObject( root.gameObject );
				}
				character.setisRoundSkillUsed( false );
			}
			
			if( system.isTutorialQuest ){
				// Each listed tutorial step hides its own hint object; step 20 and any unlisted
				// step hide nothing.
				if( system.tutorialState == 2 ){
					Transform tutorialRoot = system.tutorialBase.transform.FindChild("tutorial");
					tutorialRoot.FindChild("09_tutorial").gameObject.SetActive(false);
				}else if( system.tutorialState == 3 ){
					Transform tutorialRoot = system.tutorialBase.transform.FindChild("tutorial");
					tutorialRoot.FindChild("09_tutorial").gameObject.SetActive(false);
				}else if( system.tutorialState == 4 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_22").gameObject.SetActive(false);
				}else if( system.tutorialState == 6 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_36").gameObject.SetActive(false);
				}else if( system.tutorialState == 7 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_40").gameObject.SetActive(false);
				}else if( system.tutorialState == 8 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_48").gameObject.SetActive(false);
				}else if( system.tutorialState == 10 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_66").gameObject.SetActive(false);
				}else if( system.tutorialState == 11 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_69").gameObject.SetActive(false);
				}else if( system.tutorialState == 12 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_75").gameObject.SetActive(false);
				}else if( system.tutorialState == 17 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_99").gameObject.SetActive(false);
				}else if( system.tutorialState == 18 ){
					system.tutorialBase.transform.FindChild("tutorial_panel_104").gameObject.SetActive(false);
				}else if( system.tutorialState == 20 ){
				}
			}

			system.clearForwardKajitamaIcon (true);
			// In copy mode, each chained panel's weapon category is also registered through
			// addPanelCategoryCopy.
			foreach (Panel panel in history_) {
				if (system.isCopyPanel) {
					system.addPanelCategoryCopy(panel.weaponCategory);
				}
				panel.HideBackEffect();
			}
			system.StartCoroutine (animate ());
		}

		/// <summary>
		/// パネルのアニメーション　パネルが消え、チェインアタックが始まる
		/// </summary>
		protected override void onUpdate()
		{
			foreach (Panel panel in history_) {
				if( panel != null )
				{
					panel.UpdateLineAnimation();	////ラインのアニメーションを進める
				}
			}
		}

		/// <summary>
		/// チェインオーバー演出
		/// </summary>
		IEnumerator chainOver(bool isBreak)
		{
			// Plays the chain counter's END animation only when the shown count is above 0. The
			// object is switched off and on first so the Animator starts fresh. After 1 s the
			// counter is hidden either way.
			GameObject chainObj = chainObj_;	//無計算回数の取得
			long chainValue = chainObj.transform.FindChild ("ui_b_txt_round_num_1").GetComponent<SpriteNumber> ().value;
			if (chainValue > 0) {
				chainObj.SetActive(false);
				chainObj.SetActive(true);
				
				Animator chainAnim = chainObj.GetComponent<Animator>();
				chainAnim.enabled = true;
				chainAnim.SetTrigger("END");
			}
			yield return new WaitForSeconds (1.0f);
			chainObj.SetActive (false);
		}

		/// <summary>
		/// Lowers the footer first; the footer is raised again only on the path with no attack.
		/// </summary>
		IEnumerator animate()
		{
			yield return system.StartCoroutine(system.moveFooter(true));	//フッターを下げる

			int deleteCount = 0;				//生成したSSの数を管理
			int heal = 0;
			CharacterObject player = system.activePlayerCharacter;
			bool isAttackFlag = false;			//そもそもチェインしているか
			WeaponCategory weaponCategory = WeaponCategory.kSlash;
			bool isChangePerfect = false;		//パーフェクト攻撃に移行するか
			bool isSpecial = false;
			
			int breakCount = 0;
			
			//クリティカルとSPアタックの判定

			foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
				// chainCount is the number of chained panels that match this character's weapon
				// category. Any match marks the character as attacking.
				int chainCount = 0;
				
				//カウントの取得
				foreach (Panel panel in history_) {
					if( character.character.toKajitama().weapon.weaponCategory == panel.weaponCategory) {
						chainCount++;
						character.setisAttack(true);
					}
				}
				
				//そもそもチェインしているか検知
				if( chainCount > 0 )
				{
					isAttackFlag = true;
					
					if( !system.isTutorialQuest ){
						// クリティカル判定
						float random = UnityEngine.Random.Range(0.0f, 1.0f);
						int element = (int)character.character.toKajitama().weapon.weaponCategory;
						float criticalRaito = character.character.toKajitama().weapon.criticalPercentage;
						// Critical chance is (weapon critical + category boost + general boost)
						// multiplied by the character's criticalScale. Example: (0.1 + 0.05 + 0) ×
						// 2 = 0.3, so a roll under 0.3 is a critical. Tutorials skip both this
						// roll and the special charge.
						float criticalScale = (criticalRaito + system.player.criticalBoosts[element] + system.player.criticalBoost) * character.criticalScale;
						
						if( random < criticalScale ){
							character.setisCritical(true);
						}
						
						//SP
						if (character.character.toKajitama().specialRaito >= 1) {
							character.setisSpAttack (true);
							isSpecial = true;
							character.character.toKajitama().specialRaito = 0f;
						}else {
							float totalRaito = game.scene.battle2.expression.Expression.calculateChainSpecialAttackRatio(
								character.character.toKajitama().weapon.specialBlowPercentage , chainCount) + character.character.toKajitama().specialRaito;
							// The current ratio is already included in totalRaito,
							// so totalRaito replaces the stored value.
							character.character.toKajitama().specialRaito = totalRaito;
						}
					}
				}
			}
			
			// ブレイクを引いた行数
			foreach (Panel panel in history_) {
				// breakCount counts the panels that match at least one forward character. The
				// inner break stops a panel shared by two characters from counting twice.
				foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
					if( character.character.toKajitama().weapon.weaponCategory == panel.weaponCategory) {
						breakCount ++;
						break;
					}
				}
			}
			
			//コスト増減
			if ( breakCount >= 15) {
				// Refund tiers: 15 or more panels give 6, 10 to 14 give 4, 5 to 9 give 2, 1 to 4
				// give 1, and none give nothing. For example, 7 matching panels refund 2.
				system.healCost(6);
			}else if ( breakCount >= 10) {
				system.healCost(4);
			}else if ( breakCount >= 5) {
				system.healCost(2);
			}else if ( breakCount >= 1) {
				system.healCost(1);
			}
			
			//パーフェクト攻撃に移行するか
			if (breakCount >= system.inspector.specialPanelCost) {
				// Reaching the inspector's specialPanelCost in matching panels switches the attack
				// to a perfect attack.
				isChangePerfect = true;
			}
			
			//UIを外して、再適用する
			Transform root = system.inspector.uiEffect.transform;
			root.parent.gameObject.SetActive (false);
			root.parent.gameObject.SetActive (true);
			
			//消す
			bool isBreakEffectDone = false;
			// Panels are deleted 0.05 s apart. Only the first break panel gets the perfect-out
			// effect; the rest use the normal one. Each effect's z is 5 lower than the one before
			// (-5, -10, ...), so the effects layer in deletion order.
			foreach (Panel panel in history_) {
				deleteCount++;
				//パネルを消す
				panel.deselect();
				panel.clear();
				weaponCategory = panel.weaponCategory;
				if( panel.IsBreak() && !isBreakEffectDone ){
					isBreakEffectDone = true;
					// ブレイクの処理
					system_.onSe("se_0050.akb");
					
					Vector3 position = new Vector3 (panel.parameter.Position.x, panel.parameter.Position.y, 0);
					var effect = system.playUiEffect("effect_panel_perfect_out_ssa", system.inspector.mainIconRoot.transform, position);
					effect.Speed = system.inspector.battleSpeed;
					game.util.Utility.setTransformZ ( effect, -5 * deleteCount );
				}else {
					system_.onSe("se_0050.akb");
					
					Vector3 position = new Vector3 (panel.parameter.Position.x, panel.parameter.Position.y, 0);
					var effect = system.playUiEffect("effect_panel_normal_out_ssa", system.inspector.mainIconRoot.transform, position);
					effect.Speed = system.inspector.battleSpeed;
					game.util.Utility.setTransformZ ( effect, -5 * deleteCount );
				}

				bool isChange = false;
				// heal counts heal-category panels; any nonzero count triggers healing below.
				if (panel.weaponCategory == WeaponCategory.kHeal) {
					heal ++;
				}
				
				system.StartCoroutine (panel.deleteAnimation (isChange));
				yield return system.StartCoroutine (system.waitTime (0.05f));
			}
			
			yield return system.StartCoroutine (system.waitTime (0.2f));
			
			system.setHistoryPanelCount( history_.Count );
			if (!isAttackFlag) {	//チェインアタックが発生していない場合(スキルなどで)

				// With no matching panel there is no attack. Heal panels lead to PlayerHeal with
				// the amount from calculateHealAmount; otherwise stepFromBack runs and EnemyDamage
				// follows.
				yield return system.StartCoroutine(system.moveFooter(false));
				if( heal > 0)
				{
					next_ = new PlayerHeal (system, calculateHealAmount (system, history_), false, null);
				}else {

					system.stepFromBack();
					next_ = new EnemyDamage (system);
				}
				
			} else {			//チェインアタックが発生している場合(通常)
				
				// chainOver runs alongside; the heal and the choice of state below do not wait for
				// it.
				system.StartCoroutine( chainOver(isChangePerfect));

				//行があれば回復(ダメージの直前に実行する)
				if (heal > 0) {
					
					system.onSe("sse_0009.akb");
					system.onSe("sse_0030.akb");
					foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
						Vector3 position = character.sprite.transform.localPosition;
						Vector3 scale = character.sprite.transform.localScale;
						SsSprite effect = system.playEffect(system.inspector.playerRoot, "other_bafu_recovery_ssa", new Vector2(position.x, position.y), 1);	//effect
						effect.transform.localPosition = new Vector3(position.x, position.y, position.z - 100);
						effect.transform.localScale = scale * 0.7f;
						effect.Speed = system.inspector.battleSpeed;
					}
					
					// The amount is computed once and applied to the shared player HP; the effects
					// are only visual and shown on each forward character.
					int healPoint = calculateHealAmount (system, history_);		//回復量を計算する
					system.player.hp.heal(healPoint);
					
					system.StartCoroutine(recoveryFontAnimate( system.CreateRecoveryFont( healPoint, system.activePlayerCharacter ) ));
				}
				
				//ステートセット
				if (isChangePerfect) {
					next_ = new PlayerPerfectAttack (system_, history_ , isSpecial );
				} else {
					next_ = new PlayerAttack (system_, history_, isSpecial, 0 );
				}
			}
			
			bool isNormal = true;
			// A special or perfect attack makes RunOutPanel run with isNormal false.
			if (isSpecial || isChangePerfect ) {
				isNormal = false;
			}
			
			system_.setPlayerTaikiEnabled( false );
			system.changeState(new RunOutPanel( system, next_, isNormal ) );
		}

		/// <summary>
		/// Waits 0.65 s of delta time that battleSpeed does not scale, then destroys the recovery
		/// number.
		/// </summary>
		IEnumerator recoveryFontAnimate( GameObject fontRoot )
		{
			float kTime = 0.65f; //0.5 + 0.15
			float time = kTime;
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			system.DestoryObject( fontRoot );
		}

		/// <summary>
		/// Eases an effect from its position to the active player character's sprite over 0.3 s,
		/// then destroys it. The target position is read once at the start.
		/// </summary>
		IEnumerator moveEffect(GameObject effect)
		{
			float time = 0.3f;
			Vector3 startPosition = effect.transform.localPosition;
			Vector3 endPosition = system.activePlayerCharacter.sprite.transform.localPosition;

			while (time > 0.0f) {
				// イージング
				var t = Easing.ease( Easing.time( time, 0.3f ) );
				var position = startPosition - startPosition*t + endPosition*t;
				effect.transform.localPosition = position;
				
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			system.DestoryObject(effect);
		}

		/// <summary>
		/// Adds up every forward character's heal stat, multiplies it by
		/// PlayerAttack.calculateMainHealScale and by 0.1, and rounds down. Example: 120 + 80 = 200
		/// with a scale of 1.5 gives 30.
		/// </summary>
		public static int calculateHealAmount(Battle system, List<Panel> panels)
		{
			//回復量の計算、ダメージ量は流用

			int heal = 0;
			foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
				heal += character.character.toKajitama().heal;
			}

			int result = Mathf.FloorToInt (heal * PlayerAttack.calculateMainHealScale (system, panels) * 0.1f);
			return result;
		}

		/// <summary>
		/// Cost is 1.5 times the damage scale for the current CTB character's weapon, rounded up. A
		/// scale of 2.2 gives 3.3 and so 4.
		/// </summary>
		public static int calculateCostAmount(Battle system, List<Panel> panels)
		{
			//コストの計算、ダメージ量は流用
		
			Kajitama waza = system.ctb.now.character.toKajitama();
			float damageScale = PlayerAttack.calculateMainDamageScale (system,panels, waza , false, false);
			int heal = Mathf.CeilToInt (1.5f * damageScale);

			return heal;
		}
	}
}
