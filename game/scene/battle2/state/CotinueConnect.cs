/*
 * After 0.5 seconds, this sends a continue request for the active quest. On code 200 it stores the
 * returned crystal counts in save data and switches to PlayerResurrection. Any other code, or a
 * failed connection, shows a one-button dialog whose OK button retries after 0.1 seconds, as often
 * as needed. The connecting indicator is shown at each attempt and destroyed on each outcome.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using game.save;
/**
コンテニューの通信
 */

using game.common;
using game.common.language;
using game.scene.loading;
using game.net;


using game.dialog;

using lib.input;

namespace game.scene.battle2.state{

  public class CotinueConnect : State {
    public CotinueConnect(Battle system) : base(system) {
    }

    protected override void onStart() {
      system.StartCoroutine(wait());
    }
    
    protected override void onUpdate() {
    }
    
    protected override void onExit() {
    }
    
    void beginConnect() {
      Loading.showConnecting();
      var webApi = new WebAPI();

      var questAPI = new game.net.api.Quest(webApi);
      var activeQuest = game.data.PlayerParam.instance().activeQuest;
      // The request is set up on questAPI before connect is called on the same WebAPI instance,
      // which is the one that sends it.
      questAPI.continueQuest(activeQuest);
      
      webApi.connect(Constant.Net.kAPIURL, null,
        onConnectionSuccessed,
        onConnectionFailed);
    }
    
    void onConnectionSuccessed(int code, Dictionary<string, object> result, byte[] raw) {
      Loading.destroy();
      if (code == 200) {
        // apiOf narrows the result to the Quest/continueQuest section. The direct casts need "c"
        // and "fc" to be present as boxed ints.
        result = WebAPI.apiOf(result, "Quest", "continueQuest");
        int crystal = (int)result["c"];
        int freeCrystal = (int)result["fc"];
        
        SaveData.instance().crystal = crystal;
        SaveData.instance().freeCrystal = freeCrystal;
        SaveData.instance().save();
        //プレイヤーの体力回復を繋げればOK
        
        system.changeState(new PlayerResurrection(system));
      }
      else {
        notifyError();
      }
    }
    
    void onConnectionFailed(int code, string error, Dictionary<string, object> result) {
      notifyError();
    }
    
    void notifyError() {
      Loading.destroy();
      // The dialog is configured inside the open callback. It has no cancel path, so the only way
      // out of a failure is another attempt.
      system.openDialog(OneButtonDialogS.moniker, delegate() {
        OneButtonDialogS dialog = OneButtonDialogS.instance();
        
        dialog.setDepth(1);
        dialog.setTitle(Language.text(7));//タイトル
        dialog.setText(Language.text(8));//ほんぶんを
        dialog.setOKButtonLabel(Language.text(2));
        
        // Each failure opens a dialog and attaches a fresh OK handler that starts the reconnect
        // coroutine.
        dialog.onOK += delegate(MonoBehaviour button) {
          system.StartCoroutine(reconnect());
        };
      });
    }
    
    public IEnumerator wait() {
      yield return new WaitForSeconds(0.5f);
      beginConnect();
    }
    
    public IEnumerator reconnect() {
      yield return new WaitForSeconds(0.1f);
      beginConnect();
    }
  }

}
