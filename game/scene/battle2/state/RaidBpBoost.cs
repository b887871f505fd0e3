/*
 * Plays the BP boost presentation as a battle state, then moves on to CheckEnemy. wait drives the
 * sequence on the Battle object's coroutine runner: a half-second pause, zoomin, a status-up
 * effect attached to each character from forardTargetPlayerCharacters, the status-up animation
 * with its label, a one-second hold, zoomout, and then the state change. zoomin and zoomout have
 * the same shape. Each reads the rear root's current scale and position as its start and eases
 * toward fixed targets, so zoomout begins from wherever zoomin left the view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.character;
using game.util;

namespace game.scene.battle2.state
{
	public class RaidBpBoost : State
	{
		public RaidBpBoost(Battle system) : base(system){}
		
		protected override void onStart(){
			system.StartCoroutine(wait());
		}
		
		protected override void onUpdate(){}
		
		
		private IEnumerator wait(){
			yield return system.StartCoroutine(system.waitTime(0.5f));
			
			yield return system.StartCoroutine(zoomin());
			
			
			foreach(var t in system.forardTargetPlayerCharacters()){
				
				var category = t.character.toKajitama().weapon.weaponCategory;
				
				var effect = system.playBattleEffect(t, system.inspector.playerRoot, "other_bafu_status_up_atk_ssa");
                // Parenting the effect to the character's sprite keeps it following that sprite.
                // The local position and scale are set after the reparent, so they are measured in
                // the sprite's space. Speed is matched to the current battle speed.
                effect.transform.parent = t.sprite.transform;
                effect.transform.localPosition = new Vector3(0, 0, 1);
                effect.transform.localScale = new Vector3(1, 1, 1);
				effect.Speed = system.inspector.battleSpeed;
			}
			// This is not yielded, so the status-up animation runs alongside the one-second wait
			// rather than before it.
			system.StartCoroutine(system.statusUpAnimating("BPブースト", true));
			yield return system.StartCoroutine(system.waitTime(1.0f));

			yield return system.StartCoroutine(zoomout());
			
			system.changeState(new CheckEnemy(system));
		}
		
		private IEnumerator zoomin(){
			
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			
			float endScale = 1.2f;
			float endPositionX = 10;
			float endPositionY = 90;
			
			float rearScale = 1;
			
			float kTime = 0.5f;
			float time = kTime;
			
			while (time > 0) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				
				// start - start*t + end*t is a linear blend. With a start scale of 1, a target of
				// 1.2 and t = 0.5, the scale is 1.1; position X moving from 0 toward 10 is at 5.
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame();
				
				// The countdown drops by frame time multiplied by battleSpeed, so at battleSpeed 2
				// the 0.5 second zoom takes about 0.25 seconds.
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			// These are set after the loop so the view ends exactly on the target even when the
			// last frame stops short of it.
			system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}
		
		private IEnumerator zoomout(){
			
			float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			
			float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			float startScale = system.inspector.rearRoot.transform.localScale.x;
			
			// The targets are scale 1 at (0, 0). Timing, easing and the final snap work as in
			// zoomin.
			float endScale = 1;
			float endPositionX = 0;
			float endPositionY = 0;
			
			float rearScale = 1.2f;
			
			float kTime = 0.5f;
			float time = kTime;
			
			while (time > 0) {
				
				float t = Easing.ease(Easing.time(time, kTime));
				
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;
				
				system.inspector.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);
				
				yield return new WaitForEndOfFrame();
				
				time -= Time.deltaTime * system.inspector.battleSpeed;
			}
			
			system.inspector.rearRoot.transform.localScale = new Vector3(endScale, endScale, system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX, endPositionY, system.inspector.rearRoot.transform.localPosition.z);
		}
	}
}
