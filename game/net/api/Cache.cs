using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// What other players see of this one (as a friend or quest helper): the selected party's
	/// leader, members, summon beast and totals.
	/// </summary>
	public class Cache
	{
		private const string kName = "Cache";

		private static readonly Dictionary<int, string> kErrorData = new Dictionary<int, string> {
			{ 400, "リクエストが正しくありません。" },
			{ 401, "認証に失敗しました。\nタイトル画面からやり直してください。" },
			{ 500, "サーバーでエラーが発生しました。\nしばらくしてから再度お試しください。" },
		};

		/// <summary>
		/// Error code to message.
		/// </summary>
		public static Dictionary<int, string> getErrorData {
			get { return kErrorData; }
		}

		private readonly WebAPI api_;

		public Cache(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		/// <summary>
		/// Ids are master ids (0 for none), experiences totals; memberIds and memberExperiences
		/// are the other four slots.
		/// </summary>
		public void setDeck(int leaderId, long leaderExperience, int weaponId, long weaponExperience,
			int subWeaponId, long subWeaponExperience, int[] memberIds, long[] memberExperiences,
			int summonId, int attack, int hp)
		{
			var args = leaderOf(leaderId, leaderExperience, weaponId, weaponExperience, subWeaponId, subWeaponExperience, attack, hp);
			args.Add("memberIds", memberIds);
			args.Add("memberExperiences", memberExperiences);
			args.Add("summonId", summonId);

			api_.add(kName, "setDeck", args);
		}

		public void setLeader(int leaderId, long leaderExperience, int weaponId, long weaponExperience,
			int subWeaponId, long subWeaponExperience, int attack, int hp)
		{
			api_.add(kName, "setLeader", leaderOf(leaderId, leaderExperience, weaponId, weaponExperience, subWeaponId, subWeaponExperience, attack, hp));
		}

		public void setSummon(int summonId)
		{
			api_.add(kName, "setSummon", new Dictionary<string, object> { { "summonId", summonId } });
		}

		private static Dictionary<string, object> leaderOf(int leaderId, long leaderExperience, int weaponId, long weaponExperience,
			int subWeaponId, long subWeaponExperience, int attack, int hp)
		{
			return new Dictionary<string, object> {
				{ "leaderId", leaderId },
				{ "leaderExperience", leaderExperience },
				{ "weaponId", weaponId },
				{ "weaponExperience", weaponExperience },
				{ "subWeaponId", subWeaponId },
				{ "subWeaponExperience", subWeaponExperience },
				{ "attack", attack },
				{ "hp", hp },
			};
		}
	}
}
