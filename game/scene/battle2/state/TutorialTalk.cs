/*
 * Runs one scripted tutorial conversation chosen by textNum_, an index into
 * TutorialTextDefine.texts. The textWait coroutine shows each line in an upper or lower speech
 * balloon. It toggles the tutorial overlays tied to that conversation and line, and waits for a
 * touch before the next line; onTouch only raises the isTap_ flag that the coroutine polls. After
 * the last line it hides the fade and character, moves the battle to the state that conversation
 * leads to, and increments system.tutorialState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using lib.input;

namespace game.scene.battle2.state {
public class TutorialTalk : State {
		
	/// <summary>
	/// Set by onTouch and cleared right after the wait loop sees it, so one touch advances exactly
	/// one line.
	/// </summary>
	private bool isTap_ = false;
	/// <summary>
	/// onTouch records a tap only while this is true; it starts true.
	/// </summary>
	bool isAnimate_ = true;
	private int textNum_ = -1;
	
	public TutorialTalk(Battle system, int textNum) : base(system) {
		this.textNum_ = textNum;
	}	
	
	protected override void onStart()
	{
		touch.onTouch += onTouch;
		touch.onUp += onUp;
		// SetText starts the coroutine on the Battle object, so the conversation proceeds across
		// frames while onUpdate does nothing.
		SetText(textNum_);
	}
	protected override void onExit()
	{
		touch.onTouch -= onTouch;
		touch.onUp -= onUp;
	}
	
	protected override void onUpdate()
	{
	}
	private void onTouch(lib.input.Finger finger, int no)
	{
		if(isAnimate_){
			isTap_ = true;
		}
	}
	private void onUp(lib.input.Finger finger, int no)
	{
	}
	
	
	
	private void SetText(int textNum)
	{
		// An index outside TutorialTextDefine.texts throws here, before any coroutine starts.
		string[] texts = TutorialTextDefine.texts[textNum];
		system.StartCoroutine(textWait(texts));
	}
	public IEnumerator textWait(string[] texts) {
		
		// Turning the icon root off and on makes its components see a new enable even when it was
		// already active.
		system.inspector.mainIconRoot.SetActive(false);
		system.inspector.mainIconRoot.SetActive(true);
		
		GameObject charaBase = system.tutorialBase.transform.FindChild("tutorial_chara").gameObject;
		charaBase.SetActive(true);
		GameObject upHukidashi = charaBase.transform.FindChild("up_fukidashi").gameObject;
		GameObject downHukidashi = charaBase.transform.FindChild("down_fukidashi").gameObject;
		GameObject chara = charaBase.transform.FindChild("ui_adv_chara_bg").gameObject;
		Transform tutorialObj = system.tutorialBase.transform.FindChild("tutorial");
		Transform fade = tutorialObj.FindChild("ui_black_100");
		
		for(int i=0;i<texts.Length;i++)
		{
			string text = texts[i];
			// Each entry carries two control characters before its text: 'U' first selects the
			// upper balloon and any other character the lower one, and 'C' second shows the
			// character image. For example "UCHello" uses the upper balloon, shows the character
			// and displays "Hello"; entries shorter than two characters throw here.
			char type = text[0];
			char position = text[1];
			
			// Both balloons are hidden first so only the chosen one is visible for this line.
			upHukidashi.SetActive(false);
			downHukidashi.SetActive(false);
			GameObject hukidashi;
			if(type == 'U'){
				hukidashi = upHukidashi;
			}else{
				hukidashi = downHukidashi;
			}
			
			if(position == 'C')
			{
				chara.SetActive(true);
			}else{
				chara.SetActive(false);
			}
			
			text = text.Remove(0,2);
			UILabel lavel = hukidashi.transform.FindChild("txt").GetComponent<UILabel>();
			hukidashi.SetActive(true);
			lavel.text = text;
			
			if(textNum_ == 1){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
					tutorialObj.FindChild("06_tutorial").gameObject.SetActive(true);
				}else if(i == 1){
					tutorialObj.FindChild("06_tutorial").gameObject.SetActive(false);
					tutorialObj.FindChild("09_tutorial").gameObject.SetActive(true);
				}
			}else if(textNum_ == 2){
				if(i == 2){
					tutorialObj.FindChild("09_tutorial").gameObject.SetActive(true);
					util.Utility.setTransformX(tutorialObj.FindChild("09_tutorial").gameObject,235);
				}
			}else if(textNum_ == 3){
				if(i == 1){
					fade.gameObject.SetActive(true);
					// Every board panel is brightened with full line alpha and its back effect
					// hidden, then the back effect is shown again on panels that are not next and
					// whose weapon category equals a forward character's weapon category.
					Panel[,] panels = system.panels;
					int width = panels.GetLength(0);
					int height = panels.GetLength(1);
					for(int x=0;x<width;x++)
					{
						for(int y=0;y<height;y++)
						{
							Panel panel = panels[x,y];
							panel.setBlight();
							panel.setLineAlpha(1);
							panel.HideBackEffect();
							foreach(CharacterObject p in system.forardTargetPlayerCharacters())
							{
								if(p.character.toKajitama().weapon.weaponCategory == panel.weaponCategory && !panel.isNext())
								{
									panel.ShowBackEffect();
								}
							}
						}
					}
				}else if(i == 5){
					tutorialObj.transform.parent.transform.FindChild("tutorial_panel_22").gameObject.SetActive(true);
				}
			}else if(textNum_ == 4){
			}else if(textNum_ == 5){
				if(i==0){
					fade.gameObject.SetActive(true);
				}
				if(i==2){
					tutorialObj.gameObject.SetActive(true);
					tutorialObj.FindChild("30_tutorial").gameObject.SetActive(true);
				}
				if(i==5){
					tutorialObj.FindChild("30_tutorial").gameObject.SetActive(false);
				}
			}else if(textNum_ == 6){
				if(i==0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}else if(textNum_ == 7){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}else if(i == 2){
					tutorialObj.transform.parent.transform.FindChild("tutorial_panel_48").gameObject.SetActive(true);
				}
				
			}else if(textNum_ == 8){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}else if(textNum_ == 9){
				if(i == 0){
					
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}else if(i == 1){
					tutorialObj.FindChild("60_tutorial").gameObject.SetActive(true);
				}else if(i == 3){
					tutorialObj.FindChild("60_tutorial").gameObject.SetActive(false);
					tutorialObj.FindChild("63_tutorial").gameObject.SetActive(true);
					tutorialObj.FindChild("63_tutorial").GetComponent<UI2DSprite>().SetDimensions(39,67);
				}else if(i == 4){
					tutorialObj.FindChild("63_tutorial").gameObject.SetActive(false);
				}else if(i == 5){
					system.tutorialBase.transform.FindChild("tutorial_panel_66").gameObject.SetActive(true);
				}
			}else if(textNum_ == 10){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}else if(i == 1){
					system.tutorialBase.transform.FindChild("tutorial_panel_69").gameObject.SetActive(true);
				}
			}else if(textNum_ == 11){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}else if(i == 4){
					system.tutorialBase.transform.FindChild("tutorial_panel_75").gameObject.SetActive(true);
				}
				
			}else if(textNum_ == 12){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}else if(textNum_ == 13){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}else if(textNum_ == 14){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}else if(textNum_ == 16){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
				
				
				if(i == 3){
					tutorialObj.FindChild("96_tutorial").gameObject.SetActive(true);
				} else if(i == 5){
					tutorialObj.FindChild("96_tutorial").gameObject.SetActive(false);
					system.tutorialBase.transform.FindChild("tutorial_panel_99").gameObject.SetActive(true);
				}
			}else if(textNum_ == 17){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				} else if(i == 3){
					system.tutorialBase.transform.FindChild("tutorial_panel_104").gameObject.SetActive(true);
				}
			} else if (textNum_ == 18) {
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			} else if(textNum_ == 19) {
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				} else if(i == 2){
					tutorialObj.FindChild("116_tutorial").gameObject.SetActive(true);
				}else if(i == 3){
					tutorialObj.FindChild("116_tutorial").gameObject.SetActive(false);
				}
			} else if (textNum_ == 20) {
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
				if(i == 0){
					tutorialObj.FindChild("123_tutorial").gameObject.SetActive(true);
				}
			} else if(textNum_ == 21){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			} else if(textNum_ == 22){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			} else if(textNum_ == 23){
				if(i == 0){
					tutorialObj.gameObject.SetActive(true);
					fade.gameObject.SetActive(true);
				}
			}			
			// Polls once per frame until onTouch sets the flag; clearing it afterwards makes the
			// next line wait for a new touch.
			while(isTap_ == false)
			{
				yield return new WaitForEndOfFrame();
			}
			isTap_ = false;
		}
		// After the last line the fade and character are hidden for every conversation, while
		// tutorial images turned on earlier remain unless a case below turns them off.
		fade.gameObject.SetActive(false);
		charaBase.SetActive(false);
		// Chooses the next state by conversation number; for 23 or any number without a case no
		// state change is made here, though tutorialState is still incremented.
		if(textNum_ == 0)
		{
			system.changeState(new CheckEnemy(system));
		}
		else if(textNum_ == 1)
		{
			tutorialObj.FindChild("13_tutorial").gameObject.SetActive(false);
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 2)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 3)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 4)
		{
			// Conversations 4, 8, 13 and 14 advance the stage count before moving on.
			system.updateStageCount();
			system.changeState(new CheckNext(system));
		}
		else if(textNum_ == 5)
		{
			system.tutorialBase.transform.FindChild("tutorial_panel_36").gameObject.SetActive(true);
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 6)
		{
			system.tutorialBase.transform.FindChild("tutorial_panel_40").gameObject.SetActive(true);
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 7)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 8)
		{
			system.updateStageCount();
			system.changeState(new CheckNext(system));
		}
		else if(textNum_ == 9)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 10)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 11)
		{
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 12)
		{
			// Conversation 12 moves to the next turn, waits for stepToImpl to finish, then starts
			// another talk numbered tutorialState + 1; the increment at the end runs after that
			// change, leaving tutorialState equal to the number just passed.
			system.transitionTurn();
			yield return system.StartCoroutine(system.stepToImpl());
			int state = system.tutorialState+1;
			system.changeState(new TutorialTalk(system,state));
		}
		else if(textNum_ == 13)
		{
			system.updateStageCount();
			system.changeState(new RunStageNext(system));
		}
		else if(textNum_ == 14)
		{
			system.updateStageCount();
			system.changeState(new CheckAttacker(system));
		}
		else if(textNum_ == 15) {
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 16) {
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 17) {
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 18) {
			system.targetEnemy.setAnger();
			system.changeState(new EnemyAnger(system));
		}
		else if(textNum_ == 19) {
			system.changeState(new SlillSelect(system));
		}
		else if(textNum_ == 20) {
			tutorialObj.FindChild("123_tutorial").gameObject.SetActive(false);
			system.changeState(new SlillSelect(system));
		}
		else if(textNum_ == 21) {
			system.changeState(new BattleMain(system));
		}
		else if(textNum_ == 22) {
			system.changeState(new ClearResultEnd(system));
		}
		// Runs once per finished conversation, after the state change call.
		system.tutorialState++;
	}
}
}
