/*
 * Plays the part-break sequence in one coroutine started from onStart, so each step waits for the
 * previous effect or motion to finish. It zooms the rear layer in and marks every newly broken
 * part of each living breakable enemy. If any part was broken, it shows the break caption and part
 * icons, then plays hit effects and the damage motion for each part, plus its reward outside
 * tutorials. Finally it zooms the rear layer back and moves on to the anger, sub-attack or
 * tutorial state.
 */
namespace game.scene.battle2.state {
	public class EnemyPartsBreak : State {
		public EnemyPartsBreak(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			system.StartCoroutine(animate());
		}
		
		protected override void onUpdate() {
		}

		private System.Collections.IEnumerator animate() {

			// A pause of about 0.3 seconds before the zoom, counted down with the frame delta
			// time.
			var kTime = 0.3f;
			var time = kTime;
			while (time > 0.0f) {

				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}

			var rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
			var rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
			var startPositionX = system.inspector.rearRoot.transform.localPosition.x;
			var startPositionY = system.inspector.rearRoot.transform.localPosition.y;
			var startScale = system.inspector.rearRoot.transform.localScale.x;
			var endScale = 1.2f;
			var endPositionX = -110.0f;
			var endPositionY = 90.0f;
			var rearScale = 1.0f;
			kTime = 0.5f;
			time = kTime;
			while (time > 0.0f) {

				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
				// Linear blend start*(1-t) + end*t, written out term by term. With startScale 1.0,
				// endScale 1.2 and t 0.5 this gives 1.0 - 0.5 + 0.6 = 1.1.
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

				// Only x and y are scaled and moved; z keeps its current value.
				system.inspector.rearRoot.transform.localScale = new UnityEngine.Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new UnityEngine.Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);

				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}

			// Collects parts with HP at or below zero that are not yet marked. Setting breakMark
			// means each part is collected once, and a later damage check will not pick it out
			// again.
			var breakParts = new System.Collections.Generic.List<game.character.EnemyPart>();
			foreach (var e in system.enemies) {
				if (e.hp.current > 0) {
					if (e.isBreakEnemy == false) {
						// A live enemy that cannot break is skipped, and later enemies in the
						// list are still checked.
						continue;
					}
					// index counts every part, broken or not, so the value passed to
					// setRaidbreakParts for quest type 2 is the part's position in getParts().
					var index = 0;
					foreach (var part in e.getParts()) {
						if (part.hp.current <= 0 && part.breakMark == false) {

							if (system.questType == 2) {
								system.setRaidbreakParts(index);
							}

							breakParts.Add(part);
							part.breakMark = true;
						}
						index++;
					}
				}
			}

			// With nothing newly broken, the whole display is skipped, and only the half-second
			// pause and the zoom back run.
			if (breakParts.Count > 0) {

				// The caption, icons, motions and effects below all use the current target enemy.
				var enemy = system.targetEnemy;
				enemy.setPartsBreak();
				system.onSe("se_0031.akb");
				// バトル画面レイヤー前面にブレイクテロップを表示する
				var breakEffect = system.playEffect(system.inspector.cutinTop, "break_txt_ssa", new UnityEngine.Vector2(0.0f, -120.0f), 1);
				game.util.Utility.setTransformZ(breakEffect, -500.0f);
				breakEffect.DestroyAtEnd = true;
				breakEffect.Speed = system.inspector.battleSpeed;

				var animParent = system.inspector.breakBui.transform.FindChild("ui_bui_break_icon");
				// Toggling the icon root off and on re-runs its enable logic each time a break is
				// shown.
				animParent.gameObject.SetActive(false);
				animParent.gameObject.SetActive(true);
				// Hides slots bui_01 to bui_03 first; the next loop shows only the slots matching
				// the target's parts.
				for (int i = 1; i <= 3; i++) {
					string aminname = "bui_0" + i.ToString();
					var animbui = animParent.FindChild("hakai_bui").FindChild(aminname);
					animbui.gameObject.SetActive(false);
				}

				foreach (var part in enemy.getParts()) {
					// The slot name is the weakness category value plus one, so category 0 maps to
					// bui_01 and category 2 to bui_03.
					var num = (int)part.weekCategory + 1;
					var aminname = "bui_0" + num.ToString();
					var animbui = animParent.FindChild("hakai_bui").FindChild(aminname);
					animbui.gameObject.SetActive(true);
					var ui = system.inspector.breakBui.transform.FindChild(aminname);
					var breakbui = animbui.transform.FindChild("bui").GetComponent<UI2DSprite>();
					breakbui.sprite2D = ui.FindChild("bui").FindChild("bui").GetComponent<UI2DSprite>().sprite2D;
					// When the target has a single part, its slot is moved to x = -43, keeping y
					// and z.
					if (system.targetEnemy.getParts().Count <= 1) {
						var ves = animbui.transform.localPosition;
						animbui.transform.localPosition = new UnityEngine.Vector3(-43.0f, ves.y, ves.z);
					}
					
				}

				foreach (var part in breakParts) {
					var num = (int)part.weekCategory + 1;
					var aminname = "bui_0" + num.ToString();
					var ui = system.inspector.breakBui.transform.FindChild(aminname);
					var animbui = animParent.FindChild("hakai_bui").FindChild(aminname);
					animbui.transform.FindChild("ui_b_break_icon").gameObject.SetActive(true);
					var breakbui = animbui.transform.FindChild("bui").GetComponent<UI2DSprite>();
					breakbui.sprite2D = ui.FindChild("bui").FindChild("bui").GetComponent<UI2DSprite>().sprite2D;
				}

				// The per-part effects wait until the break caption has finished playing.
				while (breakEffect.IsPlaying()) {
					yield return new UnityEngine.WaitForEndOfFrame();
				}
				foreach (var part in breakParts) {

					var num = (int)part.weekCategory + 1;
					// Looks up the battle character that wraps the target enemy, so the hit effect
					// can be placed relative to its sprite.
					var character = system.enemyCharacters.Find(o=> { return o.character == enemy; });
					// 設定するとサイズ設定が上書きされるのであえて位置の設定は直にしない
					enemy.checkBrokenParts(character.sprite, system);

					var position = (UnityEngine.Vector2)character.sprite.transform.localPosition;
					string ssname;
					// Pierce and slash have their own effects; any other category falls through to
					// the default one.
					switch (part.weekCategory) {
					case game.character.WeaponCategory.kPierce:
						ssname = "break_totu_totu_ssa";
						break;
					case game.character.WeaponCategory.kSlash:
						ssname = "break_sword_sword_ssa";
						break;
					default:
						ssname = "break_dageki_dageki_ssa";
						break;
					}
					system.onSe("sse_0041.akb");
					system.onSe("sse_0014.akb");
					system.onSe("se_0005.akb");

					// The effect is placed 400 units left of the sprite's local position and set
					// to z -600, while the caption was set to -500.
					var effect = system.playEffect(system.inspector.effector, ssname, new UnityEngine.Vector2(position.x - 400.0f, position.y), 1);
					game.util.Utility.setTransformZ(effect, -600.0f);

					var bui = system.inspector.breakBui.transform.FindChild("bui_0" + num.ToString());
					bui.FindChild("ui_b_break_icon").gameObject.SetActive(true);
					bui.FindChild("ef").gameObject.SetActive(false);
					bui.gameObject.SetActive(false);
					bui.gameObject.SetActive(true);

					var anim = bui.FindChild("bui").GetComponent<UnityEngine.Animator>();
					anim.speed = system.inspector.battleSpeed;
					anim.enabled = false;
					anim.enabled = true;
					anim.SetTrigger("Play");

					// healCost(5) runs once per broken part, so breaking two parts at once calls
					// it twice.
					system.healCost(5);
					// Switching to the wait motion and then the damage motion, with PlayCount 1,
					// plays the damage motion once. The loop below waits for it, then restores the
					// wait motion with PlayCount 0. checkBrokenParts is reapplied after each
					// switch.
					system.switchAnimation(system.targetEnemyCharacter, enemy.getWaitMotion());
					system.switchAnimation(system.targetEnemyCharacter, enemy.getDamageMotion());
					system.targetEnemyCharacter.sprite.PlayCount = 1;
					enemy.checkBrokenParts(system.targetEnemyCharacter.sprite, system);

					while (system.targetEnemyCharacter.sprite.IsPlaying()) {
						yield return new UnityEngine.WaitForEndOfFrame();
					}
					system.switchAnimation(system.targetEnemyCharacter, enemy.getWaitMotion());
					system.targetEnemyCharacter.sprite.PlayCount = 0;
					enemy.checkBrokenParts(system.targetEnemyCharacter.sprite, system);
					var isends = new System.Collections.Generic.List<bool>();
					if (system.isTutorialQuest == false) {		// チュートリアルでは報酬スキップ
						// Outside tutorials, each part's reward coroutine finishes before the next
						// part's effects start.
						yield return system.StartCoroutine(system.addPartsReward(part, isends));
					}
				}
				animParent.gameObject.SetActive(false);
			}
			// 演出が速すぎたのでちょっと間をおく
			yield return new UnityEngine.WaitForSeconds(0.5f);

			// Zooms back from wherever the rear layer ended up to scale 1 at the origin, with the
			// same 0.5-second easing.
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
				
				var t = game.util.Easing.ease(game.util.Easing.time(time, kTime));
				rearScale = startScale - startScale * t + endScale * t;
				rearPositionX = startPositionX - startPositionX * t + endPositionX * t;
				rearPositionY = startPositionY - startPositionY * t + endPositionY * t;

				system.inspector.rearRoot.transform.localScale = new UnityEngine.Vector3(rearScale, rearScale, system.inspector.rearRoot.transform.localScale.z);
				system.inspector.rearRoot.transform.localPosition = new UnityEngine.Vector3(rearPositionX, rearPositionY, system.inspector.rearRoot.transform.localPosition.z);

				yield return new UnityEngine.WaitForEndOfFrame();
				time -= UnityEngine.Time.deltaTime;
			}


			// 怒りモードにできるかのチェック
			var isAnger = false;
			// Anger is checked again after the break, and one eligible living enemy is enough.
			foreach (var e in system.enemies) {
				if (e.hp.current > 0) {
					if (e.isBreakEnemy || e.isDollSpecial) {
						if (e.isAnger == false && e.isChangeAnger()) {
							isAnger = true;
						}
					}
				}
			}

			// A tutorial always returns to TutorialTalk, even when an enemy could turn angry.
			if (system.isTutorialQuest == false) {
				if (isAnger) {
					system.changeState(new EnemyAnger(system));
				}
				else {
					system.changeState(new PlayerSubAttack(system, false));
				}
			}
			else {
				system.changeState(new TutorialTalk(system, system.tutorialState));	// チュートリアルのトークに戻る
			}
		}
	}
}
