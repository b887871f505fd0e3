/*
 * Describes a friend or guest player: name, rank, friend counts, totals, summon, and a party list
 * of a leader plus four members. The dictionary constructor rebuilds units and weapons from server
 * data, and the guest constructors wrap a single leader. setupMyProfile instead fills an instance
 * from the local player's state. Empty party slots are held as null entries, so in the server and
 * guest paths the list always has five elements.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.save;
using game.character;
using game.data;
using game.net;

namespace game.data.friend
{
	/// <summary>
	/// フレンドデータ
	/// </summary>
	public class Friend
	{
		/// <summary>
		/// ゲストフラグ
		/// </summary>
		private bool isGuest_;

		/// <summary>
		/// NPCフラグ
		/// </summary>
		private bool isNpc_;

		/// <summary>
		/// フレンドのユニークID
		/// </summary>
		private string uniqueId_;
		
		/// <summary>
		/// フレンドの名前
		/// </summary>
		private string name_;
		
		/// <summary>
		/// ランク
		/// </summary>
		private int rank_;
		
		/// <summary>
		/// フレンド数
		/// </summary>
		private int friendNum_;
		
		/// <summary>
		/// フレンド最大数
		/// </summary>
		private int friendMax_;
		
		/// <summary>
		/// 最終ログインからの経過時間
		/// </summary>
		private long passingLoginTime_;
		
		/// <summary>
		/// 総HP
		/// </summary>
		private int totalHP_;
		
		/// <summary>
		/// 総攻撃力
		/// </summary>
		private int totalAttack_;
		
		/// <summary>
		/// 召喚ID
		/// </summary>
		private int summonId_;
		
		/// <summary>
		/// パーティ（リーダーと4人のメンバー）
		/// </summary>
		private List<game.character.Kajitama> party_;
		
		/// <summary>
		/// データからコンストラクタ
		/// </summary>
		public Friend(Dictionary<string, object> data)
		{
			isGuest_ = false;
			isNpc_ = false;
			uniqueId_ = (string)data["id"];
			name_ = (string)data["name"];
			rank_ = (int)data["rank"];
			friendNum_ = (int)data["friend"];
			friendMax_ = (int)data["maxFriend"];
			// Stores the time elapsed since the last login, in milliseconds as passingLoginTsTime
			// expects; for example, server now 100000 and lastLogin 40000 give 60000.
			passingLoginTime_ = ServerTime.current - (long)data["lastLogin"];
			totalHP_ = (int)data["totalHP"];
			totalAttack_ = (int)data["totalAttack"];
			summonId_ = (int)data["summon"];
			party_ = new List<Kajitama>();
			
			//リーダー
			Dictionary<string, object> leader = (Dictionary<string, object>)data["leader"];
			int leaderId = (int)leader["id"];
			long leaderExp = (long)leader["experience"];
			int leaderExtend = (int)leader["extend"];
			// A leader id of 0 is logged and replaced with unit id 1, so a Kajitama can still be
			// built.
			if (leaderId == 0) {
				Debug.Log("error!!");
				Debug.Log("フレンドのパーティのリーダーが設定されていません。");
				Debug.Log("name = "+ name_);
				leaderId = 1;
			}
			Kajitama leaderKajitama = new Kajitama(leaderId);
			//リーダー武器
			Dictionary<string, object> weapon = (Dictionary<string, object>)leader["weapon"];
			int weaponId = (int)weapon["id"];
			long weaponExp = (long)weapon["experience"];
			Weapon weaponData = null;
			// Weapon id 0 means nothing is equipped; a DefaultWeapon derived from the leader is
			// used instead, so the leader always has a main weapon.
			if (weaponId != 0) {
				weaponData = new Weapon(weaponId);
				weaponData.level.setExperience(weaponExp);
			} else {
				//武器を装備していない時
				weaponData = new DefaultWeapon(leaderKajitama);
			}
			//リーダーのサブ武器
			Dictionary<string, object> subWeapon = (Dictionary<string, object>)leader["subweapon"];
			int subWeaponId = (int)subWeapon["id"];
			long subWeaponExp = (long)subWeapon["experience"];
			Weapon subWeaponData = null;
			// The sub weapon has no fallback and stays null when its id is 0.
			if (subWeaponId != 0) {
				subWeaponData = new Weapon(subWeaponId);
				subWeaponData.level.setExperience(subWeaponExp);
			}
			// Experience and both weapons are applied after construction; equipWeaponSub may
			// receive null.
			leaderKajitama.level.setExperience(leaderExp);
			leaderKajitama.equipWeapon(weaponData);
			leaderKajitama.equipWeaponSub(subWeaponData);
			leaderKajitama.extend = leaderExtend;
			party_.Add(leaderKajitama);
			
			//パーティメンバー
			for (int i = 0; i < 4; i++) {
				Dictionary<string, object> unit = (Dictionary<string, object>)data["unit" + (i + 2)];
				int id = (int)unit["id"];
				long exp = (long)unit["experience"];
				Kajitama kajitama = null;
				if (id != 0) {
					kajitama = new Kajitama(id);
					kajitama.level.setExperience(exp);
				}
				party_.Add(kajitama);
			}
		}
		
		/// <summary>
		/// ゲスト
		/// </summary>
		public Friend(string name, int rank, Kajitama leader)
		{
			// Guest: with no server data, the counts, totals and summon are zero and
			// passingLoginTime stays 0. The leader is followed by four null slots.
			isGuest_ = true;
			isNpc_ = false;
			uniqueId_ = "AAAAAAAAA";
			name_ = name;
			rank_ = rank;
			friendNum_ = 0;
			friendMax_ = 0;
			totalHP_ = 0;
			totalAttack_ = 0;
			summonId_ = 0;
			
			party_ = new List<Kajitama>();
			party_.Add(leader);
			for (int i = 0; i < 4; i++) {
				party_.Add(null);
			}
		}

		/// <summary>
		/// ユニークゲストのコンストラクタ
		/// </summary>
		public Friend(string unique, string name, int rank, Kajitama leader)
		{
			// Same as the guest constructor, but with a unique id supplied by the caller.
			isGuest_ = true;
			isNpc_ = false;
			uniqueId_ = unique;
			name_ = name;
			rank_ = rank;
			friendNum_ = 0;
			friendMax_ = 0;
			totalHP_ = 0;
			totalAttack_ = 0;
			summonId_ = 0;
			
			party_ = new List<Kajitama>();
			party_.Add(leader);
			for (int i = 0; i < 4; i++) {
				party_.Add(null);
			}
		}
		
		/// <summary>
		/// デフォルトのコンストラクタ
		/// </summary>
		public Friend() {}
		
		/// <summary>
		/// 自分の情報を初期化する
		/// </summary>
		public void setupMyProfile()
		{
			// Used with the default constructor: overwrites identity, counts and party from the
			// save data and player singletons. passingLoginTime and the guest and NPC flags are
			// not touched.
			uniqueId_ = ISingleton<SaveData>.instance().unique;
			name_ = PlayerParam.instance().GetName();
			rank_ = PlayerParam.instance().level.level;
			friendNum_ = ISingleton<FriendList>.instance().friends.Count;
			// The friend maximum is fixed at 99 here rather than read from any source.
			friendMax_ = 99;
			totalHP_ = PlayerParam.instance().getPartyHP();
			totalAttack_ = PlayerParam.instance().getPartyAttack();
			SummonBeastData summon = PlayerParam.instance().getPartySummonBeast();
			// A party with no summon beast gives summonId 0.
			summonId_ = (summon != null)? summon.beastId : 0;
			// party_ holds whatever list getPartyMember returns; that method sets its length,
			// which is not forced to five here.
			party_ = PlayerParam.instance().getPartyMember();
		}
		
		/// <summary>
		/// 経過ログイン時間のTimeSpanを取得する。
		/// </summary>
		public TimeSpan passingLoginTsTime()
		{
			// Converts milliseconds to whole seconds, truncating: 90500 becomes 90, a TimeSpan of
			// 1 minute 30 seconds.
			int totalSeconds = (int)(passingLoginTime_ / 1000);
			TimeSpan ts = new TimeSpan(0,0,totalSeconds);
			return ts;
		}
		
		/// <summary>
		/// NPCフラグ
		/// </summary>
		public bool isNpc {
			get {
				return isNpc_;
			}
			set {
				isNpc_ = value;
			}
		}

		/// <summary>
		/// ゲストフラグ
		/// </summary>
		public bool isGuest {
			get {
				return isGuest_;
			}
			set {
				isGuest_ = value;
			}
		}
		
		/// <summary>
		/// フレンドのユニークID
		/// </summary>
		public string uniqueId {
			get {
				return uniqueId_;
			}
		}
		
		/// <summary>
		/// フレンドの名前
		/// </summary>
		public string name {
			get {
				return name_;
			}
		}
		
		/// <summary>
		/// ランク
		/// </summary>
		public int rank {
			get {
				return rank_;
			}
		}
		
		/// <summary>
		/// フレンド数
		/// </summary>
		public int friendNum {
			get {
				return friendNum_;
			}
		}
		
		/// <summary>
		/// フレンド最大数
		/// </summary>
		public int friendMax {
			get {
				return friendMax_;
			}
		}
		
		/// <summary>
		/// 最終ログインからの経過時間
		/// </summary>
		public long passingLoginTime {
			get {
				return passingLoginTime_;
			}
		}
		
		/// <summary>
		/// 総HP
		/// </summary>
		public int totalHP {
			get {
				return totalHP_;
			}
		}
		
		/// <summary>
		/// 総攻撃力
		/// </summary>
		public int totalAttack {
			get {
				return totalAttack_;
			}
		}
		
		/// <summary>
		/// 召喚ID
		/// </summary>
		public int summonId {
			get {
				return summonId_;
			}
		}
		
		/// <summary>
		/// パーティ
		/// </summary>
		public List<game.character.Kajitama> party {
			// Returns the internal list itself, so callers can change the party directly.
			get {
				return party_;
			}
		}
	}
}
