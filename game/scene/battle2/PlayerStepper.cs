/*
 * Slides a battle player sprite from where it stands to a target slot while its step animation
 * plays. Each stepping coroutine switches to the character's step motion and reads the
 * "step_start"/"step_end" user keys to find the moving frame window. Each frame it eases position
 * (and, for slot moves, scale) by the animation frame, then snaps to the target and returns to the
 * wait motion. All coroutines do nothing for a dead character, and they run on the owning Battle's
 * coroutine runner.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace game.scene.battle2 {
	public class PlayerStepper {
		private Battle system_;
		private CharacterObject player_;
		private Vector3 basePosition_;
		private Vector3 baseScale_;
		private bool isStepTo_;
		
		/// <summary>
		/// Records the sprite's local position and scale at construction time.
		/// </summary>
		public PlayerStepper(Battle system, CharacterObject player) {
			system_ = system;
			player_ = player;
			basePosition_  = player.sprite.transform.localPosition;
			baseScale_ = player.sprite.transform.localScale;
			isStepTo_ = false;
		}

		

		/// <summary>
		/// Equality is against the wrapped CharacterObject by reference, so a stepper can be
		/// compared directly with a character.
		/// </summary>
		public override bool Equals(object obj) {
			return player_ == obj;
		}
		
		public override int GetHashCode() {
			return base.GetHashCode();
		}
		
		/// <summary>
		/// Runs stepToImpl on the Battle component without a tracking list.
		/// </summary>
		public Coroutine stepTo() {
			return system_.StartCoroutine(stepToImpl());
		}

		/// <summary>
		/// isSteps acts as a shared in-progress counter: one entry is added on entry and one
		/// removed at index 0 on every finishing path, so callers can poll its Count to wait for
		/// all steps.
		/// </summary>
		public IEnumerator stepToImpl(List<bool> isSteps=null) {
			CharacterObject player = player_;
			if(!player.character.toKajitama().isDead) {
				if(isSteps != null) {
					isSteps.Add(true);
				}
				// Holds off until the current animation name contains "wait", so a running attack
				// or hit motion is never cut by the step.
				while(player.sprite.Animation.name.IndexOf("wait") < 0) {
					yield return new WaitForEndOfFrame();
				}
				// Slot 0 is the active character and slot i+1 is entry i of nextPlayerCharacters;
				// for example, entry 2 gives slot 3. No match leaves -1.
				int no = -1;
				if(player.Equals(system_.activePlayerCharacter)) {
					no = 0;
				} else {
					for(int i=0; i<system_.nextPlayerCharacters.Count; ++i) {
						if(player.Equals(system_.nextPlayerCharacters[i])) {
							no = i + 1;
							break;
						}
					}
				} 
			
				player.setPositionNumver(no);
				float scale = Battle.playerScales[no] * player.character.baseScale;
				Vector3 startScale = player.sprite.transform.localScale;
				Vector3 endScale = new Vector3(scale, scale, 1.0f);
			
				Vector3 endPosition = Battle.playerCoords[no];
				Vector3 startPosition = player.sprite.transform.localPosition;
				// Only x and y are compared; when they match, z and scale are still snapped
				// without playing the step motion.
				if(startPosition.x == endPosition.x && startPosition.y == endPosition.y) {
					player.sprite.transform.localPosition = endPosition;
					player.sprite.transform.localScale = endScale;
					if(isSteps != null) {
						isSteps.RemoveAt(0);
					}
					yield break;
				}
				
				string animationName = player.character.toKajitama().getStepMotion();
				system_.switchAnimation(player, animationName);
				// A single play lets IsPlaying turn false so the loop below ends.
				player.sprite.PlayCount = 1;
			
				int begin = 0;
				// The default window ends two frames before the last frame, floored; for example,
				// EndFrame 30 gives 28. Keys found later in the list override earlier ones of the
				// same name.
				int end = Mathf.FloorToInt(player.sprite.EndFrame - 2);
				for(int i=0;i<player.sprite._rootPart._res.UserKeys.Count;++i){
					int t = player.sprite._rootPart._res.UserKeys[i].Time;
					SsUserDataKeyValue v = player.sprite._rootPart._res.UserKeys[i].Value;
					if(v.String == "step_start") {
						begin = t;
					} else if(v.String == "step_end") {
						end = t;
					}
				}
			
			
				while(player.sprite.IsPlaying()) {
					// Before frame begin the sprite stays put; from end onward it is pinned to the
					// target.
					if(player.sprite.AnimFrame > begin) {
						if(player.sprite.AnimFrame >= end) {
							player.sprite.transform.localPosition = endPosition;
							player.sprite.transform.localScale = endScale;
						} else {
						
						
							// Easing.time is given the frames elapsed inside the window and the
							// window length, and the eased result is capped at 1 before blending.
							float t = Mathf.Min(1.0f, game.util.Easing.ease(game.util.Easing.time(player.sprite.AnimFrame - begin, end - begin)));
						
						
							// z is taken from the target for both ends, so depth does not blend.
							player.sprite.transform.localPosition = Vector3.Lerp(new Vector3(endPosition.x, endPosition.y, endPosition.z), new Vector3(startPosition.x, startPosition.y, endPosition.z), t);
							player.sprite.transform.localScale = Vector3.Lerp(endScale, startScale, t);
						}
					}
				
					yield return new WaitForEndOfFrame();
				}
				// Snaps to the exact target in case the last rendered frame fell short of end.
				player.sprite.transform.localPosition = endPosition;
				player.sprite.transform.localScale = endScale;
				system_.switchAnimation(player, player.character.getWaitMotion());
				player.sprite.PlayCount = 0;
				if(isSteps != null) {
					isSteps.RemoveAt(0);
				}
			}
		}

		
		/// <summary>
		/// Moves to a special-attack slot from playerSpScales/playerSpCoords instead of the normal
		/// slot tables; no tracking list is used.
		/// </summary>
		public IEnumerator stepToAttackSp(int index) {
			CharacterObject player = player_;
			if(!player.character.toKajitama().isDead) {
				// Yields at most one frame here rather than waiting for the wait motion.
				if(player.sprite.Animation.name.IndexOf("wait") < 0) {
					yield return new WaitForEndOfFrame();
				}
				
				float scale = Battle.playerSpScales[index] * player.character.baseScale;
				Vector3 startScale = player.sprite.transform.localScale;
				Vector3 endScale = new Vector3(scale, scale, 1.0f);
				
				Vector3 endPosition = Battle.playerSpCoords[index];
				Vector3 startPosition = player.sprite.transform.localPosition;
				// Whole-vector comparison, so a z difference alone still plays the step.
				if(startPosition == endPosition) {
					yield break;
				}
				
				string animationName = player.character.toKajitama().getStepMotion();
				system_.switchAnimation(player, animationName);
				player.sprite.PlayCount = 1;
				
				int begin = 0;
				int end = Mathf.FloorToInt(player.sprite.EndFrame - 2);
				for(int i=0;i<player.sprite._rootPart._res.UserKeys.Count;++i){
					int t = player.sprite._rootPart._res.UserKeys[i].Time;
					SsUserDataKeyValue v = player.sprite._rootPart._res.UserKeys[i].Value;
					if(v.String == "step_start") {
						begin = t;
					} else if(v.String == "step_end") {
						end = t;
					}
				}
				
				
				// The loop also stops once the animation is no longer a step motion, for example
				// when something else switched it.
				while(player.sprite.IsPlaying() && player.sprite.Animation.name.IndexOf("step") >= 0) {
					if(player.sprite.AnimFrame > begin) {
						if(player.sprite.AnimFrame >= end) {
							player.sprite.transform.localPosition = endPosition;
							player.sprite.transform.localScale = endScale;
						} else {
							float t = Mathf.Min(1.0f, game.util.Easing.ease(game.util.Easing.time(player.sprite.AnimFrame - begin, end - begin)));
							player.sprite.transform.localPosition = Vector3.Lerp(new Vector3(endPosition.x, endPosition.y, endPosition.z), new Vector3(startPosition.x, startPosition.y, endPosition.z), t);
							player.sprite.transform.localScale = Vector3.Lerp(endScale, startScale, t);
						}
					}
					
					yield return new WaitForEndOfFrame();
				}
				player.sprite.transform.localPosition = endPosition;
				player.sprite.transform.localScale = endScale;
				system_.switchAnimation(player, player.character.getWaitMotion());
				player.sprite.PlayCount = 0;
			}
		}
		
		
		/// <summary>
		/// Shifts the sprite sideways by offset along x only; scale and y/z stay as they are. With
		/// x at 100 and offset 50, fadeout ends at 50 and fade-in at 150.
		/// </summary>
		public IEnumerator stepToSpecialFade(bool fadeout, float offset) {
			CharacterObject player = player_;
			if(!player.character.toKajitama().isDead) {
				if(player.sprite.Animation.name.IndexOf("wait") < 0) {
					yield return new WaitForEndOfFrame();
				}
				
				string animationName = player.character.toKajitama().getStepMotion();
				system_.switchAnimation(player, animationName);
				player.sprite.PlayCount = 1;
				
				int begin = 0;
				int end = Mathf.FloorToInt(player.sprite.EndFrame - 2);
				for(int i=0;i<player.sprite._rootPart._res.UserKeys.Count;++i){
					int t = player.sprite._rootPart._res.UserKeys[i].Time;
					SsUserDataKeyValue v = player.sprite._rootPart._res.UserKeys[i].Value;
					if(v.String == "step_start") {
						begin = t;
					} else if(v.String == "step_end") {
						end = t;
					}
				}
				
				float endOffset = 0f;
				float startOffset = 0f;
				if(fadeout) {
					endOffset = -offset;
				} else {
					endOffset = offset;
				}
				Vector3 postion = player.sprite.transform.localPosition;
				float endPositionX = postion.x + endOffset;
				while(player.sprite.IsPlaying() && player.sprite.Animation.name.IndexOf("step") >= 0) {
					if(player.sprite.AnimFrame > begin) {
						if(player.sprite.AnimFrame >= end) {
							player.sprite.transform.localPosition = new Vector3(endPositionX, postion.y, postion.z);
						} else {
							float t = Mathf.Min(1.0f, game.util.Easing.ease(game.util.Easing.time(player.sprite.AnimFrame - begin, end - begin)));
							// startOffset stays 0, so this blends between the shifted x and the
							// recorded position.
							player.sprite.transform.localPosition = Vector3.Lerp(new Vector3(endPositionX, postion.y, postion.z), postion + new Vector3(startOffset, 0, 0), t);
						}
					}
					
					yield return new WaitForEndOfFrame();
				}
				player.sprite.transform.localPosition = new Vector3(endPositionX, postion.y, postion.z);
				system_.switchAnimation(player, player.character.getWaitMotion());
				player.sprite.PlayCount = 0;
			}
		}
		
		
		public bool isStepTo {
			get {
				return isStepTo_;
			}
		}
		
		
		/// <summary>
		/// Identity comparison between the stepper's character and r; l must not be null.
		/// </summary>
		public static bool operator ==(PlayerStepper l, CharacterObject r){
			return (object)l.player_ == (object)r;
		}
		
		public static bool operator !=(PlayerStepper l, CharacterObject r){
			return !(l == r);
		}
		
	}
}
