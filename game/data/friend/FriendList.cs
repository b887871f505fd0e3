/*
 * Shared singleton holding the friend-related lists. Friend objects are kept for current friends,
 * guests, friends already used and friends that sent requests; unique-id strings are kept for
 * accepted, rejected and outgoing requests. Each add or remove method edits one list without
 * checking for duplicates or membership, and the getters expose live read-only wrappers. use moves
 * a chosen friend out of the selectable lists, and getAcceptFriends filters friends against the
 * outgoing request ids.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using game.data;
using game.common;
using game.data.friend;

namespace game.data.friend
{
	/// <summary>
	/// フレンドリスト
	/// </summary>
	public class FriendList : ISingleton<FriendList>
	{
		/// <summary>
		/// フレンド・ゲスト・申請関連の各リスト
		/// </summary>
		private List<Friend> friends_ = new List<Friend>();
		/// <summary>
		/// Friend-object lists compare by reference, since Friend defines no equality; the id lists
		/// compare strings by value.
		/// </summary>
		private List<Friend> guests_ = new List<Friend>();
		/// <summary>
		/// Filled only by use and emptied only by clear; no getter exposes it.
		/// </summary>
		private List<Friend> usedFriends_ = new List<Friend>();
		private List<string> acceptFriends_ = new List<string>();
		private List<string> rejectFriends_ = new List<string>();
		private List<Friend> requestedFriends_ = new List<Friend>();
		private List<string> requestingFriends_ = new List<string>();
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FriendList() {}
		
		/// <summary>
		/// 全部クリアしろ
		/// </summary>
		public void clear()
		{
			// clear empties all seven lists, including usedFriends_, which nothing else resets.
			friends_.Clear();
			guests_.Clear();
			usedFriends_.Clear();
			acceptFriends_.Clear();
			rejectFriends_.Clear();
			requestedFriends_.Clear();
			requestingFriends_.Clear();
		}

		/// <summary>
		/// 拒否リストをクリアしてください。
		/// </summary>
		public void clearReject()
		{
			rejectFriends_.Clear();
		}
		
		/// <summary>
		/// ゲストリストをクリアする
		/// </summary>
		public void clearGuest()
		{
			guests_.Clear();
		}
		
		/// <summary>
		/// 友人リストに追加する
		/// </summary>
		public void addFriend(Friend friend)
		{
			// Adding the same friend twice keeps both entries; removeFriend then drops only the
			// first.
			friends_.Add(friend);
		}
		
		/// <summary>
		/// ゲストリストに追加する
		/// </summary>
		public void addGuest(Friend friend)
		{
			guests_.Add(friend);
		}
		
		/// <summary>
		/// 承認リストに追加する
		/// </summary>
		public void addAccept(string friendId)
		{
			acceptFriends_.Add(friendId);
		}
		
		/// <summary>
		/// 拒否リストに追加する
		/// </summary>
		public void addReject(string friendId)
		{
			rejectFriends_.Add(friendId);
		}
		
		/// <summary>
		/// 申請されたフレンドのリストに追加する
		/// </summary>
		public void addRequested(Friend friend)
		{
			requestedFriends_.Add(friend);
		}
		
		/// <summary>
		/// 申請中リストに追加する
		/// </summary>
		public void addRequesting(string friendId)
		{
			requestingFriends_.Add(friendId);
		}
		
		/// <summary>
		/// フレンドリストから削除する
		/// </summary>
		public void removeFriend(Friend friend)
		{
			// Removing an object that is not in the list does nothing.
			friends_.Remove(friend);
		}
		
		/// <summary>
		/// ゲストリストから削除します。
		/// </summary>
		public void removeGuest(Friend friend)
		{
			guests_.Remove(friend);
		}
		
		/// <summary>
		/// 承認リストから削除する
		/// </summary>
		public void removeAccept(string friendId)
		{
			acceptFriends_.Remove(friendId);
		}
		
		/// <summary>
		/// 拒否リストから削除する
		/// </summary>
		public void removeReject(string friendId)
		{
			rejectFriends_.Remove(friendId);
		}
		
		/// <summary>
		/// 申請されたフレンドのリストから削除する
		/// </summary>
		public void removeRequested(Friend friend)
		{
			requestedFriends_.Remove(friend);
		}
		
		/// <summary>
		/// 申請中リストから削除する
		/// </summary>
		public void removeRequesting(string friendId)
		{
			requestingFriends_.Remove(friendId);
		}
		
		/// <summary>
		/// フレンドリスト
		/// </summary>
		public ReadOnlyCollection<Friend> friends {
			get {
				// AsReadOnly wraps the live list without copying, so later adds and removes show
				// through a view returned earlier.
				return friends_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// ゲストリスト
		/// </summary>
		public ReadOnlyCollection<Friend> guests {
			get {
				return guests_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// 承認された友達のリスト
		/// </summary>
		public ReadOnlyCollection<string> accepts {
			get {
				return acceptFriends_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// 拒否された友達のリスト
		/// </summary>
		public ReadOnlyCollection<string> rejects {
			get {
				return rejectFriends_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// 申請されたフレンドのリスト
		/// </summary>
		public ReadOnlyCollection<Friend> requested {
			get {
				return requestedFriends_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// 申請中のリスト
		/// </summary>
		public ReadOnlyCollection<string> requesting {
			get {
				return requestingFriends_.AsReadOnly();
			}
		}
		
		/// <summary>
		/// フレンドを使用済みにする
		/// </summary>
		public void use(Friend friend)
		{
			//フレンドリストにあれば使用済みリストへ移す
			int index = friends_.IndexOf(friend);
			// A friend found in friends_ moves to usedFriends_ and so drops out of friends. Any
			// other friend is removed from guests_, which does nothing if it is absent there too.
			if (index >= 0) {
				friends_.RemoveAt(index);
				usedFriends_.Add(friend);
			} else {
				//ゲスト
				guests_.Remove(friend);
			}
		}
		
		/// <summary>
		/// 申請中でないフレンドを取得する
		/// </summary>
		public List<Friend> getAcceptFriends()
		{
			// Reads through the ISingleton instance rather than this object, then keeps friends
			// whose uniqueId is not in the outgoing request list. Each check is a linear Contains,
			// so the cost grows with friends times requests.
			FriendList list = ISingleton<FriendList>.instance();
			List<Friend> friendLists = new List<Friend>();
			foreach (Friend friend in list.friends) {
				if (!list.requesting.Contains(friend.uniqueId)) {
					friendLists.Add(friend);
				}
			}
			return friendLists;
		}
	}
}
