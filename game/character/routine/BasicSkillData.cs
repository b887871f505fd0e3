namespace game.character.routine
{
	/// <summary>
	/// Motion numbers of the basic enemy skills (ActiveSkillData.motion). 10 to 12 are the doll
	/// special attacks, 13 the normal attack, 14 the second attack and 15 the special attack.
	/// </summary>
	public static class BasicSkillData
	{
		public const int MOTION_10 = 10;
		public const int MOTION_11 = 11;
		public const int MOTION_12 = 12;
		public const int MOTION_13 = 13;
		public const int MOTION_14 = 14;
		public const int MOTION_15 = 15;
	}
}
