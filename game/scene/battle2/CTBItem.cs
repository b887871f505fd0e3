/*
 * Holds one queue entry's timing: weight is baseWeight plus plusWeight, recomputed only in
 * update() and setTutorialWeight(), so every other mutator leaves weight stale until then. CTB
 * calls setBaseParam, then setStartWeight, then update.
 */
using UnityEngine;
using game.character;

namespace game.scene.battle2 {
	public class CTBItem {
		/// <summary>
		/// Only plusWeight is stored, as the current weight and as the plus weight that update()
		/// keeps. baseScale stays 0 here.
		/// </summary>
		public CTBItem(Character character, float weight, float plusWeight) {
			character_ = character;
			weight_ = plusWeight;
			plusWeight_ = plusWeight;
		}

		public CTBItem(Character character) {
			character_ = character;
			baseSpeed_ = character_.speed;
			speed_ = baseSpeed_;
		}

		//(全員のspeed)-(自分のspeed)
		public void setBaseParam(float baseSpeed, float maxSpeed) {
			// Speeds 20 and 10 give baseSpeed 30 and maxSpeed 20, so the faster entry gets
			// baseParam 10 and baseScale 0.5, and the slower one 20 and 1. A maxSpeed of 0 yields
			// infinity or NaN rather than an exception.
			baseParam_ = baseSpeed - speed_;
			baseScale_ = baseParam_ / maxSpeed;
		}

		public void setStartWeight(float minParam, float baseSpeed) {
			baseWeight_ = (minParam * 10.0f * (1.0f + baseScale_ * 0.1f));
			float correction = Random.Range(0,1) * (baseSpeed * baseWeight_  * (baseParam_ / baseSpeed));
			baseWeight_ += correction;
		}

		//time[weight]は現時点の差なので足してしょうがない
		//weightはbase[weight]+time[weight]
		public void addWeight(float weight1, float weight2) {
			// weight2 is not read; the push is weight1 times baseScale, so a slower entry, with
			// its larger baseScale, is pushed further back.
			float diff = weight1 * baseScale_;
			plusWeight_ += diff;
		}

		public void updateSpeed(float scale) {
			speed_ *= scale;
		}

		public void clearSpeed() {
			speed_ = baseSpeed_;
		}

		public void update() {
			weight_ = baseWeight_ + plusWeight_;
		}

		public void setTutorialWeight(float weight) {
			baseWeight_ = weight;
			plusWeight_ = 0.0f;
			update();
		}

		public void addWeight(float weight) {
			plusWeight_ += weight;
		}

		public void elapse(float weight) {
			plusWeight_ -= weight;
		}

		public Character character {
			get {
				return(character_);
			}
		}

		public float weight {
			get {
				return(weight_);
			}
		}

		public float plusWeight {
			get {
				return(plusWeight_);
			}
		}

		public float baseParam {
			get {
				return(baseParam_);
			}
		}

		public float baseWeight {
			get {
				return(baseWeight_);
			}
		}

		public float speed {
			get {
				return(speed_);
			}
		}

		Character character_;
		float weight_;
		float baseWeight_;
		float baseParam_;
		float baseScale_;
		float plusWeight_;
		float baseSpeed_;
		float speed_;
	}
}
