/*
 * Unity asset holding a serialized list of TextAsset clips, a runtime-only list of temporarily
 * added clips, and a separate name-to-bytes dictionary. add puts a TextAsset in the temporary list
 * and its bytes in the dictionary, unless find already locates that name. addBytes can also be
 * called on its own. find searches the serialized list before the temporary one, and clips merges
 * both lists for reading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace daltalor
{
	/// <summary>
	/// 音声のリストアセット
	/// </summary>
    public class AudioClipList : ScriptableObject
    {
		/*
			AudioClipなのにbyte[]を持っているのはAudioClip.GetDataはisReadableがtrueじゃないと動しませんでした・・・
			なのでインポートのタイミングでisReadableをfalseに設定しています。
		*/
        [SerializeField]
        private List<TextAsset> clips_;
        
		/// <summary>
		/// Not serialized, so temporarily added clips exist only for the current run.
		/// </summary>
		[NonSerialized]
		private List<TextAsset> temporary_;

		private Dictionary<string, byte[]> bytes_;
		
        public AudioClipList()
        {
        }

		/// <summary>
		/// 一時追加されたAudioClipデータ(bytes)を破棄する
		/// </summary>
		public void clearTemporary()
		{
			if( temporary_ != null )
			{
				temporary_.Clear();
				// Asks Unity to unload assets that nothing references any more, such as the clips
				// just dropped from the list.
				Resources.UnloadUnusedAssets();
			}
		}

		/// <summary>
		/// AudioClipデータ(bytes)を破棄する
		/// </summary>
		public void clearBytes()
		{
			if( bytes_ != null )
			{
				bytes_.Clear();
			}
		}
	
		/// <summary>
		/// AudioClipデータを追加
		/// </summary>
		/// <param name="file">リソース</param>
		public void add( TextAsset file )
		{
			// find returns null whenever clips_ is null, so in that case this duplicate check
			// never matches and only addBytes filters the name.
			if( this.find( file.name ) != null )
			{
				return;
			}
			
			if( this.temporary_ == null )
			{
				this.temporary_ = new List<TextAsset>();
			}
			this.temporary_.Add(file);
			addBytes( file.name, file.bytes );
		}

		
		/// <summary>
		/// Bytesを追加
		/// </summary>
		public void addBytes( string name, byte[] bytes )
		{
			// A name already in bytes_ is ignored, so the first entry wins.
			if( this.bytes_ != null && this.bytes_.ContainsKey( name ) )
			{
				return;
			}

			if( this.bytes_ == null )
			{
				this.bytes_ = new Dictionary<string, byte[]>();
			}
			this.bytes_.Add(name, bytes);
		}
		
		
		/// <summary>
		/// 指定名のAudioClipデータを返す
		/// </summary>
		/// <param name="name">名前</param>
		/// <returns>Textアセット</returns>
		public TextAsset find( string name )
		{
			// With clips_ null, the temporary list is not searched and null is returned.
			if( this.clips_ != null )
			{
				TextAsset result = this.clips_.Find( o => o.name == name );
				
				if(result == null && this.temporary_ != null)
				{
					result = this.temporary_.Find( o => o.name == name );
				}
				
				return result;
			}
			
			return null;
		}
		
		
		/// <summary>
		/// byte取得
		/// </summary>
		/// <param name="name">名前</param>
		/// <returns>byte配列</returns>
		public byte[] findBytes( string name )
		{
			if( this.bytes_ != null &&
				this.bytes_.ContainsKey( name ))
			{
				// Returns the stored array reference itself.
				return this.bytes_[name];
			}
			
			return null;
		}
		
		/// <summary>
		/// 格納されているクリップリスト
		/// </summary>
		public System.Collections.ObjectModel.ReadOnlyCollection<TextAsset> clips
		{
			get 
			{
				// Four cases: with neither list the result is null; with one list it is a
				// read-only view of that list; with both it is a new merged list, serialized clips
				// first.
				if(this.clips_ == null) {
					if (this.temporary_ != null) {
						return this.temporary_.AsReadOnly();
					}
					else {
						return null;
					}
				}
				else {
					if(this.temporary_ == null) {
						return this.clips_.AsReadOnly();
					}
					else {
						var list = new List<TextAsset>(this.clips_);
						list.AddRange(this.temporary_);
						return list.AsReadOnly();
					}
				}
			}
		}
    }
}
