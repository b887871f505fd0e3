namespace game.data.types
{
	/// <summary>
	/// QuestStatus as the int kept in the save and as the status string of the server.
	/// </summary>
	public static class QuestStatusOperator
	{
		// Status strings, indexed by the enum value.
		private static readonly string[] kNames = { "none", "started", "cleared" };

		public static int toInt(this QuestStatus self)
		{
			return (int)self;
		}

		public static QuestStatus fromInt(int i)
		{
			return (QuestStatus)i;
		}

		/// <summary>
		/// An unknown string reads as kNone.
		/// </summary>
		public static QuestStatus fromString(string s)
		{
			int i = System.Array.IndexOf(kNames, s);
			return (i < 0) ? QuestStatus.kNone : (QuestStatus)i;
		}

		public static string toString(this QuestStatus self)
		{
			return kNames[(int)self];
		}
	}
}
