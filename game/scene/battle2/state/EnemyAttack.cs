/*
 * Runs one enemy turn of the battle. When the state starts, a coroutine asks the active enemy's
 * routine to pick a skill and reads that skill's master data into the shared fields skillId_,
 * isCharge_, actionType_, targetUnit_ and originUnit_. It then plays exactly one path: a
 * charge-up, the full attack animation with damage and a possible follow-up effect, or a support
 * action such as heal, stat up, escape, guard or status clear. After that it runs the anger check
 * and hands control to EnemyDamage when no enemy is left alive, or to PlayerDamage otherwise. Most
 * timers multiply deltaTime by the inspector's battleSpeed, or by skipSpeed_, which onUpdate
 * refreshes every frame, so waits that are already running speed up or slow down at once. Camera
 * moves all work by interpolating rearRoot's scale and position from wherever they currently are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using lib;
using lib.input;
using game;
using game.common;
using game.character;
using game.character.routine;
using game.data;
using game.util;
using game.scene.battle2.expression;

namespace game.scene.battle2.state {
	
	public class EnemyAttack : State {
		
		/// <summary>
		/// Skill chosen for this turn by checkEnemyAi. Every action coroutine looks up its master
		/// ActiveSkillData by this id, so checkEnemyAi must set it before any of them runs.
		/// </summary>
		private int skillId_;
		
		/// <summary>
		/// True when this turn is spent charging a skill instead of using it. Outside the tutorial,
		/// wait then plays charge and nothing else.
		/// </summary>
		private bool isCharge_;
		
		private bool isTouch_;
		
		/// <summary>
		/// Set by onExit so that playingSSAnimate loops stop adjusting sprite speed once the state
		/// has been left.
		/// </summary>
		private bool isEnd = false;
		
		/// <summary>
		/// First entry of the skill's originParameter. When targetUnit_ is not 6, wait uses it to
		/// pick the support coroutine: 14 heal, 2 or 3 statusUp, 33 remove, 11 guard, 47
		/// statusClear. Outside the tutorial it is only overwritten on a fresh skill pick that is
		/// not a charge release.
		/// </summary>
		private int actionType_ = 1;
		
		/// <summary>
		/// Target unit type of the skill. With 6, which is also the initial value, wait plays the
		/// attack animation instead of a support action.
		/// </summary>
		private int targetUnit_ = 6;
		
		/// <summary>
		/// Origin unit type of the skill. A value of 4 makes heal, statusUp and guard affect only
		/// the acting enemy; any other value makes them affect every living enemy.
		/// </summary>
		private int originUnit_ = 4;
		
		/// <summary>
		/// Multiplier that playingSSAnimate applies to a sprite's base speed while isTouch_ is
		/// true.
		/// </summary>
		private float maxSpeed_ = 1.8f;
		
		/// <summary>
		/// Multiplier on deltaTime in waitTime, zoomout, shakePlayer and zoom. onUpdate copies
		/// battleSpeed into it every frame.
		/// </summary>
		private float skipSpeed_ = 1.0f;

		public EnemyAttack (Battle system) : base (system) {
		}
		
		/// <summary>
		/// Takes the battle speed from the inspector. A speed above 1 turns on isTouch_, so cut-in
		/// sprites run faster. The wait coroutine is started on system, which carries the whole
		/// turn from here on.
		/// </summary>
		protected override void onStart() {
			maxSpeed_ = system.inspector.battleSpeed;
			// These subscriptions are removed again in onExit, so the state holds no handlers
			// after it is left.
			touch.onTouch += onTouch;
			touch.onUp += onUp;
			float speed = system.inspector.battleSpeed;
			if (speed > 1.0f) {
				isTouch_ = true;
				maxSpeed_ = speed;
				skipSpeed_ = maxSpeed_;
			}
			system.StartCoroutine (wait ());
		}
		
		protected override void onExit() {
			touch.onTouch -= onTouch;
			touch.onUp -= onUp;
			// Only the playingSSAnimate loops read this flag; coroutines already started on system
			// keep running.
			isEnd = true;
		}
		
		/// <summary>
		/// Once a speed above 1 has been seen, isTouch_ stays true even if the speed drops later,
		/// but skipSpeed_ follows battleSpeed every frame. For example, at battleSpeed 2 a
		/// waitTime(0.3) finishes after about 0.15 s of real time.
		/// </summary>
		protected override void onUpdate() {
			if (system.inspector.battleSpeed > 1.0f) {
				maxSpeed_ = system.inspector.battleSpeed;
				isTouch_ = true;
			}
			skipSpeed_ = system.inspector.battleSpeed;
		}
		
		private void onTouch(Finger finger, int no) {
		}
		
		private void onUp(Finger finger, int no) {
		}

		/// <summary>
		/// Starts the speed-tracking loop and returns at once, without waiting for it.
		/// </summary>
		private void playSSAnimate(SsSprite sprite) {
			system.StartCoroutine ( playingSSAnimate(sprite) );
		}
		
		/// <summary>
		/// Captures the sprite's speed once, then each frame resets it to that base and multiplies
		/// it by maxSpeed_ only while isTouch_ is set, so the factor is applied once and does not
		/// compound. Example: base 0.5 with maxSpeed_ 2 gives 1.0. The loop ends when the sprite
		/// reference compares equal to null, which with Unity's overloaded equality includes a
		/// destroyed object, or when isEnd is set.
		/// </summary>
		private IEnumerator playingSSAnimate(SsSprite sprite) {
			float baseSpeed = sprite.Speed;
			while (sprite != null) {
				if (isEnd) {
					yield break;
				}
				sprite.Speed = baseSpeed;
				if (isTouch_) {
					sprite.Speed = (sprite.Speed * maxSpeed_);
				}
				yield return new WaitForEndOfFrame ();
			}
		}

		
		/// <summary>
		/// Counts kTime down by deltaTime scaled with skipSpeed_, yielding before each subtraction
		/// so it always lasts at least one frame. It only finishes while skipSpeed_ stays above
		/// zero.
		/// </summary>
		private IEnumerator waitTime(float kTime) {
			float time = kTime;
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * skipSpeed_;
			}
		}
		
		/// <summary>
		/// Main turn sequence; it runs once per state.
		/// </summary>
		private IEnumerator wait() {
			// Must run first, because every branch below reads the fields it sets.
			checkEnemyAi();
			// A charging turn outside the tutorial only shows the charge effect and deals no
			// damage. In the tutorial, charging is ignored and the attack is played.
			if ( isCharge_ && !system.isTutorialQuest ) {
				yield return system.StartCoroutine ( charge() );
			}
			else if ( targetUnit_ == 6 || system.isTutorialQuest ) {
				yield return 	system.StartCoroutine( animate() );
			} else {
				// 14 and 2/3 are exclusive, while 33, 11 and 47 are separate checks. Any
				// actionType_ outside these values plays no action at all.
				if ( actionType_ == 14 ) {
					yield return system.StartCoroutine( heal() );
				} else if ( actionType_ == 2 || actionType_ == 3 ) {
					yield return system.StartCoroutine( statusUp (actionType_) );
				}
				//追加
				if( actionType_ == 33 ) {
					yield return system.StartCoroutine( remove() );
				}
				if( actionType_ == 11) {
					yield return system.StartCoroutine (  guard() );
				}
				if( actionType_ ==  47) {
					yield return system.StartCoroutine (  statusClear() );
				}
			}
			// The anger check runs after the action, whichever path was taken.
			yield return system.StartCoroutine( checkAnger () );
			// isArrived becomes true as soon as one enemy is not dead. An empty list, or enemies
			// that escaped through remove (which calls setDead), lead to EnemyDamage.
			bool isArrived = false;
			foreach (Enemy e in system.enemies) {
				if (!e.isDead) {
					isArrived = true;
					break;
				}
			}
			if (!isArrived) {
				system.changeState (new EnemyDamage (system));
			} else {
				system.changeState (new PlayerDamage (system));
			}
		}
		
		/// <summary>
		/// Builds the routine's input (all enemies, self, previous skill, player HP as a value with
		/// max and current, CTB turn, player cost) and lets the enemy's routine choose skillId_.
		/// The charge counter then decides whether that choice is used, replaced by the charged
		/// skill, or turned into a new charge.
		/// </summary>
		private void checkEnemyAi() {
			Enemy activeEnemy = system.activeEnemy;
			activeEnemy.action();
			// The HP value is constructed with the maximum first and then set to the current HP,
			// so the routine receives both.
			ParameterValue<int, IntBasicArithmetic> hp = new ParameterValue<int, IntBasicArithmetic>(system.player.hp.max);
			EnemyRoutine.Parameter parameter = new EnemyRoutine.Parameter ();
			parameter.enemies = system.enemies;
			parameter.self = activeEnemy;
			parameter.previousSkill = activeEnemy.previousSkill;
			hp.set (system.player.hp.current);
			parameter.playerHP = hp;
			parameter.turn = system.ctb.turn;
			parameter.playerCost = system.cost.current;
			EnemyRoutine.Result result = activeEnemy.routine.work (parameter);
			skillId_ = result.skillId;
			int targetId = result.targetId;
			ActiveSkillData activeSkillData;
			MasterParam.instance ().GetMasterActiveSkillData().TryGetValue (skillId_, out activeSkillData);
			// A positive count means an earlier turn started a charge. After updateAttackCharge
			// the count is read again: at 0 or below, the charge is cleared and previousSkill
			// replaces the routine's pick, so the charged skill fires now. Otherwise the enemy
			// keeps charging for another turn.
			if (activeEnemy.attackChargeCount > 0) {
				activeEnemy.updateAttackCharge();
				if (activeEnemy.attackChargeCount <= 0) {
					activeEnemy.clearAttackCharge();
					isCharge_ = false;
					skillId_ = activeEnemy.previousSkill;
				} else {
					isCharge_ = true;
				}
			} else {
				// Fresh pick outside the tutorial. The skill is recorded as previousSkill so a
				// later release can reuse it, and the first entries of its unit and parameter
				// arrays drive wait.
				if ( !system.isTutorialQuest ) {
					activeEnemy.setPreviousSkill( skillId_ );
					actionType_ = activeSkillData.originParameter[0];
					targetUnit_ = activeSkillData.targetUnitType[0];
					originUnit_ = activeSkillData.originUnitType[0];
					int targetElementType = activeSkillData.targetElementType[0];
					// A positive targetElementType[0] marks a skill that needs charging. Its value
					// is handed to setAttackCharge, and this turn becomes the charge turn.
					if ( targetElementType > 0 )  {
						activeEnemy.setAttackCharge( targetElementType );
						isCharge_ = true;
					} else {
						isCharge_ = false;
					}
				} else {
					// In the tutorial only the charge flag is updated. actionType_, targetUnit_
					// and originUnit_ keep their values, and wait plays the attack anyway because
					// of the tutorial check.
					int targetElementType = activeSkillData.targetElementType[0];
					if ( targetElementType > 0 )  {						
						activeEnemy.setAttackCharge( targetElementType );
						isCharge_ = true;
					} else {
						isCharge_ = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Shows the concentrating message, plays two sounds and attaches two effects to the enemy
		/// sprite so that they follow it. The first plays once and destroys itself; the second
		/// plays twice and is named "fix_effect". The 1.2 s wait uses WaitForSeconds, so battle
		/// speed does not shorten it.
		/// </summary>
		private IEnumerator charge() {
			system.setSpecialBolowText ( "力を集中させている！", false);
			system.onSe ("se_0067.akb");
			system.onSe ("sse_0024.akb");
			CharacterObject enemy = system.activeEnemyCharacter;
			Vector3 position = enemy.sprite.transform.localPosition;
			SsSprite effect = system.playEffect ("sp_set_sp_set_ssa", new Vector2( 0,0 ), 1);
			effect.transform.parent = enemy.sprite.transform;
			effect.transform.localPosition = new Vector3 (0, 135.0f, 2);
			effect.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			effect.PlayCount = 1;
			effect.DestroyAtEnd = true;
			effect.Speed = system.inspector.battleSpeed;
			SsSprite fix = system.playEffect ("sp_set_sp_set_another_ssa", new Vector2( 0,0 ), 1);
			fix.PlayCount = 2;
			fix.transform.parent = enemy.sprite.transform;
			fix.transform.localPosition = new Vector3 (-36, 160.0f, 1);
			fix.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			fix.name = "fix_effect";
			fix.Speed = system.inspector.battleSpeed;
			yield return new WaitForSeconds ( 1.2f );
			system.clearSpecialBolowText();
		}
		
		/// <summary>
		/// target is actionType_: 2 raises attack through setAttackScale, 3 raises speed through
		/// setSpeedScale. The scale is addValue[0] percent, so 150 becomes 1.5. The camera pans
		/// toward the enemy side (scale 1.2 at -110, 90) over 0.5 s of battle-speed-scaled time,
		/// applies the buff and effect, waits, and pans back to scale 1 at the origin.
		/// </summary>
		private IEnumerator statusUp(int target) {
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			system.setSpecialBolowText (data.name, false);
			Enemy enemy = system.activeEnemy;
			float value = data.addValue[0] * 0.01f;
			string effectName = "other_bafu_status_up_ssa";
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			float rearScale = 1.0f;
			float kTime = 0.5f;
			float time = kTime;

			while (time > 0.0f) {
				// start - start*t + end*t is the linear blend start + (end - start)*t, so t = 0
				// keeps the start value and t = 1 gives the end value. Example: startScale 1.0,
				// endScale 1.2, t 0.5 gives 1.1.
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			system.statusUpSe ();
			// With originUnit_ 4 only the acting enemy is buffed; otherwise the loop below buffs
			// each enemy that is neither dead nor at zero HP.
			if (originUnit_ == 4) {
				CharacterObject characterObject = system.activeEnemyCharacter;
				if (target == 2) {
					effectName = "other_bafu_status_up_atk_ssa";
					system.StartCoroutine ( system.statusUpAnimating ("攻撃力アップ", false));
					characterObject.character.toEnemy ().setAttackScale (value);
				} else if (target == 3) {
					effectName = "other_bafu_status_up_spd_ssa";
					system.StartCoroutine ( system.statusUpAnimating ("スピードアップ", false));
					characterObject.character.toEnemy ().setSpeedScale (value);
				}
				
				
				Vector3 position = characterObject.sprite.transform.localPosition;
				SsSprite effect = system.playEffect (effectName, new Vector2( 0,0 ), 1);
				effect.transform.parent = characterObject.sprite.transform;
				effect.transform.localPosition = new Vector3 (0 + (0.0f), 0.0f, 1 );
				effect.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
				effect.PlayCount = 1;
				effect.DestroyAtEnd = true;
				effect.Speed = system.inspector.battleSpeed;
			
			} else {
				foreach (CharacterObject characterObject in system.enemyCharacters) {
					enemy = characterObject.character.toEnemy ();
					if ( enemy.isDead || enemy.hp.current <= 0 ) {
					} else {
						if (target == 2) {
							effectName = "other_bafu_status_up_atk_ssa";
							system.StartCoroutine ( system.statusUpAnimating ("攻撃力アップ", false));
							characterObject.character.toEnemy ().setAttackScale (value);
						} else if (target == 3) {
							effectName = "other_bafu_status_up_spd_ssa";
							system.StartCoroutine ( system.statusUpAnimating ("スピードアップ", false));
							characterObject.character.toEnemy ().setSpeedScale (value);
						}
						
						
						Vector3 position = characterObject.sprite.transform.localPosition;
						SsSprite effect = system.playEffect (effectName, new Vector2( 0,0 ), 1);
						effect.transform.parent = characterObject.sprite.transform;
						effect.transform.localPosition = new Vector3 (0 + (0.0f), 0.0f, 1 );
						effect.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
						effect.PlayCount = 1;
						effect.DestroyAtEnd = true;
						effect.Speed = system.inspector.battleSpeed;
						// Copies the new attack and speed into the unitParameter entry at the same
						// index the enemy has in system.enemies, so enemyParamters must stay in
						// the same order as that list.
						int index = system.enemies.IndexOf (enemy);
						UnitParameters.EnemyParameter enemyParam = system.unitParameter.enemyParamters [index];
						enemyParam.attack = enemy.attack;
						enemyParam.speed = enemy.speed;
					}
				}
			}
			// Uses system's waitTime, not this class's, and then clears the skill name before
			// panning back.
			yield return system.StartCoroutine (system.waitTime ( 1.5f ));
			system.clearSpecialBolowText();

			// The return pan starts from wherever the first pan ended, read fresh from rearRoot.
			rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startScale = system.inspector.rearRoot.transform.localScale.x;
			endScale = 1.0f;
			endPositionX = 0.0f;
			endPositionY = 0.0f;
			rearScale = 1.2f;
			kTime = 0.5f;
			time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
		}
		
		/// <summary>
		/// Zooms to the player side, clears the status of every player character, both the Kajitama
		/// status and the character's round status, and then zooms back out.
		/// </summary>
		private IEnumerator statusClear() {
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			system.setSpecialBolowText (data.name, false);
			Enemy enemy = system.activeEnemy;
			float value = data.addValue[0] * 0.01f;
			
			yield return system.StartCoroutine ( zoominPlayer () );
			
			system.statusUpSe ();
			system.StartCoroutine ( system.statusDownAnimating ("浄化", true));
			foreach ( CharacterObject characterObject in system.getPlayerCharacters ) {
				Kajitama player = characterObject.character.toKajitama ();
				player.clearStatus ();
				characterObject.clearRoundStatus ();

			}
			yield return system.StartCoroutine (system.waitTime (1.5f));
			system.clearSpecialBolowText();
			yield return system.StartCoroutine ( zoomout () );
		}
		
		/// <summary>
		/// Raises the defense of the acting enemy (origin 4) or of every living enemy. element is
		/// originElementType[0] minus 1. Values 0 to 2 get a text prefix and an element-specific
		/// setZokuseiDamageScale; -1 (type 0) uses the general setDamageScale. Example:
		/// originElementType 2 gives element 1, the second prefix, and setZokuseiDamageScale(1,
		/// value).
		/// </summary>
		private IEnumerator guard() {
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			system.setSpecialBolowText (data.name, false);
			Enemy enemy = system.activeEnemy;
			float value = data.addValue[0] * 0.01f;
			// Indexes 3 and above still go to setZokuseiDamageScale but get no prefix text.
			int element = data.originElementType[0] - 1;
			string effectName = "skill_effect_damage_guard_ssa";
			string zokuseiName = string.Empty;
			if ( element == 0 ) {
				zokuseiName = "対斬 ";
			} else if ( element == 1 ) {
				zokuseiName = "対打 ";
			} else if ( element == 2 ) {
				zokuseiName = "対突 ";
			}
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			float rearScale = 1.0f;
			float kTime = 0.5f;
			float time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			// The camera pans before the sound and effects, and back after a 1.5 s wait, as in
			// statusUp.
			system.statusUpSe ();
			if (originUnit_ == 4) {
				CharacterObject characterObject = system.activeEnemyCharacter;
				
				system.StartCoroutine ( system.statusUpAnimating (zokuseiName + "防御力アップ", false));
				if ( element >= 0 ) {
					characterObject.character.toEnemy ().setZokuseiDamageScale (element, value);
				} else {
					characterObject.character.toEnemy ().setDamageScale( value );
				}
				SsSprite effect = system.playEffect ( effectName, new Vector2( 0,0 ), 1);
				effect.transform.parent = characterObject.sprite.transform;
				effect.transform.localScale = new Vector3(1, 1, 1);
				effect.transform.localPosition = new Vector3(-150, 40, 1);
			effect.Speed = system.inspector.battleSpeed;
			} else {
				foreach (CharacterObject characterObject in system.enemyCharacters) {
					enemy = characterObject.character.toEnemy ();
					if ( enemy.isDead || enemy.hp.current <= 0 ) {
					} else {
						system.StartCoroutine ( system.statusUpAnimating (zokuseiName + "防御力アップ", false));
						if ( element >= 0 ) {
							characterObject.character.toEnemy ().setZokuseiDamageScale (element, value);
						} else {
							characterObject.character.toEnemy ().setDamageScale( value );
						}
						SsSprite effect = system.playEffect ( effectName, new Vector2( 0,0 ), 1);
						effect.transform.parent = characterObject.sprite.transform;
						effect.transform.localScale = new Vector3(1, 1, 1);
						effect.transform.localPosition = new Vector3(-150, 40, 1);
			effect.Speed = system.inspector.battleSpeed;
					
					}
				}
			}
			
			
			
			yield return system.StartCoroutine (system.waitTime (1.5f));
			system.clearSpecialBolowText();
			
			rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startScale = system.inspector.rearRoot.transform.localScale.x;
			endScale = 1.0f;
			endPositionX = 0.0f;
			endPositionY = 0.0f;
			rearScale = 1.2f;
			kTime = 0.5f;
			time = kTime;
		
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
		}
		
		/// <summary>
		/// The heal amount is computed once from the acting enemy's heal stat and the same amount
		/// is given to each target. Example: heal 300 with addValue 25 gives ceil(75.0) = 75.
		/// Unlike statusUp, both pans end by snapping rearRoot exactly to the target scale and
		/// position.
		/// </summary>
		private IEnumerator heal() {
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			system.setSpecialBolowText (data.name, false);
			Enemy enemy = system.activeEnemy;
			float value = data.addValue[0] * 0.01f;
			
			
			
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			float rearScale = 1.0f;
			float kTime = 0.5f;
			float time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			// Snapping here makes the layout exact even if the last frame's t did not land on the
			// end value.
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			
			// enemy still refers to system.activeEnemy at this point, so the acting enemy's stat
			// sets the amount for every target.
			int heal = Mathf.CeilToInt (enemy.heal * value);
			
			system.StartCoroutine (recoveryFontAnimate (system.CreateEnemyRecoveryFont (heal, system.activePlayerCharacter)));
			system.onSe ("sse_0009.akb");
			
			if (originUnit_ == 4) {
				CharacterObject characterObject = system.activeEnemyCharacter;
				enemy = characterObject.character.toEnemy ();
				Vector3 position = characterObject.sprite.transform.localPosition;
			
				Vector3 scale = characterObject.sprite.transform.localScale;
			
				SsSprite effect = system.playEffect (system.inspector.enemyRoot, "other_bafu_recovery_ssa", new Vector2( position.x, position.y ), 1 );
				effect.transform.localPosition = new Vector3( position.x, position.y, position.z - 100.0f);
				effect.transform.localScale = scale * 0.7f;
				enemy.hp.heal (heal);
				
				system.StartCoroutine (recoveryFontAnimate (system.CreateEnemyRecoveryFont (heal, system.activePlayerCharacter)));
			} else {
				// Dead enemies and enemies at zero HP are skipped, so healing does not bring
				// anyone back.
				foreach (CharacterObject characterObject in system.enemyCharacters) {
					enemy = characterObject.character.toEnemy ();
					if ( enemy.isDead || enemy.hp.current <= 0 ) {
					} else {
						
						
						Vector3 position = characterObject.sprite.transform.localPosition;
						
						Vector3 scale = characterObject.sprite.transform.localScale;
						
						SsSprite effect = system.playEffect (system.inspector.enemyRoot, "other_bafu_recovery_ssa", new Vector2( position.x, position.y ), 1 );
						effect.transform.localPosition = new Vector3( position.x, position.y, position.z - 100.0f);
						effect.transform.localScale = scale * 0.7f;
			effect.Speed = system.inspector.battleSpeed;
						enemy.hp.heal (heal);
					
					}
				}
			}
			yield return system.StartCoroutine (system.waitTime ( 1.5f ));

			rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startScale = system.inspector.rearRoot.transform.localScale.x;
			endScale = 1.0f;
			endPositionX = 0.0f ;
			endPositionY = 0.0f;
			rearScale = 1.2f;
			kTime = 0.5f;
			time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			
			
			system.clearSpecialBolowText();
		}
		
		/// <summary>
		/// Escape action. The camera first zooms to the enemy. Then the player's removeResist is
		/// checked as a percent: Random.Range(0,100) yields 0 to 99, so a resist of 30 blocks the
		/// escape on 30 of 100 values. A blocked escape shows the failure text and zooms out before
		/// the skill name is ever shown.
		/// </summary>
		private IEnumerator remove() {
			yield return system.StartCoroutine ( zoominEnemy () );
			if ( system.player.removeResist > 0 && UnityEngine.Random.Range(0,100) < system.player.removeResist ) {
				system.StartCoroutine (system.statusDownAnimating ("逃走…失敗！", false));
				yield return system.StartCoroutine (system.waitTime (1.0f));
				yield return system.StartCoroutine (zoomout ());
				yield break;
			}
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			system.setSpecialBolowText (data.name, false);
			CharacterObject enemy = system.activeEnemyCharacter;
			
			// The fade-out starts at the same time as the slide below, and the fade runs on its
			// own.
			system.StartCoroutine ( system.ssFadeout (enemy.sprite, 1.0f, false ));
			
			Vector3 position = enemy.sprite.transform.localPosition;
			Vector3 startPosition = position;
			yield return system.StartCoroutine ( system.waitTime ( 0.3f ));
			
			// After 0.3 s the enemy leaves the battle: its erase starts, it is marked dead, and it
			// is taken out of the CTB order and the notice icons, which are then refreshed.
			// Because of setDead, the alive check at the end of wait no longer counts it.
			Enemy e = enemy.character.toEnemy ();
			system.StartCoroutine ( system.eraseEnemy ( e, null) );
			e.setDead ();
			system.ctb.removeCharacter( e );
			system.noticeIcons.remove( e );
			system.noticeIcons.update ( system );
			system.setEnemyEscaped ();
			
			float kTime = 1.0f;
			float time = kTime;
			
			
			// Slides the sprite horizontally from its start x toward 1500 over 1 s of unscaled
			// deltaTime, then parks it at x 1000 with its y and z unchanged.
			while ( time > 0.0f ){
				float t = Easing.ease( Easing.time( time, kTime ) );
				enemy.sprite.transform.localPosition = new Vector3 (startPosition.x - startPosition.x * t + 1500.0f * t,position.y, position.z);
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
			enemy.sprite.transform.localPosition = new Vector3 (1000,position.y, position.z);
			system.clearSpecialBolowText();
			yield return system.StartCoroutine ( zoomout () );
		}
		
		/// <summary>
		/// Removes a recovery number after 0.65 s of WaitForSeconds time.
		/// </summary>
		private IEnumerator recoveryFontAnimate(GameObject fontRoot) {
			yield return new WaitForSeconds (0.65f);
			system.DestoryObject (fontRoot);
			system.DestoryObject (fontRoot);
		}
		
		/// <summary>
		/// Plays the attack. It waits until no enemy is appearing and until the enemy's current
		/// animation name contains "wait", classifies the skill motion, optionally shows a special
		/// cut-in, plays the attack motion and applies damage on its first user-data key. It then
		/// finishes the player's damage motions and applies the follow-up effect from the skill's
		/// second entries.
		/// </summary>
		private IEnumerator animate() {
			CharacterObject enemy = system.activeEnemyCharacter;
			// Both loops are do-while, so at least one frame passes even when the condition is
			// already false.
			do {
				yield return new WaitForEndOfFrame ();
			} while (system.isAppearEnemy);
			do {
				yield return new WaitForEndOfFrame ();
			} while (enemy.sprite.Animation.name.IndexOf("wait") < 0);
			yield return system.StartCoroutine (waitTime (0.3f));
			Enemy activeEnemy = system.activeEnemy;
			bool isSp = false;
			bool isNormalAttack = true;
			ActiveSkillData data;
			MasterParam.instance().GetMasterActiveSkillData().TryGetValue(skillId_, out data);
			SsSprite background = null;
			int motionType = 0;
			int playMotion = 0;
			// Doll units treat motions 10 to 12 as special and 11 or 12 as the large cut-in; other
			// enemies treat 14 or 15 as special and 15 as the cut-in. Any other motion is a normal
			// attack with no skill name shown.
			if (activeEnemy.isDollUnit) {
				if (data.motion == BasicSkillData.MOTION_10 ||
				    data.motion == BasicSkillData.MOTION_11 ||
				    data.motion == BasicSkillData.MOTION_12) {
					isNormalAttack = false;
					if (data.motion == BasicSkillData.MOTION_11 ||
					    data.motion == BasicSkillData.MOTION_12) {
						isSp = true;
					}
				}
			} else {
				//エネミー用モーション
				if (data.motion == BasicSkillData.MOTION_14 ||
				    data.motion == BasicSkillData.MOTION_15) {
					isNormalAttack = false;
					if (data.motion == BasicSkillData.MOTION_15) {
						isSp = true;
					}
				}
			}
			motionType = activeEnemy.data.motionType_; 
			playMotion = data.motion;
			int attackMotion = data.motion;
			// The tutorial always uses motion 13 as a normal attack, whatever the skill data says.
			if ( system.isTutorialQuest ) {
				attackMotion = BasicSkillData.MOTION_13;
				isNormalAttack = true;
				isSp = false;
			}
			if (!isNormalAttack) {
				system.setSpecialBolowText (data.name, false);
				if (isSp) {
					// The cut-in background appears only for break enemies and doll specials, even
					// when isSp is true. background stays null otherwise, which the end of this
					// method checks before fading it.
					if (activeEnemy.isBreakEnemy || activeEnemy.isDollSpecial) {
						
						background = system.playEffect (
							system.inspector.cutinBack,
							"askill_sp_bg_bg_ssa", 
							new Vector2 ( 0, -70), 
							0
						);
						Utility.setTransformZ (background, 0);
					
						background.Speed = 1.0f;
						background.DestroyAtEnd = false;
						playSSAnimate ( background );
						// Every vertex color's alpha is set to 0 and the sprite is forced to
						// refresh, so the background starts invisible and ssFadein can bring it up
						// over 0.4 s.
						for (int i=0;i < background._colors.Length; ++i) {
							Color newColor = background._colors[i];
							newColor.a = 0;
							background._colors[i] = newColor;
						}
						background._colorChanged = true;
						background.UpdateAlways();
						system.StartCoroutine ( system.ssFadein(background, 0.4f));
					
					
						SsSprite backgroundLine = system.playEffect (
							system.inspector.cutinBack,
							"askill_sp_bg_line_bg_ssa", 
							new Vector2 ( 0, -70), 
							1
						);
						Utility.setTransformZ (backgroundLine, -30);
						backgroundLine.Speed = 0.5f;
						backgroundLine.DestroyAtEnd = true;
						playSSAnimate ( backgroundLine );
						system.StartCoroutine ( system.fadeOutBackgroundObj ());
						yield return system.StartCoroutine (waitTime (0.5f));
						yield return system.StartCoroutine (zoomin ());
	
					}
				}
			}
			
			
			// The enemy root is moved to z -600 for the attack and restored to oldZ after the
			// motion ends.
			system.switchAnimation (enemy, enemy.character.getAttackMotion (attackMotion));
			activeEnemy.checkBrokenParts (enemy.sprite, system);
			float oldZ = system.inspector.enemyRoot.transform.localPosition.z;
			Utility.setTransformZ( system.inspector.enemyRoot , -600 );
			
			// A play count of 1 makes IsPlaying turn false when the motion ends, which ends the
			// wait loop below. It is reset to 0 afterward.
			enemy.sprite.PlayCount = 1;
			// The base damage is computed before the animation. The drain follow-up below uses
			// this value, not the one reduced by the player's resists. Example for the tutorial
			// override: current HP 500 gives ceil(400.0) = 400.
			int damage = Expression.calculateEnemyAttack (activeEnemy, skillId_);
			if ( system.isTutorialQuest ) {
				damage = Mathf.CeilToInt (system.player.hp.current * 0.8f); //小悪魔とのチュートリアルは倒せないようにするため、全体攻撃は80％にしておく
			}
			List<CharacterObject> players = new List<CharacterObject>();
			players = system.forardTargetPlayerCharacters ();
			bool isDamged = false;
			
			// Called on every user-data key of the enemy's root part. Each call plays the attack
			// sound and, unless the player is stoned, shakes every targeted player character. Only
			// the first call, guarded by isDamged, starts the damage motions, plays the extra
			// sounds and applies the damage, so a multi-key motion shakes repeatedly but deals
			// damage once.
			SsPart.KeyframeCallback c = null;
			c = delegate (SsPart part, SsAttrValueInterface value) {
				if (activeEnemy.isDollUnit) { //除幻体はモーションによる
					system.playPlayerAttackSe (enemy, playMotion, false);
				} else { //エネミーの場合はモーションではなく、武器カテゴリで音が変わる
					system.playEnemyAttackSe (motionType, playMotion);
				}
				if (!system.player.isStone) {
					foreach (CharacterObject characterObject in players) {
						CharacterObject temp = characterObject;
						system.StartCoroutine (shakePlayer (characterObject));
						if (!isDamged) {
							system.StartCoroutine (damagePlayer (true, temp, null));
						}
					}
				}
				if (!isDamged) {
					//攻撃SEが二つあるものはここで再生する
					system.playEnemyAttackOnceSe (motionType, playMotion);
					
					// Certain textures of enemies with motionType_ 12 using motion 15 add extra
					// sounds on the first hit.
					if (activeEnemy.data.motionType_ == 12
					    && playMotion == BasicSkillData.MOTION_15) {
						if (activeEnemy.data.texture_ == 113) {
							system.onSe ("se_0037.akb");
							system.onSe ("se_0047.akb");
						} else if (activeEnemy.data.texture_ == 114) {
							system.onSe ("se_0037.akb");
							system.onSe ("se_0059.akb");
						} else if (activeEnemy.data.texture_ == 115) {
							system.onSe ("se_0037.akb");
							system.onSe ("se_0059.akb");
						} else if (activeEnemy.data.texture_ == 116) {
							system.onSe ("se_0030.akb");
							system.onSe ("se_0037.akb");
							system.onSe ("se_0095.akb");
						} else if (activeEnemy.data.texture_ == 117) {
							system.onSe ("se_0037.akb");
							system.onSe ("se_0059.akb");
						} else if (activeEnemy.data.texture_ == 118) {
							system.onSe ("se_0030.akb");
							system.onSe ("se_0037.akb");
							system.onSe ("se_0095.akb");
						}
					}
					isDamged = true;
					int weaponCategoryId = activeEnemy.data.weaponCategoryId_;
					// The reduction multiplies three resists: one indexed by weapon category, one
					// indexed by motionType_ minus 1 (so motionType_ 1 uses index 0), and the flat
					// damage resist. Example: 0.8 * 1.0 * 0.9 = 0.72, so a total of 1000 becomes
					// ceil(720.0) = 720.
					int motionIndex = activeEnemy.data.motionType_ - 1;
					float scale = system.player.zokuseiDamageResists [weaponCategoryId] * system.player.motionDamageResists [motionIndex] * system.player.damageResists;
					int setDamage = Mathf.CeilToInt (system.getEnemyAttackTotalDamage (damage, enemy.character.toEnemy ().data.weaponCategoryId_) * scale);
					// noDamageScale is a probability from 0 to 1 compared with a uniform float. At
					// 0.2, about one hit in five becomes 0 damage and shows the nullify text. The
					// tutorial skips this roll.
					if ( !system.isTutorialQuest && system.player.noDamageScale > 0.0f ) {
						float chance = UnityEngine.Random.Range(0.0f, 1.0f);
						if ( chance < system.player.noDamageScale ) {
							setDamage = 0;
							system.StartCoroutine( system.statusUpAnimating("ダメージ無効", true) );
						}
					}
					// Uses system's damagePlayer to change HP, which is a different method from
					// this class's coroutine of the same name.
					system.damagePlayer (setDamage);
					GameObject fontRoot = system.CreateDamageFont (setDamage, system.activePlayerCharacter );
					system.StartCoroutine (damageFontAnimate (fontRoot));
				}
			};
			// The handler is attached only while the attack motion plays and is removed right
			// after, so the wait motion's keys cannot trigger damage again.
			enemy.sprite._rootPart.OnUserDataKey += c;
			while (enemy.sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame ();
			}
			enemy.sprite._rootPart.OnUserDataKey -= c;
			// Each second-phase damagePlayer adds an entry to ends before its first yield, since
			// StartCoroutine runs it up to that point at once, and removes one entry when its
			// motion ends. The loop further down therefore waits for every player's damage motion
			// to finish.
			List<bool> ends = new List<bool> ();
			if (!system.player.isStone) {
				// If no key fired during the motion, the flag is only set here: no damage was
				// applied and no damage motion is resumed.
				if (!isDamged) {
					isDamged = true;
				} else {
					foreach (CharacterObject player in players) {
						CharacterObject temp = player;
						system.StartCoroutine (damagePlayer (false, temp, ends)); //FALSEを送る２回目（攻撃が終わるまで）
					}
				}
			}

			Utility.setTransformZ( system.inspector.enemyRoot , oldZ );
			system.switchAnimation (enemy, enemy.character.getWaitMotion ());
			activeEnemy.checkBrokenParts (enemy.sprite, system);
			enemy.sprite.PlayCount = 0;
			if (!isNormalAttack) {
				system.clearSpecialBolowText();
			}
			while (ends.Count > 0) {
				yield return new WaitForEndOfFrame ();
			}
			
			
			// Only the large cut-in zooms back out; the background fades only if it was created
			// above.
			if (isSp) {
				yield return system.StartCoroutine (zoomout ());
				if (background != null) {
					system.StartCoroutine ( system.fadeInBackgroundObj ());
					yield return system.StartCoroutine (system.ssFadeout (background, 0.4f, true));
				}
			}
			
			
			//攻撃
			int target = data.targetParameter[1];
			// The follow-up effect comes from the second entries of the skill data. For stone and
			// poison, originElementType[1] acts as the base chance in percent.
			int element = data.originElementType[1];
			// Drain: ceil(damage * addValue[1] / 100) is added to the acting enemy's HP. Example:
			// damage 400 with addValue 25 heals 100.
			if (target == 1) {
				float value = data.addValue[1] * 0.01f;
				int heal = Mathf.CeilToInt(damage * value);
				activeEnemy.hp.heal (heal);
					
				system.StartCoroutine (recoveryFontAnimate (system.CreateEnemyRecoveryFont (heal, system.activePlayerCharacter)));				
				yield return system.StartCoroutine (zoominEnemy ());	
				system.StartCoroutine ( system.statusUpAnimating ("HP吸収", false));	
				system.onSe ("sse_0009.akb");	
				CharacterObject characterObject = system.activeEnemyCharacter;
				Vector3 position = characterObject.sprite.transform.localPosition;
			
				Vector3 scale = characterObject.sprite.transform.localScale;
			
				SsSprite effect = system.playEffect (system.inspector.enemyRoot, "other_bafu_recovery_ssa", new Vector2( position.x, position.y ), 1 );
				effect.transform.localPosition = new Vector3( position.x, position.y, position.z - 100.0f);
				effect.transform.localScale = scale * 0.7f;
				
				yield return system.StartCoroutine ( waitTime (1.0f));	
				yield return system.StartCoroutine (zoomout ());
			} else if (target == 34) {
				// No new stone is applied while the player is already stoned or poisoned. The roll
				// succeeds when Random.Range(0,100) is below element minus stoneResist, so 60
				// minus 20 gives 40 of 100 values. addValue[1] becomes the stone turn count.
				if (system.player.isStone || system.player.isPoison ) {
					yield break;
				}
				if (UnityEngine.Random.Range (0 , 100) >= element - system.player.stoneResist) {
					yield break;
				}
				int value = data.addValue[1];
				yield return 	system.StartCoroutine ( waitTime (0.5f));
				
				system.player.isStone = true;
				system.player.stoneTurn = value;
				yield return system.StartCoroutine ( zoominPlayer () );
				system.statusDownSe ();
				system.StartCoroutine ( system.statusDownAnimating ("石化効果", true));
				foreach ( CharacterObject characterObject in system.forardTargetPlayerCharacters ()) {
					SsSprite sprite = characterObject.sprite;
					
					SsSprite effect = system.playBattleEffect ( characterObject, system.inspector.playerRoot, "other_debafu_badstatus_sekika_ssa");
					effect.transform.parent = characterObject.sprite.transform;
					effect.transform.localPosition = new Vector3 (0 , 0 , 1);
					effect.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
					effect.Speed = system.inspector.battleSpeed;
					// Sets the shader's _Stone float on each non-null material and pauses the
					// sprite.
					Material[] mats = sprite._materials;
					foreach (Material m in mats) {
						if (m != null) {
							m.SetFloat ("_Stone", 1.0f);
						}
					}
					sprite.Pause ();
				}
				
				
				
				yield return system.StartCoroutine ( waitTime (1.0f));
				yield return system.StartCoroutine ( zoomout () );
				
			} else if (target == 35) {
				if (system.player.isStone || system.player.isPoison ) {
					yield break;
				}
				// Poison uses the same blocking rule and roll, with poisonResist.
				// originParameter[1] sets the damage scale in percent (20 gives 0.2), and
				// addValue[1] sets the poison turn count.
				if (UnityEngine.Random.Range (0 , 100) >= element - system.player.poisonResist) {
					yield break;
				}
				int value = data.addValue[1];
				float scale = (float)data.originParameter[1] / 100.0f;
				system.player.poisonDamageScale = scale;
				yield return 	system.StartCoroutine ( waitTime (0.5f));
				
				system.player.isPoison = true;
				system.player.poisonTurn = value;
				yield return system.StartCoroutine ( zoominPlayer () );
				foreach ( CharacterObject characterObject in system.forardTargetPlayerCharacters ()) {
					SsSprite effect = system.playBattleEffect ( characterObject, system.inspector.playerRoot, "other_debafu_badstatus_doku_ssa");
					effect.transform.parent = characterObject.sprite.transform;
					effect.transform.localPosition = new Vector3 (0 , 0 , 1);
					effect.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
					effect.Speed = system.inspector.battleSpeed;
				}
				
				
				system.statusDownSe ();
				system.StartCoroutine ( system.statusDownAnimating ("毒効果", true));
				
				
				yield return system.StartCoroutine ( waitTime (1.0f));
				yield return system.StartCoroutine ( zoomout () );
			} else if (target == 22 ) {
				// Cost damage removes ceil(current cost * addValue[1] / 100). Example: cost 7 with
				// addValue 50 gives ceil(3.5) = 4.
				int value = data.addValue[1];
				float scale = (float)value / 100.0f;
				yield return 	system.StartCoroutine ( waitTime (0.5f));
				yield return system.StartCoroutine ( zoominPlayer () );
				system.statusDownSe ();
			    system.StartCoroutine ( system.statusDownAnimating ("コストダメージ", true));
				int useCost = Mathf.CeilToInt ( system.cost.current * scale);
				system.useCost ( useCost );
				yield return system.StartCoroutine ( waitTime (1.0f));
				
				yield return system.StartCoroutine ( zoomout () );
			}
			// The closing pause runs on every path except the early returns when stone or poison
			// does not take effect.
			yield return system.StartCoroutine ( waitTime (0.8f));
		}
		
		/// <summary>
		/// Does nothing unless the active enemy exists and is angry. When IsAngerContinue reports
		/// the anger is over, it clears it, resets the sprite speed to motionSpeed times
		/// battleSpeed, fades a red offset from 0.3 to 0 over 0.5 s of unscaled deltaTime, zeroes
		/// the offset, and holds the message for another 0.5 s.
		/// </summary>
		private IEnumerator checkAnger() {
			Enemy activeEnemy = system.activeEnemy;
			if (activeEnemy == null) {
				yield break;
			}
			if (!activeEnemy.isAnger) {
				yield break;
			}
			if (!activeEnemy.IsAngerContinue ()) {
				system.setSpecialBolowText( "怒りモード終了", false);
				activeEnemy.clearAnger ();
				SsSprite e = system.activeEnemyCharacter.sprite;
				e.Speed = activeEnemy.motionSpeed * system.inspector.battleSpeed;
				float redMax = 0.3f;
				float kTime = 0.5f;
				float time = kTime;
				while (time > 0.0f) {
					float t = Easing.ease (Easing.time (time, kTime));
					ColorOffset color = new ColorOffset (redMax - redMax * t, 0.0f, 0.0f);
					SceneBase<Battle>.changeAnimationColor (e, color);
					yield return new WaitForEndOfFrame ();
					time -= Time.deltaTime;
				}
				SceneBase<Battle>.changeAnimationColor (e, new ColorOffset (0.0f, 0.0f, 0.0f));
				yield return new WaitForSeconds (0.5f);
				system.clearSpecialBolowText();
			}
		}
		
		 
		/// <summary>
		/// Pan used only before the special cut-in: scale 0.9 at (130, -60) over 0.6 s of unscaled
		/// deltaTime, ending with a snap to the exact target.
		/// </summary>
		private IEnumerator zoomin() {
			float rearScale = 1.0f;
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			Vector3 startPosition = system.inspector.rearRoot.transform.localPosition;
			Vector3 startScale = system.inspector.rearRoot.transform.localScale;
			float endScale = 0.9f;
			int endPositionX = 130;
			int endPositionY = -60;
			float kTime = 0.6f;
			float time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale.x - startScale.x * t + endScale * t;
				rearPositionX = startPosition.x - startPosition.x * t + endPositionX * t;
				rearPositionY = startPosition.y - startPosition.y * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			
		}
		
		
		/// <summary>
		/// Pans to the enemy side (scale 1.2 at -110, 90). It returns at once when the scale is
		/// already exactly 1.2, which an earlier snap leaves behind, so a second call does not
		/// replay the pan. Only the scale is checked, not the position.
		/// </summary>
		private IEnumerator zoominEnemy() {
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			float rearScale = startScale;
			float kTime = 0.5f;
			float time = kTime;
			if ( startScale == endScale ) {
				yield break;
			}
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			
			
		}
		
		/// <summary>
		/// Pans to the player side (scale 1.2 at 10, 90) with battle-speed-scaled time and snaps to
		/// the target. Unlike zoominEnemy, it always runs the full pan.
		/// </summary>
		private IEnumerator zoominPlayer() {
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = 10;
			float endPositionY = 90;
			float rearScale = 1.0f;
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			
			
		}
		/// <summary>
		/// Returns rearRoot to scale 1 at the origin over 0.5 s scaled by skipSpeed_, then snaps to
		/// those exact values.
		/// </summary>
		private IEnumerator zoomout() {
			float rearScale = 1.0f;
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			Vector3 startPosition = system.inspector.rearRoot.transform.localPosition;
			Vector3 startScale = system.inspector.rearRoot.transform.localScale;
			float endScale = 1.0f;
			int endPositionX = 0;
			int endPositionY = 0;
			float kTime = 0.5f;
			float time = kTime;
			
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale.x - startScale.x * t + endScale * t;
				rearPositionX = startPosition.x - startPosition.x * t + endPositionX * t;
				rearPositionY = startPosition.y - startPosition.y * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * skipSpeed_;
			}
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
		}
		
		/// <summary>
		/// Removes a damage number after 0.65 s of unscaled deltaTime.
		/// </summary>
		private IEnumerator damageFontAnimate(GameObject fontRoot) {
			float kTime = 0.65f;
			float time = kTime;
			
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			system.DestoryObject (fontRoot);
		}
		
		private IEnumerator flash() {
			float time = 0.3f;
			while (time > 0.0f) {
				float t = Easing.ease(1.0f - Easing.time( time, 0.3f ));
				float up = 1.0f - (1.0f - t);
				system.inspector.backgroundSprite.color = new Color(1.0f, 1.0f - up * 1.0f, 1.0f - up * 1.0f);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			system.inspector.backgroundSprite.color = new Color(255.0f, 255.0f, 255.0f);
		}
		
		/// <summary>
		/// After a 0.1 s wait, jitters the player sprite for 0.3 s with integer offsets from
		/// Random.Range(-4,4), so -4 to 3 on each axis. It also tints it with a red offset of 1 -
		/// t, then clears the tint and puts the sprite back at the position captured after the
		/// delay.
		/// </summary>
		private IEnumerator shakePlayer(CharacterObject playerCharacter) {
			yield return system.StartCoroutine ( waitTime(0.1f) );
			SsSprite player = playerCharacter.sprite;
			float time = 0.3f;
			Vector3 position = player.transform.localPosition;
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, 0.3f));
				float up = t;
				ColorOffset color = new ColorOffset (1.0f - up * 1.0f, 0.0f, 0.0f);
				SceneBase<Battle>.changeAnimationColor (player, color);
				player.transform.localPosition = position + new Vector3 (UnityEngine.Random.Range (-4, 4), UnityEngine.Random.Range (-4, 4), 0);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * skipSpeed_;
			}
			SceneBase<Battle>.changeAnimationColor (player, new ColorOffset (0.0f, 0.0f, 0.0f));
			player.transform.localPosition = position;
		}
		
		/// <summary>
		/// Two-phase damage motion driven from animate. The first call (isFirst) starts the damage
		/// motion once and pauses it at its first user-data key, holding the pose while the enemy's
		/// motion continues. The second call resumes it, waits until it stops, returns to the
		/// looping wait motion, and uses ends to tell animate when it is done.
		/// </summary>
		private IEnumerator damagePlayer(bool isFirst, CharacterObject character, List<bool> ends ) {
			SsSprite sprite = character.sprite;
			if (isFirst) {
				bool isPause = false;
				system.switchAnimation(character, character.character.getDamageMotion());
				sprite.PlayCount = 1;
				
				SsPart.KeyframeCallback c = null;
				c = delegate (SsPart part, SsAttrValueInterface value) {
					isPause = true;
				};
				character.sprite._rootPart.OnUserDataKey += c;
				while (!isPause) {
					yield return new WaitForEndOfFrame();
				}
				sprite.Pause();
			} else {
				// The entry is added before the first yield, so animate's wait loop already sees
				// it. RemoveAt(0) only lowers the count, since every entry is the same value.
				if (ends != null) {
					ends.Add (true);
				}
				sprite.Play();
				while (sprite.IsPlaying()) {
					yield return new WaitForEndOfFrame();
				}
				system.switchAnimation(character, character.character.getWaitMotion());
				sprite.PlayCount = 0;
				if (ends != null) {
					ends.RemoveAt (0);
				}
			}
			
			
			
			
		}
		
		private IEnumerator zoom() {
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			float rearScale = 1.0f;
			float kTime = 0.2f;
			float time = kTime;
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * skipSpeed_;
			}
			
			kTime = 0.7f;
			time = kTime;
			while (time > 0.0f) {
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * skipSpeed_;
			}
			
			rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			startScale = system.inspector.rearRoot.transform.localScale.x;
			endScale = 1.0f;
			endPositionX = 0.0f;
			endPositionY = 0.0f;
			rearScale = 1.2f;
			kTime = 0.5f;
			time = kTime;
			
			while (time > 0.0f) {
				float t = Easing.ease (Easing.time (time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * skipSpeed_;
			}
			
			
		}
	}
}
