/*
 * Plays the change to the next stage of a battle. The active and all next player characters dash
 * right while the background scrolls, then they step back into formation, and the battle goes on
 * to FeverIn or CheckEnemy. onStart resets per-round skill use, stops battle-speed updates and
 * clears the turn order, then starts wait. wait drives the whole sequence as one coroutine on the
 * Battle object, running startWait and then scroll in order. A character is only switched to the
 * run motion once its current animation name contains "wait", and scroll puts every player back in
 * the wait motion at its end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;

namespace game.scene.battle2.state
{
	public class RunStageNext : State
	{
		public RunStageNext(Battle system) : base(system)
		{
		}

		override protected void onStart()
		{
			foreach (CharacterObject character in system.forardTargetPlayerCharacters())
			{
				character.setisRoundSkillUsed(false);
			}
			// Battle speed updates stay off during the scroll and are turned back on in wait once
			// scroll has finished.
			system.isUpdateBattleSpeed = false;
			system.inspector.mainIconRoot.SetActive(false);
			system.ctb.clearTurn();
			system.StartCoroutine(wait());
		}

		override protected void onExit()
		{
		}

		override protected void onUpdate()
		{
		}

		IEnumerator wait()
		{
		    // startWait returns as soon as it has launched the dash coroutines, so the dashes play
		    // alongside the background scroll rather than before it.
		    yield return system.StartCoroutine(startWait());
		    yield return system.StartCoroutine(scroll());
			system.isUpdateBattleSpeed = true;
		    system.setCharacterBattleSpeed();

		    List<CharacterObject> tmps = new List<CharacterObject>();
		    List<bool> ends = new List<bool>();
		    // Back-row characters (next list indices 2 to 4) step in half a second before the
		    // front row; with two or fewer next characters this block and its pause are skipped.
		    if (system.nextPlayerCharacters.Count > 2)
		    {
		        if (system.nextPlayerCharacters.Count > 2)
		        {
                    tmps.Add(system.nextPlayerCharacters[2]);
                }
		        if (system.nextPlayerCharacters.Count > 3)
		        {
                    tmps.Add(system.nextPlayerCharacters[3]);
		        }
                if (system.nextPlayerCharacters.Count > 4)
                {
                    tmps.Add(system.nextPlayerCharacters[4]);
                }
                foreach (CharacterObject backPlayer in tmps)
                {
                    PlayerStepper backStepper = system.playerSteppers.Find(o => o == backPlayer);
                    // Steppers are started without waiting for them; each gets the shared ends
                    // list, but the fixed waitTime pause, not the list, decides when the next step
                    // begins.
                    system.StartCoroutine(backStepper.stepToImpl(ends));
                }
		        yield return system.StartCoroutine(system.waitTime(0.5f));
		    }

            // The front row is the active character plus the first two next characters, when
            // present.
            tmps.Clear();
		    tmps.Add(system.activePlayerCharacter);
            if (system.nextPlayerCharacters.Count > 0)
            {
		        tmps.Add(system.nextPlayerCharacters[0]);
		    }
            if (system.nextPlayerCharacters.Count > 1)
            {
		        tmps.Add(system.nextPlayerCharacters[1]);
		    }

		    foreach (CharacterObject frontPlayer in tmps)
		    {		        
                PlayerStepper frontStepper = system.playerSteppers.Find(o => o == frontPlayer);
                system.StartCoroutine(frontStepper.stepToImpl(ends));
		    }

		    yield return system.StartCoroutine(system.waitTime(0.5f));

			// After both rows have had their pause, the stage begins with FeverIn when isFeverIn
			// reports true, otherwise with CheckEnemy.
			if(system.isFeverIn()){
				system.changeState(new FeverIn(system));
			}
			else{
				system.changeState(new CheckEnemy(system));
			}
		}

		/// <summary>
		/// Zooms out, waits 0.2 seconds, then starts one dush per character: index 0 is the active
		/// character and the rest follow nextPlayerCharacters order.
		/// </summary>
		IEnumerator startWait()
        {
            system.zoomOut();
            yield return new WaitForSeconds(0.2f);

            List<CharacterObject> players = new List<CharacterObject>();
            players.Add(system.activePlayerCharacter);
            foreach (CharacterObject player in system.nextPlayerCharacters)
            {
                players.Add(player);
            }
            for (int i = 0; i < players.Count; ++i)
            {
                system.StartCoroutine(dush(players[i], i));
            }
        }

        /// <summary>
        /// Slides a character's sprite 500 units right over 0.5 seconds from its formation slot,
        /// while run swaps its animation in parallel. Indices 0 to 2 start from playerCoords, and
        /// index 3 onward starts from playerBackWardCoords[index - 3], so index 4 uses
        /// playerBackWardCoords[1]. The y and z values are kept from the sprite's current position.
        /// </summary>
        public IEnumerator dush(CharacterObject p, int index)
        {
            CharacterObject player = p;
            system.StartCoroutine(run(player));

            Vector3 position = player.sprite.transform.localPosition;
            float startPositionX = 0;
            if (index < 3) {
                startPositionX = Battle.playerCoords[index].x;
            }
            else {
                startPositionX = Battle.playerBackWardCoords[index - 3].x;
            }
            float endPositionX = startPositionX + 500;
            float kTime = 0.5f;
            float time = kTime;
            while (time > 0)
            {
                float t = 1 - time / kTime;
                // Equals startPositionX + 500 * t; for example, a start x of 100 at t = 0.5 gives
                // 100 - 50 + 300 = 350.
                float rearPositionX = startPositionX - startPositionX * t + endPositionX * t;

                player.sprite.transform.transform.localPosition = new Vector3(rearPositionX, position.y, position.z);

                yield return new WaitForEndOfFrame();
                // Time is reduced after the frame yield, so the last loop frame can stop short of
                // t = 1; the line after the loop snaps the sprite to the end position.
                time -= Time.deltaTime;
            }
            player.sprite.transform.transform.localPosition = new Vector3(endPositionX, position.y, position.z);
        }

        IEnumerator endWait()
        {
            yield return new WaitForSeconds(0.5f);
        }

        /// <summary>
        /// Waits until the current animation name contains "wait", then switches to the run motion,
        /// so a character in the middle of another animation finishes it first.
        /// </summary>
        IEnumerator run(CharacterObject player)
        {
            while (player.sprite.Animation.name.IndexOf("wait") < 0)
            {
                yield return new WaitForEndOfFrame();
            }
            system.switchAnimation(player, player.character.toKajitama().getRunMotion());
        }

        /// <summary>
        /// Plays the background scroll and waits for it to finish. In boss battles it swaps the
        /// right loop piece for the boss background, placed 640 units to the right, and fades out
        /// the BGM over 2 seconds.
        /// </summary>
        IEnumerator scroll()
        {
			Transform scrollBack = system.backgroundMain.transform.FindChild("battle_bg_loop");
			if(system.isBossBattle){
				scrollBack.FindChild("battle_bg_loop_right").transform.gameObject.SetActive(false);
				scrollBack.FindChild("battle_bg_boss").gameObject.SetActive(true);
				scrollBack.FindChild("battle_bg_boss").transform.localPosition = new Vector3(640, 0f, 0f);
			}
			system.StartCoroutine(system.roundVisible());
			if(system.isBossBattle){
				system.StartCoroutine(system.bgmFadeOut(2.0f));
			}
			scrollBack.GetComponent<Animator>().speed = system.inspector.battleSpeed;
            scrollBack.GetComponent<Animator>().enabled = true;
            scrollBack.GetComponent<Animator>().SetTrigger("Play");
            // The loop ends only once the background is at x -300 or further left and the animator
            // has left the "bgloop" state; either condition alone keeps it waiting.
            while (scrollBack.localPosition.x > -300 || scrollBack.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("bgloop")) {
				yield return new WaitForEndOfFrame ();
			}
			// After the scroll the loop background is reset to x 0. In boss battles the boss
			// background also moves to 0 and the loop sprite's renderer is disabled.
			scrollBack.GetComponent<UI2DSprite>().transform.localPosition = new Vector3 (0f, 0f, 0f);
			if(system.isBossBattle){
				scrollBack.FindChild("battle_bg_boss").transform.localPosition = new Vector3(0, 0f, 0f);
				scrollBack.GetComponent<UI2DSprite>().enabled = false;
			}
            foreach (CharacterObject player in system.getPlayerCharacters) {
                system.switchAnimation(player, player.character.toKajitama().getWaitMotion());
            }
        }
	}
}
