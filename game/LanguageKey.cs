using System.Collections.Generic;
using game.common.language;

namespace game
{
	/// <summary>
	/// Tags of texts in the language pack. TextID gives 0 to 14; the tags from 15 have no text in
	/// the sources and come from the pack alone.
	/// </summary>
	public static class LanguageKey
	{
		public const int kOk                   = TextID.kOK;
		public const int kError                = TextID.kError;
		public const int kAttention            = 15;
		public const int kNotice               = 16;
		public const int kInvalidServerResponse = 17;
		public const int kUnknownError         = 18;
		public const int kQuestResumeTitle     = 19;

		/// <summary>
		/// Tags by the names Language.text(string) takes.
		/// </summary>
		public static readonly Dictionary<string, int> kNames = new Dictionary<string, int> {
			{ "CONN_ERROR_TITLE",   TextID.kError },
			{ "CONN_ERROR_MESSAGE", TextID.kConnectionError },
			{ "QUEST_RESUME_TITLE", kQuestResumeTitle },
			{ "unknown_error",      kUnknownError },
		};
	}
}
