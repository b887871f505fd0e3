using UnityEngine;
using game.common;
using game.common.delivery;
using game.common.scene;
using game.data;

namespace game.dialog
{
	/// <summary>
	/// ランクアップダイアログ.
	/// Shows each value before the rank up next to the player's current value.
	/// </summary>
	public class RankUpDialog : Dialog<RankUpDialog>
	{
		public static readonly SceneName moniker = "dialog_rank_up";


		[SerializeField] private UILabel rankBefore_;
		[SerializeField] private UILabel rankAfter_;
		[SerializeField] private UILabel apBefore_;
		[SerializeField] private UILabel apAfter_;
		[SerializeField] private UILabel dollBefore_;
		[SerializeField] private UILabel dollAfter_;
		[SerializeField] private UILabel weaponBefore_;
		[SerializeField] private UILabel weaponAfter_;
		[SerializeField] private UILabel friendBefore_;
		[SerializeField] private UILabel friendAfter_;


		protected override void onSetup(Parcels parcels)
		{
		}


		/// <summary>
		/// カメラの depth を指定する.
		/// </summary>
		/// <param name="depth">Depth.</param>
		public void setDepth(int depth)
		{
			new DialogDepthSetter().setup(ngui, depth);
		}


		/// <summary>
		/// The arguments are the values before the rank up; the values after are read from
		/// PlayerParam, which already holds the new rank.
		/// </summary>
		public void play(int rank, int maxAP, int maxDoll, int maxWeapon, int maxFriend)
		{
			PlayerParam player = PlayerParam.instance();

			rankBefore_.text = rank.ToString();
			rankAfter_.text = player.level.level.ToString();
			apBefore_.text = maxAP.ToString();
			apAfter_.text = player.maxAP.ToString();
			dollBefore_.text = maxDoll.ToString();
			dollAfter_.text = player.getHaveMaxDoll().ToString();
			weaponBefore_.text = maxWeapon.ToString();
			weaponAfter_.text = player.getHaveMaxWeapon().ToString();
			friendBefore_.text = maxFriend.ToString();
			friendAfter_.text = player.getHaveMaxFriend().ToString();
		}
	}
}
