/*
 * Shows the active-skill menu. Up to four panels slide in from the left: one for the summon, and
 * one each for the active character and the first two next characters. After that the skill cost
 * buttons are enabled. In tutorial quests only the third skill button is usable; on the first pass
 * it is disabled too, the menu runs through tutorialWait, and control moves to TutorialTalk.
 * Outside tutorials, a press followed by a release calls onNoticeIconPressed. The touch handlers
 * are added in onStart and removed in onExit, which also disables the cost buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.character;
using game.util;

namespace game.scene.battle2.state
{
	public class SlillSelect : State
	{
		bool touch_ = false;

		public SlillSelect (Battle system) : base (system) {
		}

		override protected void onStart ()
		{
            if (system.isTutorialQuest)
            {
                // Buttons 0 to 2 are set only for as many next characters as exist, at most three;
                // button 2 is the only one enabled and drawn at full colour.
                int pos = 0;
                foreach(var next in system.nextPlayerCharacters)
                {
                    if (pos > 2)
                    {
                        break;
                    }
                    bool active = false;
                    Color color = new Color(0.5f, 0.5f, 0.5f);
                    if (pos == 2)
                    {
                        active = true;
                        color = new Color(1, 1, 1);
                    }
                    system.inspector.activeSkillBtns[pos].GetComponent<BoxCollider>().enabled = active;
                    system.inspector.activeSkillBtns[pos].GetComponent<UIButton>().enabled = active;
                    system.inspector.activeSkillBtns[pos].GetComponent<UI2DSprite>().color = color;
                    system.inspector.activeSkillBtns[pos].transform.FindChild("ui_b_light").GetComponent<UI2DSprite>().enabled = active;
                    pos++;
                }
                // On the first tutorial pass even button 2 is disabled while the menu plays.
                // tutorialWait then sets the state to 1, so later passes keep the button enabled
                // and start no menu animation.
                if (system.isTutorialSkillState == 0)
                {
                    system.inspector.activeSkillBtns[2].GetComponent<BoxCollider>().enabled = false;
                    system.inspector.activeSkillBtns[2].GetComponent<UIButton>().enabled = false;
                    system.StartCoroutine(tutorialWait());
                }
            }
            else
            {
				system.StartCoroutine (wait ());
			}
			touch.onTouch += onTouch;
			touch.onUp += onUp;
		}

		override protected void onExit ()
		{
			system.setSkillCostBtnActive (false);
			touch.onTouch -= onTouch;
			touch.onUp -= onUp;
		}

		void onTouch(lib.input.Finger finger, int no)
		{
			touch_ = true;
		}

		void onUp(lib.input.Finger finger, int no)
		{
			// touch_ requires the press to have begun while this state was listening, so a release
			// from a touch that started earlier does nothing.
			if (!system.isTutorialQuest && touch_)
			{
				touch_ = false;
				system.onNoticeIconPressed();
			}
		}

		override protected void onUpdate ()
		{
		}

        IEnumerator tutorialWait()
        {
            yield return system.StartCoroutine(wait());
            system.isTutorialSkillState = 1;

            int state = system.tutorialState;
            system.changeState(new TutorialTalk(system, state));
        }

		IEnumerator wait() {
			system.StartCoroutine (system.panelZoomout (true));
			List<bool> ends = new List<bool>();
			// Panel 0 is the summon, 1 the active character, and 2 and 3 the first and second next
			// characters; each shown panel starts its slide a short delay after the previous one.
			for (int i = 0; i < 4; ++i) {
				GameObject panel = system.inspector.activeSkillPanels [i];

				if (i == 0) {
					if (!system.player.isSummon) {
						panel.SetActive (false);
					}
					else {
						yield return new WaitForSeconds (0.05f);
						panel.SetActive (true);
						Transform parent = panel.transform.FindChild ("ui_b_askill_menu_bg");
						Transform textParent = parent.transform.FindChild ("ui_b_txt_line");


						UI2DSprite icon = parent.transform.FindChild ("summon").GetComponent<UI2DSprite> ();
						icon.sprite2D = system.player.summonIcon ();
						string name = system.player.summon.name;
						string text = system.player.summon.text;
						int cost = system.player.summon.conditionCost;
						textParent.transform.FindChild ("skill_name").GetComponent<UILabel> ().text = name;
						textParent.transform.FindChild ("skill_txt").GetComponent<UILabel> ().text = text;


						Transform costParent = parent.transform.FindChild ("ui_b_txt_line_l");
						costParent.transform.FindChild ("lost_cost_num").GetComponent<UILabel> ().text = cost.ToString();

						panel.SetActive (true);
						system.StartCoroutine (activeSkillPanelFadein (panel, ends));
						yield return new WaitForSeconds (0.05f);
					}
				}
				else {
					panel.SetActive (true);

					Transform parent = panel.transform.FindChild ("ui_b_askill_menu_bg");
					Transform textParent = parent.transform.FindChild ("ui_b_txt_line");
					CharacterObject player = system.activePlayerCharacter;
					if (i > 1) {
						// With too few next characters the panel is hidden and the loop stops, so
						// panel 3 is never reached once panel 2 is hidden.
						if (system.nextPlayerCharacters.Count <= (i - 2)) {
							panel.SetActive (false);
							break;
						}
						player = system.nextPlayerCharacters [(i - 2)];
					}
					Kajitama kajitama = player.character.toKajitama ();
					string name = kajitama.activeSkill.name;
					string text = kajitama.activeSkill.text;
					string cost = kajitama.activeSkill.conditionCost.ToString();
					textParent.transform.FindChild ("skill_name").GetComponent<UILabel> ().text = name;
					textParent.transform.FindChild ("skill_txt").GetComponent<UILabel> ().text = text;

					Transform costParent = parent.transform.FindChild ("ui_b_txt_line_l");
					costParent.transform.FindChild ("lost_cost_num").GetComponent<UILabel> ().text = cost;

					UI2DSprite iconParent = parent.transform.FindChild ("doll_icon2").GetComponent<UI2DSprite> ();
					var sprite = kajitama.iconSprite;
					iconParent.sprite2D = sprite;

					int category = (int)kajitama.weapon.weaponCategory;
					// Rarity sprites are laid out six per weapon category: category 1 with rare_ 3
					// picks index 1 * 6 + 3 - 1 = 8.
					int index = category * 6 + kajitama.data.rare_ - 1;
					UI2DSprite weaponSprites = iconParent.transform.FindChild ("d_icon_zan_sr").GetComponent<UI2DSprite> ();
					weaponSprites.sprite2D = system.inspector.rareritySprites [index];

					UI2DSprite zoukuseiPanel = parent.transform.FindChild ("ui_b_askill_zoksei_gra").GetComponent<UI2DSprite> ();
					// Categories other than 0, kHit and kPierce keep whatever colour the panel
					// already had.
					if ((int)kajitama.weapon.weaponCategory == 0) {
						zoukuseiPanel.color = new Color (178f / 255f, 0, 0);
					}
					else if (kajitama.weapon.weaponCategory == WeaponCategory.kHit) {
						zoukuseiPanel.color = new Color (178f / 255f, 173f / 255f, 0);
					}
					else if (kajitama.weapon.weaponCategory == WeaponCategory.kPierce) {
						zoukuseiPanel.color = new Color (0f, 127f / 255f, 178f / 255f);
					}

					panel.SetActive (true);
					system.StartCoroutine (activeSkillPanelFadein (panel, ends));
					yield return system.StartCoroutine(system.waitTime (0.02f));
				}
			}
			// ends works as a count of running slides: each adds one entry when it starts and
			// removes one when it finishes, so this waits until every panel has slid in.
			while (ends.Count > 0) {
				yield return new WaitForEndOfFrame();
			}
			for (int i = 0; i < 4; ++i) {
				GameObject panel = system.inspector.activeSkillPanels [i];

				Utility.setTransformX (panel, 0);
			}
			system.setSkillCostBtnActive (true);
		}

		/// <summary>
		/// Slides a panel from x -300 to x 0 over 0.2 seconds with eased timing, then snaps it to
		/// 0, since the loop can end short of t = 1.
		/// </summary>
		IEnumerator activeSkillPanelFadein(GameObject panel, List<bool> ends)
		{
			ends.Add(true);
			Vector3 position = panel.transform.localPosition;
			panel.transform.localPosition = new Vector3 (-300.0f, position.y, position.z);
			float kTime = 0.2f;
			float time = kTime;
			while (time > 0) {
				float t = Easing.ease (Easing.time (time, kTime));
				panel.transform.localPosition = new Vector3 (-300.0f+300.0f*t, position.y, position.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			panel.transform.localPosition = new Vector3 (0f, position.y, position.z);
			ends.RemoveAt(0);
		}
	}
}
