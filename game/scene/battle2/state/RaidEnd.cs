/*
 * Reports the end of a raid battle to the server and picks the next battle state from the reply.
 * After a half-second wait, beginConnect shows the connecting indicator and passes the boss
 * damage, quest experience, total unit experience, main-unit ids, broken parts, part damages and
 * nonce to Raid.exit, then connects. A 200 reply leads to FriendRequest when the active friend is
 * a guest and not an NPC, and to ClearResultEnd otherwise. Any other code opens an error dialog,
 * and a failed connection ends the battle straight back to MainScene2.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using game.common;
using game.net.api;
using game.scene.window;
using game.net;
using game.character;
using game.scene.mainmenu;
using game.scene;

using game.data;

using game.common.language;
using game.scene.loading;


namespace game.scene.battle2.state
{
	public class RaidEnd : State
	{	
		public RaidEnd(Battle system) : base(system){}
		
		protected override void onStart() {
			system.StartCoroutine(wait());
		}

		protected override void onUpdate() {}
		protected override void onExit() {}


		private void beginConnect() {
            Loading.showConnecting();
				
			WebAPI webApi = new WebAPI();
			var raidApi = new Raid(webApi);
            var rd = MasterParam.instance().GetMasterRaidQuestList()[PlayerParam.instance().activeQuest];
			int exp = rd.experience;

			int totalExp = system.totalUnitExp;

			var equip = new List<long>();
			foreach(var p in system.getPlayerCharacters){
				
				var k = p.character.toKajitama();
				// Only main units add their ids to the list sent with the exit call.
				if(!k.isMainUnit){
					continue;
				}
				equip.Add(k.id);
			}
			raidApi.exit(system.raidId, system.raidBossDamage, exp, totalExp, equip, system.breakParts, system.partsDamages, system.nonce);
			webApi.connect(Constant.Net.kAPIURL, null, onConnectionSuccessed, onConnectionFailed);
		}
		
		private void onConnectionSuccessed(int code, Dictionary<string, object> result, byte[] raw){
			
			// The connecting indicator is removed in both callbacks before anything else happens.
			Loading.destroy();
			
			if(code == 200){
				
				var friend = PlayerParam.instance().activeFriend;
				
				if(friend.isGuest && !friend.isNpc){
					system.changeState(new FriendRequest(system));
				}else{
					system.changeState(new ClearResultEnd(system));
				}
			}else{
				notifyError();
			}
		}
		
		private void onConnectionFailed(int code, string error, Dictionary<string, object> result){
			Loading.destroy();
			system.BattleEnd(MainScene2.moniker, null);
		}

        private void notifyError()
        {
			Debug.Log("error");
			// The window is looked up and configured inside the callback passed to openDialog.
			// Closing the window through its callback ends the battle to MainScene2.
			system.openDialog(CommonWindow.moniker, delegate() {
				CommonWindow window = UnityEngine.Object.FindObjectOfType<CommonWindow>();
				window.setCallback(delegate() {
					system.BattleEnd(MainScene2.moniker, null);
				});
				window.setText(Language.text(7), Language.text(8));
			});
		}
		
		public IEnumerator wait(){
			yield return new WaitForSeconds(0.5f);
			beginConnect();
		}
	}
}
