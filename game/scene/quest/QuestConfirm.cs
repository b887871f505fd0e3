namespace game.scene.quest
{
	public static class QuestConfirm
	{
		/// <summary>
		/// Quest types, as passed in the "questType" parcel and kept in Battle.questType
		/// (0 story, 1 event, 2 raid, 3 side story).
		/// </summary>
		public enum QUEST_TYPE
		{
			SCENARIO_ST_QUEST = 3,	// side story
		}
	}
}
