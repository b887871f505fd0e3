/*
 * Looks up display strings by integer tag from a LanguagePacks asset, choosing the Japanese or
 * English table from a serialized type. A scene component sets the static instance in Start. If
 * text is called before any instance exists, one is created on a new persistent GameObject and
 * loads the asset named language from Resources. The overloads format the string with arguments or
 * resolve a name through LanguageKey.kNames. inEditorText reads the Japanese table directly and
 * leaves the instance alone.
 */
using System.Collections.Generic;
using UnityEngine;
using game.common.language;
using game.util;
using game.scene;

namespace game.common.language
{
	/// <summary>
	/// テキストをIDから呼び出すときに使用する
	/// </summary>
	public class Language : MonoBehaviour
	{
		/// <summary>
		/// Start is called before the first frame update
		/// </summary>
		void Start()
		{
			instance_ = this;

			texts_ = getLanguagePack();
		}

		/// <summary>
		/// テキストの一覧を取得する
		/// </summary>
		private Dictionary< int, string > getLanguagePack()
		{
			return getLanguagePack( packs_, type_ );
		}

		/// <summary>
		/// テキスト一覧の取得
		/// </summary>
		/// <param name="packs">テキスト一覧</param>
		/// <param name="type">取得したいテキストのタイプ</param>
		private static Dictionary< int, string > getLanguagePack( LanguagePacks packs, LanguageType type )
		{
			switch( type ) {
				case LanguageType.kJapanese:
					return packs.japanese;
				case LanguageType.kEnglish:
					return packs.english;
				default:
					break;
			}

			// Any type other than the two handled cases falls back to the Japanese table.
			return packs.japanese;
		}

		/// <summary>
		/// 文字列を取得する
		/// </summary>
		/// <param name="tag">タグ番号</param>
		public static string text( int tag )
		{
			Language language = instance_;
			if( language == null ) {
				// The fields are filled right here rather than left to the new component's Start,
				// so this first call can already read texts_.
				instance_ = new GameObject( "Language" ).AddComponent< Language >();

				language = instance_;
				// A LanguagePacks asset named language must exist under a Resources folder for
				// this lazy path to produce texts.
				language.packs_ = Resources.Load< LanguagePacks >( "language" );
				language.texts_ = language.getLanguagePack();

				// The created object survives scene loads, so later calls keep using the same
				// instance.
				GameObject.DontDestroyOnLoad( language.gameObject );
			}

			string lang = "";
			// TryGetValue writes null to lang when the tag is unknown, so callers get null rather
			// than the initial empty string.
			language.texts_.TryGetValue( tag, out lang );

			return lang;
		}

		/// <summary>
		/// 強制的に日本語の文字列を取得
		/// ※Editor上でのデバッグ用
		/// </summary>
		/// <param name="tag">タグ番号</param>
		public static string inEditorText( int tag )
		{
			// Loads the asset again on every call and keeps no cache.
			LanguagePacks packs = Resources.Load< LanguagePacks >( "language" );
			Dictionary< int, string > lang = getLanguagePack( packs, LanguageType.kJapanese );

			string text = "";
			lang.TryGetValue( tag, out text );

			return text;
		}

		/// <summary>
		/// 引数付きmessage
		/// </summary>
		/// <param name="tag"> タグ番号</param>
		/// <param name="args">可変引数を</param>
		public static string text( int tag, params object[] args )
		{
			// string.Format throws FormatException when the text has more placeholders than args,
			// and ArgumentNullException when text returns null for an unknown tag.
			return string.Format( text( tag ), args );
		}

		/// <summary>
		/// 名前から文字列を取得する (LanguageKey.kNames); an unknown name gives null.
		/// </summary>
		public static string text( string name )
		{
			int tag;
			// The name is first resolved to a tag, which then goes through the same instance path
			// as text(int).
			return LanguageKey.kNames.TryGetValue( name, out tag ) ? text( tag ) : null;
		}

		/// <summary>
		/// These alias constants reuse LanguageKey and TextID values under other names, and Key's
		/// members hold TextID integers that can be cast back to tags.
		/// </summary>
		public static class Help { public const int getError = LanguageKey.kUnknownError; public const int kOk = LanguageKey.kOk; }
		public enum Key { dialogCommonTitle = TextID.kError, dialogCommonConnectError = TextID.kConnectionError, dialogCommonOkButton = TextID.kOK }
		public static class Param { public const int DEFAULT_ERROR = LanguageKey.kUnknownError; }

		[SerializeField]
		private LanguagePacks packs_;
		[SerializeField]
		private LanguageType type_;

		private Dictionary< int, string > texts_;

		/// <summary>
		/// Shared by every static text call, and set either by Start or by the lazy creation in
		/// text.
		/// </summary>
		private static Language instance_;
	}
}
