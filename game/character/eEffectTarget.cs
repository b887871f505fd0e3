namespace game.character
{
	/// <summary>
	/// Skill effect target, the value of a skill's targetParameter column (1-based).
	/// </summary>
	public enum eEffectTarget
	{
		HP = 1,
		DAMAGE_UP = 2,
		SPEED = 3,
		HEAL = 4,
		POISON_RESIST = 5,
		PARALYSIS_RESIST = 6,
		CURE_RESIST = 7,
		BONUS_GOLD = 8,
		BONUS_SERVANT_FIT = 9,
		START_COST_UP = 10,
		SURVIVE_UP = 11,
		SP_BOOST = 12,
		SP_ATK = 13,
		DAMAGE_DOWN = 14,
		BONUS_DROP = 15,
		BONUS_BREAK = 16,
		NO_DAMAGE = 17,
		NO_COST = 18,
	}
}
