/*
 * Holds the player's settings and profile values, each property reading or writing one Tags key
 * through the base get/set. initialize writes defaults and then calls save. Properties not listed
 * there keep whatever was stored. totalCrystal adds paid and free crystals. The birthday is packed
 * as year*100+month into one int, which setBirthday writes only while it is zero.
 */
using game.common;

namespace game.save
{
public sealed class SaveData : Data<SaveData>
{
	private const string kFileName = "0";

	/// <summary>
	/// Values are found by these exact strings, so changing one stops earlier stored values from
	/// being read under the new key.
	/// </summary>
	private static class Tags
	{
		internal const string kKey               = "k";
		internal const string kUnique            = "u";
		internal const string kFullUnique        = "fu";
		internal const string kName              = "p.n";
		internal const string kCrystal           = "c";
		internal const string kFreeCrystal       = "fc";
		internal const string kBgm               = "b";
		internal const string kSe                = "s";
		internal const string kVoice             = "v";
		internal const string kNotice            = "n";
		internal const string kNoticeId          = "ni";
		internal const string kFeverRound        = "fer";
		internal const string kFeverCount        = "fec";
		internal const string kIsFever           = "ife";
		internal const string kIsSpeedUp         = "speed";
		internal const string kBirthday          = "p.b";
		internal const string kMaxAddCountUnit   = "max.u";
		internal const string kMaxAddCountWeapon = "max.w";
		internal const string kIsEndTutorial     = "t";
		internal const string kCount             = "tr";
		internal const string kInviteCode        = "p.i";
		internal const string kIsEndDownload     = "id";
	};

	public SaveData() : base(kFileName) {
	}

	/// <summary>
	/// Only the listed keys are reset here. isEndTutorial, isEndDownLoad, inputedInviteCode and
	/// feverCount keep their stored values. birthday is reset to 0, which lets setBirthday write
	/// again.
	/// </summary>
	public void initialize() {
		this.bgm            = 5;
		this.se             = 3;
		this.voice          = 4;
		this.key            = string.Empty;
		this.unique         = string.Empty;
		this.fullUnique     = string.Empty;
		this.name           = "名も無き冒険者";
		this.crystal        = 0;
		this.freeCrystal    = 0;
		this.notice         = true;
		this.noticeId       = string.Empty;
		this.isSpeedUp      = false;
		this.feverRound     = 0;
		this.isFever        = false;
		this.birthday       = 0;
		this.maxAddCountUnit   = 0;
		this.maxAddCountWeapon = 0;
		
		this.count				= 0;

		this.save(); // フラッシュまでやってしまう
	}

	public string key {
		get { return this.get<string>(Tags.kKey); }
		set { this.set(Tags.kKey, value); }
	}

	public string unique {
		get { return this.get<string>(Tags.kUnique); }
		set { this.set(Tags.kUnique, value); }
	}
	
	public string fullUnique {
		get { return this.get<string>(Tags.kFullUnique); }
		set { this.set(Tags.kFullUnique, value); }
	}
	
	public string inputedInviteCode {
		get { return this.get<string>(Tags.kInviteCode); }
		set { this.set(Tags.kInviteCode, value); }
	}

	public string name {
		get { return this.get<string>(Tags.kName); }
		set { this.set(Tags.kName, value); }
	}

	public int crystal {
		get { return this.get<int>(Tags.kCrystal); }
		set { this.set(Tags.kCrystal, value); }
	}

	public int freeCrystal {
		get { return this.get<int>(Tags.kFreeCrystal); }
		set { this.set(Tags.kFreeCrystal, value); }
	}

	/// <summary>
	/// Derived on each read, not stored. Example: crystal 100 and freeCrystal 30 give 130.
	/// </summary>
	public int totalCrystal {
		get { return this.crystal + this.freeCrystal; }
	}

	public int bgm {
		get { return this.get<int>(Tags.kBgm); }
		set { this.set(Tags.kBgm, value); }
	}

	public int se {
		get { return this.get<int>(Tags.kSe); }
		set { this.set(Tags.kSe, value); }
	}

	public int voice {
		get { return this.get<int>(Tags.kVoice); }
		set { this.set(Tags.kVoice, value); }
	}

	public bool notice {
		get {
			var result = this.get<bool>(Tags.kNotice);

			return result;
		}
		set { this.set(Tags.kNotice, value); }
	}

	public string noticeId {
		get { return this.get<string>(Tags.kNoticeId); }
		set { this.set(Tags.kNoticeId, value); }
	}

	public bool isSpeedUp {
		get {
			var result = this.get<bool>(Tags.kIsSpeedUp);
			return result;
		}
		set { this.set(Tags.kIsSpeedUp, value); }
	}

	public int feverRound {
		get { return this.get<int>(Tags.kFeverRound); }
		set { this.set(Tags.kFeverRound, value); } // ラウンド
	}

	public int feverCount {
		get { return this.get<int>(Tags.kFeverCount); }
		set { this.set(Tags.kFeverCount, value); }
	}

	public bool isFever {
		get { return this.get<bool>(Tags.kIsFever); }
		set { this.set(Tags.kIsFever, value); }
	}

	/// <summary>
	/// Private, so the packed form is reached only through setBirthday and getBirthday; 0 means not
	/// set.
	/// </summary>
	private int birthday {
		get { return this.get<int>(Tags.kBirthday); }
		set { this.set(Tags.kBirthday, value); }
	}

	/// <summary>
	/// Writes only while the stored value is 0, so a second call keeps the first date. Example:
	/// year 1990 and month 4 store 199004. Months must stay below 100 for the packing to hold.
	/// </summary>
	public void setBirthday(int year, int month) {
		if (this.birthday == 0) {
			this.birthday = year * 100 + month;
		}
	}

	/// <summary>
	/// Unpacks with % 100 and / 100: 199004 gives month 4 and year 1990. When unset, it returns
	/// false and sets both outputs to 0.
	/// </summary>
	public bool getBirthday(out int year, out int month) {
		var value = this.birthday;
		if (value != 0) {
			month = value % 100;
			year  = value / 100;

			return true;
		}

		year  = 0;
		month = 0;

		return false;
	}

	/// <summary>
	/// The unit and weapon add counts are stored under separate "max." keys and both start at 0 in
	/// initialize.
	/// </summary>
	public int maxAddCountUnit {
		get { return this.get<int>(Tags.kMaxAddCountUnit); }
		set { this.set(Tags.kMaxAddCountUnit, value); }
	}

	public int maxAddCountWeapon {
		get { return this.get<int>(Tags.kMaxAddCountWeapon); }
		set { this.set(Tags.kMaxAddCountWeapon, value); }
	}

	public bool isEndTutorial {
		get { 
			var result = this.get<bool>(Tags.kIsEndTutorial);
			return result; 
		}
		set { this.set(Tags.kIsEndTutorial, value); }
	}

	public bool isEndDownLoad {
		get { 
			var result = this.get<bool>(Tags.kIsEndDownload);
			return result; 
		}
		set { this.set(Tags.kIsEndDownload, value); }
	}

	/// <summary>
	/// count is reset to 0 by initialize, like the other counters.
	/// </summary>
	public int count {
		get { return this.get<int>(Tags.kCount); }
		set { this.set(Tags.kCount, value); }
	}
}
}
