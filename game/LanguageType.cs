namespace game
{
	/// <summary>
	/// Language of the texts taken from the language pack.
	/// </summary>
	public enum LanguageType
	{
		kJapanese,
		kEnglish,
	}
}
