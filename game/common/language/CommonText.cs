namespace game.common.language
{
	/// <summary>
	/// Tags of the texts shared by dialogs.
	/// </summary>
	public enum CommonText
	{
		kDIALOG_BUTTON_CLOSE            = TextID.kClose,
		kDIALOG_TITLE_ERROR             = TextID.kError,
		kDIALOG_TITLE_NOTICE            = LanguageKey.kNotice,
		kCOMMON_ERROR_API_NETWORK_ERROR = TextID.kConnectionError,
	}
}
