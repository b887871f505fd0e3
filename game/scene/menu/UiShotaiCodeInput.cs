/*
 * Lets the player enter someone else's invite code once, and shows the player's own code for
 * copying and sharing. init fills both UIInput fields from SaveData. It also hooks delegates that
 * keep the copy field fixed and either lock or clean the input field. onOKButtonPressed sends the
 * code through setupConnectInputCode, which waits a frame, shows the connecting overlay and calls
 * connectInputCode; on success or a 409 reply, that method records the code in SaveData.
 * isConnecting_ is raised while a request is in flight and cleared on both outcomes, and every
 * button handler returns early while it is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using game.common;
using game.common.delivery;
using game.data;
using game.net;
using game.net.api;
using game.dialog;
using game.scene.loading;
using game.save;

namespace game.scene.menu
{
    public class UiShotaiCodeInput : SceneBase<UiShotaiCodeInput>
    {
        #region inherited scene
        public static readonly SceneName moniker = (SceneName)"ui_shotaicode_input";
        #endregion
        #region constructor
        #endregion
        //! インスタンスに付与される情報
        #region public member variables
        private bool isConnecting_;
        [SerializeField] private UIInput copyField_ = null;
        [SerializeField] private UIInput inputField_ = null;
        #endregion
        #region property
        protected override bool isRequireResident { get { return true; } }
        #endregion
        //! パブリックメソッド

        //! protectedメソッド
        #region Scene
        protected override void onStart( game.common.delivery.Parcels parcels )
        {
            this.init();
        }

        protected override void onUpdate()
        {
        }

        protected override void onLeave()
        {
        }
        #endregion
        #region Event

        //! OKボタンが押された
        public void onOKButtonPressed()
        {
            if( this.isConnecting_ == true ) { return; }

            // A non-empty inputedInviteCode means a code was accepted before, either saved on
            // success or taken from a 409 reply. In that case the press only opens an error dialog
            // and never reaches the server.
            if( string.IsNullOrEmpty( ISingleton<SaveData>.instance().inputedInviteCode ) == true )
            {
                // Takes the text shown by the field's label, not inputField_.value.
                string value = this.inputField_.label.text;

                this.setupConnectInputCode( value );
            }
            else
            {
                this.openDialog( OneButtonDialogS.moniker, () => {
                    string text = "既に招待コードは入力済みです。";

                    OneButtonDialogS dialog = OneButtonDialogS.instance();
                    dialog.setTitle( common.language.Language.text( (int)common.language.CommonText.kDIALOG_TITLE_ERROR ) );
                    dialog.setText( text );
                    dialog.setOKButtonLabel( common.language.Language.text( (int)common.language.CommonText.kDIALOG_BUTTON_CLOSE ) );
                } );
            }
        }

        //! 戻るボタンが押された
        public void onBackButtonPressed()
        {
            if( this.isConnecting_ == true ) { return; }

            this.changeScene( UiMenuTopScene.moniker, false );
        }

        //! CopyFieldが押された
        public void onCodeCopyPressed()
        {
            if( this.isConnecting_ == true ) { return; }
        }

        private string shareText
        {
            get
            {
                // The message carries the player's own code from SaveData.unique plus a link. It
                // is escaped with Uri.EscapeUriString so the share handlers below can append it to
                // their share URLs.
                return System.Uri.EscapeUriString( "みんなもアル巫女！\n招待コードは「" + ISingleton<save.SaveData>.instance().unique + "」\n\n" + "http://www.app.example/" );
            }
        }

        //! シェアボタンが押された
        public void onSnsTwitterPressed()
        {
            if( this.isConnecting_ == true ) { return; }

            Debug.Log( "onSnsTwitterPressed" );

            // Each share handler opens an external share page through Application.OpenURL with
            // shareText appended.
            Application.OpenURL( "http://twitter.com/?status="+shareText );
        }

        //! シェアボタンが押された
        public void onSnsFacebookPressed()
        {
            if( this.isConnecting_ == true ) { return; }

            Debug.Log( "onSnsFacebookPressed" );

            string text = ISingleton<save.SaveData>.instance().unique;

            Application.OpenURL( "http://www.facebook.com/share.php?u=" + shareText );
        }

        //! シェアボタンが押された
        public void onSnsLinePressed()
        {
            if( this.isConnecting_ == true ) { return; }

            Debug.Log( "onSnsLinePressed" );

            string text = ISingleton<save.SaveData>.instance().unique;

            Application.OpenURL( "http://line.naver.jp/R/msg/text/?" + shareText );
        }
        #endregion

        //! privateメソッド
        private void init()
        {
            // unique
            EventDelegate codeCopyDelegate = new EventDelegate( () => {
                // Any edit or submit in the copy field is undone at once by restoring the player's
                // code, so the field only displays the code for selection.
                this.copyField_.value = ISingleton<save.SaveData>.instance().unique;
            } );
            this.copyField_.onChange.Add( codeCopyDelegate );
            this.copyField_.onSubmit.Add( codeCopyDelegate );
            // Both fields cap input at 9 characters.
            this.copyField_.characterLimit = 9;
            this.copyField_.value = ISingleton<save.SaveData>.instance().unique;
            this.copyField_.savedAs = ISingleton<save.SaveData>.instance().unique;

            //! 入力した招待コード
            string inputed = null;

            // When a code was accepted earlier, it is shown and captured in inputed, which the
            // delegate below uses to lock the field.
            if( String.IsNullOrEmpty( ISingleton<save.SaveData>.instance().inputedInviteCode ) == false )
            {
                this.inputField_.value = ISingleton<save.SaveData>.instance().inputedInviteCode;

                inputed = this.inputField_.value;
            }
            else
            {
                this.inputField_.value = string.Empty;
            }

            EventDelegate inviteCodeDelegate = new EventDelegate( () => {
                // With a stored code, every change is reverted to it, so the input cannot be
                // edited.
                if( inputed != null )
                {
                    this.inputField_.value = inputed;
                    return;
                }
                // Otherwise strips newlines, ASCII spaces and full-width (U+3000) spaces; for
                // example, a pasted "AB 12\n34" becomes "AB1234".
                string replaced = this.inputField_.value;
                replaced = replaced.Replace( "\n", string.Empty );
                replaced = replaced.Replace( " ", string.Empty );
                replaced = replaced.Replace( "　", string.Empty );
                this.inputField_.value = replaced;
            } );
            this.inputField_.onChange.Add( inviteCodeDelegate );
            this.inputField_.onSubmit.Add( inviteCodeDelegate );
            this.inputField_.characterLimit = 9;
            this.inputField_.savedAs = string.Empty;
        }

        //! 招待コードの認証
        private void setupConnectInputCode( string input )
        {
            // FrameSignal(1) defers the whole request by one frame, and only then do the overlay
            // appear and isConnecting_ get raised.
            this.StartCoroutine( this.waitSignal( new common.signal.FrameSignal( 1 ), () => {
                Loading.showConnecting();
                this.isConnecting_ = true;

                this.connectInputCode( input, () => {
                    // 結果
                    this.resultInputCode( () => {
                        // Both outcomes wait on WaitLoadLevelSignal before removing the overlay,
                        // clearing isConnecting_ and opening a dialog.
                        this.StartCoroutine( this.waitSignal( new common.signal.WaitLoadLevelSignal(), () => {
                            Loading.destroy();
                            this.isConnecting_ = false;
                            this.openDialog( OneButtonDialog.moniker, () => {
                                string text = "招待プレゼントを\n配信しました。\n\nメッセージボックスから\n確認してください。";

                                OneButtonDialog dialog = OneButtonDialog.instance();
                                dialog.setTitle( common.language.Language.text( (int)common.language.CommonText.kDIALOG_TITLE_NOTICE ) );
                                dialog.setText( text );
                                dialog.setOKButtonLabel( common.language.Language.text( (int)common.language.CommonText.kDIALOG_BUTTON_CLOSE ) );
                            } );
                        } ) );
                    } );
                }, ( string error ) => {
                    this.StartCoroutine( this.waitSignal( new common.signal.WaitLoadLevelSignal(), () => {
                        Loading.destroy();
                        this.isConnecting_ = false;
                        // error is the message chosen by connectInputCode's failure handler.
                        this.openConnectErrorDialog( error, null );
                    } ) );
                } );
            } ) );
        }

        void connectInputCode( string input, System.Action resultFunc, System.Action<string> errorFunc )
        {
            // Each call builds its own WebAPI; api.inputCode queues the Friend request on it, and
            // connect sends it to Constant.Net.kAPIURL.
            WebAPI webAPI = new game.net.WebAPI();

            game.net.api.Friend api = new game.net.api.Friend( webAPI );

            api.inputCode( input );

            webAPI.connect( Constant.Net.kAPIURL, null,
            // success
            ( int code, Dictionary<string,System.Object> result, byte[] raw ) =>
            {
                // サーバーから
                if( resultFunc != null ) {
                    // The code is stored and saved only when resultFunc is non-null, before the
                    // callback runs, so the OK handler refuses any later attempt.
                    ISingleton<save.SaveData>.instance().inputedInviteCode = input;
                    ISingleton<save.SaveData>.instance().save();

                    resultFunc();
                }
            },
            // failure
            ( int code, string error, Dictionary<string,System.Object> result ) =>
            {
                // func collects the user-facing message. errorFunc is then called without a null
                // check, so callers must always pass one.
                string func = string.Empty;

                Debug.Log( ( code + "/" + error + "/" + ( result != null ? WebAPI.dump( result ) : "null" ) ) );
                // 409 means the server already holds an invite code for this player. If the reply
                // carries that code under Friend/inputInviteCode "u", it is saved locally, so the
                // next OK press shows the already-entered dialog and the next init locks the
                // field.
                if( code == 409 )
                { // 既に使用している招待コード
                    func = "既に招待コードは入力済みです。";

                    object value;
                    if( result != null && WebAPI.apiOf( result, "Friend", "inputInviteCode" ).TryGetValue( "u", out value ) == true )
                    {
                        ISingleton<save.SaveData>.instance().inputedInviteCode = (string)value;
                        ISingleton<save.SaveData>.instance().save();
                    }
                }
                else if( Friend.getErrorData.ContainsKey( code ) == true )
                {
                    // Codes found in Friend.getErrorData use its message; any other code falls
                    // back to the generic network error text.
                    func = Friend.getErrorData[code];
                }
                else
                {
                    func = common.language.Language.text( (int)common.language.CommonText.kCOMMON_ERROR_API_NETWORK_ERROR );
                }

                // エラーを通知
                errorFunc( func );
            } );
        }

        //! 招待コード
        void resultInputCode( System.Action finishFunc )
        {
            // Runs finishFunc synchronously when it is non-null and does nothing else.
            if( finishFunc != null ) {
                finishFunc();
            }
        }
    }
}
