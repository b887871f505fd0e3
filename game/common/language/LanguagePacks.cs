using System;
using System.Collections.Generic;
using UnityEngine;
using game.util;

namespace game.common.language
{
	/// <summary>
	/// 言語での表記を定めるクラス
	/// </summary>
	public class LanguagePacks : ScriptableObject
	{
		/// <summary>
		/// 日本語の取得
		/// </summary>
		public Dictionary< int, string > japanese { get { return select( japanese_ ); } }

		/// <summary>
		/// 英語の取得
		/// </summary>
		public Dictionary< int, string > english  { get { return select( english_ ); } }

		/// <summary>
		/// Dictionary の取得には Key が int, Value が string を入力する
		/// </summary>
		private Dictionary< int, string > select( List< string > language )
		{
			// tags 1つ分、要素を確保して Dictionary を作る
			var texts = new Dictionary< int, string >( tags_.Count );

			// Key は tags_ から、Value は language から。
			foreach( ArrayRange< int >.Pair< int > data in Range.array( tags_ ) ) {
				// Pairs by position, so each language list needs at least as many entries as
				// tags_; a duplicate tag throws on Add.
				texts.Add( data.value, language[ data.index ] );
			}

			return texts;
		}

		[SerializeField]
		private List< int > tags_;
		[SerializeField]
		private List< string > japanese_;
		[SerializeField]
		private List< string > english_;
	}
}
