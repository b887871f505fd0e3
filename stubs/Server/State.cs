// Stand-in for the game server: the users' state, kept in memory while the server runs.
using System;
using System.Collections.Generic;

namespace server
{
	/// <summary>
	/// A session opened by /native/session: the key both ends use, and the device id it was
	/// opened with (an id left behind by a transfer answers 301).
	/// </summary>
	public class Session
	{
		public string key;
		public string sessionId;
		public string fullUnique;
	}

	public class UnitData
	{
		public long id;
		public int sid;
		public int extend;
		public bool favorite;
		public long weapon1;
		public long weapon2;
		public long exp;
	}

	public class WeaponData
	{
		public long id;
		public int wid;
		public bool favorite;
		public long exp;
	}

	public class PresentData
	{
		public long id;
		public string title;
		public string message;
		public long limit;
		public long sent;
		public int type;
		public int itemId;
		public int amount;
	}

	/// <summary>
	/// A workbench: status "e" empty, "d" working until finishAt, "o" done.
	/// </summary>
	public class BenchData
	{
		public int slot;
		public string status = "e";
		public long finishAt;
		public int weaponId;
	}

	public class RaidData
	{
		public long id;
		public string owner;
		public int questId;
		public int bossId;
		public int level;
		public int hp;
		public long escapeAt;
		public int attackCount;
		public HashSet<string> members = new HashSet<string>();
	}

	/// <summary>
	/// What Cache.setDeck / setLeader / setSummon tell the others about a user's party.
	/// </summary>
	public class LeaderCache
	{
		public int leaderId;
		public long leaderExp;
		public int weaponId;
		public long weaponExp;
		public int subWeaponId;
		public long subWeaponExp;
		public int[] memberIds = new int[0];
		public long[] memberExps = new long[0];
		public int summonId;
		public int attack;
		public int hp;
	}

	public class UserData
	{
		public string id;
		public string fullUnique;
		public string name;
		public string platform;
		public string notificationId;
		public bool isNpc;
		public List<Session> sessions = new List<Session>();

		public long money;
		public long exp;
		public int crystal;
		public int freeCrystal;
		public int friendPoint;
		public int raidPoint;
		public int maxAP;
		public long apFullAt;
		public int bpExtend;
		public long bpFullAt;

		public bool initialized;
		public int selectedDeck;
		public List<long[]> decks = new List<long[]>();
		public List<UnitData> units = new List<UnitData>();
		public List<WeaponData> weapons = new List<WeaponData>();
		public Dictionary<int, int> materials = new Dictionary<int, int>();
		public Dictionary<int, int> items = new Dictionary<int, int>();
		public Dictionary<int, int> presentItems = new Dictionary<int, int>();
		public List<KeyValuePair<long, int>> beasts = new List<KeyValuePair<long, int>>();
		public LeaderCache cache;

		public HashSet<string> friends = new HashSet<string>();
		public List<string> outgoing = new List<string>();
		public List<string> incoming = new List<string>();
		public List<string> rejectNotices = new List<string>();
		public List<string> acceptNotices = new List<string>();

		public List<PresentData> presents = new List<PresentData>();
		public HashSet<string> usedSerials = new HashSet<string>();

		public Dictionary<int, long> amity = new Dictionary<int, long>();
		public int partner;

		public List<BenchData> benches = new List<BenchData>();
		public int boughtBenches;

		public Dictionary<int, long> fountAt = new Dictionary<int, long>();

		public Dictionary<int, string> progress = new Dictionary<int, string>();
		public int activeQuest;
		public string questNonce;
		public string clearedNonce;
		public Dictionary<string, object> clearedReply;
		public string gachaNonce;
		public Dictionary<int, int> gachaCounts = new Dictionary<int, int>();
		public HashSet<int> tutorials = new HashSet<int>();

		public int unitBoxExt;
		public int weaponBoxExt;
		public int friendBoxExt;
		public int birthYear;
		public int birthMonth;
		public string transferCode;
		public string invitedBy;

		public long lastLogin;
		public long lastLoginDay = -1;
		public int loginDays;
		public string loginNonce;

		public int questClears;
		public int reinforces;
		public int missionSet = 1;
		public HashSet<int> missionsDone = new HashSet<int>();

		public UnitData unit(long id)
		{
			return units.Find(o => o.id == id);
		}

		public WeaponData weapon(long id)
		{
			return weapons.Find(o => o.id == id);
		}

		public int totalCrystal
		{
			get { return crystal + freeCrystal; }
		}
	}

	/// <summary>
	/// Every user, by user id and by every device id it ever had, and the open transfers.
	/// </summary>
	public class State
	{
		public readonly Dictionary<string, UserData> users = new Dictionary<string, UserData>();
		public readonly Dictionary<string, UserData> devices = new Dictionary<string, UserData>();
		// transfer uuid -> user id once linked with a transfer code ("" until then)
		public readonly Dictionary<string, string> transfers = new Dictionary<string, string>();
		public readonly Dictionary<long, RaidData> raids = new Dictionary<long, RaidData>();
		public readonly Random random = new Random();
		public bool isLoginBonus = true;

		private long nextId_ = 1000;

		public long newId()
		{
			return ++nextId_;
		}

		public string newKey(int bytes)
		{
			var b = new byte[bytes];
			random.NextBytes(b);
			return Convert.ToHexString(b).ToLowerInvariant();
		}

		public UserData find(string id)
		{
			UserData user;
			return id != null && users.TryGetValue(id, out user) ? user : null;
		}

		public string newUserId()
		{
			for (;;) {
				var id = random.Next(100000000, 1000000000).ToString();
				if (!users.ContainsKey(id)) {
					return id;
				}
			}
		}

		public void add(UserData user)
		{
			users[user.id] = user;
			if (user.fullUnique != null) {
				devices[user.fullUnique] = user;
			}
		}
	}
}
