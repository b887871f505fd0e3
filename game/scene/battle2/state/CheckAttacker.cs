/*
 * Decides what follows when a combatant's turn comes up, reading the current actor from
 * system.ctb. An enemy actor leads to RunOutPanel and then EnemyAttack, or to a tutorial talk at
 * tutorial step 14. For the player, poison first plays a damage sequence while the rear root is
 * zoomed in and then carries on, while stone hands over to StoneCheck. Otherwise the active
 * character is changed and wait picks the next state. isAttackerSpecial can set a weapon's
 * specialRaito to 1, which CheckPanel later reads to start a special attack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.scene.battle2.expression;

namespace game.scene.battle2.state
{

	/// <summary>
	///	攻撃者の状態チェック
	/// </summary>
	public class CheckAttacker : State
	{
		/// <summary>
		/// Holds the result of changeActiveCharacter from startWait. wait() runs stepToImpl only
		/// when this is true and no active skill was used.
		/// </summary>
		bool isTurn_;

		public CheckAttacker(Battle system)
			: base (system)
		{
		}

		protected override void onStart()
		{
			system.StartCoroutine (startWait ());
		}

		protected override void onUpdate()
		{
		}

		/// <summary>
		/// Runs once from onStart. Every branch either sets a new state or starts wait(). A
		/// poisoned player comes back here after the damage sequence and continues.
		/// </summary>
		IEnumerator startWait()
		{
			if (system.ctb.now.character.isEnemy ()) {
				if (system.isTutorialQuest && system.tutorialState == 14) {
					system.changeState(new TutorialTalk(system,system.tutorialState));
					yield break;
				}
				system.changeState (new RunOutPanel (system, new EnemyAttack (system), true));
				yield break;
			} else {
				// Poison is checked before stone. A player who is both poisoned and stoned takes
				// poison damage and skips StoneCheck this turn.
				if (system.player.isPoison) {
					yield return system.StartCoroutine (playerPoisonDamageWait ());
				} else if (system.player.isStone) {
					system.changeState (new StoneCheck(system));
					yield break;
				}

				// changeActiveCharacter runs only on the player path. Its result is kept for
				// wait(), which runs as a separate coroutine.
				isTurn_ = system.changeActiveCharacter (false);
				system.StartCoroutine (wait ());
			}
		}

		/// <summary>
		/// Zooms in and takes one poison turn off. It then either cures the poison or deals damage,
		/// and it always zooms back out. Example: a poisonTurn of 1 drops to 0, so isPoison and
		/// poisonDamageScale are cleared and the cure animation is given 1 s.
		/// </summary>
		IEnumerator playerPoisonDamageWait()
		{
			yield return system.StartCoroutine (zoomin ());
			system.player.poisonTurn--;
			if (system.player.poisonTurn <= 0) {
				system.player.poisonTurn = 0;
				system.player.isPoison = false;
				system.player.poisonDamageScale = 0;
				system.StartCoroutine (system.statusUpAnimating ("毒解除", true));
				yield return system.StartCoroutine (system.waitTime (1.0f));
			} else {
				system.StartCoroutine (system.statusDownAnimating ("毒ダメージ", true));
				
				int damage;
				// Damage is a share of max HP, rounded up, then capped so the hit leaves at least
				// 1 HP. Example: max 1000 and scale 0.05 give 50; with 30 HP left, the damage
				// drops to 29 and HP ends at 1.
				damage = Mathf.CeilToInt (system.player.hp.max * system.player.poisonDamageScale);
				if (damage >= system.player.hp.current) {
					damage = system.player.hp.current - 1;
				}
				
				system.player.hp.damage (damage);
				
				if (system.player.hp.current == 0) {
					system.player.hp.set (1);
				}
				// ends works as a counter. Unity runs a coroutine up to its first yield inside
				// StartCoroutine, so each DamageMotionWait adds its entry as soon as it is
				// started. Each one removes an entry when its motion finishes, so the loop below
				// waits until every forward character has finished its damage motion.
				List<bool> ends = new List<bool>();
				foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
					system.StartCoroutine (DamageMotionWait ( ends,character ));
				}

				while (ends.Count > 0) {
					yield return new WaitForEndOfFrame();
				}
				
				yield return system.StartCoroutine (system.waitTime (0.3f));
			}
			yield return system.StartCoroutine (zoomout ());
		}

		/// <summary>
		/// Plays the weapon's damage motion once (PlayCount 1) and waits while the sprite is
		/// playing. It then switches back to the wait motion with PlayCount 0. It removes any one
		/// entry from ends, because only the count is read.
		/// </summary>
		IEnumerator DamageMotionWait( List<bool> ends,CharacterObject character )
		{
			ends.Add(  true );
			game.character.Kajitama waza = character.character.toKajitama();
			SsSprite sprite = character.sprite;
			system.switchAnimation(character, waza.getDamageMotion());
			sprite.PlayCount = 1;
			while (sprite.IsPlaying()) {
				yield return new WaitForEndOfFrame();
			}
			system.switchAnimation(character, waza.getWaitMotion());
			sprite.PlayCount = 0;
			ends.RemoveAt( 0 );	
		}

		/// <summary>
		/// Chooses the state after the player's turn change. In a tutorial, stepToImpl always runs
		/// and play returns through CombackPanel and SetupPanels to a TutorialTalk for the current
		/// tutorialState. Otherwise stepToImpl runs only on a real turn change without an active
		/// skill. The next state is then SpecialBlowFixedness when isAttackerSpecial is true, or
		/// BattleMain behind the same panel setup.
		/// </summary>
		IEnumerator wait()
		{
			if (system.isTutorialQuest) {
				//	StateMachine走ってたら止める
				yield return system.StartCoroutine(system.stepToImpl());
				system.changeState (new CombackPanel (system, new SetupPanels (system, new TutorialTalk(system, system.tutorialState),false)));
			}else {
				if (!system.isActiveSkillUsed && isTurn_) {
					yield return system.StartCoroutine(system.stepToImpl ());
				}
				
				if (isAttackerSpecial (system.activePlayerCharacter)) {
					system.changeState (new SpecialBlowFixedness (system));
				} else {		
					system.changeState (new CombackPanel (system, new SetupPanels (system, new BattleMain (system), false)));
				}
			}
		}

		/// <summary>
		/// Rolls the special-attack chance for each forward character and reports whether any of
		/// them got one. Every character is processed, not only until the first hit. A hit sets
		/// that weapon's specialRaito to 1, which CheckPanel turns into a special attack and then
		/// resets to 0.
		/// </summary>
		bool isAttackerSpecial(CharacterObject player)
		{

			bool isSpecial = false;
			foreach (CharacterObject character in system.forardTargetPlayerCharacters()) {
				Kajitama waza = character.character.toKajitama ();
				// The inspector's isForceSpecial flag sets the stored ratio to 1, so the total is
				// at least 1 and the special is certain.
				if (system.inspector.isForceSpecial) {
					waza.specialRaito = 1.0f;
				}
				
				int element = (int)waza.weapon.weaponCategory;
				// Total chance is the stored ratio plus the boost for this weapon category plus
				// the general boost. Example: 0.3 + 0.1 + 0.05 = 0.45, so a roll of 0.4 gives a
				// special and 0.5 does not.
				float specialBoostRaito = waza.specialRaito + system.player.spBoosts[element] + system.player.spBoost;
				float random = UnityEngine.Random.Range (0.0f, 1.0f);
				
				// A total of 1 or more always gives a special, even after an active skill. The
				// random roll below counts only when no active skill was used.
				if (specialBoostRaito >= 1.0f) {
					waza.specialRaito = 1.0f;
					isSpecial = true;
				}
				
				if (!system.isActiveSkillUsed ) {
					if (random < specialBoostRaito) {
						waza.specialRaito = 1.0f;
						isSpecial = true;
					}
				}

			}
			return isSpecial;
		}
		/// <summary>
		/// Eases rearRoot from its current scale and position to scale 1.2 at (-110, 90) over 0.5 s
		/// of battle time.
		/// </summary>
		IEnumerator zoominEnemy()
		{
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90; //90
			float rearScale = startScale;

			float kTime = 0.5f;
			float time = kTime;
			
			// If the root is already at the target scale, the animation is skipped and the
			// position is left as it is.
			if (startScale == endScale)
			{
				yield break;
			}
			
			while(time > 0)
			{
				var t = game.util.Easing.ease( game.util.Easing.time( time, kTime ) );

				// start - start*t + end*t is a linear blend: t = 0 keeps the start value and t = 1
				// reaches the end. With a start scale of 1.0 and t = 0.5, the scale is 1.1.
				rearScale = startScale - startScale*t + endScale*t; 
				rearPositionX = startPositionX - startPositionX*t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY*t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localScale = new Vector3( rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z );
				system.inspector.rearRoot.transform.localPosition = new Vector3( rearPositionX , rearPositionY , system.inspector.rearRoot.transform.localPosition.z );
				yield return new WaitForEndOfFrame();
				// Time is scaled by battleSpeed, so at speed 2 the 0.5 s zoom lasts about 0.25 s.
				time -= Time.deltaTime*system.inspector.battleSpeed;
			}
			
			// Setting the end values after the loop pins the exact target, whatever t the last
			// frame used.
			system.inspector.rearRoot.transform.localScale = new Vector3( endScale, endScale, system.inspector.rearRoot.transform.localScale.z );
			system.inspector.rearRoot.transform.localPosition = new Vector3( endPositionX , endPositionY , system.inspector.rearRoot.transform.localPosition.z );
		}

		/// <summary>
		/// Used around the poison damage. It uses the same eased blend, timing and early exit as
		/// zoominEnemy, but the target is scale 1.2 at (10, 90).
		/// </summary>
		IEnumerator zoomin()
		{
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = 10;
			float endPositionY = 90; //90
			float rearScale = startScale;
			
			float kTime = 0.5f;
			float time = kTime;
			
			if (startScale == endScale)
			{
				yield break;
			}

			while(time > 0)
			{
				var t = game.util.Easing.ease( game.util.Easing.time( time, kTime ) );
				
				rearScale = startScale - startScale*t + endScale*t; 
				rearPositionX = startPositionX - startPositionX*t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY*t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localScale = new Vector3( rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z );
				system.inspector.rearRoot.transform.localPosition = new Vector3( rearPositionX , rearPositionY , system.inspector.rearRoot.transform.localPosition.z );
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime*system.inspector.battleSpeed;
			}
			
			system.inspector.rearRoot.transform.localScale = new Vector3( endScale, endScale, system.inspector.rearRoot.transform.localScale.z );
			system.inspector.rearRoot.transform.localPosition = new Vector3( endPositionX , endPositionY , system.inspector.rearRoot.transform.localPosition.z );
		}

		/// <summary>
		/// Reverses the zoom by easing rearRoot back to scale 1.0 at (0, 0) over 0.5 s of battle
		/// time. It does nothing if the scale is already 1.0.
		/// </summary>
		IEnumerator zoomout()
		{
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			float endScale = 1.0f;
			float endPositionX = 0;
			float endPositionY = 0;
			float rearScale = 1.2f;
			
			float kTime = 0.5f;
			float time = kTime;
			
			if (startScale == endScale)
			{
				yield break;
			}
			
			while(time > 0)
			{
				var t = game.util.Easing.ease( game.util.Easing.time( time, kTime ) );
				
				rearScale = startScale - startScale*t + endScale*t; 
				rearPositionX = startPositionX - startPositionX*t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY*t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localScale = new Vector3( rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z );
				system.inspector.rearRoot.transform.localPosition = new Vector3( rearPositionX , rearPositionY , system.inspector.rearRoot.transform.localPosition.z );
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime*system.inspector.battleSpeed;
			}
			
			system.inspector.rearRoot.transform.localScale = new Vector3( endScale, endScale, system.inspector.rearRoot.transform.localScale.z );
			system.inspector.rearRoot.transform.localPosition = new Vector3( endPositionX , endPositionY , system.inspector.rearRoot.transform.localPosition.z );
		}
	}
}
