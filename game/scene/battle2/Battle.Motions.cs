/*
 * Runs the battle scene's staged presentation as Unity coroutines and sound helpers on the shared
 * Battle partial class. It covers the danger banner, the zoom-and-appear sequence when a wave or
 * boss arrives, break-part icons, attack warnings, background fades, and enemy hit and damage
 * reactions. Most animations count a timer down by Time.deltaTime, often scaled by
 * inspector_.battleSpeed, and turn the remaining time into a blend weight through
 * game.util.Easing. The arrival coroutines register enemies with ctb_ and then switch the battle
 * to state.CheckAttacker. The attack sound methods share battleSeCount_ as a short-lived limit,
 * and the background fades share backgroundObjAlpa_, so the fade-out must run before the matching
 * fade-in.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace game.scene.battle2
{
	//============================================================
	// Battleクラス
	//============================================================
	public partial class Battle : game.common.SceneBase<Battle>
	{
		// 危機演出
		public System.Collections.IEnumerator dangerOut()
		{
			// The banner is shown for the slide, and the last step hides it again.
			inspector_.danger.SetActive(true);

			Transform dangerLeft  = inspector_.danger.transform.FindChild("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild("danger_bg2");

			Vector3 positionLeft  = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;

			// The two halves move apart by up to offset units: the left one toward negative x, the
			// right one toward positive x.
			float offset = 100f;
			float rear = offset;

			dangerLeft.localPosition  = new Vector3(positionLeft.x,  positionLeft.y,  positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);

			System.Func<float, float> ease = game.util.Easing.ease;

			float kTime = 0.5f;

			float time = kTime;
			// The countdown subtracts plain Time.deltaTime, with no battleSpeed factor as in the
			// zoom loops, so it lasts kTime of game time at any battle speed.
			while(time > 0f)
			{
				float t = ease(game.util.Easing.time(time, kTime));

				// With t = 0.5, rear = 50, so the left half sits 50 units left of its start and
				// the right half 50 units right of it.
				rear = offset * t;

				dangerLeft.localPosition  = new Vector3(positionLeft.x - rear,  positionLeft.y,  positionLeft.z);
				dangerRight.localPosition = new Vector3(positionRight.x + rear, positionRight.y, positionRight.z);

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			// Both halves return to their captured start positions before hiding, so the next call
			// begins from the same layout.
			dangerLeft.localPosition  = new Vector3(positionLeft.x,  positionLeft.y,  positionLeft.z);
			dangerRight.localPosition = new Vector3(positionRight.x, positionRight.y, positionRight.z);

			inspector_.danger.SetActive(false);
		}

		// プレイヤーが進撃するよ
		public System.Collections.IEnumerator advancePlayerCharacter(bool isFirst, bool isBoss, bool isBreak)
		{
			// 最初に無くて良いよ
			if(!isFirst)
			{
				// Notice icons are refreshed before every wave except the first.
				noticeIcons_.update(this);
			}

			yield return StartCoroutine(waitTime(0.5f));

			float rearPositionX = inspector_.rearRoot.transform.localPosition.x;
			float rearPositionY = inspector_.rearRoot.transform.localPosition.y;
			float startPositionX = inspector_.rearRoot.transform.localPosition.x;
			float startPositionY = inspector_.rearRoot.transform.localPosition.y;
			float startScale = inspector_.rearRoot.transform.localScale.x;
			// This is the zoom target for boss waves: the rear root grows to scale 1.2 and moves
			// to (-110, 90). The second boss block below takes it back to scale 1 at (0, 0).
			float endScale = 1.2f;
			float endPositionX = -110f;
			float endPositionY = 90f;
			float rearScale = 1f;

			System.Func<float, float> ease = game.util.Easing.ease;

			float kTime = 0.5f;

			float time = kTime;	
			
			if(isBoss)
			{
				while(time > 0f)
				{
					float t = ease(game.util.Easing.time(time, kTime));

					// This is a linear blend from start to end by t (start - start*t + end*t). For
					// startScale 1, endScale 1.2 and t = 0.5 the scale is 1 - 0.5 + 0.6 = 1.1, and
					// t = 1 lands exactly on the end values.
					rearScale = startScale - startScale * t + endScale * t;
					rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
					rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

					// Only x and y are blended, and z keeps the root's current value.
					inspector_.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector.rearRoot.transform.localScale.z);
					inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector.rearRoot.transform.localPosition.z);

					yield return new WaitForEndOfFrame();
					// Multiplying by battleSpeed shortens the zoom at higher battle speeds; at
					// speed 2 it takes about 0.25 s.
					time -= Time.deltaTime * inspector_.battleSpeed;
				}

			}

			// On a break wave the boss HP gauge and break icons are shown before every enemy joins
			// the turn order, and tutorial quests use a fixed 900 with addTutorialCharacter.
			if(isBreak)
			{
				playBossHpAnime();
				StartCoroutine(buiIconMoving(targetEnemy));

				// enemies_ and enemyCharacters are indexed together, so enemyCharacters needs at
				// least enemies_.Count entries in the same order.
				for(int index = 0; index < enemies_.Count; index++)
				{
					// The appear coroutine is not awaited, and the 0.5 s wait at the end of each
					// pass staggers the enemies instead.
					StartCoroutine(appearEnemy(enemies_[index]));
					if(!isTutorialQuest_) 
					{
						ctb_.addCharacter(enemyCharacters[index].character);	
					}
					else
					{
						ctb_.addTutorialCharacter(enemyCharacters[index].character, 900);
					}
					
					noticeIcons_.update(this);

					yield return StartCoroutine(waitTime(0.5f));
				}

				yield return StartCoroutine(waitTime(0.5f));

			}
			else
			{
				for(int index = 0; index < enemies_.Count; index++)
				{
					playEnemyHpAnime(index);
					StartCoroutine(appearEnemy(enemies_[index]));

					if(isTutorialQuest_)
					{
						// Tutorial weights depend on stage and slot. Stage 0 gives 250 to every
						// enemy, stage 1 gives 450 and 550 to the first two, and stage 2 gives
						// 1250 and 1350; any other stage or slot passes 0.
						float weight = 0;
						if(stageCount == 0) weight = 250f;
						else if(stageCount == 1)
						{
							if(index == 0) weight = 450;
							else if(index == 1) weight = 550f;
						}
						else if(stageCount == 2)
						{
							if(index == 0) weight = 1250;
							else if(index == 1) weight = 1350;
						}
						ctb_.addTutorialCharacter(enemyCharacters[index].character, weight);
					}
					else
					{
						ctb_.addCharacter(enemyCharacters[index].character);
					}
					
					noticeIcons_.update(this);

					yield return StartCoroutine(waitTime(0.5f));
				}
			}

			// The zoom-out reads the current root transform as its start, so it returns from
			// wherever the zoom-in left it to scale 1 at the origin.
			if(isBoss)
			{
				yield return StartCoroutine(waitTime(0.5f));

				rearPositionX = inspector_.rearRoot.transform.localPosition.x;
				rearPositionY = inspector_.rearRoot.transform.localPosition.y;
				startPositionX = inspector_.rearRoot.transform.localPosition.x;
				startPositionY = inspector_.rearRoot.transform.localPosition.y;
				startScale = inspector_.rearRoot.transform.localScale.x;
				endScale = 1f;
				endPositionX = 0f;
				endPositionY = 0f;
				rearScale = 1.2f;

				kTime = 0.5f;

				time = kTime;	
				
				if(isBoss)
				{
					while(time > 0f)
					{
						float t = ease(game.util.Easing.time(time, kTime));

						rearScale = startScale - startScale * t + endScale * t;
						rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
						rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

						inspector_.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector.rearRoot.transform.localScale.z);
						inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector.rearRoot.transform.localPosition.z);

						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime * inspector_.battleSpeed;
					}

				}

				yield return StartCoroutine(waitTime(0.5f));

			}

			// The UI shows targetEnemy and control passes to CheckAttacker only after every enemy
			// has appeared and any zoom has finished.
			ui_.updateEnemy(targetEnemy);

			changeState(new state.CheckAttacker(this));
		}


		// ボスが出現するよ
		public System.Collections.IEnumerator fadeInBoss(bool isFirst)
		{
			// 最初に無くて良いよ
			if(!isFirst)
			{
				noticeIcons_.update(this);
			}

			yield return StartCoroutine(waitTime(0.5f));

			// Only the first enemy and its object are treated as the boss, so both lists must be
			// non-empty.
			game.character.Enemy enemy = enemies[0];
			CharacterObject enemyObject = enemyCharacters[0];

			playBossHpAnime();
			StartCoroutine(buiIconMoving(enemy));



			// The enemy root is pulled to z = -600 for the entrance, and the saved z is put back
			// after the final zoom-out.
			float oldZ = inspector_.enemyRoot.transform.localPosition.z;
			game.util.Utility.setTransformZ(inspector_.enemyRoot, -600f);

			float rearPositionX = inspector_.rearRoot.transform.localPosition.x;
			float rearPositionY = inspector_.rearRoot.transform.localPosition.y;
			float startPositionX = inspector_.rearRoot.transform.localPosition.x;
			float startPositionY = inspector_.rearRoot.transform.localPosition.y;
			float startScale = inspector_.rearRoot.transform.localScale.x;
			float endScale = 1.2f;
			float endPositionX = -110f;
			float endPositionY = 90f;
			float rearScale = 1f;

			System.Func<float, float> ease = game.util.Easing.ease;

			float kTime = 0.5f;

			float time = kTime;	
			
			enemyObject.sprite.gameObject.SetActive(true);

			// エネミー登場
			switchAnimation(enemyObject, enemy.getEmergeMotion());
			// PlayCount 1 makes the emerge motion play once, so the IsPlaying wait below ends when
			// that motion finishes.
			enemyObject.sprite.PlayCount = 1;
			enemy.checkBrokenParts(enemyObject.sprite, this);

			// Every sprite colour starts at alpha 0, and _colorChanged with UpdateAlways applies
			// that at once, so the boss is transparent before ssFadein is started on it.
			for(int index = 0 ; index < enemyObject.sprite._colors.Length; index++)
			{
				Color color = enemyObject.sprite._colors[index];
				color.a = 0;
				enemyObject.sprite._colors[index] = color;
			}

			enemyObject.sprite._colorChanged = true;
			enemyObject.sprite.UpdateAlways();

			// The fade is started on system and not awaited, so it runs alongside the zoom loop
			// below.
			system.StartCoroutine(ssFadein(enemyObject.sprite, 0.5f));

			while(time > 0f)
			{
				float t = ease(game.util.Easing.time(time, kTime));

				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

				inspector_.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector.rearRoot.transform.localScale.z);
				inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector.rearRoot.transform.localPosition.z);

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * inspector_.battleSpeed;
			}

			int count = 0;
			// Each user-data key reached by the emerge animation's root part starts
			// shakeBackground(8.0, 0.5), and count tallies those keys.
			SsPart.KeyframeCallback keyFrameCallback = delegate (SsPart part, SsAttrValueInterface value)
			{
				StartCoroutine(shakeBackground(8.0f, 0.5f));
				count++;
			};
			// The handler is attached only after the zoom loop, so keys passed during the zoom do
			// not shake the background.
			enemyObject.sprite._rootPart.OnUserDataKey += keyFrameCallback;
			

			while(enemyObject.sprite.IsPlaying())
			{
				yield return new WaitForEndOfFrame();
			}

			// After the emerge motion the boss switches to its wait motion, and checkBrokenParts
			// is called again after the switch, as after every motion change in this class.
			switchAnimation(enemyObject, enemy.getWaitMotion());
			enemy.checkBrokenParts(enemyObject.sprite, this);

			yield return system.StartCoroutine(waitTime(0.5f));

			rearPositionX = inspector_.rearRoot.transform.localPosition.x;
			rearPositionY = inspector_.rearRoot.transform.localPosition.y;
			startPositionX = inspector_.rearRoot.transform.localPosition.x;
			startPositionY = inspector_.rearRoot.transform.localPosition.y;
			startScale = inspector_.rearRoot.transform.localScale.x;
			endScale = 1f;
			endPositionX = 0f;
			endPositionY = 0f;
			rearScale = 1.2f;

			kTime = 0.5f;

			time = kTime;	
			
			while(time > 0f)
			{
				float t = ease(game.util.Easing.time(time, kTime));

				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

				inspector_.rearRoot.transform.localScale = new Vector3(rearScale, rearScale, inspector.rearRoot.transform.localScale.z);
				inspector_.rearRoot.transform.localPosition = new Vector3(rearPositionX, rearPositionY, inspector.rearRoot.transform.localPosition.z);

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime * inspector_.battleSpeed;
			}

			game.util.Utility.setTransformZ(inspector_.enemyRoot, oldZ);

			// PlayCount goes back to 0, the value this class also sets together with wait motions
			// after a damage motion.
			enemyObject.sprite.PlayCount = 0;

			ui_.updateEnemy(targetEnemy);
			// The boss joins the turn order only after the whole entrance has played, and then
			// CheckAttacker takes over.
			ctb_.addCharacter(enemyCharacters[0].character);
			noticeIcons_.update(this);

			yield return StartCoroutine(waitTime(0.5f));

			changeState(new state.CheckAttacker(this));
		}

		/// <summary>
		/// Shows one break icon per breakable part, up to three. It has no yield return, so
		/// StartCoroutine runs it to the end before returning.
		/// </summary>
		public System.Collections.IEnumerator buiIconMoving(game.character.Enemy enemy)
		{
			inspector_.breakBui.SetActive(true);
			int iconCount = 1; 
			int category = 0;

			// All three icon slots are hidden first, so only icons chosen for this enemy's parts
			// end up shown.
			for(int iconIndex = 1; iconIndex <= 3; iconIndex++)
			{
				string name = "bui_0" + iconIndex.ToString();
				Transform bui = inspector_.breakBui.transform.FindChild(name);
				bui.gameObject.SetActive(false);

			}

			while(iconCount <= 3)
			{
				// The loop stops once the parts run out, so an enemy with no parts shows no icon
				// but leaves breakBui active.
				if(enemy.getParts().Count <= iconCount -1) yield break;

				// The icon is picked by weapon category, not by part index: category 0 uses
				// bui_01, category 1 uses bui_02, and category 2 uses bui_03.
				category = (int)enemy.getParts()[iconCount -1].breakableWeaponCategory();
				string name = "bui_0" + (category + 1).ToString();
				Transform bui = inspector_.breakBui.transform.FindChild(name);
				bui.gameObject.SetActive(true);
				bui.FindChild("bui").FindChild("bui").GetComponent<UI2DSprite>().sprite2D = enemy.getPanelSprite(category, enemy.isLearge);

				Vector3 position = bui.transform.localPosition;
				// A single part puts its icon at x 373.6. With more parts, slots 1, 2 and 3 go to
				// 223.0, 298.3 and 373.6, so categories 0 and 2 place bui_01 at 223.0 and bui_03
				// at 298.3. Two parts with the same category reuse one icon, which keeps the later
				// slot's x.
				if(enemy.getParts().Count <= 1)
				{
					bui.transform.localPosition = new Vector3(373.6f, position.y, position.z);
				}
				else
				{
					if(iconCount == 1)
					{
						bui.transform.localPosition = new Vector3(223.0f, position.y, position.z);
					}
					else if(iconCount == 2)
					{
						bui.transform.localPosition = new Vector3(298.3f, position.y, position.z);
					}
					else if(iconCount == 3)
					{
						bui.transform.localPosition = new Vector3(373.6f, position.y, position.z);
					}
				}

				iconCount++;
			}
		}

		// 攻撃予兆演出
		public System.Collections.IEnumerator playWarning()
		{
			// The warning effect is parented under cutinTop and plays at battleSpeed.
			SsSprite warning = playEffect("warning_effect_ssa", new Vector2(0f, 0f), 0);
			warning.transform.parent = inspector.cutinTop.transform;
			warning.Speed = inspector_.battleSpeed;
			// Two waits total 2.5 s before the effect is paused. The 0.3 s fade-out is not
			// awaited, so a caller yielding on playWarning resumes before that fade ends.
			yield return StartCoroutine(waitTime(1.0f));

			yield return StartCoroutine(waitTime(1.5f));
			warning.Pause();
			StartCoroutine(ssFadeout(warning, 0.3f, true));
		}

		// 攻撃予兆SE・BGM
		public System.Collections.IEnumerator playWarningSound(bool isSpecial)
		{
			// Quest type 2 keeps its current BGM and plays no warning sound.
			if(questType != 2)
			{
				stopBgm(activeBGMPort_);
				onSe("sse_0012.akb");

				// WaitForSeconds counts scaled game time and has no battleSpeed factor, so the
				// boss loop starts 1.5 s of game time after the warning sound.
				yield return new WaitForSeconds(1.5f);
				
				// isSpecial picks the special boss loop instead of the regular one.
				if(!isSpecial)
				{
					onBGM("RegularBoss_loop.akb", 1000);
				}
				else
				{
					onBGM("SpecialBoss2_loop.akb", 1000);
				}
			}
		}

		// BGMフェードアウト
		public System.Collections.IEnumerator bgmFadeOut(float endTime)
		{
			yield break;
		}

		public System.Collections.IEnumerator playTaiki()
		{
			// The taiki display is enabled, and then the coroutine just waits about 0.2 s of game
			// time without any battleSpeed factor, so a caller yielding on it gets that delay.
			setPlayerTaikiEnabled(true);

			float kTime = 0.2f;

			float time = kTime;
			while(time > 0f)
			{
				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}
		}

		public System.Collections.IEnumerator fadeOutBackgroundObj()
		{
			float kTime = 0.5f;

			float time = kTime;
			Transform obj = backgroundObj_.transform.FindChild("obj");

			// A missing obj child ends the fade at once and leaves backgroundObjAlpa_ unchanged.
			if(obj == null)
			{
				yield break;

			}
			// The alpha before fading is stored in backgroundObjAlpa_, and fadeInBackgroundObj
			// fades back up to this value, so the two must run in that order.
			backgroundObjAlpa_ = obj.GetComponent<UI2DSprite>().alpha;
			
			// The Animator stays off after this fade until the end of fadeInBackgroundObj turns it
			// back on.
			obj.GetComponent<Animator>().enabled = false;

			while(time > 0f)
			{
				float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));

				// Alpha falls from the stored value toward 0; a stored 0.8 with t = 0.25 gives
				// 0.6.
				float alpha = backgroundObjAlpa_ - backgroundObjAlpa_ * t;
				
				obj.GetComponent<UI2DSprite>().alpha = alpha;

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			// The fade ends at exactly 0, whatever t was on the last frame.
			obj.GetComponent<UI2DSprite>().alpha = 0;

		}

		public System.Collections.IEnumerator fadeInBackgroundObj()
		{
			float kTime = 0.5f;

			float time = kTime;
			Transform obj = backgroundObj_.transform.FindChild("obj");

			if(obj == null)
			{
				yield break;

			}
			
			obj.GetComponent<Animator>().enabled = false;

			while(time > 0f)
			{
				float t = game.util.Easing.ease(game.util.Easing.time(time, kTime));

				// Alpha rises from 0 toward the stored value; a stored 0.8 with t = 0.5 gives 0.4.
				float alpha = backgroundObjAlpa_ * t;
				
				obj.GetComponent<UI2DSprite>().alpha = alpha;

				yield return new WaitForEndOfFrame();
				time -= Time.deltaTime;
			}

			// The exact stored alpha is restored and the Animator is turned back on.
			obj.GetComponent<UI2DSprite>().alpha = backgroundObjAlpa_;
			obj.GetComponent<Animator>().enabled = true;

		}

		/// <summary>
		/// Releases one slot of the attack sound limit 0.3 s after it was taken, and the clamp
		/// keeps the count from going below 0.
		/// </summary>
		public System.Collections.IEnumerator battleSeProc()
		{
			yield return new WaitForSeconds(0.3f);

			battleSeCount_--;
			if(battleSeCount_ <= 0)
			{
				battleSeCount_ = 0;
			}
		}

		// エネミー攻撃時のSE
		public void playEnemyAttackSe(int motionType, int motion)
		{
			// This limit is shared with playPlayerAttackSe: each accepted call raises
			// battleSeCount_ for 0.3 s, and while it exceeds 3 further calls are dropped. Starting
			// from 0, four calls in quick succession play, and a fifth within 0.3 s plays nothing.
			if(battleSeCount_ > 3)
			{
				return;
			}
			else
			{
				// The slot is taken before the motion type is checked, so a call whose branch
				// plays nothing still counts against the limit.
				battleSeCount_++;
				StartCoroutine(battleSeProc());

			}
			// Motion 13 selects its own sound for most types, and types 12, 13 and 14 also treat
			// motion 14 separately. Type 5 and unlisted types play nothing.
			if(motionType == 1)
			{
				if(motion == 13)
				{
					onSe("se_0007.akb");
				}
				else
				{
					onSe("se_0006.akb");
				}
			}
			else if(motionType == 2)
			{
				if(motion == 13)
				{
					onSe("se_0009.akb");
				}
				else
				{
				}
			}			
			else if(motionType == 3)//突進
			{
				if(motion == 13)
				{
					onSe("se_0005.akb");
				}
				else
				{
					onSe("se_0006.akb");
				}
			}			
			else if(motionType == 4)//嚙みつき攻撃
			{
				if(motion == 13)
				{
					onSe("se_0007.akb");
				}
				else
				{
					onSe("se_0009.akb");
				}
			}			
			else if(motionType == 5)
			{
			}
			else if(motionType == 6)//犬の爪みたいなあれ
			{
				if(motion == 13)
				{
					onSe("se_0008.akb");
				}
				else
				{
					onSe("se_0008.akb");
				}
			}		
			else if(motionType == 7)//斬り
			{
				if(motion == 13)
				{
					onSe("se_0006.akb");
				}
				else
				{
					onSe("se_0055.akb");
				}
			}			
			else if(motionType == 8)//電撃
			{
				if(motion == 13)
				{
					onSe("se_0003.akb");
					onSe("se_0016.akb");
				}
				else
				{
					onSe("se_0003.akb");
					onSe("se_0016.akb");
				}
			}			
			else if(motionType == 9)//風
			{
				if(motion == 13)
				{
					onSe("se_0008.akb");
					onSe("se_0009.akb");
				}
				else
				{
					onSe("se_0008.akb");
					onSe("se_0009.akb");
				}
			}			
			else if(motionType == 10)//風
			{
				if(motion == 13)
				{
					onSe("se_0008.akb");
					onSe("se_0053.akb");
				}
				else
				{
				}
			}
			else if(motionType == 11)//乱れ引っ掻き
			{
				if(motion == 13)
				{
					onSe("se_0005.akb");
				}
				else
				{
					onSe("se_0009.akb");
				}
			}
			else if(motionType == 12)//氷/闇
			{
				if(motion == 13)
				{
				}
				else if(motion == 14)
				{
					onSe("se_0006.akb");
					onSe("se_0022.akb");
				}
			}
			else if(motionType == 13)
			{
				if(motion == 13)
				{
					onSe("se_0006.akb");
					onSe("se_0027.akb");
					onSe("se_0038.akb");
					onSe("se_0055.akb");
				}
				else if(motion == 14)
				{
					onSe("se_0003.akb");
					onSe("se_0006.akb");
					onSe("se_0038.akb");
				}
				else
				{
				}
			}
			else if(motionType == 14)//斬り2
			{
				// For type 14, motion 14 plays nothing, and any motion other than 13 and 14 plays
				// se_0006 and se_0016.
				if(motion == 13)
				{
					onSe("se_0006.akb");
					onSe("se_0055.akb");
				}
				else if(motion != 14)
				{
					onSe("se_0006.akb");
					onSe("se_0016.akb");
				}
			}
			else if(motionType == 15)
			{
				if(motion == 13)
				{
					onSe("se_0005.akb");
				}
				else
				{
					onSe("se_0005.akb");
				}
			}
			else if(motionType == 16)
			{
				if(motion == 13)
				{
					onSe("se_0030.akb");
				}
				else
				{
					onSe("se_0030.akb");
					onSe("se_0064.akb");
				}
			}
			else
			{
			}
		}

		// エネミー攻撃時のSE（一回きり再生)
		public void playEnemyAttackOnceSe(int motionType, int motion)
		{
			// These sounds ignore battleSeCount_, and only the listed pairs of type and motion
			// play anything, such as type 7 with motion 15.
			if(motionType == 2)//噛み付き
			{
				if(motion == 15)
				{
					onSe("se_0030.akb");
				}
			}
			else if(motionType == 7)//斬り
			{
				if(motion == 15)
				{
					onSe("se_0055.akb");
				}
			}
			else if(motionType == 10)//斬り
			{
				if(motion == 15)
				{
					onSe("se_0095.akb");
				}
			}
			else if(motionType == 12)//氷/闇
			{
				if(motion == 13)
				{
					onSe("se_0006.akb");
					onSe("se_0027.akb");
				}
			}
			else if(motionType == 13)
			{
				if(motion == 15)
				{
					onSe("se_0031.akb");
					onSe("se_0038.akb");
				}
			}
			else if(motionType == 14)
			{
				if(motion == 14)
				{
					onSe("se_0031.akb");
					onSe("se_0039.akb");
				}
			}
		}


		// プレイヤー攻撃時のSE
		public void playPlayerAttackSe(CharacterObject playerCharacter, int motion = 0, bool isBreak = false)
		{
			if(battleSeCount_ > 3)
			{
				return;
			}
			else
			{
				battleSeCount_++;
				StartCoroutine(battleSeProc());

			}

			game.character.Kajitama kajitama = playerCharacter.character.toKajitama();
			bool isSpAttack = false;
			bool isCritical = false;

			// Enemies use enemyKajitama and take the special and critical flags from motions 14
			// and 15, while player characters use the flags on their CharacterObject.
			if(playerCharacter.character.isEnemy())
			{
				kajitama = playerCharacter.character.toEnemy().enemyKajitama;

				if(motion == 14)
				{
					isSpAttack = true;
				}
				else if(motion == 15)
				{
					isCritical = true;
				}
			}
			else
			{
				kajitama = playerCharacter.character.toKajitama();
				isSpAttack = playerCharacter.isSpAttack;
				isCritical = playerCharacter.isCritical;
			}

			// Sounds are chosen by weapon types 1 to 12, and any other type plays nothing.
			// Critical hits get their own sounds only for types 5, 8, 9, 10 and 11, and isBreak
			// matters only for special attacks of types 5, 10 and 11.
			if(kajitama.weapon.data.weaponTypeId_ == 1)
			{
				if(isSpAttack)
				{
					onSe("se_0003.akb");
				}
				else
				{
					onSe("se_0002.akb");
					onSe("se_0008.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 2)
			{
				if(isSpAttack)
				{
					onSe("se_0003.akb");
				}
				else
				{
					onSe("se_0003.akb");
					onSe("se_0008.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 3)
			{
				if(isSpAttack)
				{
					onSe("se_0003.akb");
				}
				else
				{
					onSe("se_0003.akb");
					onSe("se_0008.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 4)
			{
				if(isSpAttack)
				{
					onSe("se_0003.akb");
				}
				else
				{
					onSe("se_0003.akb");
					onSe("se_0008.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 5)
			{
				if(isSpAttack)
				{
					if(isBreak)
					{
						onSe("se_0015.akb");
						onSe("se_0016.akb");
					}
					else
					{
						onSe("se_0016.akb");
					}
					onSe("se_0022.akb");

				}
				else if(isCritical)
				{
					onSe("se_0016.akb");
					onSe("se_0046.akb");
				}
				else
				{
					onSe("se_0006.akb");
					onSe("se_0046.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 6)
			{
				if(isSpAttack)
				{
					onSe("se_0001.akb");
					onSe("se_0005.akb");
				}
				else
				{
					onSe("se_0004.akb");
					onSe("se_0001.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 7)
			{
				if(isSpAttack)
				{
					onSe("se_0006.akb");
				}
				else
				{
					onSe("se_0005.akb");
					onSe("se_0009.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 8)
			{
				if(isSpAttack)
				{
					onSe("se_0001.akb");
					onSe("se_0025.akb");
				}
				else if(isCritical)
				{
					onSe("se_0025.akb");
					onSe("se_0001.akb");
				}
				else
				{
					onSe("se_0024.akb");
					onSe("se_0001.akb");
				}
				
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 9)
			{
				if(isSpAttack)
				{
					onSe("se_0019.akb");
				}
				else if(isCritical)
				{
					onSe("se_0019.akb");
				}
				else
				{
					onSe("se_0018.akb");
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 10)
			{
				if(isSpAttack)
				{
					if(isBreak)
					{
					}
					else
					{
						onSe("se_0008.akb");
					}
				}
				else if(isCritical)
				{
					onSe("se_0033.akb");
					onSe("se_0008.akb");
				}
				else
				{
					onSe("se_0033.akb");
					onSe("se_0007.akb");	
				}
			}
			else if(kajitama.weapon.data.weaponTypeId_ == 11)
			{
				if(isSpAttack)
				{
					if(isBreak)
					{
						onSe("se_0008.akb");
						onSe("se_0009.akb");
						onSe("se_0027.akb");
					}
					else
					{
						onSe("se_0008.akb");
					}
				}
				else if(isCritical)
				{
					onSe("se_0017.akb");
					onSe("se_0008.akb");
				}
				else
				{
					onSe("se_0007.akb");
					onSe("se_0008.akb");
				}
			}			
			else if(kajitama.weapon.data.weaponTypeId_ == 12)
			{
				if(isSpAttack)
				{
					onSe("se_0009.akb");
				}
				else
				{
					onSe("se_0020.akb");
					onSe("se_0007.akb");
				}
			}
		}

		// エネミーが赤くなって振動するよ
		public System.Collections.IEnumerator shakeEnemy(game.character.Enemy enemy, CharacterObject enemyCharacter, game.character.WeaponCategory weapon, bool isSpecial, bool isBreak)
		{
			// The guard and the anger tint both read targetEnemy, the current target, rather than
			// the enemy argument.
			if(!targetEnemy.isDead)
			{
				yield return StartCoroutine(waitTime(0.1f));

				// In boss battles a breaking hit restarts the icon of every part whose breakable
				// category matches the weapon and that has no breakMark yet, by toggling the icon
				// and its Animator and setting the Play trigger.
				if(isBreak && isBossBattle)
				{
					//パーツ破壊演出
					for(int index = 0; index < enemy.getParts().Count ; index++)
					{
						game.character.WeaponCategory parts = enemy.getParts()[index].breakableWeaponCategory();
						if(parts == weapon && !enemy.getParts()[index].breakMark)
						{
							int partsNum = (int)parts + 1;
							string name = "bui_0" + partsNum.ToString();
							Transform bui = inspector_.breakBui.transform.FindChild(name);
							bui.gameObject.SetActive(false);
							bui.gameObject.SetActive(true);
							Animator anim = bui.FindChild("bui").GetComponent<Animator>();
							anim.enabled = false;
							anim.enabled = true;
							anim.SetTrigger("Play");
						}
					}
				}

				SsSprite enemySprite = enemyCharacter.sprite;

				float time = 0.5f;
				Vector3 position = enemySprite.transform.localPosition;
			
				// redMax is the tint left after the shake: 0.3 for an angry target and 0
				// otherwise.
				float redMax = 0;
				if(targetEnemy.isAnger)
				{
					redMax = 0.3f;
				}			
				while(time > 0f)
				{
					float t = game.util.Easing.ease(game.util.Easing.time(time, 0.5f));
					// The red offset blends from 1 toward redMax; with redMax 0.3 and t = 0.5 it
					// is 1 - 0.5 + 0.15 = 0.65.
					game.common.ColorOffset color = new game.common.ColorOffset(1f - t + redMax * t, 0, 0);
					changeAnimationColor(enemySprite, color);
					// Integer Random.Range excludes its upper bound, so each axis jitters by -4 to
					// 3 units around the captured position, which is restored after the loop.
					enemySprite.transform.localPosition = position + new Vector3(UnityEngine.Random.Range(-4, 4), UnityEngine.Random.Range(-4, 4), 0);
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime * inspector_.battleSpeed;
				}
				changeAnimationColor(enemySprite, new game.common.ColorOffset(redMax, 0, 0));
				enemySprite.transform.localPosition = position;
			}

		}

		/// <summary>
		/// damageWaitList works as a count of reactions in progress. Each call on an enemy not yet
		/// flagged dead adds one entry and removes one on every path. A hit that takes hp to 0 or
		/// below removes it without waiting for a return to the wait motion, and a survivor removes
		/// it once back in its wait motion.
		/// </summary>
		public System.Collections.IEnumerator damageEnemy(game.character.Enemy enemy, CharacterObject enemyCharacter, bool isPause, List<bool> damageWaitList)
		{
			if(!enemy.isDead)
			{
				bool isDead = false;

				if(damageWaitList != null)
				{
					damageWaitList.Add(true);
				}

				// Death here comes from hp.current, which is separate from the isDead flag checked
				// above.
				if(enemy.hp.current <= 0)
				{
					isDead = true;
				}

				if(enemy.isLearge)
				{
					// With isPause the current motion is resumed rather than replaced: the
					// coroutine waits until the sprite stops, plays it again, sets the material,
					// and waits for the remainder.
					if(isPause)
					{
						while(enemyCharacter.sprite.IsPlaying())
						{
							yield return new WaitForEndOfFrame();
						}
						enemyCharacter.sprite.Play();

					//開始
						setMaterial(enemyCharacter.sprite, enemy.textureName);

						while(enemyCharacter.sprite.IsPlaying())
						{
							yield return new WaitForEndOfFrame();
						}
						if(isDead && damageWaitList != null)
						{
							damageWaitList.RemoveAt(0);
						}
						
					}
					else
					{
						// Without isPause a large enemy plays its damage motion once, or its dead
						// motion when hp is 0 or less.
						string motion = enemy.getDamageMotion();
						if(isDead)
						{
							if(damageWaitList != null)
							{
								damageWaitList.RemoveAt(0);
							}
							motion = enemy.getDeadMotion();
						}
						switchAnimation(enemyCharacter, motion);
						enemyCharacter.sprite.PlayCount = 1;
					}

					enemy.checkBrokenParts(enemyCharacter.sprite, this);

					while(enemyCharacter.sprite.IsPlaying())
					{
						yield return new WaitForEndOfFrame();
					}
				}
				else
				{
					if(isPause)
					{
						// A small enemy killed in pause mode does nothing more and frees its entry
						// at once.
						if(isDead)
						{
							if(damageWaitList != null)
							{
								damageWaitList.RemoveAt(0);
							}
							yield break;
						}
						while(enemyCharacter.sprite.IsPlaying())
						{
							yield return new WaitForEndOfFrame();
						}
						enemyCharacter.sprite.Play();

					//ダメージ前赤
						setMaterial(enemyCharacter.sprite, enemy.textureName);
					}
					else
					{
						// A small enemy without isPause plays its damage motion even when the hit
						// kills it, because no dead motion is used here.
						string motion = enemy.getDamageMotion();
						if(isDead && damageWaitList != null)
						{
							damageWaitList.RemoveAt(0);
						}
						switchAnimation(enemyCharacter, motion);
						enemyCharacter.sprite.PlayCount = 1;
					}
				}

				// A survivor returns to its wait motion with PlayCount 0 once the damage motion
				// ends.
				if(!isDead)
				{
					while(enemyCharacter.sprite.IsPlaying())
					{
						yield return new WaitForEndOfFrame();
					}
					switchAnimation(enemyCharacter, enemy.getWaitMotion());
					enemyCharacter.sprite.PlayCount = 0;
					enemy.checkBrokenParts(enemyCharacter.sprite, this);

					if(damageWaitList != null)
					{
						damageWaitList.RemoveAt(0);
					}
				}
			}
		}

		// ボスエネミーダメージ時の演出
		public System.Collections.IEnumerator damageBoss(game.character.Enemy enemy, CharacterObject enemyCharacter, bool isDead)
		{
			// The reaction starts only when the boss's current animation name contains wait, so a
			// hit during any other motion is ignored.
			if(!enemy.isDead)
			{
				//待機モーション中のみはじめる
				if(enemyCharacter.sprite.Animation.name.IndexOf("wait") < 0)
				{
					yield break;
				}

				string motion = enemy.getDamageMotion();
				// The dead motion is used only for a large enemy with isDead set, and otherwise
				// the damage motion plays.
				if(isDead && enemy.isLearge)
				{
					motion = enemy.getDeadMotion();
				}
				switchAnimation(enemyCharacter, motion);
				enemyCharacter.sprite.PlayCount = 1;

				enemy.checkBrokenParts(enemyCharacter.sprite, this);
				// The stop frame defaults to the floored EndFrame and is replaced by the time of
				// each user key whose string is pause, so the last such key wins. For EndFrame
				// 59.7 and one pause key at 30, the motion stops on frame 30.
				int end = Mathf.FloorToInt(enemyCharacter.sprite.EndFrame);
				for(int s = 0; s < enemyCharacter.sprite._rootPart._res.UserKeys.Count; s++)
				{
					int t = enemyCharacter.sprite._rootPart._res.UserKeys[s].Time;
					SsUserDataKeyValue v = enemyCharacter.sprite._rootPart._res.UserKeys[s].Value;

					if(v.String == "pause")
					{
						end = t;
					}
				}

				while(enemyCharacter.sprite.AnimFrame < end)
				{
					yield return new WaitForEndOfFrame();
				}

				// The frame is snapped to end and the sprite is paused there, and damageEnemy with
				// isPause later resumes it with Play.
				enemyCharacter.sprite.AnimFrame = end;
				enemyCharacter.sprite.Pause();

				//開始
				// The boss itself: targetEnemy is null once the blow has killed it.
				setupMaterial(enemyCharacter.sprite, enemy.textureName);
			}
		}

	}
}
