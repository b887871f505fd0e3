/*
 * Runs a scene where the player types a code and redeems it. OK sends the field's text to the
 * server through a Present request and shows a connecting overlay. On success it opens a
 * one-button dialog; on failure it shows an error dialog with a mapped message. isConnecting_
 * blocks OK and Back during a request, and the field drops line breaks and half- and full-width
 * spaces as the player types or submits.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.common.signal;
using game.scene.loading;
using game.dialog;
using game.common.language;
using game.net;
using game.net.api;

namespace game
{
  namespace scene
  {
    namespace menu
    {
      public class UiCodeInput : SceneBase<UiCodeInput>
      {
        public static readonly SceneName moniker = "ui_code_input";
        protected override bool isRequireResident
        {
          get { return true; }
        }
        
        [SerializeField] private UIInput textField_;
        
        // 通信中か
        private bool isConnecting_ = false;
        
        protected override void onStart(Parcels parcels)
        {
          init();
        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }
        
        public void onOKButtonPressed()
        {
          if(!isConnecting_) {
            // Reads the label's displayed text rather than textField_.value.
            string input = textField_.label.text;
            
            // コード入力
            setupConnectInputCode(input);
          }
        }
        
        public void onBackButtonPressed()
        {
          if(!isConnecting_) {
            // メニューへ戻る
            changeScene(UiMenuTopScene.moniker, false);
          }
        }
        
        private void init()
        {
          // Writing the cleaned string back into value keeps the field free of whitespace: "AB
          // 12\n" becomes "AB12".
          EventDelegate change = new EventDelegate(() => {
            string str_ = textField_.value;
            str_ = str_.Replace("\n", string.Empty);
            str_ = str_.Replace(" ", string.Empty);
            str_ = str_.Replace("　", string.Empty);
            textField_.value = str_;
          });
        
          textField_.onChange.Add(change);
          textField_.onSubmit.Add(change);
          
          // 初期化して文字が残らないようにする
          textField_.value = string.Empty;
          // An empty savedAs keeps NGUI from storing the text in PlayerPrefs and restoring it on
          // the next visit.
          textField_.savedAs = string.Empty;
        }
        
        private void setupConnectInputCode(string input)
        {
          // 1フレーム受付
          StartCoroutine(waitSignal(new FrameSignal(1), () => {  
            // 通信中にする
            Loading.showConnecting();
            // The flag is raised only inside this callback, after the one-frame wait. Both exit
            // paths below lower it after the load-level wait and after the overlay is destroyed.
            isConnecting_ = true;
            
            connectInputCode(input, () => {
              // 通信結果
              resultInputCode(() => {
                // ロードシーンを消去
                StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                  // 通信を消す
                  Loading.destroy();
                  isConnecting_ = false;
                  
                  // The dialog's title, text and button label are set in the open callback; title
                  // and button come from Language entries 3 and 2.
                  openDialog(OneButtonDialog.moniker, () => {
                    string text = "特典プレゼントを\n配信しました。\n\nメッセージボックスから\n確認してください。";
              
                    var dialog = OneButtonDialog.instance();
                    dialog.setTitle(Language.text(3));
                    dialog.setText(text);
                    dialog.setOKButtonLabel(Language.text(2));
                  });
                }));
              });
            }, (string error) => {
              // ロードシーンを消去
              StartCoroutine(waitSignal(new WaitLoadLevelSignal(), () => {
                // 通信を消す
                Loading.destroy();
                isConnecting_ = false;
                
                openConnectErrorDialog(error);
              }));
            });
          }));
        }
        
        private void connectInputCode(string input, Action resultFunc, Action<string> errorFunc)
        {
          var api = new WebAPI();
          var app = new Present(api);
          app.inputCode(input);
          // The success callback ignores code, result and raw, so any success response counts as
          // redeemed.
          api.connect (Constant.Net.kAPIURL, null, (int code, Dictionary<string, object> result, byte[] raw) => {
            if(resultFunc != null)
              resultFunc();
            
          }, (code, error, result) => {
            string errorString = string.Empty;
            
            // 既定値に該当エラーがあるならばそれを表示。そうでなければ接続エラーを返す。
            if(Present.getErrorData.ContainsKey(code)) {
              errorString = Present.getErrorData[code];
            } else {
              errorString = Language.text(8);
            }
            
            if(errorFunc != null)
              errorFunc(errorString);
          });
        }
        
        private void resultInputCode(Action finishFunc)
        {
          // 終了処理呼び出し
          if(finishFunc != null)
            finishFunc();
        }
      }
    }
  }
}
