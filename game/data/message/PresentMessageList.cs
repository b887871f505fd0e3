/*
 * Singleton list of present messages. add and remove edit it without duplicate checks, and removal
 * matches by reference since PresentMessageData defines no equality.
 */
using System.Collections.Generic;
using game.data;
using game.common;

namespace game.data.message
{
	/// <summary>
	/// プレゼントメッセージリスト
	/// </summary>
	public class PresentMessageList : ISingleton<PresentMessageList>
	{
		public PresentMessageList()
		{
		}

		private List<PresentMessageData> messageList_ = new List<PresentMessageData>();
		/// <summary>
		/// Returns the live list itself, so callers can change it without going through add or
		/// remove.
		/// </summary>
		public List<PresentMessageData> MessageList_ {
			get {
				return messageList_;
			}
		}
		
		/// <summary>
		/// 全部クリアしろ
		/// </summary>
		public void clear()
		{
			messageList_.Clear();
		}
		
		/// <summary>
		/// メッセージをリストに追加する
		/// </summary>
		public void add(PresentMessageData message)
		{
			messageList_.Add(message);
		}
		
		/// <summary>
		/// メッセージをリストから削除する
		/// </summary>
		public void remove(PresentMessageData message)
		{
			messageList_.Remove(message);
		}
	}
}
