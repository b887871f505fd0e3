namespace game.data.types
{
	/// <summary>
	/// Progress of one quest. kNone is 0, so a quest with no saved value reads as kNone.
	/// </summary>
	public enum QuestStatus
	{
		kNone,
		kStarted,
		kCleared,
	}
}
