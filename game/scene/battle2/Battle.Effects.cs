/*
 * Runs the battle scene's timed visual effects as Unity coroutines: enemy entrances, sprite fades,
 * status-up and status-down popups, footer and back-button slides, the fever sequence, the round
 * banner and the danger frame. isFeverIn and isFeverOut roll fever chances from feverRound_, which
 * roundVisible raises each time the round banner is shown. ferver waits on a list it shares with
 * feverBgIn until the fever background has faded in. Most animated methods count a timer down by
 * Time.deltaTime each frame, blend with an Easing value, then set the final value after the loop.
 * Smaller synchronous helpers cover HP previews, turn changes, panel coordinates and panel-change
 * effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.common;
using game.common.ngui;
using game.scene.battle2.state;
using game.character;
using game.util;

namespace game.scene.battle2 {
	/// <summary>
	/// バトルシーンのメインクラス
	/// </summary>
	public partial class Battle : SceneBase<Battle>
	{
		/// <summary>
		/// 敵がフィールドに出現するアニメーション
		/// </summary>
		/// <returns>The enemy.</returns>
		/// <param name="enemy"> 出現する敵.</param>
		public IEnumerator appearEnemy(Enemy enemy, Coroutine waitEraseEnemy = null)
		{
			// enemies_ and enemyCharacters_ are used as parallel lists, so the enemy's index in
			// one selects its sprite in the other.
			int index = enemies_.IndexOf(enemy);
			var enemyCharacter = enemyCharacters_[index];
			// The sprite is switched on before any wait on waitEraseEnemy, and isAppearEnemy_
			// stays true from here until the entrance ends.
			enemyCharacter.sprite.gameObject.SetActive(true);
			isAppearEnemy_ = true;

			if (waitEraseEnemy != null) {
				yield return waitEraseEnemy;
			}
			switchAnimation (enemyCharacter.sprite, enemy.getWaitMotion (), (sprite) => {
				for (int i = 0; i < sprite.GetParts ().Length; ++i) {	// モーション切り替え時にvisibleがfalseになることがあるためつけている処理。
					sprite.GetParts()[i].ForceShow(true);
				}
				for (int i = 0; i < sprite._colors.Length; ++i) {	// モーション切り替え時にvisibleがfalseになることがあるためつけている処理。
					Color color = sprite._colors[i];
					color.a = 1;
					sprite._colors[i] = color;
				}
				sprite._colorChanged = true;
			});

			// Only quest type 2 checks for broken parts when the enemy appears.
			if (questType_ == 2) {
				enemy.checkBrokenParts (enemyCharacter.sprite, this);
			}

			// This captures the enemy's home position before any offset is applied; both branches
			// below return the sprite to it.
			Vector3 enemyPosition = enemyCharacter.sprite.transform.localPosition;

			// The slide distance reuses kAreaHeight, so the non-doll entrance starts kAreaHeight
			// units to the right of home.
			int MAX = kAreaHeight;
			if (enemy.isDollUnit) {
				Vector3 position = enemyCharacter.sprite.transform.localPosition;
				// Doll units jump 650 units to the right at once; the stepping loop below then
				// walks them back to home.
				position.x += 650;
				enemyCharacter.sprite.transform.localPosition = position;
			} else {

				// The sprite blends from oldX + MAX toward oldX over 0.4 seconds, using unscaled
				// frame time.
				float time = 0.4f;
				var oldX = enemyCharacter.sprite.transform.localPosition.x;
				while (time > 0) {
					var t =  game.util.Easing.ease (game.util.Easing.time (time, 0.4f), oldX + MAX, oldX);
					Vector3 position = enemyCharacter.sprite.transform.localPosition;
					position.x = t;
					enemyCharacter.sprite.transform.localPosition = position;
					yield return new WaitForEndOfFrame ();
					time -= UnityEngine.Time.deltaTime;
				}
				{
					Vector3 position = enemyCharacter.sprite.transform.localPosition;
					position.x = oldX;
					enemyCharacter.sprite.transform.localPosition = position;
				}
			}
			if (enemy.isDollUnit) {	// ジュエル歩行は特殊なので
				// startPosition is the shifted spot, 650 units right of enemyPosition.
				Vector3 startPosition = enemyCharacter.sprite.transform.localPosition;
				switchAnimation (enemyCharacter, enemy.enemyKajitama.getStepMotion ());
				// With PlayCount set to 1 the step motion plays once, so IsPlaying turns false and
				// the loop below ends.
				enemyCharacter.sprite.PlayCount = 1;

				// 移動開始位置と終了位置をモーションから取得する
				int begin = 0;
				// If the motion has no step_end key, movement stops two frames before the motion's
				// last frame; begin defaults to frame 0.
				int end = Mathf.FloorToInt(enemyCharacter.sprite.EndFrame - 2);	// デフォルト値
				// User-data keys on the root part mark the frames where walking starts and stops;
				// if a marker appears more than once, the last one wins.
				for (int i = 0; i < enemyCharacter.sprite._rootPart._res.UserKeys.Count; i++) {
					int time = enemyCharacter.sprite._rootPart._res.UserKeys[i].Time;
					SsUserDataKeyValue value = enemyCharacter.sprite._rootPart._res.UserKeys[i].Value;

					if (value.String == "step_start") {
						begin = time;
					} else if (value.String == "step_end") {
						end = time;
					}
				}

				// The loop runs while the step motion is playing and while the current animation
				// name still contains "step".
				while(enemyCharacter.sprite.IsPlaying() && enemyCharacter.sprite.Animation.name.IndexOf("step") >= 0){	//歩行アニメになってから終了するまで
					// Before frame begin the sprite stays at the shifted start spot.
					if (enemyCharacter.sprite.AnimFrame > begin) {
						if (enemyCharacter.sprite.AnimFrame >= end) {
							enemyCharacter.sprite.transform.localPosition = enemyPosition;

						} else {
							// Progress is the frame's place within the begin to end range, eased
							// and capped at 1. For example, with begin 10, end 40 and frame 25,
							// Easing.time gets 15 of 30.
							float t = Mathf.Min(1.0f, Easing.ease(Easing.time(enemyCharacter.sprite.AnimFrame - begin, end - begin)));
							enemyCharacter.sprite.transform.localPosition = Vector3.Lerp (new Vector3 (enemyPosition.x, enemyPosition.y, enemyPosition.z), new Vector3 (startPosition.x, startPosition.y, enemyPosition.z), t);
						}
					}
					yield return new WaitForEndOfFrame ();
				}

				// Resets to home in case the motion stopped before reaching end, then returns to
				// the looping wait motion with PlayCount 0.
				enemyCharacter.sprite.transform.localPosition = enemyPosition;
				switchAnimation (enemyCharacter.sprite, enemy.getWaitMotion ());
				enemyCharacter.sprite.PlayCount = 0;
			}
			isAppearEnemy_ = false;
			
		}

		/// <summary>
		/// The sprite's colour alphas are set from the eased countdown over endTime seconds and
		/// forced to 1 at the end. A null sprite makes this finish at once.
		/// </summary>
		public IEnumerator ssFadein(SsSprite sprite, float endTime = 0.5f){
			if (sprite != null) {
				float kTime = endTime;
				float time = kTime;
				while (time > 0) {
					var t = Easing.ease (Easing.time (time, kTime));
					float alpha = t;
					for (var i = 0; i < sprite._colors.Length; ++i) {
						var color = sprite._colors [i];
						color.a = alpha;
						sprite._colors [i] = color;
					}
					sprite._colorChanged = true;
					yield return new WaitForEndOfFrame ();
					time -= UnityEngine.Time.deltaTime;
				}
				for (var i = 0; i < sprite._colors.Length; ++i) {
					var color = sprite._colors [i];
					color.a = 1;
					sprite._colors [i] = color;
				}
				sprite._colorChanged = true;
			}
		}

		/// <summary>
		/// Unlike ssFadein, the countdown is scaled by battleSpeed; at double speed a 0.5 second
		/// fade takes about 0.25 seconds. Afterwards the object is destroyed or only deactivated,
		/// as destroy selects.
		/// </summary>
		public IEnumerator ssFadeout(SsSprite sprite, float endTime, bool destroy){
			if (sprite != null) {
				float kTime = endTime;
				float time = kTime;
				while (time > 0) {
					var t = Easing.ease (Easing.time (time, kTime));
					float alpha = 1f - t;
					for (var i = 0; i < sprite._colors.Length; ++i) {
						var color = sprite._colors [i];
						color.a = alpha;
						sprite._colors [i] = color;
					}
					sprite._colorChanged = true;
					yield return new WaitForEndOfFrame ();
					time -= UnityEngine.Time.deltaTime * inspector_.battleSpeed;
				}
				if (destroy) {
					DestoryObject (sprite.gameObject);
				} else {
					sprite.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// ステータスアップのアニメーション
		/// </summary>
		/// <returns>The up animating.</returns>
		/// <param name="text">Text.</param>
		/// <param name="isPlayer">このステータスアップがプレイヤーについてならtrue、敵ならfalseを指定する</param>
		public IEnumerator statusUpAnimating (string text, bool isPlayer)
		{
			// A new copy of the status-up prefab is made under statusRoot on every call and
			// destroyed after 1.5 seconds, so overlapping calls show separate popups.
			var statusUp = UnityEngine.Object.Instantiate(inspector_.statusUp) as GameObject;
			statusUp.transform.parent = inspector_.statusRoot.transform;
			statusUp.SetActive(true);
			if (isPlayer) {
				// Player popups sit at x 222 and enemy popups at x 522, both at z -3000.
				statusUp.transform.localPosition = new Vector3(222f, -356f, -3000);
			} else {
				statusUp.transform.localPosition = new Vector3(522f, -356f, -3000);
			}
			var localPosition = statusUp.transform.localPosition;
			statusUp.transform.localScale = new Vector3 (1f, 1f, 1f);

			// Matching the Animator speed to battleSpeed keeps the popup animation in step with
			// the faster battle setting.
			statusUp.transform.FindChild ("status_up").FindChild ("corsol").GetComponent<Animator> ().speed = inspector_.battleSpeed;
			var statusText = statusUp.transform.FindChild ("status_up").FindChild ("corsol").FindChild ("status_txt").GetComponent<UILabel>();
			var statusTextW = statusText.transform.FindChild ("status_txt_w").GetComponent<UILabel>();
			statusText.text = text;
			// The status_txt_w child label gets the same text as status_txt.
			statusTextW.text = text;
			yield return system.StartCoroutine (waitTime (1.5f));
			
			DestoryObject (statusUp);
		}

		/// <summary>
		/// ステータスダウンのアニメーション
		/// </summary>
		/// <returns>The down animating.</returns>
		/// <param name="text">Text.</param>
		/// <param name="isPlayer">このステータスアップがプレイヤーについてならtrue、敵ならfalseを指定する</param>
		public IEnumerator statusDownAnimating (string text, bool isPlayer)
		{
			// This mirrors statusUpAnimating but uses the statusDown prefab and its status_down
			// child path.
			var statuDown = UnityEngine.Object.Instantiate(inspector_.statusDown) as GameObject;
			statuDown.transform.parent = inspector_.statusRoot.transform;
			statuDown.SetActive(true);
			if (isPlayer) {
				statuDown.transform.localPosition = new Vector3(222f, -356f, -3000);
			} else {
				statuDown.transform.localPosition = new Vector3(522f, -356f, -3000);
			}
			var localPosition = statuDown.transform.localPosition;
			statuDown.transform.localScale = new Vector3 (1f, 1f, 1f);
			
			statuDown.transform.FindChild ("status_down").FindChild ("corsol").GetComponent<Animator> ().speed = inspector_.battleSpeed;
			var statusText = statuDown.transform.FindChild ("status_down").FindChild ("corsol").FindChild ("status_txt").GetComponent<UILabel>();
			var statusTextW = statusText.transform.FindChild ("status_txt_w").GetComponent<UILabel>();
			statusText.text = text;
			statusTextW.text = text;
			yield return system.StartCoroutine (waitTime (1.5f));
			
			DestoryObject (statuDown);
		}

		/// <summary>
		/// The footer slides to y -830, or to y -1130 when isDown is true, over 0.2 seconds.
		/// Notice-icon colliders are switched off first.
		/// </summary>
		public IEnumerator moveFooter(bool isDown)
		{
			GameObject footer = inspector_.footer;
			footer.SetActive (true);
			noticeIcons_.SetIconColider (false);
			float time = 0.2f;
			float endPositionY = -830f;
			var oldPositionY = footer.transform.localPosition.y;
			float positionY = 0;
			if (isDown) {
				endPositionY += -300f;
			}
			while (time > 0) {
				var t = Easing.ease (Easing.time (time, 0.2f));
				// This is a linear blend from the old y toward the end y with weight t, written as
				// old - old*t + end*t.
				positionY = oldPositionY - oldPositionY* t + endPositionY * t;
				footer.transform.localPosition = new Vector3 (footer.transform.localPosition.x, positionY, footer.transform.localPosition.z);
				time -= UnityEngine.Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
			footer.transform.localPosition = new Vector3 (footer.transform.localPosition.x, endPositionY, footer.transform.localPosition.z);
			// After sliding down the footer is deactivated, so a later call to slide it up must
			// activate it again, as the start of this method does.
			if (isDown) {
				footer.SetActive (false);
			}
		}

		/// <summary>
		/// The back button slides to x 15, or to x -200 when isLeft is true, over 0.2 seconds, with
		/// notice-icon colliders switched off.
		/// </summary>
		public IEnumerator moveBackwardBtn(bool isLeft)
		{
			noticeIcons_.SetIconColider (false);
			float time = 0.2f;
			UI2DSprite backward = inspector_.rearBtnSprite;
			var backwardOldX = backward.transform.localPosition.x;
			float backwardEndX = 15;
			float positionX = 0;
			if (isLeft) {
				backwardEndX = -200f;
			}
			while (time > 0) {
				var t = Easing.ease (Easing.time (time, 0.2f));
				positionX = backwardOldX - backwardOldX * t + backwardEndX * t;
				backward.transform.localPosition = new Vector3 (positionX, backward.transform.localPosition.y, backward.transform.localPosition.z);
				time -= UnityEngine.Time.deltaTime;
				yield return new WaitForEndOfFrame ();
			}
			backward.transform.localPosition = new Vector3 (backwardEndX, backward.transform.localPosition.y, backward.transform.localPosition.z);
		}

		/// <summary>
		/// This never returns true in a tutorial quest, during an active fever, or once doneFever_
		/// is set.
		/// </summary>
		public bool isFeverIn()
		{
			if (isTutorialQuest_) {
				return false;
			}
			if (isFerver_ || doneFever_) {
				return false;
			}
			if (feverCount_ < 2) {
				// Random.Range(0, 100) returns 0 to 99, so the threshold is a percentage. While
				// feverCount_ is below 2 the chance is 20 + (feverRound_ - 5)*2: round 10 gives
				// 30%, round 0 gives 10%.
				if (UnityEngine.Random.Range (0, 100) < 20 + ((feverRound_ - 5) * 2)) {
					return true;
				}
			} else {
				// From the third fever on, the base is 10, so at feverRound_ 5 the chance is 10%,
				// and at feverRound_ 0 or below it is 0%.
				if (UnityEngine.Random.Range (0, 100) < 10 + ((feverRound_ - 5) * 2)) {
					return true;
				}
			}
			return false;
		}

		public bool isFeverOut()
		{
			// The chance to leave fever is 100 minus the stay rate. At feverRound_ 5 the rate is
			// 65, giving a 35% chance of true. At feverRound_ 0 this never returns true, and from
			// feverRound_ 15 it always does.
			int rate = 100 - feverRound_ * 7;
			if (UnityEngine.Random.Range (0, 100) < rate)
					{
				return false;
			}
			return true;
		}

		/// <summary>
		/// This finishes only after the text animation reaches its bg_in key and feverBgIn has
		/// completed, because both are tracked through the ends list.
		/// </summary>
		public IEnumerator ferver()
		{
			onSe ("sse_0021.akb");
			SsSprite feverTxt = playEffect ("fever_txt_ssa", new Vector2 (0, 0), 1);
			feverTxt.transform.parent = inspector.cutinTop.transform;
			{
				var position_ = feverTxt.transform.localPosition;
				feverTxt.transform.localPosition = new Vector3(0,-285,position_.z);
			}
			feverTxt.Speed = inspector_.battleSpeed;
			// ends acts as a shared counter: this coroutine waits while the list has any entry.
			// The single entry added here stands for the text animation.
			List<bool> ends = new List<bool>();
			ends.Add(true);
			feverTxt._rootPart.OnUserDataKey += new SsPart.KeyframeCallback((part, value) => {
				if (value.ToString ().Contains ("fever_txt")){
					onSe ("se_0063.akb");
					inspector_.feverUiText.SetActive(true);
				}
				if (value.ToString ().Contains ("bg_in")){
					// The text's entry is removed before feverBgIn starts. StartCoroutine runs
					// feverBgIn up to its first yield at once, so its own entry is added before
					// the wait loop checks the list again.
					ends.RemoveAt(0);
					inspector_.feverUiText.SetActive(false);
					StartCoroutine(feverBgIn(ends));
					return;
				}
			});

			while (ends.Count > 0) {
				yield return new WaitForEndOfFrame ();
			}
		}

		/// <summary>
		/// The base background sprites move down in depth, and each one's "fever" child is faded in
		/// over one second scaled by battleSpeed. The base sprites are then hidden, and the
		/// caller's ends entry is removed last.
		/// </summary>
		IEnumerator feverBgIn (List<bool> ends) {
			ends.Add(true);
			UI2DSprite center = backgroundMain_.transform.FindChild ("battle_bg_loop").GetComponent<UI2DSprite> ();
			UI2DSprite left = center.transform.FindChild ("battle_bg_loop_left").GetComponent<UI2DSprite>();
			UI2DSprite right = center.transform.FindChild ("battle_bg_loop_right").GetComponent<UI2DSprite>();
			UI2DSprite boss = center.transform.FindChild ("battle_bg_boss").GetComponent<UI2DSprite>();
			UI2DSprite distance = backgroundDistance_.transform.FindChild ("distance").GetComponent<UI2DSprite>();
			center.depth = -5;
			left.depth = -10;
			right.depth = -10;
			boss.depth = -5;
			distance.depth = -10;
			
			UI2DSprite centerFever = center.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite leftFever = left.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite rightFever = right.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite bossFever = boss.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite distanceFever = distance.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			centerFever.enabled = true;
			centerFever.alpha = 0;
			leftFever.enabled = true;
			leftFever.alpha = 0;
			rightFever.enabled = true;
			rightFever.alpha = 0;
			bossFever.enabled = true;
			bossFever.alpha = 0;
			distanceFever.enabled = true;
			distanceFever.alpha = 0;
			float time = 1;
			while (time > 0) {
				float t = Easing.ease (Easing.time (time, 1));
				centerFever.alpha = t;
				leftFever.alpha = t;
				rightFever.alpha = t;
				bossFever.alpha = t;
				distanceFever.alpha = t;
				time -= Time.deltaTime * inspector_.battleSpeed;
				yield return new WaitForEndOfFrame();
			}
			center.enabled = false;
			centerFever.alpha = 1;
			left.enabled = false;
			leftFever.alpha = 1;
			right.enabled = false;
			rightFever.alpha = 1;
			boss.enabled = false;
			bossFever.alpha = 1;
			distance.enabled = false;
			distanceFever.alpha = 1;
			ends.RemoveAt(0);
		}

		/// <summary>
		/// This reverses feverBgIn: base sprites are re-enabled with new depths and alphas, and the
		/// fever overlays fade out over one unscaled second before being disabled.
		/// </summary>
		public IEnumerator feverBgOut () {
			UI2DSprite center = backgroundMain_.transform.FindChild ("battle_bg_loop").GetComponent<UI2DSprite> ();
			UI2DSprite left = center.transform.FindChild ("battle_bg_loop_left").GetComponent<UI2DSprite>();
			UI2DSprite right = center.transform.FindChild ("battle_bg_loop_right").GetComponent<UI2DSprite>();
			UI2DSprite boss = center.transform.FindChild ("battle_bg_boss").GetComponent<UI2DSprite>();
			UI2DSprite distance = backgroundDistance_.transform.FindChild ("distance").GetComponent<UI2DSprite>();
			
			UI2DSprite centerFever = center.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite leftFever = left.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite rightFever = right.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite bossFever = boss.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			UI2DSprite distanceFever = distance.transform.FindChild ("fever").GetComponent<UI2DSprite>();
			center.enabled = true;
			centerFever.enabled = true;
			centerFever.alpha = 1;
			left.enabled = true;
			right.enabled = true;
			rightFever.enabled = false;
			leftFever.enabled = false;
			boss.enabled = true;
			bossFever.enabled = true;
			bossFever.alpha = 0.9f;
			distance.enabled = true;
			distanceFever.enabled = true;
			distanceFever.alpha = 0.9f;
			left.depth = -4;
			left.alpha = 1;
			bossFever.depth = 0;
			boss.depth = -2;
			boss.alpha = 1;
			distance.depth = -10;
			distance.alpha = 1;
			float time = 1;
			while (time > 0) {
				// t is flipped relative to feverBgIn, so the overlays move opposite to the
				// fade-in.
				float t = 1 - Easing.ease (Easing.time (time, 1));
				centerFever.alpha = t;
				leftFever.alpha = t;
				rightFever.alpha = t;
				bossFever.alpha = t;
				distanceFever.alpha = t;
				time -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			center.enabled = true;
			centerFever.alpha = 0;
			centerFever.enabled = false;
			left.enabled = true;
			leftFever.alpha = 0;
			leftFever.enabled = false;
			right.enabled = true;
			rightFever.alpha = 0;
			rightFever.enabled = false;
			boss.enabled = true;
			bossFever.alpha = 0;
			bossFever.enabled = false;
			distance.enabled = true;
			distanceFever.alpha = 0;
			distanceFever.enabled = false;
		}

		public void setFever(bool flag)
		{
			isFerver_ = flag;
		}

		/// <summary>
		/// Each banner shown increments feverRound_, which raises the chance in isFeverIn and
		/// lowers the stay rate in isFeverOut.
		/// </summary>
		public IEnumerator roundVisible()
		{
			onSe ("sse_0003.akb");
			feverRound_++;
			inspector_.round.SetActive (true);
			var top = inspector_.round.transform.FindChild ("LeftTop");
			var round = top.FindChild ("round");
			round.FindChild ("ui_animation_roundtxt").GetComponent<Animator> ().speed = inspector_.battleSpeed;
			// stageCount_ counts from zero here, so the banner shows stageCount_ + 1.
			round.FindChild ("ui_animation_roundtxt").FindChild("ui_b_txt_round_num_0").GetComponent<SpriteNumber>().setValueImmidiate(stageCount_ + 1);
			inspector_.roundText.text = "round" + (stageCount_ + 1).ToString ();
			// WaitForSeconds follows Time.timeScale; the banner then hides.
			yield return new WaitForSeconds (1.5f);
			inspector_.round.SetActive (false);
		}

		/// <summary>
		/// プレイヤーの被ダメージを表示
		/// </summary>
		/// <param name="recovery">Recovery.</param>
		public void prospectPlayerHP (int recovery)
		{
			// The HP preview is shown only when the player is below full HP.
			if (player_.hp.current < player_.hp.max) {
				ui_.prospectPlayerHP (recovery);
			}
		}

		/// <summary>
		/// プレイヤーのHP表示をクリアする
		/// </summary>
		/// <param name="player">Player.</param>
		public void clearProspection(Player player)
		{
			ui_.clearProspection (player);
		}

		/// <summary>
		/// 敵の被ダメージを表示
		/// </summary>
		/// <param name="enemy">Enemy.</param>
		/// <param name="damage">ダメージ表示.</param>
		public void prospectEnemyHP (Enemy enemy, int damage)
		{
			// Tutorial quests show no enemy damage preview, and prospectDamage_ is left unchanged
			// there.
			if (!isTutorialQuest_) {
				ui_.prospectEnemyHP (enemy, damage);
				prospectDamage_ = damage;
			}
		}

		/// <summary>
		/// 敵のHP表示をクリアする
		/// </summary>
		/// <param name="enemy">Enemy.</param>
		public void clearProspection(Enemy enemy)
		{
			ui_.clearProspection (enemy);
		}

		/// <summary>
		/// Returns true when the next actor in ctb_ is an enemy. isTransitionTurn_ records whether
		/// the turn actually changed.
		/// </summary>
		public bool transitionTurn()
		{
			isTransitionTurn_ = false;

			// 以下の状態であればターン交代しない
			if (isSkillAttackUsed_) {
				return false;
			}

			isTransitionTurn_ = true;
			// Only living enemies get their per-turn update.
			foreach (var enemyCharacter in enemyCharacters_){
				var enemy = enemyCharacter.character.toEnemy ();
				if (!enemy.isDead) {
					enemy.turnUpdate ();
				}
			}
			onSe ("se_0049.akb");
			// If an enemy escaped, the flag is consumed and ctb_ does not advance, so the same
			// actor keeps the turn.
			if (!isEnemyEscaped_) {
				if (isTutorialQuest_) {
					ctb_.tutorialNext();
				} else {
					ctb_.next ();
				}
			} else {
				isEnemyEscaped_ = false;
			}

			noticeIcons_.update (this);

			var character = ctb_.now;
			return character.character.isEnemy();
		}

		/// <summary>
		/// パネルの表示する位置を決める
		/// </summary>
		/// <returns>The coord.</returns>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public static Vector2 calculateCoord(int x, int y)
		{
			int PANNEL_WIDTH = 103;
			int PANNEL_HEIGHT = 75;
			int HEIGHT = 202;
			return new Vector2 ((PANNEL_HEIGHT * (y + 1) - (PANNEL_HEIGHT / 2) - 55 - 30), (PANNEL_WIDTH * (x + 1) - (PANNEL_WIDTH / 2) - 55 - 20 - HEIGHT / 2));
		}

		/// <summary>
		/// 世界樹のパネル縦5×横4表示を強制的に縦5×横5表示に変換するためのメソッド
		/// </summary>
		/// <returns>The coord.</returns>
		/// <param name="y">The y coordinate.</param>
		public static Vector2 calculateNextCoord(int y)
		{
			int PANNEL_HEIGHT = 75;
			int HEIGHT = 202;
			return new Vector2 ((PANNEL_HEIGHT * (y + 1) - (PANNEL_HEIGHT / 2) - 55 - 30), (0 - HEIGHT / 2));
		}

		public void preuseCost()
		{
		}

		protected override void onUpdate()
		{
			// Per-frame status and UI updates wait until preloading has finished.
			if (!isPreloadEnd_) {
				return;
			}
			status_.update ();
			ui_.update ();
		}

		public bool isStageClear()
		{
			// With stageEnd_ 3, stageCount_ 2 gives 3 > 3, which is false, and stageCount_ 3 is
			// the first value that returns true.
			if (stageCount_ + 1 > stageEnd_) {
				return true;
			}
			return false;
		}

		public void setButtonEnabled(bool enabled)
		{
		}

		public void setTargetMarker(Vector3 position, Vector3 scale)
		{
			targetMarker_.gameObject.SetActive (true);
			targetMarker_.transform.localPosition = position;
			targetMarker_.transform.localScale = scale;
		}

		public void clearTargetMarker()
		{
			targetMarker_.gameObject.SetActive (false);
		}

		public void clearBuiMarker()
		{
			buiMarker_.gameObject.SetActive (false);
		}

		public void setSpecialBolowText(string text, bool isPlayer)
		{
			string sText = text;
			// Switching the object off and on again restarts its Animator, so the banner replays
			// even if it is already shown.
			inspector_.specialBlow.SetActive(false);
			inspector_.specialBlow.SetActive(true);
			Animator animator = inspector_.specialBlow.transform.GetComponent<Animator> ();
			animator.enabled = true;
			UILabel label = inspector_.specialBlow.transform.FindChild ("txt").GetComponent<UILabel> ();
			label.text = sText;
			// The label alpha is set to 1 after a 0.2 second delay.
			StartCoroutine (blowTextWait (label));
		}

		public IEnumerator blowTextWait(UILabel label)
		{
			yield return new WaitForSeconds (0.2f);
			label.alpha = 1;
		}

		public void clearSpecialBolowText()
		{
			inspector_.specialBlow.SetActive(false);
		}

		public bool isDanager()
		{
			var hp =  player_.hp.current;
			// Danger means HP at or below 30% of max: with max 1000, HP 300 counts as danger and
			// 301 does not.
			var danagerHP = player_.hp.max * 0.3f;
			if (hp <= danagerHP) {
				return true;
			}
			return false;
		}

		public void setDanagerEnabled(bool enabled)
		{
			if (enabled) {
				// isDanager_ guards against repeats, so dangerIn or dangerOut starts only when the
				// state actually changes.
				if (!isDanager_) {
					StartCoroutine (dangerIn ());
					isDanager_ = true;
				}
			} else {
				if (isDanager_) {
					StartCoroutine (dangerOut ());
					isDanager_ = false;
				}
			}
		}

		public void changePanel ()
		{
			Panel panel;
			var panels = this.panels;
			var x = panels.GetLength (0);
			var y = panels.GetLength (1);
			for (var i = 0; i < x; ++i) {
				for (var j = 0; j < y; ++j) {
					// Each panel can match several cases; a later match overwrites name, so a
					// power-up effect wins over default, default over a category change, and a
					// category change over special.
					panel = panels [i, j];
					string name = string.Empty;
					if (panel.changeToSpecial ()) {
						name = "effect_panel_perfect_pop_ssa";
						panel.setSpecial ();
					}
					if (panel.changeToOherWeaponCategory ()) {
						panel.setOtherWeaponCategory ();
						// The category is read after setOtherWeaponCategory, so the effect shows
						// the panel's new category.
						if (panel.weaponCategory == WeaponCategory.kCut) {
							name = "skill_effect_panel_change_zan_ssa";
						} else if (panel.weaponCategory == WeaponCategory.kHit) {
							name = "skill_effect_panel_change_dageki_ssa";
						} else if (panel.weaponCategory == WeaponCategory.kPierce) {
							name = "skill_effect_panel_change_totu_ssa";
						} else {
							name = "effect_panel_normal_pop_ssa";
						}
					}
					if (panel.changeToDefault ()) {
						name = "effect_panel_normal_pop_ssa";
						panel.setDefault ();
						panel.setBlight ();
					}
					// For example, a cut panel that also turns special plays the cut power-up
					// effect, not the special pop, while isPanelScaleUps[0] is set.
					if (isPanelScaleUps [0] && panel.weaponCategory == WeaponCategory.kCut) {
						name = "skill_effect_panel_powerup_zan_ssa";
					}
					if (isPanelScaleUps [1] && panel.weaponCategory == WeaponCategory.kHit) {
						name = "skill_effect_panel_powerup_dageki_ssa";
					}
					if (isPanelScaleUps [2] && panel.weaponCategory == WeaponCategory.kPierce) {
						name = "skill_effect_panel_powerup_totu_ssa";
					}
					if (!string.IsNullOrEmpty (name)) {
						// Panel state changes above still apply to next or deleted panels; only
						// their effect is skipped.
						if (panel.isNext () || panel.isDeleted ()) {
							continue;
						}
						Vector3 vec = new Vector3 (panel.parameter.Position.x, panel.parameter.Position.y, 0);
						var effect = playUiEffect (
							name, inspector_.mainIconRoot.transform, vec);
						effect.Speed = 1.3f * inspector_.battleSpeed;
					}
				}
			}
			// The power-up flags last for one pass, so each power-up effect plays once.
			isPanelScaleUps [0] = false;
			isPanelScaleUps [1] = false;
			isPanelScaleUps [2] = false;
		}

		public SsSprite playBattleEffect (CharacterObject character, GameObject root, string name)
		{
			var sprite = character.sprite;
			var position = sprite.transform.localPosition;
			var localScale = sprite.transform.localScale;
			var effect = playEffect (root, name,
				new Vector2 (position.x, position.y), 1);
			// The effect is placed at the character's position, offset by -1 in z, and uses the
			// character's scale.
			effect.transform.localPosition = new Vector3 (position.x, position.y, position.z - 1);
			effect.transform.localScale = localScale;
			return effect;
		}

		/// <summary>
		/// エフェクトを再生する
		/// </summary>
		/// <returns>The drop effect.</returns>
		/// <param name="character">再生するキャラクター.</param>
		/// <param name="root">子供にされる親.</param>
		/// <param name="itemNum">複数アイテムあったときのｺﾞﾘ押しの為のフレーム調整数.</param>
		/// <param name="itemMax">1度にドロップするﾄｰﾀﾙｱｲﾃﾑ数。 センタリングのため必要.</param>
		public SsSprite playDropItemEffect(CharacterObject character, GameObject root, string name, int itemNum, int itemMax)
		{
			onSe ("sse_0031.akb");
			var sprite = character.sprite;
			// x is 120*itemNum - 120*itemMax/2, so with itemMax 3 the items land at -180, -60 and
			// 60. y is 100 lower, and z steps by -itemNum so each later item sits nearer.
			var position = sprite.transform.localPosition + new Vector3(120*itemNum, 0, 0) + new Vector3(-120 * itemMax / 2, -100, itemNum * -1);

			var enemyIndex = enemyCharacters_.IndexOf (character);
			// The scale table is indexed first by enemy count minus one, then by the character's
			// slot, and doubled; the character must be in enemyCharacters_.
			var spriteScale = new Vector3 (2 * enemyScale [enemies_.Count - 1] [enemyIndex].x, 2 * enemyScale [enemies_.Count - 1] [enemyIndex].y, 1);


			var effect = playEffect (root, name,
			                         new Vector2 (position.x, position.y), 1);
			effect.transform.localPosition = new Vector3 (position.x, position.y, position.z - 1);
			effect.transform.localScale = spriteScale;

			return effect;
		}
		
		public IEnumerator dangerIn ()
		{
			inspector_.danger.SetActive (true);
			Transform dangerLeft = inspector_.danger.transform.FindChild ("danger_bg1");
			Transform dangerRight = inspector_.danger.transform.FindChild ("danger_bg2");
			Vector3 positionLeft = dangerLeft.localPosition;
			Vector3 positionRight = dangerRight.localPosition;
			var offset = 100;
			float rear = offset;
			// The two danger bars start 100 units outward, left and right, then slide back to
			// their stored positions over 0.5 seconds.
			dangerLeft.localPosition = new Vector3 (positionLeft.x - offset, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3 (positionRight.x + offset, positionRight.y, positionRight.z);
			float kTime = 0.5f;
			float time = kTime;
			while (time > 0) {
				var t = Easing.ease (Easing.time (time, kTime));
				rear = (offset - offset * t);
				inspector_.danger.transform.FindChild ("danger_bg1").localPosition = new Vector3 (positionLeft.x - rear, positionLeft.y, positionLeft.z);
				inspector_.danger.transform.FindChild ("danger_bg2").localPosition = new Vector3 (positionRight.x + rear, positionRight.y, positionRight.z);
				yield return new WaitForEndOfFrame ();
				time -= Time.deltaTime;
			}
			// Both bars are set exactly back to their original positions once the countdown ends.
			dangerLeft.localPosition = new Vector3 (positionLeft.x, positionLeft.y, positionLeft.z);
			dangerRight.localPosition = new Vector3 (positionRight.x, positionRight.y, positionRight.z);
		}
	}
}
