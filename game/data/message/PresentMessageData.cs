/*
 * Parses one present message from a server row, converting its server timestamps to local DateTime
 * values. It can mark the message read by appending the row to the saved read-message array. The
 * original dictionary is kept in data_, so the saved entry carries every server field plus the
 * read flag.
 */
using System;
using System.Collections.Generic;
using game.data;
using game.common;
using game.save;
using game.net;

namespace game.data.message
{
	/// <summary>
	/// プレゼントメッセージデータ
	/// </summary>
	public class PresentMessageData
	{
		private Dictionary<string, object> data_;
		
		public PresentMessageData(Dictionary<string, object> data)
		{
			data_= data;
			// A null row leaves every field at its default.
			if (data_ != null) {
				id_ = (long)data["i"];
				title_ = (string)data["st"];
				text_ = (string)data["m"];
				long limit = (long)data["lm"];
				// Server times are shifted onto the local clock by their offset from
				// ServerTime.current: a limit 5000 ms after server now becomes DateTime.Now plus 5
				// seconds.
				long gap_limit = limit - ServerTime.current;
				limit_ = DateTime.Now.AddMilliseconds(gap_limit);
				long send = (long)data["s"];
				long gap_send = send - ServerTime.current;
				sendTime_ = DateTime.Now.AddMilliseconds(gap_send);
				itemType_ = (int)data["t"];
				itemID_ = (int)data["ii"];
				amount_ = (int)data["a"];
				// Read state is the presence of the key, whatever its value.
				isAlreadyRead_	= data.ContainsKey("isAlreadyRead");
			}
		}
		
		private bool isAlreadyRead_;
		public bool IsAlreadyRead_ {
			get {
				return isAlreadyRead_;
			}
		}
		
		private long id_;
		public long Id_ {
			get {
				return id_;
			}
		}
		
		private string title_;
		public string Title_ {
			get {
				return title_;
			}
		}
		
		private string text_;
		public string Text_ {
			get {
				return text_;
			}
		}
		
		private DateTime limit_;
		public DateTime Limit_ {
			get {
				return limit_;
			}
		}
		
		private DateTime sendTime_;
		public DateTime SendTime_ {
			get {
				return sendTime_;
			}
		}
		
		private int itemType_;
		public int ItemType_ {
			get {
				return itemType_;
			}
		}
		
		private int itemID_;
		public int ItemID_ {
			get {
				return itemID_;
			}
		}
		
		private int amount_;
		public int Amount_ {
			get {
				return amount_;
			}
			set {
				amount_ = value;
			}
		}
		
		/// <summary>
		/// 既読にして保存する
		/// </summary>
		public void setupAlreadyRead()
		{
			isAlreadyRead_ = true;
			MessageSaveData messageSaveData_ = ISingleton<MessageSaveData>.instance();
			List<Dictionary<string, object>> alreadyReadMessage;
			Dictionary<string, object>[] temporaryMessage = messageSaveData_.getAlreadyReadMessage();
			if(temporaryMessage != null){
				alreadyReadMessage = new List<Dictionary<string, object>>(temporaryMessage);
			}
			else{ 
				alreadyReadMessage = new List<Dictionary<string, object>>();
			}
			// data_ must be non-null and must not already hold the isAlreadyRead key, since
			// Dictionary.Add throws otherwise. The whole saved array is rewritten and saved on
			// every call.
			data_.Add("isAlreadyRead", isAlreadyRead_);
			alreadyReadMessage.Add(data_);
			messageSaveData_.updateAlreadyReadMessage(alreadyReadMessage.ToArray());
			messageSaveData_.save();
		}
	}
}
