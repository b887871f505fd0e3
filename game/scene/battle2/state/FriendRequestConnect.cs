/*
 * Sends a friend request for the active friend and reports the outcome in a one-button dialog. On
 * success, or on one of five recognised error codes, pressing OK moves to ClearResultEnd. Any
 * other failure shows a generic error, and pressing OK retries the whole request half a second
 * later. The connecting indicator is shown before each attempt and hidden in both callbacks.
 */
using game.common.language;

namespace game.scene.battle2.state {
	public class FriendRequestConnect : State {
		
		public FriendRequestConnect(Battle system) : base(system) {
		
		}
		
		protected override void onStart() {
			connect();
		}
		
		protected override void onUpdate() {
		}
		
		protected override void onExit() {
		}

		private void connect() {

			game.scene.loading.Loading.showConnecting();
			connectRequest(game.data.PlayerParam.instance().activeFriend.uniqueId);
		}

		private void connectRequest(string id) {

			var webapi = new game.net.WebAPI();
			var status = new game.net.api.Friend(webapi);
			status.request(id);
			// The friend request is set on the API object before connect sends the call, with
			// success and failure routed to the two handlers below.
			webapi.connect(Constant.Net.kAPIURL, null, onConnectionSuccessed, onConnectionFailed);
		}
		
		private void onConnectionSuccessed(int code, System.Collections.Generic.Dictionary<string, object> result, byte[] raw) {
			
			game.scene.loading.Loading.hide();
			system.openDialog(game.dialog.OneButtonDialogS.moniker, () => {

				var dialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
				dialog.setDepth(1);
				dialog.setTitle(Language.text(3));
				// The text uses the active friend's name as it is when the dialog opens.
				dialog.setText(game.data.PlayerParam.instance().activeFriend.name + "さんに\nフレンド申請をしました！");
				dialog.setOKButtonLabel(Language.text(2));
				dialog.onOK += (UnityEngine.MonoBehaviour button) => {
					system.changeState(new ClearResultEnd(system));
					return;
				};
			});
		}
		
		private void onConnectionFailed(int code, string error, System.Collections.Generic.Dictionary<string, object> result) {

			game.scene.loading.Loading.hide();
			UnityEngine.Debug.Log("code:" + code);
			UnityEngine.Debug.Log("error:" + error);

			// For unrecognised codes message stays empty, but those codes take the retry branch
			// and never display it.
			var message = string.Empty;
			if (code == 409) {
				message = "既に申請済みのユーザーです";
			}
			else if (code == 412) {
				message = "フレンド申請数がいっぱいです";
			}
			else if (code == 413) {
				message = "相手のフレンド枠がいっぱいです";
			}
			else if (code == 403) {
				message = "申請に失敗しました\n最新のフレンド情報を確認してください";
			}
			else if (code == 404) {
				message = "該当するユーザー情報がありません";
			}

			// Codes 403, 404, 409, 412 and 413 are final and end on ClearResultEnd; any other
			// code, for example 500, gets the retry dialog.
			if (code == 409 || code == 412 || code == 413 || code == 403 || code == 404) {

				system.openDialog(game.dialog.OneButtonDialogS.moniker, () => {
				
					var dialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
					dialog.setDepth(1);
					dialog.setTitle(Language.text(3));
					dialog.setText(message);
					dialog.setOKButtonLabel(Language.text(2));
					dialog.onOK += (UnityEngine.MonoBehaviour button) => {
						system.changeState(new ClearResultEnd(system));
						return;
					};
				});
			}
			else {
				system.openDialog(game.dialog.OneButtonDialogS.moniker, () => {
				
					var dialog = game.common.SceneBase<game.dialog.OneButtonDialogS>.instance();
					dialog.setDepth(1);
					dialog.setTitle(Language.text(7));
					dialog.setText(Language.text(8));
					dialog.setOKButtonLabel(Language.text(2));
					dialog.onOK += (UnityEngine.MonoBehaviour button) => {
						system.StartCoroutine(reconnect());
						return;
					};
				});
			}
		}
		
		/// <summary>
		/// The retry restarts from connect, so the indicator is shown again and the friend id is
		/// read again.
		/// </summary>
		private System.Collections.IEnumerator reconnect() {
			yield return new UnityEngine.WaitForSeconds(0.5f);
			connect();
		}
	}
}
