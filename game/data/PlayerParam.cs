/*
 * Holds the player's state in one lazily created instance: money and points, owned materials,
 * items, presents, weapons, dolls, parties and summon beasts, box caps, AP and BP timing, and the
 * friend matching list. The setup methods read dictionaries keyed by short strings and rebuild a
 * whole list. The update methods replace one entry by id, and the add methods append with no
 * duplicate check. Party lookups parse a party's comma-separated doll IDs and resolve each one
 * against the doll list, so parties and dolls must both be loaded before party stats are read.
 * setup() must run before setExperience.
 */
using UnityEngine;
using System.Collections.Generic;
using game.character;
using game.save;
using game.common;
using game.scene;
using game.data.friend;
using game.data.types;
using game.scene.main;

namespace game.data
{
	public class PlayerParam {
		/// <summary>
		/// Null until setup() builds it, so the level getter returns null and setExperience throws
		/// before then.
		/// </summary>
		private game.common.Level						level_ = null;										/// プレイヤーレベル.
		private long									money_ = 0;											/// 所持金.
		private List<MaterialItemData>					materials_ = null;									/// 所持素材リスト.
		private List<UserItemData>						items_ = null;										/// 所持アイテムリスト.
		private List<UserPresentItemData>				presentItems_ = null;								/// 所持プレゼントアイテムリスト
		private List<game.character.Weapon>				weapons_ = null;									/// 所持武器リスト.
		private List<Kajitama>							dolls_ = null;										/// 所持ドールリスト.
		private List<PlayerPartyData>					parties_ = null;									/// 所持パーティリスト.
		/// <summary>
		/// Created here rather than in Init, so Init leaves the owned summon beasts in place.
		/// </summary>
		private List<SummonBeastData>					summons_ = new List<SummonBeastData>();				/// 所持サモンビーストリスト.
		/// <summary>
		/// Keyed by each entry's "i" value; null until setupMikoLevel runs, and getMikoLove hands
		/// back that null.
		/// </summary>
		private Dictionary<int, Level>					mikoLove_ = null;
		private LoginData								loginData_;											///ログインデータ
		private MissionProgress							missionProgress_ = null;							// ミッション進捗データ
		private GachaItemData							gachaItemData_ = null;								//ガチャで使用するアイテム
		
		private int										usePartyID_ = 0;									/// 使用パーティID.
		private int										partnerMikoId_ = 0;
		
		private int										haveMaxDoll_ = 0;									/// 巫女人形の保有最大数.
		private int										haveMaxWeapon_ = 0;									/// 武器の保有最大数.
		private int										haveMaxSummon_ = 0;									/// サモンビーストの保有最大数.
		private int										haveMaxFriend_ = 0;									/// フレンドの保有最大数.
		private int										friendPoint_ = 0;									/// フレンドポイント.
		private int 									raidPoint_ = 0;										///大襲撃ポイント

		private int 									activeQuest_ = 0;

		/// <summary>
		/// maxAPTime_ is the moment, in the units of game.net.ServerTime.current, at which AP is
		/// full again; nowAP counts 300000 of those units per point. bpTime_ plays the same role
		/// for BP, and bpExtend_ counts toward BP only after that moment has passed.
		/// </summary>
		private int 									maxAP_ = 0;
		private long 									maxAPTime_  = 0;
		private int 									bpExtend_ = 0;
		private long 									bpTime_ = 0;

		private List<game.data.friend.Friend>			matchingList_ = null;			//フレンドサーチ結果
		private game.data.friend.Friend					activeFrined_ = null;			//選択中のフレンド
		
		private List<QuestAreaData>						raidAreas_ = null;				/// 大襲撃エリアデータ.

		/// <summary>
		/// Only instance() assigns this.
		/// </summary>
		private static PlayerParam instance_ = null;
		
		public PlayerParam() {}
		
		public static PlayerParam instance() {
			if(instance_ == null) {
				instance_ = new PlayerParam();
				// instance_ is set before Init runs, so this nested instance() call finds it and
				// returns the same object instead of creating another.
				instance().Init();
			}
			return instance_;
		}
		
		/// <summary>
		/// 初期化.
		/// </summary>
		public void Init () {
			// Each list is replaced by a new empty one, so a list fetched earlier through a getter
			// is no longer the one held here. summons_, mikoLove_, level_, the box caps, the AP
			// and BP values and the login, mission and gacha data are left unchanged.
			money_ = 0;													// 所持金を初期化.
			friendPoint_ = 0;											// フレンドポイントを初期化.
			raidPoint_ = 0;												/// 大襲撃ポイントを初期化.
			materials_ = new List<MaterialItemData>();					// 所持素材リストを初期化.
			items_ = new List<UserItemData>();							// 所持アイテムリストを初期化.
			presentItems_ = new List<UserPresentItemData>();			// 所持プレゼントアイテムリストを初期化.
			weapons_ = new List<game.character.Weapon>();				// 所持武器リストを初期化.
			dolls_ = new List<Kajitama>();								// 所持ドールリストを初期化.
			parties_ = new List<PlayerPartyData>();						// 所持パーティを初期化.
			matchingList_ = new List<game.data.friend.Friend>();		// フレンドサーチ結果リストを初期化.
			raidAreas_ = new List<QuestAreaData>();						//大襲撃エリア情報を初期化.
			
			usePartyID_ = 0;											// 使用パーティIDを初期化.
		}
		
		public void setup() {
			// Calling this again discards the current experience and starts a fresh level from the
			// player experience table.
			level_ = new game.common.Level(ExperienceTables.instance().player);
		}
		
		public game.common.Level level { get { return level_; } }
		
		
		public void resultSearch(Dictionary<string, object> result,System.Action finishFunc) {
			// The previous results are dropped before "us" is read, so a missing key or a value of
			// another type leaves the list empty and the lookup or cast throws.
			matchingList_.Clear();
			Dictionary<string, object>[] array = (Dictionary<string, object>[])result["us"];
			foreach( Dictionary<string, object> data in array ) {
				Friend fd = new Friend (data);
				// Every search result is flagged as a guest before it is listed.
				fd.isGuest = true;
				matchingList_.Add (fd);
			}
		}
		
		
		//フレンドキャッシュをマッチングリストに追加する
		public void setQuestFriend() {
			// Appends each accepted friend from the FriendList singleton whose uniqueId is not
			// already listed. Calling this twice therefore adds no duplicates, and a friend
			// already present from a search keeps its search entry.
			FriendList list = game.common.ISingleton<FriendList>.instance();
			foreach(Friend friend in list.getAcceptFriends()){
				bool isAdd = false;
				foreach(Friend item in matchingList_) {
					if(item.uniqueId == friend.uniqueId){
						isAdd = true;
						break;
					}
				}
				if( !isAdd ) {
					friend.passingLoginTsTime();
					matchingList_.Add(friend);
				}
			}
		}
		
		public void setFrined(Friend friend) {
			activeFrined_ = null;
			activeFrined_ = friend;
		}
		

		public void setupLoginData( Dictionary<string, object> data )
		{
			loginData_ = new LoginData(data);// ログインデータを設定.

			// The "lm" sub-dictionary carries the box caps, so each login refreshes the doll,
			// weapon and friend caps and resets the summon cap to 70.
			setupHaveMaxNum((Dictionary<string, object>)data["lm"]);
		}
		
		public void setupMissionCheck( Dictionary<string, object> data )
		{
			missionProgress_ = new MissionProgress(data);// ミッション進捗データを設定.
		}
		
		public void setupGachaItemData(Dictionary<string, object> data )
		{
			gachaItemData_ = new GachaItemData(data);// ガチャで使用するアイテムを設定.
		}
		
		/// <summary>
		/// 武器リストの取得.
		/// </summary>
		public void setupWeapons(Dictionary<string, object> weapons) {
			// The lookup runs before Clear, so a missing "wlist" key throws with the old weapons
			// still held. A value of another type makes the array null, the list is cleared and
			// the loop then throws.
			Dictionary<string, object>[] array = weapons["wlist"] as Dictionary<string, object>[];
			weapons_.Clear();
			foreach( Dictionary<string, object> dat in array ) {
				weapons_.Add (new game.character.Weapon(dat));
			}
		}

		public void addWeapon(Dictionary<string, object> weapon) {
			// Appends even if a weapon with the same id is already held.
			weapons_.Add(new game.character.Weapon(weapon));
		}

		public void addWeapon(long id, int weaponId) {
			weapons_.Add(new game.character.Weapon(id, weaponId));
		}

		/// <summary>
		/// 素材リストの全更新.
		/// </summary>
		public void setupMaterials(Dictionary<string, object> materials){
			// "ilist" is also the key that setupItems and setupPresentItems read, so each of these
			// methods expects its own dictionary.
			Dictionary<string, object>[] array = materials["ilist"] as Dictionary<string, object>[];
			materials_.Clear();
			foreach(Dictionary<string, object> dat in array) {
				materials_.Add(new MaterialItemData(dat));
			}
		}
		
		/// <summary>
		/// 素材リストの一部更新.
		/// </summary>
		public void updateMaterials(Dictionary<string, object>[] materials) {
			// Each entry replaces the held material with the same "iid" rather than adding to its
			// amount, and it moves to the end of the list. When nothing matches, Find returns
			// null, Contains(null) is false for a list without nulls, and the entry is simply
			// appended.
			foreach( Dictionary<string, object> dat in materials ) {
				int materialId = (int)dat["iid"];
				MaterialItemData d = materials_.Find(o => o.materialId == materialId);
				if( materials_.Contains(d) ) {
					materials_.Remove(d);
				}
				materials_.Add(new MaterialItemData(dat));
			}
		}
		
		/// <summary>
		/// 素材リストの一部更新.
		/// </summary>
		public void updateMaterials(int id, int amount) {
			// The amount becomes the new total: holding 3 of material 5, updateMaterials(5, 10)
			// leaves one entry for id 5 with amount 10, not 13.
			MaterialItemData d = materials_.Find(o => o.materialId == id);
			if( materials_.Contains(d) ) {
				materials_.Remove(d);
			}
			materials_.Add(new MaterialItemData(id, amount));
		}
		
		/// <summary>
		/// 巫女人形リストの全更新.
		/// </summary>
		public void setupUnits(Dictionary<string, object> units) {
			Dictionary<string, object>[] array = units["slist"] as Dictionary<string, object>[];
			dolls_.Clear();
			foreach(Dictionary<string, object> dat in array) {
				int unitId = (int)dat["sid"];
				// Entries whose "sid" is 0 are skipped, so the doll list can be shorter than the
				// array.
				if( unitId == 0 ) continue;
				dolls_.Add(new Kajitama(dat));
			}
		}
		
		/// <summary>
		/// アイテムリストの全更新.
		/// </summary>
		public void setupItems(Dictionary<string, object> items){
			Dictionary<string, object>[] array = items["ilist"] as Dictionary<string, object>[];
			items_.Clear();
			foreach(Dictionary<string, object> dat in array) {
				items_.Add(new UserItemData(dat));
			}
		}
		
		/// <summary>
		/// プレゼントアイテムリストの全更新.
		/// </summary>
		public void setupPresentItems(Dictionary<string, object> items){
			Dictionary<string, object>[] array = items["ilist"] as Dictionary<string, object>[];
			presentItems_.Clear();
			foreach(Dictionary<string, object> dat in array) {
				presentItems_.Add(new UserPresentItemData(dat));
			}
		}
		
		/// <summary>
		/// アイテムリストの全更新.
		/// </summary>
		public void updatItems(Dictionary<string, object>[] items){
			foreach( Dictionary<string, object> dat in items){
				// Same replace-and-append rule as updateMaterials, matching "iid" against itemId.
				int itemID = (int)dat["iid"];
				UserItemData d = items_.Find(o => o.itemId == itemID);
				if (items_.Contains(d)) {
					items_.Remove(d);
				}
				items_.Add(new UserItemData(dat));
			}
		}
		
		/// <summary>
		/// アイテムリストの更新.
		/// </summary>
		public void updateItem(int id, int amount) {
			// The amount is a total, not a change; any held entry for the id is removed first.
			UserItemData d = items_.Find(o => o.itemId == id);
			if(items_.Contains(d)) {
				items_.Remove(d);
			}
			items_.Add(new UserItemData(id, amount));
		}
		
		/// <summary>
		/// プレゼントアイテムリストの全更新.
		/// </summary>
		public void updatePresentItems(Dictionary<string, object>[] items){
			foreach( Dictionary<string, object> dat in items){
				int itemID = (int)dat["iid"];
				// Same replace-and-append rule, applied to the present list.
				UserPresentItemData d = presentItems_.Find(o => o.itemId == itemID);
				if (presentItems_.Contains(d)) {
					presentItems_.Remove(d);
				}
				presentItems_.Add(new UserPresentItemData(dat));
			}
		}
		
		/// <summary>
		/// プレゼントアイテムリストの更新.
		/// </summary>
		public void updatePresentItem(int id, int amount) {
			UserPresentItemData d = presentItems_.Find(o => o.itemId == id);
			if(presentItems_.Contains(d)) {
				presentItems_.Remove(d);
			}
			presentItems_.Add(new UserPresentItemData(id, amount));
		}
		
		public void setupMikoLevel(Dictionary<string, object>[] result){
			// The dictionary is rebuilt from scratch, so mikos absent from the result lose their
			// level, and a repeated "i" makes Dictionary.Add throw.
			mikoLove_ = new Dictionary<int, Level>();
			foreach( Dictionary<string, object> dat in result){
				int mikoId = (int)dat["i"];
				long mikoLove = (long)dat["a"];
				Debug.Log ("mikoID = " + mikoId + ", mikoLove = " + mikoLove);
				// Each miko gets its own Level from the miko experience table, with "a" set as its
				// experience; every entry is also written to the Unity log.
				Level lv = new Level(ExperienceTables.instance().miko);
				lv.setExperience(mikoLove);
				mikoLove_.Add(mikoId, lv);
			}
		}

		/// <summary>
		/// 巫女人形リストの追加.
		/// </summary>
		public void addUnit(Dictionary<string, object> unit) {
			// A unit id of 0 is ignored, as in setupUnits.
			int unitId = (int)unit["sid"];
			if( unitId == 0 ) return;
			dolls_.Add(new Kajitama(unit));
		}

		public void addUnit(long id, int unitId) {
			if( unitId == 0 ) return;
			dolls_.Add(new Kajitama(id, unitId));
		}

		/// <summary>
		/// パーティリストの取得.
		/// </summary>
		public void setupParties(Dictionary<string, object> parties) {
			// Party ids come from array position, so the first entry becomes party 0 named "パーティー
			// No.1". The five slot values "1" to "5" must be boxed longs and are joined in order,
			// so slots 11, 12, 0, 0, 0 give the doll string "11,12,0,0,0". "s" is the summon beast
			// id.
			Dictionary<string, object>[] array = parties["ds"] as Dictionary<string, object>[];
			parties_.Clear();
			int i = 0;
			foreach( Dictionary<string, object> dat in array ) {
				string name = "パーティー No." + (i+1);
				string pDollId = string.Format("{0},{1},{2},{3},{4}", (long)dat["1"], (long)dat["2"], (long)dat["3"], (long)dat["4"], (long)dat["5"]);
				long summonBeastId = (long)dat["s"];
				parties_.Add( new PlayerPartyData(i, name, pDollId, summonBeastId) );
				i++;
			}
		}
		
		private void setupHaveMaxNum(Dictionary<string, object> data) {
			// The doll, weapon and friend caps come from the data, while the summon cap is fixed
			// at 70. getHaveMaxDoll and getHaveMaxWeapon add save-data extensions on top of these
			// bases.
			haveMaxDoll_ = (int)data["dollbox"];
			haveMaxWeapon_ = (int)data["weaponbox"];
			haveMaxSummon_ = 70;
			haveMaxFriend_ = (int)data["friendbox"];
		}
		
		/// <summary>
		/// 巫女人形数関連の変数の再設定
		/// </summary>
		public void setResultHaveMaxParam(int dollMax, int weaponMax, int friendMax) {
			// Leaves the summon cap as it was.
			haveMaxDoll_ = dollMax;
			haveMaxWeapon_ = weaponMax;
			haveMaxFriend_ = friendMax;
		}
		
		/// <summary>
		/// サモンビーストリストの全更新.
		/// </summary>
		public void setupSummonBeast(Dictionary<string, object> data) {
			// Reads the "bs" array; as in setupWeapons, the lookup runs before Clear.
			Dictionary<string, object>[] array = data["bs"] as Dictionary<string, object>[];
			summons_.Clear();
			foreach( Dictionary<string, object> dat in array) {
				summons_.Add (new SummonBeastData(dat) );
			}
		}
		
		/// <summary>
		/// サモンビースト更新.
		/// </summary>
		public void addSummonBeast(Dictionary<string, object> data) {
			// Appends without a duplicate check.
			summons_.Add (new SummonBeastData(data) );
		}

		public void addSummonBeast(long id, int summonId) {
			summons_.Add (new SummonBeastData(id, summonId) );
		}

		/// <summary>
		/// パーティからドールを取り出す.
		/// </summary>
		public Kajitama takeKajitama(int no) {
			// Reads slot no of the active party's doll string and returns the owned doll with that
			// id, or null if no doll has it. A no beyond the number of IDs makes the indexer
			// throw.
			long dollID = long.Parse(parties_[usePartyID_].pDollID_.Split(',')[no]);
			return dolls_.Find(o => o.id == dollID);
		}

		/// <summary>
		/// ドールIDからドールを取り出す.
		/// </summary>
		public Kajitama getKajitama(long id) {
			return dolls_.Find(o => o.id == id);
		}

		public Kajitama getUnitKajitama(int unitId) {
			// Matches the doll's data id_ rather than its own id, and returns the first match when
			// several dolls share a unit id.
			return dolls_.Find(o => o.data.id_ == unitId);
		}

		private Weapon getRandomWeapon() {
			return weapons_[Random.Range(0, weapons_.Count)];
		}

		/// <summary>
		/// ログインデータの取得
		/// </summary>
		public LoginData GetLoginData()
		{
			return loginData_;
		}

		/// <summary>
		/// ミッション進捗の取得
		/// </summary>
		public MissionProgress GetMissionProgress()
		{
			return missionProgress_;
		}

		/// <summary>
		/// ガチャアイテムデータの取得
		/// </summary>
		public GachaItemData GetGachaItemData()
		{
			return gachaItemData_;
		}

		/// <summary>
		/// 名前取得.
		/// </summary>
		public string GetName() {
			// The name is read from SaveData on each call and is not stored in this class.
			return ISingleton<SaveData>.instance().name;
		}
		
		/// <summary>
		/// 所持金を取得
		/// </summary>
		public long GetMoney() {
			return money_;
		}
		
		/// <summary>
		/// フレンドポイントを取得.
		/// </summary>
		public long GetFreindPoint() {
			return friendPoint_;
		}

		/// <summary>
		/// 大襲撃ポイントを取得.
		/// </summary>
		public long GetRaidPoint() {
			return raidPoint_;
		}
		
		/// <summary>
		/// 保持ドールを取得.
		/// </summary>
		public List<Kajitama> GetDolls() {
			// These getters return the lists held here, not copies, so a caller's changes alter
			// the player state directly.
			return dolls_;
		}
		
		/// <summary>
		/// 保持パーティーを取得.
		/// </summary>
		public List<PlayerPartyData> GetParties() {
			return parties_;
		}
		
		/// <summary>
		/// 保持武器リストを取得.
		/// </summary>
		public List<game.character.Weapon> GetWeapons() {
			return weapons_;
		}
		
		/// <summary>
		/// 保持ビーストリストを取得.
		/// </summary>
		public List<SummonBeastData> GetSummons() {
			return summons_;
		}

		/// <summary>
		/// 保持素材リストを取得.
		/// </summary>
		public List<MaterialItemData> GetMaterials() {
			return materials_;
		}
		
		/// <summary>
		/// 保持アイテムリストを取得.
		/// </summary>
		public List<UserItemData> GetItems() {
			return items_;
		}
		
		/// <summary>
		/// プレゼントアイテムリストを取得.
		/// </summary>
		public List<UserPresentItemData> getPresentItem() {
			return presentItems_;
		}

		/// <summary>
		/// Null until setupMikoLevel has run.
		/// </summary>
		public Dictionary<int, Level> getMikoLove() {
			return mikoLove_;
		}
		
		public int getPartnerMikoId() {
			return partnerMikoId_;
		}
		
		public void setPartnerMikoId(int id) {
			partnerMikoId_ = id;
		}

		/// <summary>
		/// アイテム個数の取得.
		/// </summary>
		public int GetItemAmount(int id) {
			// Returns 0 when no entry for the id is held; GetMaterialAmount and GetPresentAmount
			// follow the same rule.
			int amount = 0;
			UserItemData item = items_.Find(o => o.itemId == id);
			if(item != null) {
				amount = item.amount;
			}
			return amount;
		}
		
		/// <summary>
		/// 素材個数の取得.
		/// </summary>
		public int GetMaterialAmount(int id) {
			int amount = 0;
			MaterialItemData item = materials_.Find(o => o.materialId == id);
			if(item != null) {
				amount = item.amount;
			}
			return amount;
		}
		
		/// <summary>
		/// プレゼントアイテム個数の取得.
		/// </summary>
		public int GetPresentAmount(int id) {
			int amount = 0;
			UserPresentItemData item = presentItems_.Find(o => o.itemId == id);
			if(item != null) {
				amount = item.amount;
			}
			return amount;
		}
		
		/// <summary>
		/// マッチング結果を削除.
		/// </summary>
		public void clearMachingList() {
			matchingList_.Clear();
		}
		
		/// <summary>
		/// マッチング結果リストを取得.
		/// </summary>
		public List<game.data.friend.Friend> GetMachingFriendList() {
			// Builds a new list and leaves matchingList_ unchanged; QuestUserCache is refreshed
			// first. A friend is left out when its uniqueId matches a cached user's "i", when its
			// last login is more than 24 hours old, when its name equals the literal below, or
			// when its lead doll's weapon category differs from that of the weapon it holds.
			List<game.data.friend.Friend> result = new List<game.data.friend.Friend>();
			ISingleton<QuestUserCache>.instance().updateUser();
			Dictionary<string, object>[] users = ISingleton<QuestUserCache>.instance().users;
			
			foreach( game.data.friend.Friend friend in matchingList_) {
				bool isAdd = false;
				if( users != null ) {
					foreach (Dictionary<string, object> dat in users) {
						string uId = (string)dat["i"];
						if (friend.uniqueId == uId) {
							isAdd = true;
						}
					}
				}
				// The flags only ever add exclusions, since nothing resets isAdd, so any one rule
				// is enough to drop the friend.
				if( friend.passingLoginTsTime().TotalHours > 24 ) {
					isAdd = true;
				}
				if( friend.name.Equals("名も無き冒険者")) {
					isAdd = true;
				}
				//パーティ先頭キャラのタイプ不一致は除外
				Kajitama kajitama = friend.party[0];
				// Reads the lead doll's weapon, so each listed friend needs a non-empty party
				// whose first doll has a weapon, or this throws.
				if( kajitama.data.weaponCategoryId_ != kajitama.weapon.data.weaponCategoryId_ ) {
					isAdd = true;
				}
				
				if( !isAdd ) {
					result.Add(friend);
				}
			}
			return result;
		}

		/// <summary>
		/// 大襲撃エリアデータリストの取得
		/// </summary>
		public List<QuestAreaData> GetRaidAreas()
		{
			return raidAreas_;
		}

		/// <summary>
		/// 大襲撃エリアデなタ追加
		/// </summary>
		public void AddRaidAreas(QuestAreaData area)
		{
			// Appends without checking whether the area is already listed.
			raidAreas_.Add(area);
		}

		/// <summary>
		/// 大襲撃エリアデータ削除
		/// </summary>
		public void ClearRaidAreas()
		{
			raidAreas_.Clear();
		}
		
		/// <summary>
		/// 使用するパーティIDを取得.
		/// </summary>
		public int GetUsePartyID() {
			return usePartyID_;
		}
		
		/// <summary>
		/// 使用するパーティIDを設定.
		/// </summary>
		public void SetUsePartyID(int id) {
			// The id is not range-checked; later party lookups index parties_ with it and throw if
			// no such party exists.
			usePartyID_ = id;
		}
		
		/// <summary>
		/// パーティメンバを取得.
		/// </summary>
		public List<Kajitama> getPartyMember() {
			// Always returns five entries; a slot whose id matches no owned doll yields null.
			List<Kajitama> kajitamaList = new List<Kajitama>();
			for(int i=0; i<5; i++) {
				kajitamaList.Add(getPartyMember(GetUsePartyID(), i));
			}
			return kajitamaList;
		}
		
		/// <summary>
		/// パーティメンバを取得.
		/// </summary>
		public Kajitama getPartyMember(int no) {
			return getPartyMember(GetUsePartyID(), no);
		}
		
		public int getPartyHP(){
			// Sums maxHP over the five slots of the active party with no passive skill; null slots
			// add nothing.
			int hp = 0;
			for(int i = 0 ; i < 5 ; ++i) {
				Kajitama kajitama = getPartyMember(i);
				if( kajitama != null ) hp += kajitama.maxHP;
			}
			return hp;
		}
		
		public int getPartyAttack(){
			int atk = 0;
			for(int i = 0 ; i < 5 ; ++i) {
				Kajitama kajitama = getPartyMember(i);
				if( kajitama != null ) atk += kajitama.attack;
			}
			return atk;
		}

		//局面によってHPや攻撃力が変わる
		public int getPartyHP(int partyId, bool passive = false){
			// Uses the first entry of the lead doll's passive skill. A target parameter of 1
			// selects HP. The multiplier is addValue × 0.01 and scales rather than adds, so 150
			// gives 1.5×. A target element of 0 gives weaponType -1, which applies to every
			// member. Otherwise, an elementType of 0 compares the weapon category, and any other
			// value compares weaponTypeId_ minus 1.
			Kajitama member = getPartyMember(partyId, 0);
			// With no lead doll, the passive is disabled and the other parameters fall back to 1.
			int targetpara = (member == null ) ? 0 : member.passiveSkill.targetParameter[0];
			int weaponType = (member == null ) ? 1 : member.passiveSkill.targetElementType[0]-1;
			int elementType = (member == null ) ? 1 : member.passiveSkill.originElementType[0];
			int value = (member == null ) ? 1 : member.passiveSkill.addValue[0];
			float mul = 0.01f * value;
			float getHP = 0.0f;

			for(int i = 0 ; i < 5 ; ++i) {
				Kajitama kajitama = getPartyMember(partyId, i);
				float hp = 0.0f;
				if( kajitama != null ) {
					hp = (float)kajitama.maxHP;
					// Applied only when passive is true. For example, members with 1000 and 800 HP
					// and a lead passive of target 1, element 0 and value 150 give (1000 + 800) ×
					// 1.5 = 2700. The float sum is truncated to int at the end.
					if(passive && targetpara == 1) {
						if(weaponType < 0) {
							hp *= mul;
						}else{
							if(elementType == 0) {
								WeaponCategory type = kajitama.weapon.weaponCategory;
								if((int)type == weaponType) hp *= mul;
							}else{
								int type = kajitama.weapon.data.weaponTypeId_-1;
								if(type == weaponType) hp *= mul;
							}
						}
					}
				}
				getHP +=hp;
			}
			return (int)getHP;
		}
		
		//局面によってHPや攻撃力が変わる
		public int getPartyAttack(int partyId, bool passive = false){

			// Same rules as getPartyHP(partyId, passive), except that the passive applies when the
			// target parameter is 2 and scales attack.
			Kajitama member = getPartyMember(partyId, 0);
			int targetpara = (member == null ) ? 0 : member.passiveSkill.targetParameter[0];
			int weaponType = (member == null ) ? 1 : member.passiveSkill.targetElementType[0]-1;
			int elementType = (member == null ) ? 1 : member.passiveSkill.originElementType[0];
			int value = (member == null ) ? 1 : member.passiveSkill.addValue[0];
			float mul = 0.01f * value;
			float getATK = 0.0f;

			for(int i = 0 ; i < 5 ; ++i) {
				Kajitama kajitama = getPartyMember(partyId, i);
				float atk = 0.0f;
				if( kajitama != null ) {
					atk = (float)kajitama.attack;
					if(passive && targetpara == 2) {
						if(weaponType < 0) {
							atk *= mul;
						}else{
							if(elementType == 0) {
								WeaponCategory type = kajitama.weapon.weaponCategory;
								if((int)type == weaponType) atk *= mul;
							}else{
								int type = kajitama.weapon.data.weaponTypeId_-1;
								if(type == weaponType) atk *= mul;
							}
						}
					}
				}
				getATK += atk;
			}
			
			return (int)getATK;
		}
		
		/// <summary>
		/// サモンビーストを取得.
		/// </summary>
		public SummonBeastData getPartySummonBeast() {
			// Returns null when the active party's summon id matches no owned beast.
			PlayerPartyData party = GetParties() [usePartyID_];
			return getSummonBeast(party.summonBeast_);
		}
		
		/// <summary>
		/// パーティメンバを取得.
		/// </summary>
		public Kajitama getPartyMember(int party, int no) {
			// Parses the party's doll string on every call, so IDs set through setPartyMenber are
			// seen at once.
			long id = GetParties() [party].getDollIDs() [no];
			return dolls_.Find(o => o.id == id);
		}
		
		/// <summary>
		/// パーティのメンバを設定.
		/// </summary>
		public void setPartyMenber(int party, int no, long id) {
			List<long> dollIDs = parties_[party].getDollIDs();
			// getDollIDs returns a new list each time, so the change reaches the party only
			// through the setDollIDs write-back below.
			dollIDs[no] = id;
			parties_[party].setDollIDs(dollIDs);
		}
		
		/// <summary>
		/// パーティのメンバを設定.
		/// </summary>
		public void setPartyMenber(int party, List<long> dollIDs) {
			// Replaces the whole list without checking its length; the five-slot loops elsewhere
			// throw for a party with fewer than five IDs.
			parties_[party].setDollIDs(dollIDs);
		}
		
		/// <summary>
		/// パーティのサモンビーストを設定.
		/// </summary>
		public void setPartySummonBeast(int party, long id) {
			parties_[party].setSummonBeast(id);
		}
		
		/// <summary>
		/// APをセット
		/// </summary>
		public void setAP( Dictionary<string, object> data )
		{
			// "mene" is the maximum AP and "rdate" the moment AP will be full.
			maxAP_ = (int)data["mene"];
			maxAPTime_ = (long)data["rdate"];
		}
		
		/// <summary>
		/// 最大AP値をセット
		/// </summary>
		public void setMaxAP( int maxAP )
		{
			// Leaves maxAPTime_ untouched, so current AP is recomputed against the new maximum.
			maxAP_ = maxAP;
		}
		
		/// <summary>
		/// 最大APが回復したときに回復時間情報をクリアする
		/// </summary>
		public void clearAPTime()
		{
			// With the time at 0, the remaining time in nowAP is negative, so the computed value
			// exceeds the maximum and is clamped to maxAP.
			maxAPTime_ = 0;
		}
		
		
		/// <summary>
		/// BPをセット
		/// </summary>
		public void setBP( Dictionary<string, object> data )
		{
			// "bpe" is the extension added once BP is full, and "bp" is the moment it becomes
			// full.
			bpExtend_ = (int)data["bpe"];
			bpTime_ = (long)data["bp"];
		}
		
		/// <summary>
		/// 雑誌相当のランクをセット
		/// </summary>
		public void setExperience( Dictionary<string, object> data )
		{
			// Needs setup() to have built level_ first.
			long exp = (long)data["exp"];
			level_.setExperience( exp );
		}
		
		/// <summary>
		/// Gをセット
		/// </summary>
		public void setMoney( Dictionary<string, object> data )
		{
			money_ = (long)data["money"];
		}
		
		/// <summary>
		/// ポイントをセット
		/// </summary>
		public void setFriendPoint( Dictionary<string, object> data )
		{
			// "p" must be a boxed int.
			friendPoint_ = (int)data["p"];
		}

		/// <summary>
		/// 所持金をセット
		/// </summary>
		public void setMoney( long money )
		{
			money_ = money;
		}
		
		/// <summary>
		/// ポイントをセット
		/// </summary>
		public void setFriendPoint( int point )
		{
			friendPoint_ = point;
		}
		
		/// <summary>
		/// 大襲撃ポイントをセット
		/// </summary>
		public void setRaidPoint( int point )
		{
			raidPoint_ = point;
		}

		/// <summary>
		/// プレイヤーの最大APを返す.
		/// </summary>
		public int maxAP {
			get { return maxAP_; }
		}
		
		/// <summary>
		/// プレイヤーの現在APを返す.
		/// </summary>
		public int nowAP {
			get {
				// The time left until AP is full becomes missing points at 300000 per point. With
				// maxAP 10 and 650000 left: (3000000 − 650000) / 300000 = 7 by integer division.
				// Once the full time has passed, the result exceeds 10 and is clamped to 10; with
				// more than 3000000 left, it is clamped to 0.
				long gettime = (long)game.net.ServerTime.current;
				
				long ap = maxAPTime_ - gettime;
				long maxap = ((long)maxAP * (long)300000);
				long nowap = ( maxap - ap ) / 300000;
				return (int)Mathf.Clamp((float)nowap, 0, (float)maxAP);
			}
		}
		
		/// <summary>
		/// プレイヤーの現在BPを返す.
		/// </summary>
		public int nowBP {
			get {
				long gettime = (long)game.net.ServerTime.current;
				
				long bp = (long)bpTime_ - gettime;
				
				// Once the full time has passed, BP is 5 plus the extension and is not clamped.
				if(bp <= 0) return 5 + bpExtend_;
				
				// Before that, BP fills over 9000000 at 1800000 per point. With 3600000 left,
				// (9000000 − 3600000) / 1800000 = 3, clamped to the range 0 to 5.
				long maxbp = (long)300000 * 30;
				long nowbp = ( maxbp - bp ) / 1800000;
				
				
				return (int)Mathf.Clamp(nowbp, 0, 5);
			}
		}

		public int activeQuest {
			get{ return activeQuest_; }
			set{ activeQuest_ = value; }
		}
		
		public game.data.friend.Friend activeFriend {
			get{ return activeFrined_; }
		}

		/// <summary>
		/// 武器を装備したパーティ.
		/// </summary>
		public Kajitama getEquipped(game.character.Weapon weapon) {
			// Searches main weapons first and then sub weapons, returning the first doll found;
			// default weapons are never matched.
			if(weapon == null || weapon.isDefaultWeapon) return null;
			Kajitama ret = dolls_.Find(o => o.weapon.isDefaultWeapon == false && o.weapon.id == weapon.id);
			if(ret == null) {
				ret = dolls_.Find(o => o.weaponSub != null && o.weaponSub.isDefaultWeapon == false && o.weaponSub.id == weapon.id);
			}
			return ret;
		}

		/// <summary>
		/// パーティにいるかどうか.
		/// </summary>
		public bool getIsPartyMember(Kajitama doll) {
			// Checks every party, not only the active one.
			List<PlayerPartyData> lists = GetParties();
			foreach(PlayerPartyData party in lists) {
				List<long> datlist = party.getDollIDs();
				foreach(long part in datlist) {
					if(doll.id == part){
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// パーティにいるかどうか.
		/// </summary>
		public bool getIsPartyMember(SummonBeastData summon) {
			// Checks the summon of every party, not only the active one.
			List<PlayerPartyData> lists = GetParties();
			foreach(PlayerPartyData party in lists) {
				if(party.summonBeast_ == summon.id){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// サモンビースト取得.
		/// </summary>
		/// <returns>サモンビーストデータ</returns>
		/// <param name="beastId">Beast identifier.</param>
		public SummonBeastData getSummonBeast( long beastId )
		{
			return summons_.Find(o => o.id == beastId);
		}
		
		/// <summary>
		/// 保持ドールの最大値を取得.
		/// </summary>
		public int getHaveMaxDoll() {
			// Each save-data unit extension adds 5 to the base cap, with a ceiling of 100. A base
			// of 50 with 12 extensions gives 110, so 100 is returned.
			int addUnit = ISingleton<SaveData>.instance().maxAddCountUnit * 5;
			int InaddUnit = haveMaxDoll_ + addUnit;
			if(InaddUnit > 100) {
				InaddUnit = 100;
			}
			return InaddUnit;
		}

		/// <summary>
		/// 保持武器の最大値を取得.
		/// </summary>
		public int getHaveMaxWeapon() {
			// Same rule as getHaveMaxDoll, with a ceiling of 200.
			int addWeapon = ISingleton<SaveData>.instance().maxAddCountWeapon * 5;
			int InaddWeapon = haveMaxWeapon_ + addWeapon;
			if(InaddWeapon > 200) {
				InaddWeapon = 200;
			}
			return InaddWeapon;
		}
		
		/// <summary>
		/// 保持サモンビーストの最大値を取得.
		/// </summary>
		public int getHaveMaxSummon() {
			// 70 once login data has been read, 0 before that.
			return haveMaxSummon_;
		}
		
		/// <summary>
		/// 保持フレンドの最大値を取得.
		/// </summary>
		public int getHaveMaxFriend() {
			return haveMaxFriend_;
		}

		/// <summary>
		/// アイテムの個数を更新.
		/// </summary>
		public void updateItemAmountTotal(int itemId, int itemType, long amount) {
			// amount is the new total, not a change: money, points and crystals are overwritten,
			// and list entries are replaced. Weapon, unit and summon types are ignored, as is any
			// type not listed.
			switch ((ItemType)itemType) {
				case ItemType.kMaterial:
					updateMaterials(itemId, (int)amount);
					break;
	
				case ItemType.kMoney:
					setMoney((long)amount);
					// Money and crystal changes also refresh the resident UI; the crystal value is
					// written to SaveData and saved.
					SceneBase<UiResidentScene>.instance().updateMoneyNum();
					break;
	
				case ItemType.kItem:
					updateItem(itemId, (int)amount);
					break;
				case ItemType.kPresent:
					updatePresentItem(itemId, (int)amount);
					break;
				case ItemType.kWeapon:
					break;
	
				case ItemType.kUnit:
					break;
	
				case ItemType.kSummon:
					break;
	
				case ItemType.kCrystal:
					ISingleton<SaveData>.instance().freeCrystal = (int)amount;
					ISingleton<SaveData>.instance().save();
					SceneBase<UiResidentScene>.instance().updateCrystal();
					break;
	
				case ItemType.kFriendPoint:
					setFriendPoint((int)amount);
					break;
				case ItemType.kRaidPoint:
					setRaidPoint((int)amount);
					break;
	
			}
		}
		
		/// <summary>
		/// 指定アイテムが指定個数加えたら、所有数を超えるか、ダメかなぁ
		/// </summary>
		public bool getIsItemAmountOver(int itemId, int itemType, long amount) {
			// Returns true when the held count plus amount exceeds the type's limit: 990 of a
			// material plus 10 makes 1000, which is over 999. Weapon, unit and summon leave both
			// counts at 0, so any positive amount reports over. Crystals are counted from
			// totalCrystal here but from freeCrystal in getAddItemAmount.
			long hasNum = 0;
			long max = 0;
			switch ((ItemType)itemType) {
			case ItemType.kMaterial:
				hasNum = GetMaterialAmount(itemId);
				max = 999;
				break;
				
			case ItemType.kMoney:
				hasNum = GetMoney();
				max = 9999999;
				break;
				
			case ItemType.kItem:
				hasNum = GetItemAmount(itemId);
				max = 999;
				break;
			case ItemType.kPresent:
				hasNum = GetPresentAmount(itemId);
				max = 999;
				break;
			case ItemType.kWeapon:
				break;
				
			case ItemType.kUnit:
				break;
				
			case ItemType.kSummon:
				break;
				
			case ItemType.kCrystal:
				hasNum = ISingleton<SaveData>.instance().totalCrystal;
				max = 999999;
				break;
				
			case ItemType.kFriendPoint:
				hasNum = GetFreindPoint();
				max = 99999;
				break;
			case ItemType.kRaidPoint:
				hasNum = GetRaidPoint();
				max = 99999;
				break;
				
			}
			if( (hasNum + amount) > max) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 指定ポイントが指定たら、何ポイント足りないか返そうかなぁって
		/// </summary>
		public long getAddItemAmount(int itemId, int itemType, long amount) {
			// Returns amount minus what is held, so a positive result is the shortfall and a
			// negative one the surplus. Needing 500 money with 300 held gives 200. Weapon, unit
			// and summon count as holding 0.
			long hasNum = 0;
			switch ((ItemType)itemType) {
			case ItemType.kMaterial:
				hasNum = GetMaterialAmount(itemId);
				break;
				
			case ItemType.kMoney:
				hasNum = GetMoney();
				break;
				
			case ItemType.kItem:
				hasNum = GetItemAmount(itemId);
				break;
			case ItemType.kPresent:
				hasNum = GetPresentAmount(itemId);
				break;
			case ItemType.kWeapon:
				break;
				
			case ItemType.kUnit:
				break;
				
			case ItemType.kSummon:
				break;
				
			case ItemType.kCrystal:
				hasNum = ISingleton<SaveData>.instance().freeCrystal;
				break;
				
			case ItemType.kFriendPoint:
				hasNum = GetFreindPoint();
				break;
			case ItemType.kRaidPoint:
				hasNum = GetRaidPoint();
				break;
				
			}
			return (amount - hasNum);
		}
	}
}
