/*
 * Runs the persistent header UI: player name, money, crystals, rank, experience and AP, plus
 * buttons that change scene and two looping BGM tracks. The static show, hide and forceHide find
 * the single instance through SceneBase. show loads the scene additively the first time and
 * afterwards just reactivates it. onStart fills every display once from PlayerParam and SaveData,
 * and onUpdate refreshes the AP numbers and gauges each frame. Button handlers do nothing until
 * onStart finishes, or while setEnableButton(false) is in effect.
 */
using UnityEngine;
using System.Collections;

using game.common;
using game.save;
using game.common.ngui;
using game.common.delivery;
using game.data;

namespace game
{
	namespace scene
	{
		namespace main
		{
			public class UiResidentScene : SceneBase<UiResidentScene>
			{
				public const string kBGMCoach = "coach";
				public const string kBGMShrine = "shrine";

				/// <summary>
				/// Scene name that show loads when no instance exists yet.
				/// </summary>
				public static readonly game.common.SceneName moniker = "ui_resident";

				// ユーザネーム
				[SerializeField]
				UILabel userName_ = null;
				
				// マネー数
				[SerializeField]
				SystemFontNumber moneyNumber_ = null;

				// クリスタル数
				[SerializeField]
				SystemFontNumber itemNumber_ = null;

				// ランク
				[SerializeField]
				SystemFontNumber rankNumber_ = null;

				// 経験値左値
				[SerializeField]
				SystemFontNumber leftExperienceNumber_ = null;

				// 経験値右値
				[SerializeField]
				SystemFontNumber rightExperienceNumber_ = null;

				// AP左値
				[SerializeField]
				SystemFontNumber leftApNumber_ = null;

				// AP右値
				[SerializeField]
				SystemFontNumber rightApNumber_ = null;

				// 独自仕様 が決まったので修正
				[SerializeField]
				UI2DSprite		expGaugeSprite_ = null;
				/// <summary>
				/// Built in onStart from the serialized sprite's width; onUpdate skips both gauges
				/// while they are still null.
				/// </summary>
				Gauge			expGauge_		= null;

				[SerializeField]
				UI2DSprite		apGaugeSprite_	= null;
				Gauge			apGauge_		= null;
				
				// Root プレイヤー位置の上部 / 下部
				[SerializeField]
				GameObject upper_ = null;
				
				[SerializeField]
				GameObject lower_ = null;

				// ボタン
				bool enableButton_ = false;
				/// <summary>
				/// BGM port currently chosen: -1 for none, 0 for the periphery track, 1 for the
				/// coach track. The play methods compare against it so that repeated calls do not
				/// restart the track.
				/// </summary>
				int port_ = -1;

				public static bool isValid(){
					return (SceneBase<UiResidentScene>.instance() != null);
				}
				
				// 表示
				public static void show(){
					if( SceneBase<UiResidentScene>.instance() == null ){
						Application.LoadLevelAdditive(moniker.name);
					}
					else{
						SceneBase<UiResidentScene>.instance().activate();
					}
				}
				
				// 非表示
				public static void hide(bool isPortClear = false){
					// Does nothing when the scene is not loaded. Clearing the port lets the next
					// play call start its track again, even if that track was the last one played.
					if( SceneBase<UiResidentScene>.instance() != null ){
						SceneBase<UiResidentScene>.instance().deactivate();
						if(isPortClear){
							SceneBase<UiResidentScene>.instance().portClear();
						}
					}
				}

				public void portClear(){
					port_ = -1;
				}
				
				// 非表示
				public static void forceHide(){
					if( SceneBase<UiResidentScene>.instance() != null ){
						SceneBase<UiResidentScene>.instance().uiHide();
					}
				}

				/// <summary>
				/// Fades the panel over 0.4 seconds, recomputing alpha each frame from the eased
				/// remaining time. It then restores alpha to 1 before deactivating, so a later
				/// activate shows the panel fully opaque.
				/// </summary>
				public System.Collections.IEnumerator uiFadeOut(){
					UIPanel panel = ngui.GetComponent<UIPanel>();
					panel.alpha = 0.0f;

					const float kTime = 0.4f;

					float time = kTime;
					while (time > 0.0f){
						
						float t = game.util.Easing.ease(game.util.Easing.time(time, kTime), 0.0f, 1.0f);

						panel.alpha = 1.0f - t;
						
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}

					panel.alpha = 1.0f;
					ngui.gameObject.SetActive(false);
				}

				public bool isShow()
				{
					return gameObject.activeInHierarchy;
				}
				
				// 表示
				public void activate()
				{
					endTransition();		

					showLow();
					ngui.gameObject.SetActive(true);
				}

				// 非表示
				public void uiHide()
				{			
					ngui.gameObject.SetActive(false);
				}
				
				// 非表示
				public void deactivate()
				{			
					StartCoroutine(uiFadeOut());
				}

				// 非表示 下のレイヤー
				public void hideLow()
				{			
					lower_.SetActive(false);
				}

				// 表示 下のレイヤー
				public void showLow()
				{			
					lower_.SetActive(true);
				}
				
				protected override bool isRequireResident
				{
					get { return false; }
				}
				
				protected override void onStart(game.common.delivery.Parcels parcels)
				{
					ISingleton<game.common.scene.SceneDestroyer>.instance().unregister(this);
					
					userName_.text = game.data.PlayerParam.instance().GetName();
					moneyNumber_.setValueImmidiate(game.data.PlayerParam.instance().GetMoney());
					
					itemNumber_.setValueImmidiate(0);
					
					int rank = game.data.PlayerParam.instance().level.level;
					rankNumber_.setValueImmidiate(rank);

					// Experience is shown relative to the current rank. Example: if rank 5 starts
					// at 1000 total and rank 6 at 1500, with 1200 earned, the labels show 200 and
					// 500 and the gauge fills to 0.4.
					long leftLv = game.data.PlayerParam.instance().level.calculateLevelToExperience(rank);
					long rightLv = game.data.PlayerParam.instance().level.calculateLevelToExperience(rank + 1);
					long currentLv = game.data.PlayerParam.instance().level.totalExperience;
					
					leftExperienceNumber_.setValueImmidiate(currentLv - leftLv);
					rightExperienceNumber_.setValueImmidiate(rightLv - leftLv);

					leftApNumber_.setValueImmidiate(game.data.PlayerParam.instance().nowAP);
					rightApNumber_.setValueImmidiate(game.data.PlayerParam.instance().maxAP); 

					expGauge_ = new Gauge(expGaugeSprite_,expGaugeSprite_.width,40.0f,40.0f,false,false);
					apGauge_  = new Gauge(apGaugeSprite_, apGaugeSprite_.width, 4.0f,40.0f,false,false);

					expGauge_.setRateInstantly((float)(currentLv - leftLv) / (float)(rightLv - leftLv));
					apGauge_.setRateInstantly((float)game.data.PlayerParam.instance().nowAP / (float)game.data.PlayerParam.instance().maxAP);

					// Overwrites the zero placed earlier with the saved crystal total.
					updateCrystal();

					// Set last so the button handlers stay inert until every display has been
					// filled.
					enableButton_ = true;
				}

				public void updateCrystal(){
					itemNumber_.setValueImmidiate(ISingleton<SaveData>.instance().totalCrystal);
				}

				protected override void onUpdate()
				{	
					int currentAp = game.data.PlayerParam.instance().nowAP;
					int maxAp = game.data.PlayerParam.instance().maxAP;
					leftApNumber_.setValueImmidiate(currentAp);
					rightApNumber_.setValueImmidiate(maxAp);  
					
					if (apGauge_ != null)
					{
						// Calls setRate and then update each frame, whereas onStart placed both
						// gauges with setRateInstantly.
						apGauge_.setRate((float)currentAp / (float)maxAp);
						apGauge_.update();
					}

					if (expGauge_ != null)
					{
						expGauge_.update();
					}
				}
				
				protected override void onLeave()
				{
				}
						
				/// <summary>
				/// ユーザ名を再描画する
				/// 画面遷移を伴わない場合に利用する
				/// </summary>
				public void updateUserName(){
					userName_.text = PlayerParam.instance().GetName();
				}
				
				/// <summary>
				/// マネー数を再描画する
				/// 画面遷移を伴わない場合に利用する
				/// </summary>
				public void updateMoneyNum(){
					moneyNumber_.setValueImmidiate(game.data.PlayerParam.instance().GetMoney());
				}

				/// <summary>
				/// ショップボタンを押した時の処理
				/// </summary>
				public void onBuyItemButtonPushed()
				{
					if (enableButton_) {
						changeScene (game.scene.shop.ShopTop.moniker, true);
					}
				}

				
				/// <summary>
				/// マイページボタンを押した時の処理
				/// </summary>
				public void onMyPagePushed()
				{
					if (enableButton_) {
						changeScene (game.scene.mainmenu.MainScene2.moniker, true);
					}
				}
				
				/// <summary>
				/// クエストボタンを押した時の処理
				/// </summary>
				public void onQuestPushed()
				{		
					if (enableButton_)
					{
						changeScene (game.scene.map.UiMapArea.moniker, true);
					}
				}
				
				/// <summary>
				/// ガチャボタンを押した時の処理
				/// </summary>
				public void onGachaPushed()
				{
					if (enableButton_)
					{
						// When owned dolls are at or over the holding limit, a dialog opens
						// instead of the gacha scene.
						int num = PlayerParam.instance().GetDolls().Count;
						int maxNum = PlayerParam.instance().getHaveMaxDoll();
						if(num >= maxNum){							
							openUnitDialog();
						}
						else{							
							changeScene (game.scene.gacha.UiGachaTopScene.moniker, true);
						}
					}
				}

				/// <summary>
				/// ショップボタンを押した時の処理
				/// </summary>
				public void onShopPushed()
				{
					if (enableButton_)
					{
						changeScene (game.scene.shop.ShopTop.moniker, true);
					}
				}
				
				/// <summary>
				/// コーチボタンを押した時の処理
				/// </summary>
				public void onCoachPushed()
				{		
					if (enableButton_)
					{
						changeScene (game.scene.coach.CoachTop.moniker, true);
					}
				}
				
				/// <summary>
				/// メニューボタンを押した時の処理
				/// </summary>
				public void onMenuPushed()
				{		
					if (enableButton_)
					{
						changeScene (game.scene.menu.UiMenuTopScene.moniker, true);
					}
				}			

				/// <summary>
				/// Crossfades to basha_loop.akb and applies the saved BGM volume on port 1. The
				/// saved setting is divided by 5, so setting 5 gives 1.0 and setting 3 gives 0.6.
				/// </summary>
				public void playCoachBGM(){
					if(port_ != 1){						
						port_ = 1;
						daltalor.SDSoundManager.PlayingParameter prm = new daltalor.SDSoundManager.PlayingParameter();
						prm.setPriority(100);
						byte[] bytes = ISingleton<ExternalResources>.instance().load("basha_loop.akb");
						sound_.crossFadeBGM(bytes, 0, 1, 500, prm, false);
						bytes = null;

						float volume = (float)ISingleton<SaveData>.instance().bgm/5.0f;
						sound_.setBGMVolume(1, volume, 0);
					}
				}

				/// <summary>
				/// Mirrors playCoachBGM: it loads mypage_loop.akb, crossfades with the port
				/// arguments reversed and sets the volume on port 0.
				/// </summary>
				public void playPeripheryBGM(){
					if(port_ != 0){						
						port_ = 0;
						daltalor.SDSoundManager.PlayingParameter prm = new daltalor.SDSoundManager.PlayingParameter();
						prm.setPriority(100);
						byte[] bytes = ISingleton<ExternalResources>.instance().load("mypage_loop.akb");
						sound_.crossFadeBGM(bytes, 1, 0, 500, prm, false);
						bytes = null;

						float volume = (float)ISingleton<SaveData>.instance().bgm/5.0f;
						sound_.setBGMVolume(0, volume, 0);
					}
				}
				
				public void setBgmVolume(float scale){					
					// Scales the saved volume for whichever port port_ names; with setting 4 and
					// scale 0.5, the volume is 0.4.
					float volume = (float)ISingleton<SaveData>.instance().bgm/5.0f * scale;
					sound_.setBGMVolume(port_, volume, 0);
				}

				/// <summary>
				/// Lets other screens block or re-allow every scene-change button handler above.
				/// </summary>
				public void setEnableButton(bool enable)
				{
					enableButton_ = enable;
				}
			}
		}
	}
}
