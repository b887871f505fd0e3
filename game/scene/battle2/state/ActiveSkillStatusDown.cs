/*
 * Runs an active skill's status-down sequence as a battle state. Starting the state launches a
 * coroutine that zooms the panel in, shows the skill name, then scales and moves the background
 * toward a fixed point. When targetParam_ is 25, each living enemy in turn gets an effect sprite
 * and is passed to system.ctb.stop, with half-second pauses between them. The background then
 * returns to its origin, and the battle changes to a CombackPanel state that wraps a new
 * BattleMain. The update and exit hooks are empty, so all the work happens inside the coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.util;
using System;

namespace game.scene.battle2.state
{
	/// <summary>
	/// アクティブスキル:敵ステータスダウン
	/// </summary>
	public class ActiveSkillStatusDown : State
	{
		/// <summary>
		/// The caster, whose character's Kajitama supplies the skill name shown during the
		/// sequence.
		/// </summary>
		private CharacterObject player_;
		private int targetParam_;
		private float value_;
		
		public ActiveSkillStatusDown (Battle system, CharacterObject player, int targetParam, float value) : base (system)
		{
			player_ = player;
			this.targetParam_ = targetParam;
			this.value_ = value;
		}
		
		protected override void onStart ()
		{
			// The sequence runs as a coroutine on the Battle object, so the state ends only when
			// that coroutine calls changeState.
			system.StartCoroutine (wait ());
		}
		
		protected override void onExit ()
		{
			
		}
		
		protected override void onUpdate ()
		{
			
		}
		
		private IEnumerator wait ()
		{
			yield return system.StartCoroutine (system.panelZoomin (true));

			game.character.Kajitama kajitama = player_.character.toKajitama ();

//開始演出
			
			//スキル名
			String skillName = player_.character.toKajitama ().activeSkill.name;
			
			//演出開始
			system.setSpecialBolowText (skillName, true);
			//演出まち
			yield return system.StartCoroutine (system.waitTime (0.5f));
			//演出開始
			yield return system.StartCoroutine (zoomin ());





//敵
			if (targetParam_ == 25) {
				system.statusDownSe ();
				// Started without yield, so this animation runs alongside the per-enemy loop
				// below.
				system.StartCoroutine (system.statusDownAnimating ("ストップ", false));
				foreach (CharacterObject enemy in system.enemyCharacters) {
					game.character.Enemy e = enemy.character.toEnemy ();
					// Dead enemies are skipped entirely: they get no effect, no stop and no
					// half-second wait.
					if (!e.isDead) {
						//クリア表示
						system.clearForwardKajitamaIcon (true);
					
						SsSprite effect = system.playBattleEffect (enemy, system.inspector.enemyRoot, "other_debafu_status_down_spd_ssa");
							
						//エフェクトスピード変更
						effect.Speed = system.inspector.battleSpeed;
					
						//停止
						system.ctb.stop (enemy.character);
					
						//アイコン更新
						system.noticeIcons.update (system);

						// The pause after each enemy makes the stops appear one by one; with three
						// living enemies this loop adds 1.5 seconds of waitTime before the final
						// 0.5.
						yield return system.StartCoroutine (system.waitTime (0.5f));
					}
				}
					
				//演出まち
				yield return system.StartCoroutine (system.waitTime (0.5f));
					
			}




			
			// The skill name is cleared before the background zooms back out.
			system.clearSpecialBolowText ();
			yield return system.StartCoroutine (zoomout ());



			
			//戻りパネル
			system.changeState (new CombackPanel (system, new BattleMain (system)));
		}
		
		/// <summary>
		/// Moves rearRoot from its current transform to scale 1.2 at (-110, 90), keeping its z
		/// values.
		/// </summary>
		private IEnumerator zoomin ()
		{
			
			//初期値
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			//開始
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			
			//到着値
			float endScale = 1.2f;
			float endPositionX = -110;
			float endPositionY = 90;
			
			//遷移用
			float rearScale = 1.0f;
			
			//真ん中へ
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				// The lines below blend start and end values as start + (end - start) * t, so a
				// scale going from 1.0 to 1.2 with t at 0.5 becomes 1.1.
				float t = Easing.ease (Easing.time (time, kTime));
				
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				
				//背景拡大
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame ();
				// Remaining time drops faster at higher battle speed: at battleSpeed 2, the
				// nominal 0.5 seconds takes about 0.25 real seconds; battleSpeed must be positive
				// for the loop to end.
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			//調整
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			// Sets the exact targets, because the last eased frame can stop short of them.
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}
		
		/// <summary>
		/// Mirrors zoomin with the same timing and easing, taking rearRoot from wherever zoomin
		/// left it back to scale 1 at the origin.
		/// </summary>
		private IEnumerator zoomout ()
		{
			//初期値
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			//開始
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			
			//到着値
			float endScale = 1f;
			float endPositionX = 0;
			float endPositionY = 0;
			
			//遷移用
			float rearScale = 1.2f;
			
			//真ん中から
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease (Easing.time (time, kTime));
				
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				
				//背景拡大
				system.inspector.rearRoot.transform.localScale = new Vector3 (rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3 (rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			//調整
			system.inspector.rearRoot.transform.localScale = new Vector3 (endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3 (endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}
	}
}
