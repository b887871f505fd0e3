namespace game.scene.battle2
{
	/**
	 * バトルで表示するキャラクタの情報
	 */
	public class CharacterObject
	{
		/// <summary>
		/// -1 until setPositionNumver is called, so a negative value means no position has been
		/// assigned yet.
		/// </summary>
		private int positionNumber_ = -1;		//!< 立ち位置
		private game.character.Character self_;		//!< 自身
		private SsSprite sprite_;				//!< 自身のスプライト
		private bool isSpAttack_ = false;		//!< 奥義を使うかどうか。
		private bool isCritical_ = false;		//!< 会心発動かどうか
		private bool isRoundSkillUsed_ = false;	//!< ラウンドスキルを発動したかどうか。
		private bool isRoundBlowUsed_ = false;	//!< ラウンドブロウを発動したかどうか。
		/// <summary>
		/// Starts at 1 and setSpecialBlowAttackScale multiplies into it, so several effects in one
		/// round stack, e.g. 1.5 then 2 gives 3.
		/// </summary>
		private float specialBlowAttackScale_ = 1f;	//!< 攻撃方法の攻撃を何倍にするか。
		private bool isAttack_ = false;						//!< 攻撃を行なうかどうか。
		private int hitDamage_ = 0;							//!< ヒットダメージ。
		private int totalHitDamage_ = 0;					//!< 回避を含むダメージ合計。
		private int absorptionHeal_ = 0;					//!< 吸収回復
		/// <summary>
		/// setAbsorptionHealScale adds to this, so rates stack additively, e.g. 0.1 plus 0.2 gives
		/// 0.3.
		/// </summary>
		private float absorptionHealScale_ = 0;				//!< 吸収回復する割合
		private bool isSpecialBlowEffect_ = false;			//!< 特殊ブロウの効果があるか。
		/// <summary>
		/// setCriticalScale multiplies into this, so calls stack; a factor of 0 leaves it at 0 for
		/// every later call.
		/// </summary>
		private float criticalScale_ = 1f;					//!< クリティカル時のダメージを何倍にするか。
		private int subAttackDamage_ = 0;					//!< サブ攻撃のダメージ。
		private int counterAttackDamage_ = 0;				//!< カウンター攻撃のダメージ。
		/// <summary>
		/// Stays a product of every setDamageCutScale factor until clearRoundStatus puts it back to
		/// 1.
		/// </summary>
		private float damageCutScale_ = 1f;					//!< ダメージを何パーセントでカットするか
		private int stopTurn_ = 0;							//!< 行動停止のターン数
		/// <summary>
		/// Only ever appended to; nothing in this class removes entries, so targets pile up across
		/// rounds.
		/// </summary>
		private System.Collections.Generic.List<CharacterObject> subAttackTargets_ =
			new System.Collections.Generic.List<CharacterObject>();				//!< サブ攻撃のターゲットたち。
		private System.Collections.Generic.List<CharacterObject> counterAttackTargets_ =
			new System.Collections.Generic.List<CharacterObject>();				//!< カウンター攻撃のターゲットたち。

		/**
		 * @param character キャラクタ
		 * @param sprite スプライト
		 */
		public CharacterObject(game.character.Character character, SsSprite sprite) {
			self_ = character;
			sprite_ = sprite;
			// The sprite is kept alive after its animation ends because this object keeps holding
			// it.
			sprite.DestroyAtEnd = false;
		}

		/**
		 * 立ち位置の設定
		 * @param number 番号
		 */
		public void setPositionNumver(int number) {
			positionNumber_ = number;
		}

		/**
		 * 奥義を使うかどうかを設定。
		 * @param flag true = 使う。
		 */
		public void setisSpAttack(bool flag) {
			isSpAttack_ = flag;
		}

		/**
		 * 会心発動かどうか。
		 * @param flag true = 発動
		 */
		public void setisCritical(bool flag) {
			isCritical_ = flag;
		}

		/**
		 * 攻撃方法の攻撃を何倍にするかを設定。
		 * @param scale 倍率。
		 */
		public void setSpecialBlowAttackScale(float scale) {
			// Multiplies instead of assigning, so passing 1 leaves the value unchanged.
			specialBlowAttackScale_ *= scale;
		}

		/**
		 * クリティカル時のダメージを何倍にするかを設定。
		 * @param scale 倍率。
		 */
		public void setCriticalScale(float scale) {
			criticalScale_ *= scale;
		}

		/**
		 * 攻撃を行なうかどうか。
		 * @param flag true = 行なう
		 */
		public void setisAttack(bool flag) {
			isAttack_ = flag;
		}

		/**
		 * ラウンド内のスキル効果を削除。
		 */
		public void clearRoundStatus() {
			// Resets per-round effects; the round-blow flag, hit damage, stop turns and target
			// lists are left as they are.
			setisRoundSkillUsed(false);
			// Returns the scale to 1, dropping whatever product built up this round.
			specialBlowAttackScale_ = 1f;
			// Returns the critical scale to 1 so later setCriticalScale calls multiply from 1.
			criticalScale_ = 1f;
			subAttackDamage_ = 0;
			counterAttackDamage_ = 0;
			damageCutScale_ = 1f;
			absorptionHeal_ = 0;
			absorptionHealScale_ = 0;
		}

		/**
		 * 次のターンに引き継ぐスキル効果を削除。
		 */
		public void clearNextTurnStatus() {
		}

		/**
		 * ラウンドスキルを発動したかどうか。
		 * @param flag true = 発動した。
		 */
		public void setisRoundSkillUsed(bool flag) {
			isRoundSkillUsed_ = flag;
		}

		/**
		 * ラウンドブロウを発動したかどうか。
		 * @param flag true = 発動した。
		 */
		public void setisRoundBlowUsed(bool flag) {
			isRoundBlowUsed_ = flag;
		}

		/**
		 * ダメージを何パーセントでカットするか
		 * @param scale 倍率
		 */
		public void setDamageCutScale(float scale) {
			damageCutScale_ *= scale;
		}

		/**
		 * サブ攻撃のターゲットを追加。
		 * @param character サブ攻撃のターゲット
		 */
		public void addSubAttackTarget(CharacterObject character) {
			subAttackTargets_.Add(character);
		}

		/**
		 * カウンター攻撃のターゲットを追加。
		 * @param character カウンター攻撃のターゲット
		 */
		public void addCounterAttackTargets(CharacterObject character) {
			counterAttackTargets_.Add(character);
		}

		/**
		 * サブ攻撃のダメージを設定。
		 * @param damage サブ攻撃のダメージ
		 */
		public void setAttackDamage(int damage) {
			// Adds to the total, so each hit this round adds up until clearRoundStatus sets it to
			// 0.
			subAttackDamage_ += damage;
		}

		/**
		 * カウンター攻撃のダメージを設定。
		 * @param damage カウンター攻撃のダメージ
		 */
		public void setCounterAttackDamage(int damage) {
			counterAttackDamage_ += damage;
		}
		
		/**
		 * 吸収ダメージを設定。
		 * @param heal 吸収ダメージ
		 */
		public void setAbsorptionHeal(int heal) {
			// Overwrites instead of adding, unlike the sub and counter damage setters.
			absorptionHeal_ = heal;
		}

		/**
		 * 特殊ブロウの効果があるかを設定。
		 * @param flag true = ある。
		 */
		public void setisSpecialBlowEffect(bool flag) {
			isSpecialBlowEffect_ = flag;
		}

		/**
		 * 吸収回復する割合の設定。
		 * @param scale 割合
		 */
		public void setAbsorptionHealScale(float scale) {
			absorptionHealScale_ += scale;
		}

		/**
		 * ヒットダメージを設定。
		 * @param damage ヒットダメージ
		 */
		public void setHitDamage(int damage) {
			// Adds up across hits until clearHitDamage; setTotalHitDamage overwrites its value
			// instead.
			hitDamage_ += damage;
		}

		/**
		 * ヒットダメージを設定。
		 * @param damage ヒットダメージ。
		 */
		public void setTotalHitDamage(int damage) {
			totalHitDamage_ = damage;
		}

		/**
		 * 受けたヒットダメージをクリア。
		 */
		public void clearHitDamage() {
			hitDamage_ = 0;
			totalHitDamage_ = 0;
		}

		public void setStopTurn(int turn) {
			stopTurn_ = turn;
		}

		public game.character.Character character {
			get { return self_; }
		}
		public SsSprite sprite {
			get { return sprite_; }
		}
		public int positionNumber
		{
			get { return positionNumber_; }
		}
		public bool isSpAttack {
			get { return isSpAttack_; }
		}
		public bool isCritical {
			get { return isCritical_; }
		}
		public bool isRoundSkillUsed {
			get { return isRoundSkillUsed_; }
		}
		public bool isRoundBlowUsed {
			get { return isRoundBlowUsed_; }
		}
		public float specialBlowAttackScale {
			get { return specialBlowAttackScale_; }
		}
		public bool isAttack {
			get { return isAttack_; }
		}
		public bool isSpecialBlowEffect {
			get { return isSpecialBlowEffect_; }
		}
		public float criticalScale {
			get { return criticalScale_; }
		}
		public int stopTurn {
			get { return stopTurn_; }
		}
		public float damageCutScale {
			get { return damageCutScale_; }
		}
		public System.Collections.Generic.List<CharacterObject> subAttackTargets {
			get { return subAttackTargets_; }
		}
		public System.Collections.Generic.List<CharacterObject> counterAttackTargets {
			get { return counterAttackTargets_; }
		}
		public int subAttackDamage {
			get { return subAttackDamage_; }
		}
		public int CounterAttackDamage {
			get { return counterAttackDamage_; }
		}
		public int AbsorptionHeal {
			get { return absorptionHeal_; }
		}
		public float AbsorptionHealScale {
			get { return absorptionHealScale_; }
		}
		public int hitDamage {
			get { return hitDamage_; }
		}
		public int totalHitDamage {
			get { return totalHitDamage_; }
		}
	}
}
