/*
 * Keeps a turn queue of CTBItem entries sorted by ascending weight, so index 0 is whoever acts
 * next. update() recomputes every entry's base weight from the current spread of speeds and
 * re-sorts through correct(); next() takes the head, pushes it back by an amount scaled to its
 * speed, and re-sorts. Shifting a plus weight changes an entry's weight only when that entry's
 * update() runs, which is why most methods end with update() or correct(). The tutorial methods
 * skip the speed math and place entries at fixed weights.
 */
using UnityEngine;
using System.Collections.Generic;
using game.character;

namespace game.scene.battle2 {
	public class CTB {
		private List<CTBItem> ctb_ = new List<CTBItem>();
		private List<Character> characters_ = new List<Character>();
		private int turn_ = 0;
		private float elapseWeight_ = 0;
		private float firstTopWeight_ = 0;

		public int turn {
			get {
				return(turn_);
			}
		}

		/// <summary>
		/// Every entry of an added enemy is moved earlier by the last head weight next() removed
		/// and by half the first one. Then, if enemies lead the queue, each leading enemy goes one
		/// unit past the first non-enemy: an enemy at 12 with an ally at 20 gets 20 - 12 + 1.
		/// </summary>
		public void addCharacter(Character character, float additionWeight = 0f) {
			characters_.Add(character);
			CTBItem c = new CTBItem(character);
			ctb_.Add(c);

			float min = 9999999f;
			float max = 0f;
			foreach(CTBItem item in ctb_) {
				if(min > item.baseWeight)
					min = item.baseWeight;
				if(max < item.baseWeight)
					max = item.baseWeight;
			}

			//追加するのが敵ならplus_weight_を合わせる
			//敵が抜けた場所を埋める
			if(character.isEnemy()) {
				foreach(CTBItem item in ctb_) {
					if(character.Equals(item.character)) {
						item.elapse(elapseWeight_);
						item.elapse(firstTopWeight_ / 2.0f);
					}
				}
			}

			update();

			//時間の遅れを取り戻す
			float now = 0;
			bool fristEnemy = true;
			foreach(CTBItem item in ctb_) {
				if(!item.character.isEnemy()) {
					now = item.weight;
					break;
				}
				fristEnemy = false;
			}
			if( !fristEnemy ) {
				foreach(CTBItem item in ctb_) {
					if(!item.character.isEnemy()) {
						break;
					}
					item.addWeight(now - item.weight + 1.0f);
					item.update();
				}
				update();
			}
		}

		public void addTutorialCharacter(Character character, float weight) {
			characters_.Add(character);
			CTBItem c = new CTBItem(character);
			ctb_.Add(c);
			ctb_[ctb_.Count - 1].setTutorialWeight(weight);
			tutorialUpdate();
		}

		public void removeCharacter(Character character) {
			characters_.Remove(character);
			ctb_.RemoveAll(c => c.character == character);
		}

		public void updateSpeed(Character character, float speedScale) {
			foreach(CTBItem item in ctb_) {
				if( item.character.Equals(character) ) {
					item.updateSpeed(speedScale);
				}
			}
		}

		/// <summary>
		/// Puts each entry of the character one unit past the last entry's stored weight: with the
		/// last at 50 and this one at 20, 31 is added.
		/// </summary>
		public void stop(Character enemy) {
			foreach(CTBItem item in ctb_) {
				if(enemy.Equals(item.character)) {
					float diff = ctb_[ctb_.Count - 1].weight - item.weight;
					item.addWeight(diff + 1.0f);
				}
			}
			update();
		}

		public void clearSpeed() {
			foreach(CTBItem item in ctb_) {
				item.clearSpeed();
			}
		}

		/// <summary>
		/// Speeds 20 and 10 give base_speed 30 and baseParams 10 and 20; start weights are then
		/// scaled from the smallest baseParam.
		/// </summary>
		public void update() {
			float min_speed = 9999999f;
			float max_speed = 0f;
			foreach(CTBItem item in ctb_) {
				if(max_speed < item.speed)
					max_speed = item.speed;
				if(min_speed > item.speed)
					min_speed = item.speed;
			}

			float base_speed = max_speed + min_speed;

			foreach(CTBItem item in ctb_) {
				item.setBaseParam(base_speed, max_speed);
			}

			float minParam = 9999999f;
			foreach(CTBItem item in ctb_) {
				if(minParam > item.baseParam)
					minParam = item.baseParam;
			}
			foreach(CTBItem item in ctb_) {
				item.setStartWeight(minParam, base_speed);
			}
			
			foreach(CTBItem item in ctb_) {
				item.update();
			}
			correct();
		}

		public void tutorialUpdate() {
			correct();
		}

		public void bafuResult() {
			update();

			//ターン飛ばし
			if(ctb_[0].character.isEnemy()) {
				float diff = ctb_[1].weight - ctb_[0].weight;
				ctb_[0].addWeight(diff + 1.0f);
				update();
			}
		}

		/// <summary>
		/// elapse(weight) cancels the stored weight, then the add places the enemy 10 after the
		/// current head: a head at 30 leaves the enemy at 40 once update() runs with unchanged base
		/// weights.
		/// </summary>
		public void angerUpdate(Character enemy) {
			foreach(CTBItem item in ctb_) {
				if(enemy.Equals(item.character)) {
					item.elapse(item.weight);
					item.addWeight(ctb_[0].weight + 10.0f);
				}
			}
			update();
		}

		/// <summary>
		/// Adds 0, 0.001, 0.002 and so on to plus weights in the current list order, so equal
		/// weights differ before sorting; these offsets build up over repeated calls.
		/// </summary>
		private void correct() {
			//補正を入れて再び並び変える
			float correction = 0.0f;
			foreach(CTBItem item in ctb_) {	
				item.addWeight(correction);
				item.update();
				correction += 0.001f;
			}
			ctb_.Sort(CTBComparer.compare);
		}

		/// <summary>
		/// Appends three more entries per character, each c.weight after that character's latest
		/// entry, with a small rising offset that starts at 0.0001 times the entry count.
		/// </summary>
		public void build() {
			float correction = 0.0001f * ctb_.Count;
			for(int i = 0; i < 3; ++i) {
				foreach(Character character in characters_) {
					Character c = character;
					CTBItem last = ctb_.FindLast(o => o.character == c);
					ctb_.Add(new CTBItem(
							c,
							c.weight,
							((last == null)? c.weight : last.weight + c.weight) + correction
						));
					correction += 0.0001f;
				}
			}
			correct();
		}

		private class CTBComparer {
			public static int compare(CTBItem l, CTBItem r) {
				return(l.weight.CompareTo(r.weight));
			}
		}

		public void clearTurn() {
			turn_ = 0;
		}

		/// <summary>
		/// Needs at least two entries. The head is pushed back by the largest base weight times its
		/// baseScale; if it still leads, it goes one unit past the second entry. When any enemy is
		/// queued, the new head's weight is subtracted from every entry, so the head restarts at
		/// zero on the next update() if base weights are unchanged.
		/// </summary>
		public CTBItem next() {
			turn_++;
			CTBItem result = ctb_[0];
			Character character = result.character;
			bool isEnemy = false;
			float maxWeight = 0f;
			foreach(CTBItem item in ctb_) {
				if(item.character.isEnemy())
					isEnemy = true;
				if(maxWeight < item.baseWeight)
					maxWeight = item.baseWeight;
			}
			
			//先頭を末尾に持っていく
			result.addWeight(maxWeight, 0);
			update();

			//ターン飛ばし
			if(ctb_[0].character.Equals(character)) {
				float diff = ctb_[1].weight - ctb_[0].weight;
				ctb_[0].addWeight(diff + 1.0f);
				update();
			}

			//敵の時は補正で戻して同じ時間から始める
			elapseWeight_ = ctb_[0].weight;
			if(firstTopWeight_ == 0)
				firstTopWeight_ = elapseWeight_;
			if(isEnemy) {
				foreach(CTBItem item in ctb_) {
					item.elapse(elapseWeight_);
				}
			}

			return(result);
		}

		public CTBItem tutorialNext() {
			turn_++;
			CTBItem result = ctb_[0];
			Character character = result.character;
			result.setTutorialWeight(result.weight + 1000.0f);

			tutorialUpdate();
			return(result);
		}

		public void setTutorialWeight(Character character, float weight) {
			foreach(CTBItem item in ctb_) {
				if(item.character.Equals(character)) {
					item.setTutorialWeight(weight);
				}
			}
		}

		public CTBItem now {
			get {
				return(ctb_[0]);
			}
		}

		public int count {
			get {
				return(ctb_.Count);
			}
		}

		public int enemyTurn {
			get {
				int result = 0;
				foreach(CTBItem item in ctb_) {
					if(item.character.isEnemy())
						break;
					result++;
				}
				return(result);
			}
		}

		public List<CTBItem> list {
			get {
				return(ctb_);
			}
		}

		public void addEnemyWeight() {
			//敵の位置までの時間を敵の次のターム位置に設定
			for(int i = 0; i < ctb_.Count - 1; ++i) {
				if(ctb_[i].character.isEnemy()) {
					Character enemy = ctb_[i].character;
					float nextWeight = ctb_[i + 1].weight;
					removeCharacter(enemy);
					addCharacter(enemy, nextWeight);
				}
			}
		}

		public void changeFirst(Character character) {
			Character c = characters_.Find(o => (o == character));
			if(c != null) {
				float head = ctb_[0].weight;
				foreach(CTBItem item in ctb_) {
					item.elapse(head);
				}

				ctb_[0] = new CTBItem(character, 0.0f, 0.0f);
			}
		}
	}
}
