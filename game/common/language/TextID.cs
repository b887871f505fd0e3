using UnityEngine;

namespace game.common.language
{
	/// <summary>
	/// 確定のID
	/// </summary>
	public class TextID
	{
		/// <summary>
		/// OK
		/// </summary>
		public const int kOK = 0;

		/// <summary>
		/// キャンセル
		/// </summary>
		public const int kCancel = 1;

		/// <summary>
		/// 閉じる
		/// </summary>
		public const int kClose = 2;

		/// <summary>
		/// 確認
		/// </summary>
		public const int kConfirm = 3;

		/// <summary>
		/// スタジオモードスキップ確認タイトル
		/// </summary>
		public const int kStudioSkipConfirmTitle = 4;

		/// <summary>
		/// スタジオモードスキップ確認文面
		/// </summary>
		public const int kStudioSkipConfirmText = 5;

		/// <summary>
		/// スタジオモードスキップ通知文面
		/// </summary>
		public const int kStudioSkipNotifyText = 6;

		/// <summary>
		/// エラー！
		/// </summary>
		public const int kError = 7;

		/// <summary>
		/// お使いの端末がインターネットに接続されていません。
		/// </summary>
		public const int kConnectionError = 8;

		/// <summary>
		/// 選択したカジャンバーは武器を装備できません。
		/// </summary>
		public const int kEquipWeaponDontHaveError = 9;

		/// <summary>
		/// APが足りません。
		/// </summary>
		public const int kNotEnoughAP = 10;

		/// <summary>
		/// APを7AP回復しました。
		/// </summary>
		public const int kRecoveredAP = 11;

		/// <summary>
		/// APが足りないのと30分回復していません
		/// \nボットAPを7AP回復させますか？
		/// </summary>
		public const int kNotEnoughAPAndRecover = 12;

		/// <summary>
		/// はい
		/// </summary>
		public const int kYes = 13;

		/// <summary>
		/// いいえ
		/// </summary>
		public const int kNo = 14;
	}
}
