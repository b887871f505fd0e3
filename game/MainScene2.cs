/*
 * Runs the main menu scene. On start it clears some cached textures, loads the background scene
 * additively, fills the badges and the menu wheel, and starts downloading banners. It then runs a
 * chain of server calls: the tutorial anchor or the login bonus, then mission check, friend list,
 * clear status when there are rejects, message list and selected deck id. Each step is deferred
 * one frame and retries through an error dialog. Once the deck id arrives, the party and an enemy
 * are preloaded and slid in, and onUpdate moves the background, units and enemy with a smoothed
 * gyro tilt. isConnecting_ is state shared by the whole chain, and while it is set most input
 * handlers do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.data;
using game.data.friend;
using game.data.message;

using game.net;
using game.net.api;

using game.save;

using game.character;

using game.common;
using game.common.spritestudio;
using game.common.scene;
using game.common.delivery;
using game.common.signal;
using game.common.language;

using game.scene.menu;
using game.scene.gacha;
using game.scene.map;
using game.scene.mission;
using game.scene.login;
using game.scene.loading;

using game.dialog;

using game.util;

namespace game
{
	namespace scene
	{
		namespace mainmenu
		{
			// The scene file's root holds the TouchSystem that SceneBase.touch reads.
			[RequireComponent(typeof(lib.input.TouchSystem))]
			public class MainScene2 : SceneBase<MainScene2>
			{
				/// <summary>
				/// Scene name for this menu. Button handlers send it as the "backSceneName" parcel,
				/// and setupLeaderImage uses it as the key when registering its sprite with
				/// SpriteDestroyer.
				/// </summary>
				public static readonly SceneName moniker = (SceneName)"ui_main";
				/* メニューボタンの位置 */
				[SerializeField] private Vector2[] menuButtonCoords_ = new Vector2[5]{
					new Vector2(806.0f, -77.0f),
					new Vector2(640.0f, -177.0f),
					new Vector2(446.0f, -292.0f),
					new Vector2(250.0f, -397.0f),
					new Vector2(96.0f, -482.0f),
				};
				
				/* 初回起動時のみ */
				private static long firstLogin_ = -1;
				
				/// <summary>
				/// Set while a step of the request chain is in flight. The button, swipe and
				/// banner-scroll handlers return without acting while it is true, and onUpdate
				/// keeps the button guard up until it is cleared.
				/// </summary>
				private bool isConnecting_;
				/// <summary>
				/// Badge root that setupMessageNumBadge shows or hides. The matching *Parent_
				/// object holds the UILabel that displays the unread count.
				/// </summary>
				[SerializeField] private GameObject messageNumBadgeParent_;
				[SerializeField] private GameObject messageNumParent_;
				/// <summary>
				/// Badge root that setupFriendNumBadge shows or hides, based on the number of
				/// pending friend requests; friendNumParent_ holds the count label.
				/// </summary>
				[SerializeField] private GameObject friendNumBadgeParent_;
				[SerializeField] private GameObject friendNumParent_;
				
				/// <summary>
				/// Starts empty. It is set to "Leader " plus the slot 0 name after the deck id
				/// arrives, and onFrontDollButtonPushed swaps it with the chapter title.
				/// </summary>
				[SerializeField] private UILabel leaderName_;
				/// <summary>
				/// Panel that onFrontDollButtonPushed fades in and out. Its active flag and alpha
				/// decide which way the toggle goes.
				/// </summary>
				[SerializeField] private UIPanel frontUnit_;
				/// <summary>
				/// Holds the UI2DSprite that setupLeaderImage fills with the cropped leader art.
				/// </summary>
				[SerializeField] private GameObject leaderImageObj_;
				
				
				/* ユニット */
				[SerializeField] private List<GameObject> unitParents_;
				/// <summary>
				/// Recreated in each preloadParty run. fadeinUnit adds one sprite per non-null
				/// party slot, so the list can hold fewer than five entries.
				/// </summary>
				private List<SsSprite> unitSprites_;
				/* 敵 */
				[SerializeField] private GameObject enemyParent_;
				/// <summary>
				/// Base local positions for the five unit slots. onUpdate adds the parallax offset
				/// to these each frame, so the list needs five entries even when a slot is empty.
				/// </summary>
				[SerializeField] private List<Vector2> unitPositions_;
				/// <summary>
				/// Starts as per-slot perspective scales. fadeinUnit multiplies in the unit's
				/// baseScale and writes the result back here, and onUpdate applies that value each
				/// frame.
				/// </summary>
				[SerializeField] private List<float> unitScales_;
				/// <summary>
				/// Base position of the enemy. preloadParty places the enemy here, and onUpdate
				/// adds the parallax offset to it.
				/// </summary>
				[SerializeField] private Vector2 enemyPosition_;
				/// <summary>
				/// Overwritten in preloadParty with the computed enemy scale, for example 0.5 ×
				/// baseScale for a non-doll enemy. onUpdate reapplies it each frame.
				/// </summary>
				[SerializeField] private float enemyScale_;
				
				/* ジャイロ用 */
				[SerializeField] private Vector2 slope_;
				
				/* コーミングスーン */
				[SerializeField] private List<GameObject> commingSoonParentList_;
				
				/* 中央ボタン */
				[SerializeField] private List<Sprite> centerButtonSpriteList_;
				
				/* バナー */
				[SerializeField] private GameObject bannerPrefab_;
				/// <summary>
				/// Scroll container for the banner strip. It needs a UIScrollView and a UIPanel,
				/// because the warp code moves its position and clipOffset together.
				/// </summary>
				[SerializeField] private GameObject bannerParent_;
				/// <summary>
				/// Template instantiated once per banner sprite, as a page-indicator mark under
				/// markPointParent_.
				/// </summary>
				[SerializeField] private GameObject markPointPrefab_;
				[SerializeField] private GameObject markPointParent_;
				/// <summary>
				/// Its UILabel is overwritten with the fever notice in onStart only when
				/// SaveData.isFever is set.
				/// </summary>
				[SerializeField] private GameObject helpTextParent_;
				/// <summary>
				/// One sprite per entry of bannerDataList_, in the same order. Sprites are appended
				/// as each download finishes.
				/// </summary>
				private List<Sprite> bannerSpriteList_;
				/// <summary>
				/// Banners that pass the scene, platform and time-window filters in
				/// setupBunnerSprite. Their order is the dictionary's key order.
				/// </summary>
				private List<BannerData> bannerDataList_;
				/// <summary>
				/// For N &gt; 1 banners this holds N + 4 objects: two leading dummies, the N real
				/// banners, then two trailing dummies. Real banner k is therefore at k + 2, and
				/// Count - 5 equals N - 1, the last real index.
				/// </summary>
				private List<GameObject> bannerObjList_;
				/// <summary>
				/// One indicator mark per banner sprite, indexed like selectBannerIndex_.
				/// </summary>
				private List<GameObject> markPointList_;
				/// <summary>
				/// Created in setupBunnerObjAll. The drag handlers call its update to centre a
				/// banner object.
				/// </summary>
				private MoveToCenterScroll moveToCenter_;
				/// <summary>
				/// Index of the centred real banner, from 0 to N - 1. Banner taps act only when the
				/// tapped banner's id matches this value.
				/// </summary>
				private int selectBannerIndex_;
				
				/// <summary>
				/// Smoothed tilt that trails slope_. onUpdate moves it by slopeVelocity_ each frame
				/// and snaps it to slope_ when it would pass it.
				/// </summary>
				private Vector2 nowSlope_;
				/// <summary>
				/// Per-frame step of nowSlope_. While the gyro drives it, each component is capped
				/// at ±2.
				/// </summary>
				private Vector2 slopeVelocity_;
				
				/// <summary>
				/// Assigned in onLoadComplete. Until then onUpdate skips moving the background.
				/// </summary>
				private Transform background_;
				/// <summary>
				/// Set after five idle seconds, when the gyro is recalibrated. While set, the
				/// background drifts back and forth on its own until the gyro x reading passes the
				/// threshold.
				/// </summary>
				private bool isSlopeAnimation_;
				/// <summary>
				/// Seconds during which the tilt target stayed within scrollThreshold. Any movement
				/// step resets it to zero.
				/// </summary>
				private float waitTime_;
				
				/* メニューボタン */
				[SerializeField] private UI2DSprite menuButtonLight_;
				/// <summary>
				/// Five wheel slots, with index 2 as the centre. cleanupMenuButtons returns every
				/// button to its home coordinate after each rotation, so only the label sprites
				/// really change.
				/// </summary>
				[SerializeField] private List<UI2DSprite> menuButtons_;
				[SerializeField] private List<UI2DSprite> menuButtonLabels_;
				/// <summary>
				/// Centre label sprites. Only indices 0 and 2 are used, chosen by the parity of
				/// selectedMenuButtonLabel_.
				/// </summary>
				[SerializeField] private List<Sprite> menuButtonLabelCenterSprites_;
				/// <summary>
				/// Side label sprites. The count of this list is the modulus for
				/// selectedMenuButtonLabel_, and only indices 0 and 2 are drawn.
				/// </summary>
				[SerializeField] private List<Sprite> menuButtonLabelSprites_;
				/// <summary>
				/// Wraps modulo menuButtonLabelSprites_.Count. An even value shows sprite 2 and
				/// runs the quest action on a centre tap; an odd value shows sprite 0 and runs the
				/// event action.
				/// </summary>
				private int selectedMenuButtonLabel_; /* 0で大イベント、1でコロシアム、2でクエスト、3でレイド */
				/// <summary>
				/// Four actions, in the order event, colosseum, quest, raid. onMenuButtonPushed
				/// reaches only indices 0 and 2.
				/// </summary>
				private List<System.Action> menuBehaviours_;
				/// <summary>
				/// Created in preloadParty. onLeave unloads its wait motion only if it was created.
				/// </summary>
				private Enemy mainEnemy_;
				/// <summary>
				/// Set for the 0.3 s length of a wheel rotation so that a second rotation cannot
				/// start while one is running.
				/// </summary>
				private bool isMovingButton_;
				
				/// <summary>
				/// Loading indicator shown while banners download. It is hidden when all downloads
				/// finish or when there are no banners.
				/// </summary>
				[SerializeField] private GameObject loadingBunnerParent_;
				
				/// <summary>
				/// The warp flags mark that the current centring move ended on a dummy banner.
				/// onMoveCenterFinished then jumps the strip to the matching real banner and clears
				/// the flag.
				/// </summary>
				private bool enableWarpRight_;
				private bool enableWarpLeft_;
				/// <summary>
				/// Set by a user drag so that the next auto-scroll step waits an extra 2 seconds
				/// instead of advancing.
				/// </summary>
				private bool resetAutoScroll_;
				
				/// <summary>
				/// Latched true the first time onUpdate removes the button guard and hides Loading,
				/// so that this happens only once.
				/// </summary>
				private bool isLoadEnd_;
				/// <summary>
				/// Set in preloadParty once the enemy is shown. It is one of the conditions for
				/// dropping the button guard.
				/// </summary>
				private bool isPreloadEnd_ = false;
				/// <summary>
				/// onUpdate returns at once until the login bonus callback sets this.
				/// </summary>
				private bool isLoginBonusEnd = false;
				
				/// <summary>
				/// This scene reports itself as resident to SceneBase.
				/// </summary>
				protected override bool isRequireResident
				{
					get { return true; }
				}
				/// <summary>
				/// Order matters here. The button guard goes up first, the menu and banners are
				/// built, and then either the tutorial anchor or the login bonus starts the request
				/// chain. Everything after that is driven by callbacks.
				/// </summary>
				protected override void onStart(Parcels parcels)
				{
					// The guard stays up until onUpdate sees that the login bonus, preload and
					// connections are all finished.
					createButtonGuarderToFront();
					
					// Textures found under these keys are disposed before the banners are
					// downloaded again below.
					TextureHolder.instance().disposeFindTexture("sozai");
					TextureHolder.instance().disposeFindTexture("banner");
					
					int worldId;
					int areaId;
					int questId;
					// The next quest's ids feed the lookups below. If the area has a story quest,
					// the last one in its list replaces the quest found by id.
					ISingleton<QuestProgress>.instance().getNextQuest(out worldId, out areaId, out questId);
					
					QuestData questData;
					MasterParam.instance().GetMasterQuestList().TryGetValue(questId, out questData);
					
					QuestAreaData questAreaData;
					if (MasterParam.instance().GetMasterQuestAreaList().TryGetValue(areaId, out questAreaData)) {
						// Scans from the end so the last story quest wins. For example, with
						// quests [story, normal, story, normal], index 2 is chosen.
						for (int idx = questAreaData.quests.Count - 1; idx >= 0; idx--) {
							if (questAreaData.quests[idx].isStory) {
								questData = questAreaData.quests[idx];
								break;
							}
						}
					}

					//なぜか背景をシーンにしないと表示されない♪
					UnityEngine.Application.LoadLevelAdditive(MainSceneBg.moniker.name);

					// Badges first show whatever the singletons already hold. They are refreshed
					// after the friend and message lists are fetched.
					setupFriendNumBadge();
					setupMessageNumBadge();
					
					// Cleared so no stale name shows before setupConnectGetSelectedDeckId fills
					// it.
					leaderName_.text = string.Empty;
					
					// The tilt state is reset so a re-entered scene starts from zero offset.
					slopeVelocity_ = Vector2.zero;
					nowSlope_ = Vector2.zero;
					isSlopeAnimation_ = false;
					waitTime_ = 0.0f;
					
					// The matching endTransition runs in onLoadComplete, after the deck id fetch
					// and WaitLoadLevelSignal.
					startTransition();

					// caliblate runs once on entry. onUpdate calls it again after five idle
					// seconds.
					ISingleton<Gyro>.instance().caliblate();

					setupMenuButton ();
					// Banner downloads run alongside the request chain and do not block it.
					setupBunnerSprite();
					
					/* フィーバー中お知らせ */
					if (SaveData.instance().isFever) {
						// This overwrites the help text only when fever is active; otherwise the
						// prefab text stays.
						UILabel feverMsg = helpTextParent_.GetComponent<UILabel>();
						feverMsg.text = "フィーバー継続中！　『クエスト』でドロップ率ＵＰのチャンス！";
					}
					
					//タッチ操作の設定
					touch.onUp += onTouchUp;
					
					// Cleared before the chain starts. Each step sets it again while its request
					// is running.
					isConnecting_ = false;
					
					//ログインボーナス確認に入る前に
					isLoginBonusEnd = false;
					
					/* チュートリアル未完了の場合 */
					if (!SaveData.instance().isEndTutorial) {
						// A new player sends the tutorial anchor first. Its success handler then
						// runs the login bonus and the mission check.
						connectTutorialAnchor();
					} else {
						// A returning player goes through the login bonus (a dialog, or the
						// callback at once) and then into the mission check chain.
						setupCheckLoginBonus(
							delegate{
								isLoginBonusEnd = true;
								setupConnectMissionCheck();
							}
						);
					}
				}
				
				/// <summary>
				/// Sends the tutorial anchor request. On success it marks the tutorial as done and
				/// continues to the login bonus. On failure a two-button dialog offers to call this
				/// method again or to quit the application.
				/// </summary>
				private void connectTutorialAnchor() {
					WebAPI webAPI = new WebAPI();
					Tutorial api = new Tutorial(webAPI);
					api.anchor(2);
					// A new WebAPI is built per attempt, so a retry re-queues anchor(2) on a fresh
					// request.
					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							//チュートリアル完了
							SaveData.instance().isEndTutorial = true;
							// Saved right away, so the next onStart takes the isEndTutorial branch
							// even if later steps fail.
							SaveData.instance().save();
							
							// Sent only when IsApple_ is false.
							if (!Constant.Net.IsApple_) {
								FoxPlugin.sendLtv(4793);
							}
							
							setupCheckLoginBonus(
								delegate {
									// The fever counters and the map event flag are reset after
									// the login bonus finishes. setupCheckLoginBonus also resets
									// them before its dialog when firstLogin_ is set.
									ISingleton<SaveData>.instance().feverRound = 0;
									ISingleton<SaveData>.instance().feverCount = 0;
									UiMapArea.isEventGetted_ = false;
									ISingleton<SaveData>.instance().save();
									
									isLoginBonusEnd = true;
									setupConnectMissionCheck();
								}
							);
						},
						(int code, string error, Dictionary<string, object> result) => {
							// The error dialog waits for pending level loads before it opens.
							StartCoroutine(
								waitSignal(
									new WaitLoadLevelSignal(),
									delegate() {
										openDialog(
											TwoButtonDialog.moniker,
											delegate() {
												TwoButtonDialog d = SceneBase<TwoButtonDialog>.instance();
												d.setTitle(Language.text(LanguageKey.kError));
												d.setText("通信エラーが発生しました。");
												d.setOKButtonLabel("再通信");
												d.setNGButtonLabel("終了");
												d.onOK += delegate(MonoBehaviour o) {
													// A retry calls this method again, which builds a
													// new WebAPI and anchor request.
													connectTutorialAnchor();
												};
												d.onNG += delegate(MonoBehaviour o) {
													Application.Quit();
												};
											}
										);
									}
								)
							);
						}
					);
				}
				
				/** 読み込み系 */
				private IEnumerator preloadParty()
				{
					// A short 0.1 s delay comes before the resident scene's buttons are disabled
					// for the load.
					yield return new WaitForSeconds(0.1f);
					
					//ボタン無効化
					SceneBase<scene.main.UiResidentScene>.instance().setEnableButton(false);
					
					// The returned object is not needed here. The call ensures the leader art
					// texture is cached and assigned to the sprite.
					setupLeaderImage();

					Debug.Log("begin preload.");
					var targets = new List<AsyncLoader.Information>();
					var packs = new List<AsyncLoader.TexturePack>();
					
					// Fallback enemy id, used when MainMenuProgressCache has no progress.
					// Otherwise key "e" supplies it, and that value must be boxed as an int or the
					// unboxing cast throws.
					int enemyId = 45;
					var menuProgressCache = ISingleton<MainMenuProgressCache>.instance().progress;
					if (menuProgressCache != null) {
						enemyId = (int)menuProgressCache["e"];
					}

					mainEnemy_ = new Enemy(enemyId);
					var enemy = mainEnemy_;

					/**　キャラ */
					unitSprites_ = new List<SsSprite>();
					// First pass over the five party slots. Null slots are skipped, so targets and
					// packs hold one entry per filled slot.
					for (var i = 0; i < 5; i++) {

						var kajitama = PlayerParam.instance().takeKajitama(i);
						if (kajitama == null) { continue; }

						//モーション登録
						targets.Add(new AsyncLoader.Information(
							CustomSsAssetDataBase.getPath(kajitama.getWaitMotion())
							, typeof(SsAnimation)
							, true));

						//テクスチャ適用
						kajitama.uid = "chara:"+ i;

						//デフォルトシーンテクスチャ設定
						Texture2D texture = AsyncLoader.TexturePack.defaultTexture;
						// A placeholder texture is registered under the slot uid ("chara:0" to
						// "chara:4"). fadeinUnit binds the sprite material by that uid, and
						// onLeave removes it.
						texture.name = "chara"+i;
						TextureHolder.instance().add(kajitama.uid, texture);

						//モーション用パック
						packs.Add(makePackedTextureRule(kajitama));
					}

					/* 敵 */
					if (!enemy.isDollUnit) {
						//モーション登録
						targets.Add(new AsyncLoader.Information(
							CustomSsAssetDataBase.getPath(enemy.getWaitMotion())
							, typeof(SsAnimation)
							, true));
					} else {
						// Doll enemies take one of two branches. With motionType_ 5 the texture
						// pack comes from makePackedEnemyTextureRule(enemy); otherwise the enemy's
						// kajitama uses the same pack rule as party units. Both register a
						// placeholder under enemy.textureName.
						if (enemy.data.motionType_ == 5) {
							var kajitama = enemy.enemyKajitama;
							//モーション登録
							targets.Add(new AsyncLoader.Information(
								CustomSsAssetDataBase.getPath(kajitama.getWaitMotion())
								, typeof(SsAnimation)
								, true));
							
							//デフォルトシーンテクスチャ設定
							Texture2D enemyDollTexture = AsyncLoader.TexturePack.defaultTexture;
							enemyDollTexture.name = enemy.textureName;
							TextureHolder.instance().add(enemy.textureName, enemyDollTexture);

							//モーション用パック
							var t = makePackedEnemyTextureRule(enemy);
							packs.Add(t);
						} else {
							var kajitama = enemy.enemyKajitama;
							//モーション登録
							targets.Add(new AsyncLoader.Information(
								CustomSsAssetDataBase.getPath(kajitama.getWaitMotion())
								, typeof(SsAnimation)
								, true));
							
							//デフォルトシーンテクスチャ設定
							Texture2D texture = AsyncLoader.TexturePack.defaultTexture;
							texture.name = enemy.textureName;
							TextureHolder.instance().add(enemy.textureName, texture);
							
							//モーション用パック
							packs.Add(makePackedTextureRule(kajitama));
						}
					}

					// loadAsync reports completion through this local flag, and the loop below
					// polls it once per frame.
					bool preloadEnd = false;
					loadAsync(targets, packs, delegate() { preloadEnd = true; });

					// The coroutine stays here until every motion and pack in targets and packs
					// has loaded.
					while (!preloadEnd) { yield return new WaitForEndOfFrame(); }

					//ボタン無効化を解除
					SceneBase<scene.main.UiResidentScene>.instance().setEnableButton(true);

					/* 敵の表示 */
					var s = playEffect(enemyParent_, enemy.getWaitMotion(), Vector2.zero, 0);

					// Scale is 0.5 × baseScale for a normal enemy (baseScale 1.2 gives 0.6) and
					// 0.7 × kajitama baseScale for a doll, which is also mirrored.
					float scale = 1.0f;
					if (!enemy.isDollUnit) {
						scale = 0.5f;
						scale *= enemy.baseScale;
						
						Texture2D enemyTexture;
						// A non-doll enemy gets a scene texture, 1024 when isLearge is set and 512
						// otherwise. It is cached under textureName, so a later call reuses it.
						if(!TextureHolder.instance().isContain(enemy.textureName)){
							if(enemy.isLearge){
								enemyTexture = createSceneTexture2d(1024, enemy.textureName, "menuenemy1024");
							}
							else{
								enemyTexture = createSceneTexture2d(512, enemy.textureName, "menuenemy512");
							}
							TextureHolder.instance().add(enemy.textureName, enemyTexture);
						} else {
							enemyTexture = TextureHolder.instance().find(enemy.textureName);
						}
						
					} else {
						scale = 0.7f;
						scale *= enemy.enemyKajitama.baseScale;
						s.hFlip = true;
					}

					// Stored so that onUpdate keeps reapplying this scale while it moves the
					// enemy.
					enemyScale_ = scale;

					setupMaterial(s, enemy.textureName);
					/* 始まり方が無理やりだから、こうしてる */
					s._animeFrame = 1.0f;
					// Speed 0 and Pause keep the sprite on frame 1. Only its position changes
					// during the slide-in.
					s.Speed = 0;
					s.Pause();

					// The enemy slides in from 50 units to the right over 0.5 s. Party units come
					// from 50 units to the left.
					StartCoroutine(ssFadein(s, 0.5f, new Vector2(50.0f,0.0f)));
					
					// ssFadein moves the sprite inside enemyParent_, so placing the parent after
					// the coroutine starts does not disturb the slide.
					enemyParent_.transform.localPosition = new Vector3(enemyPosition_.x, enemyPosition_.y, 0);
					enemyParent_.transform.localScale = new Vector3(scale, scale, scale); //遠近感

					// Set before the party fades in, so onUpdate can drop the guard while unit
					// slides are still running.
					isPreloadEnd_ = true;

					// Second pass over the same five slots. Filled slots fade in 0.3 s apart, so
					// with three units the last starts about 0.6 s after the first.
					for (var i = 0; i < 5; i++) 
					{
						Kajitama kajitama = PlayerParam.instance().takeKajitama(i);
						
						if (kajitama == null) continue;
						/* お供のフェードインとユニット表示 ただのアニメーション*/
						fadeinUnit(kajitama, i);
						yield return new WaitForSeconds(0.3f);
					}
				}
				
				/* お供のフェードインとユニット表示 ただのアニメーション */	
				private void fadeinUnit(Kajitama kajitama, int i) {
					// The motion is played under the slot's parent and bound to the placeholder
					// texture registered under kajitama.uid in preloadParty.
					var s = playEffect(unitParents_[i], kajitama.getWaitMotion(), Vector2.zero, 0);
					
					setupMaterial(s, kajitama.uid);
					/* 始まり方が無理やりだから、こうしてる */
					s._animeFrame = 1.0f;
					s.Speed = 0;
					s.Pause();

					StartCoroutine(ssFadein(s, 0.5f, new Vector2(-50.0f,0.0f)));
					// The sprite is added after its slide has started. unitSprites_ ends up
					// holding only the filled slots, in slot order.
					unitSprites_.Add(s);

					// The product is written back to unitScales_[i], and onUpdate reuses it every
					// frame. z = -20 + i × 2 stacks slot 0 at -20 and slot 4 at -12.
					float scale = unitScales_[i] * kajitama.baseScale; //遠近感
					unitParents_[i].transform.localPosition = new Vector3(unitPositions_[i].x, unitPositions_[i].y, -20 + i * 2);
					unitParents_[i].transform.localScale = new Vector3(scale, scale, scale);
					unitScales_[i] = scale;
				}
				
				/// <summary>
				/// Slides a sprite from its position plus offset back to its current position over
				/// endTime seconds. Each frame it blends end × t + start × (1 - t) with an eased t,
				/// and at the end it snaps exactly to the end position. A null sprite produces no
				/// frames.
				/// </summary>
				public IEnumerator ssFadein(SsSprite sprite, float endTime, Vector2 offset) {
					if (sprite != null) {
						float kTime = endTime;
						float time = kTime;

						Vector3 start = sprite.transform.localPosition + new Vector3(offset.x, offset.y, 0);
						Vector3 end = sprite.transform.localPosition;
						
						sprite.transform.localPosition = start;
						
						while (time > 0) {
							float t = Easing.ease(Easing.time(time, kTime));
							
							sprite._colorChanged = true;
							sprite.transform.localPosition = end * t + start * (1.0f - t);
							yield return new WaitForEndOfFrame();
							time -= Time.deltaTime;
						}

						sprite.transform.localPosition = end;
						sprite._colorChanged = true;
					}
				}
				
				/** ミッションチェック通信 */
				private void setupConnectMissionCheck() {
					// Every chain step follows the same pattern: wait one frame, show Connecting,
					// send the request, then wait for WaitLoadLevelSignal before acting on the
					// result. The error path destroys Loading and offers a reconnect that reruns
					// the whole step.
					StartCoroutine(waitSignal(new FrameSignal(1), delegate() { /* 次のフレームで通信 */
						Loading.showConnecting();
						isConnecting_ = true;
						connectMissionCheck(
							delegate(Dictionary<string, object> result) {
								resultMissionCheck(
									result,
									delegate() {
										StartCoroutine(
											waitSignal(
												new WaitLoadLevelSignal(),
												delegate() {
													//まだミッションクリアが残っている場合はクリアしていく
													List<int> clearIdList = PlayerParam.instance().GetMissionProgress().clearMissionId_;
													// Both flags come from PlayerParam after
													// resultMissionCheck has stored the server result.
													bool isSetClear = PlayerParam.instance().GetMissionProgress().isMissionSetClear_;
													// Cleared missions show one dialog, and a completed
													// mission set shows a second. Every path ends in
													// setupConnectFriendGetList, after the dialogs are
													// closed.
													if (clearIdList.Count > 0) {
														setupMissionClearDialog(
															delegate {
																if (isSetClear) {
																	setupMissionSetClearDialog(
																		delegate {
																			setupConnectFriendGetList();
																		}
																	);
																} else {
																	setupConnectFriendGetList();
																}		
															}
														);
													} else {
														setupConnectFriendGetList();
													}
													
													// Cleared as soon as the dialogs have been opened,
													// before the player closes them.
													isConnecting_ = false;
												}
											)
										);
									}
								);
							},
							delegate(string error) {
								// On failure, Loading is removed and a reconnect dialog calls
								// setupConnectMissionCheck again.
								StartCoroutine(
									waitSignal(
										new WaitLoadLevelSignal(),
										delegate() {
											Loading.destroy();
											isConnecting_ = false;
											openConnectErrorDialogReconnect(error, 
												delegate(){
													setupConnectMissionCheck();
												}
											);
										}
									)
								);
							}
						);
					}));
				}
				
				/**--------------------------------------------------------------------------------
				 * ミッションチェック
				 **------------------------------------------------------------------------------*/
				private void connectMissionCheck(
					System.Action<Dictionary<string, object>> resultFunc /* 成功時にコールされる */,
					System.Action<string> errorFunc /* エラー時にコールされる */
				) {
					// Queues check() and posts it. resultFunc is skipped when null, but errorFunc
					// is called without a check, so it must be non-null. The error text comes from
					// Mission.getErrorData by code, or is the generic invalid-response text.
					WebAPI webAPI = new WebAPI();
					Mission api = new Mission(webAPI);
					
					api.check();
					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							if (resultFunc != null) {
								resultFunc(api.result("check"));
							}
						},
						delegate(int code, string error, Dictionary<string, object> result) {
							string message = string.Empty;
							
							if (Mission.getErrorData.ContainsKey(code)) {
								message = Mission.getErrorData[code];
							}
							else {
								message = Language.text(LanguageKey.kInvalidServerResponse);
							}
							
							errorFunc(message);
						}
					);
				}
				
				/** [callback]ミッションチェック結果の処理 */
				private void resultMissionCheck(Dictionary<string, object> result, System.Action finishFunc)
				{
					// Stores the result in PlayerParam's mission progress, where the chain reads
					// clearMissionId_ and isMissionSetClear_.
					PlayerParam.instance().setupMissionCheck(result);
					
					if (finishFunc != null) {
						finishFunc();
					}
				}


				/** フレンドリスト通信 */
				private void setupConnectFriendGetList() {
					// Same deferred pattern as the mission check. On success it refreshes the
					// friend badge and then branches to the clear status or the message list.
					StartCoroutine(waitSignal(new FrameSignal(1), delegate() { /* 次のフレームで通信 */
						Loading.showConnecting();
						isConnecting_ = true;
						connectFriendGetList(
							delegate(Dictionary<string, object> result) {
								resultFriendGetList(
									result,
									delegate() {
										StartCoroutine(
											waitSignal(
												new WaitLoadLevelSignal(),
												delegate() {
													isConnecting_ = false;
													
													setupFriendNumBadge();
													
													//リジェクトに入ってたらクリアステータスを取る
													if (ISingleton<FriendList>.instance().rejects.Count > 0) {
														setupConnectClearStatus();
													} else {
														setupConnectMessageGetList(true);
													}
												}
											)
										);
									}
								);
							},
							delegate(string error) {
								StartCoroutine(
									waitSignal(
										new WaitLoadLevelSignal(),
										delegate() {
											Loading.destroy();
											isConnecting_ = false;
											openConnectErrorDialogReconnect(error, 
												delegate(){
													setupConnectFriendGetList();
												}
											);
										}
									)
								);
							}
						);
					}));
				}
				
				/** フレンドリスト取得 */
				private void connectFriendGetList(
					System.Action<Dictionary<string, object>> resultFunc /* 成功時にコールされる */,
					System.Action<string> errorFunc /* エラー時にコールされる */
				) {
					// Builds and posts the friend getList request, and on success passes the
					// "getList" part of the result to resultFunc.
					WebAPI webAPI = new WebAPI();
					game.net.api.Friend api = new game.net.api.Friend(webAPI); 
					
					api.getList();
					
					/* 初回起動時だけキャッシュクリア */
					if (firstLogin_ < 0) {
						// firstLogin_ is static and starts at -1, so the cache setup is added to
						// the same request only on the first friend fetch in the process. It then
						// holds the server time.
						Cache cache = new Cache(webAPI);
						Utility.setupCache(cache, true, true, true);
						
						firstLogin_ = ServerTime.current;
					}
					
					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							if (resultFunc != null) {
								resultFunc(api.result("getList"));
							}
						},
						delegate(int code, string error, Dictionary<string, object> result) {
							string message = string.Empty;
							
							if (game.net.api.Friend.getErrorData.ContainsKey(code)) {
								message = game.net.api.Friend.getErrorData[code];
							} else {
								message = Language.text(LanguageKey.kInvalidServerResponse);
							}
							
							errorFunc(message);
						}
					);
				}
				
				/** [callback]フレンドリスト取得結果の処理 */
				private void resultFriendGetList(Dictionary<string, object> result, System.Action finishFunc)
				{
					// Rebuilds FriendList from scratch. "us" holds friends, "rd" rejects, "ad"
					// accepts, "qd" requested friends and "rg" requesting ids. A missing key or a
					// value of another type throws from the indexer or the cast.
					FriendList list = ISingleton<FriendList>.instance();
					list.clear();
	
					Dictionary<string, object>[] us = (Dictionary<string, object>[])result["us"];
					foreach (var u in us) {
						game.data.friend.Friend friend = new game.data.friend.Friend(u);
						list.addFriend(friend);
					}
	
					string[] rs = (string[])result["rd"];
					foreach (var r in rs) {
						list.addReject(r);
					}
	
					string[] cs = (string[])result["ad"];
					foreach (var c in cs) {
						list.addAccept(c);
					}
	
					Dictionary<string, object>[] qs = (Dictionary<string, object>[])result["qd"];
					foreach (var q in qs) {
						game.data.friend.Friend friend = new game.data.friend.Friend(q);
						list.addRequested(friend);
					}

					string[] gs = (string[])result["rg"];
					foreach (var g in gs) {
						list.addRequesting(g);
					}

					if (finishFunc != null) {
						finishFunc();
					}
				}
				
				/** クリアステータス通信 */
				private void setupConnectClearStatus() {
					// Deferred clear status step. On success it continues to
					// setupConnectMessageGetList(true).
					StartCoroutine(waitSignal(new FrameSignal(1), delegate() { /* 次のフレームで通信 */
						Loading.showConnecting();
						isConnecting_ = true;
						connectClearStatus(
							delegate(Dictionary<string, object> result) {
								resultClearStatus(
									result,
									delegate() {
										StartCoroutine(
											waitSignal(
												new WaitLoadLevelSignal(),
												delegate() {
													isConnecting_ = false;
													
													setupConnectMessageGetList(true);
												}
											)
										);
									}
								);
							},
							delegate(string error) {
								StartCoroutine(
									waitSignal(
										new WaitLoadLevelSignal(),
										delegate() {
											Loading.destroy();
											isConnecting_ = false;
											openConnectErrorDialogReconnect(error, 
												delegate(){
													setupConnectClearStatus();
												}
											);
										}
									)
								);
							}
						);
					}));
				}
				
				/** クリアステータス取得 */
				private void connectClearStatus(
					System.Action<Dictionary<string, object>> resultFunc /* 成功時にコールされる */,
					System.Action<string> errorFunc /* エラー時にコールされる */
				) {
					// Posts the friend clearStatus request, using the same error-message lookup as
					// connectFriendGetList.
					WebAPI webAPI = new WebAPI();
					game.net.api.Friend api = new game.net.api.Friend(webAPI); 
					
					api.clearStatus();

					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							if (resultFunc != null) {
								resultFunc(api.result("clearStatus"));
							}
						},
						delegate(int code, string error, Dictionary<string, object> result) {
							string message = string.Empty;
							
							if (game.net.api.Friend.getErrorData.ContainsKey(code)) {
								message = game.net.api.Friend.getErrorData[code];
							} else {
								message = Language.text(LanguageKey.kInvalidServerResponse);
							}
							
							errorFunc(message);
						}
					);
				}
				
				/** [callback]クリアステータス取得結果の処理 */
				private void resultClearStatus(Dictionary<string, object> result, System.Action finishFunc)
				{
					// The clear status result is not read. The step only continues the chain.
					if (finishFunc != null) {
						finishFunc();
					}
				}
				
				/** メッセージリスト通信 */
				private void setupConnectMessageGetList(bool connectDeck=true) {
					// connectDeck is true on the startup chain, which goes on to the deck id
					// fetch. The mission dialog's back button passes false, which ends by
					// destroying Loading.
					StartCoroutine(waitSignal(new FrameSignal(1), delegate() { /* 次のフレームで通信 */
						Loading.showConnecting();
						isConnecting_ = true;
						connectMessageGetList(
							delegate(Dictionary<string, object> result) {
								resultMessageGetList(
									result,
									delegate() {
										StartCoroutine(
											waitSignal(
												new WaitLoadLevelSignal(),
												delegate() {
													isConnecting_ = false;
													
													setupMessageNumBadge();
													
													if(connectDeck){
														setupConnectGetSelectedDeckId();
													}
													else{
														Loading.destroy();
													}													
												}
											)
										);
									}
								);
							},
							delegate(string error) {
								StartCoroutine(
									waitSignal(
										new WaitLoadLevelSignal(),
										delegate() {
											Loading.destroy();
											isConnecting_ = false;
											openConnectErrorDialogReconnect(error, 
												delegate(){
													// A retry keeps the connectDeck value of the failed
													// call.
													setupConnectMessageGetList(connectDeck);
												}
											);
										}
									)
								);
							}
						);
					}));
				}
				
				/** メッセージリスト取得 */
				private void connectMessageGetList(
					System.Action<Dictionary<string, object>> resultFunc /* 成功時にコールされる */,
					System.Action<string> errorFunc /* エラー時にコールされる */
				) {
					// Posts the Present getList request and passes the "getList" part of the
					// result to resultFunc.
					WebAPI webAPI = new WebAPI();
					Present api = new Present(webAPI); 
					
					api.getList();

					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							if (resultFunc != null) {
								resultFunc(api.result("getList"));
							}
						},
						delegate(int code, string error, Dictionary<string, object> result) {
							string message = string.Empty;
							
							if (Present.getErrorData.ContainsKey(code)) {
								message = Present.getErrorData[code];
							} else {
								message = Language.text(LanguageKey.kInvalidServerResponse);
							}
							
							errorFunc(message);
						}
					);
				}
				
				/** [callback]メッセージ一覧取得結果の処理 */
				private void resultMessageGetList(Dictionary<string, object> result, System.Action finishFunc)
				{
					// Rebuilds PresentMessageList from the server's "l" array, then appends read
					// messages kept in MessageSaveData.
					PresentMessageList list = ISingleton<PresentMessageList>.instance();
					list.clear();
					
					Dictionary<string, object>[] us = (Dictionary<string, object>[])result["l"];
					foreach (var u in us) {
						PresentMessageData messageData = new PresentMessageData(u);
						list.add(messageData);
					}
					
					MessageSaveData messageSave = ISingleton<MessageSaveData>.instance();
					var alreadyReadMessages = messageSave.getAlreadyReadMessage();
					if (alreadyReadMessages != null) {
						int removeCount = 0;
						// Server and saved messages together are capped at 50 by dropping the
						// first saved entries. For example, 30 server messages and 25 saved ones
						// give removeCount 5, so 20 saved messages are kept.
						if ((us.Length + alreadyReadMessages.Length) > 50) {
							removeCount = us.Length + alreadyReadMessages.Length - 50;
						}
						
						List<Dictionary<string, object>> newAlreadyReadMessages = new List<Dictionary<string, object>>();
						foreach (var m in alreadyReadMessages) {
							if (removeCount > 0) {
								removeCount -= 1;
							} else {
								PresentMessageData messageData = new PresentMessageData(m);
								list.add(messageData);
								newAlreadyReadMessages.Add(m);
							}
						}
						
						// The trimmed history is written back, so the dropped entries are gone
						// from the save too.
						messageSave.updateAlreadyReadMessage(newAlreadyReadMessages.ToArray());
						messageSave.save();
					}

					if (finishFunc != null) {
						finishFunc();
					}
				}
				
				/** ユーザー情報(選択デッキ番号取得)通信 */
				private void setupConnectGetSelectedDeckId() {
					// Last step of the chain. On success it names the leader, starts preloadParty
					// and waits for WaitLoadLevelSignal before onLoadComplete. Unlike the earlier
					// steps, its error path opens the reconnect dialog without waiting for
					// WaitLoadLevelSignal.
					StartCoroutine(waitSignal(new FrameSignal(1), delegate() { /* 次のフレームで通信 */
						Loading.showConnecting();
						isConnecting_ = true;
						connectGetSelectedDeckId(
							delegate(Dictionary<string, object> result) {
								resultGetSelectedDeckId(
									result,
									delegate() {
										Loading.destroy();
										isConnecting_ = false;

										// Assumes party slot 0 is filled once the party id has
										// been set.
										leaderName_.text = "Leader " + PlayerParam.instance().takeKajitama(0).getName();

										//先頭ユニット読み込み
										StartCoroutine(preloadParty());
										
										//完了まで待つ
										StartCoroutine(waitSignal(new WaitLoadLevelSignal(), onLoadComplete));
									}
								);
							},
							delegate(string error) {
								Loading.destroy();
								isConnecting_ = false;
								openConnectErrorDialogReconnect(error, 
									delegate(){
										setupConnectGetSelectedDeckId();
									}
								);
							}
						);
					}));
				}
				
				/** ユーザー情報(選択デッキ番号)取得 */
				private void connectGetSelectedDeckId(
					System.Action<Dictionary<string, object>> resultFunc /* 成功時にコールされる */,
					System.Action<string> errorFunc /* エラー時にコールされる */
				) {
					// Posts User getSelectedDeckId and passes the "getSelectedDeckId" part of the
					// result to resultFunc.
					WebAPI webAPI = new WebAPI();
					User api = new User(webAPI); 
					
					api.getSelectedDeckId();

					webAPI.connect (
						Constant.Net.kAPIURL,
						null,
						delegate(int code, Dictionary<string, object> result, byte[] raw) {
							if (resultFunc != null) {
								resultFunc(api.result("getSelectedDeckId"));
							}
						},
						delegate(int code, string error, Dictionary<string, object> result) {
							string message = string.Empty;
							
							if (User.getErrorData.ContainsKey(code)) {
								message = User.getErrorData[code];
							} else {
								message = Language.text(LanguageKey.kInvalidServerResponse);
							}
							
							errorFunc(message);
						}
					);
				}
				
				/** [callback] 選択デッキ番号取得 */
				private void resultGetSelectedDeckId(Dictionary<string, object> result, System.Action finishFunc)
				{
					// "deck" arrives boxed as a long and must be unboxed as a long before
					// narrowing it to the party id.
					long deck = (long)result["deck"];
					
					PlayerParam.instance().SetUsePartyID((int)deck);

					if (finishFunc != null) {
						finishFunc();
					}
				}

				/** ログインボーナスの確認と取得を行う */
				private void setupCheckLoginBonus(System.Action callback) {
					// On the first login of a period this resets fever and opens UiLoginBonus,
					// which receives callback as its finish function. Otherwise callback runs at
					// once and is skipped when null.
					if (PlayerParam.instance().GetLoginData().firstLogin_) {
						StartCoroutine(
							waitSignal(
								new WaitLoadLevelSignal(),
								delegate() {
									ISingleton<SaveData>.instance().feverRound = 0;
									ISingleton<SaveData>.instance().feverCount = 0;
									UiMapArea.isEventGetted_ = false;
									ISingleton<SaveData>.instance().save();
									
									openDialog(
										UiLoginBonus.moniker,
										delegate() {
											SceneBase<UiLoginBonus>.instance().setupFinishFunc(callback);
										}
									);
								}
							)
						);
					} else {
						if (callback != null) {
							callback();
						}
					}
				}

				/// <summary>
				/// Loads or reuses the leader's 1024 texture and crops it into a sprite. The image
				/// name is zero-padded to four digits, so id 7 gives "doll_0007_real" and cache key
				/// "menuReal_doll_0007_real".
				/// </summary>
				private GameObject setupLeaderImage()
				{
					//リーダーの立ち絵追加
					Kajitama kajitama = PlayerParam.instance().takeKajitama(0);
					UI2DSprite image = leaderImageObj_.GetComponent<UI2DSprite>();
					string texture = "doll_" + string.Format("{0:0000}", kajitama.data.id_) + "_real";
					
					Texture2D tex;
					// The leader art is cached under a "menuReal" key that includes the image
					// name, and is reused on later calls for the same leader.
					string cacheKey = "menuReal_" + texture;
					if(!TextureHolder.instance().isContain(cacheKey)){
						tex = createSceneTexture2d(1024, texture, "menuReal");
						TextureHolder.instance().add(cacheKey, tex);
					} else {
						tex = TextureHolder.instance().find(cacheKey);
					}
					
					// Crops a region 826 × 731 at (110, 292). The sprite is registered with
					// SpriteDestroyer under this scene's name.
					Sprite realimage =  createSprite(tex, new Rect(110f, 292f, 826f, 731f), Vector2.zero, 100f, 0 ,true);
					image.sprite2D = realimage;
					image.enabled = true;
					ISingleton<SpriteDestroyer>.instance().register(moniker.name, realimage);

					return image.gameObject;
				}
				
				/**--------------------------------------------------------------------------------
				 * メニューボタンの配置
				 **------------------------------------------------------------------------------*/
				private void setupMenuButton () {
					// Indices here match selectedMenuButtonLabel_: 0 event, 1 colosseum, 2 quest,
					// 3 raid.
					menuBehaviours_ = new List<System.Action>(new System.Action[] {
						onEventButtonPushed,
						onColosseumButtonPushed,
						onQuestButtonPushed,
						onRaidButtonPushed
					});

					// Starts at 2, which is even, so the centre shows sprite 2 and a centre tap
					// runs the quest action.
					selectedMenuButtonLabel_ = 2;
					isMovingButton_ = false;
					
					cleanupMenuButtons();
				}
				
				/** フレンドバッジの設定 */
				private void setupFriendNumBadge()
				{
					// The friend badge shows the count of pending requests and is hidden at zero.
					FriendList fList = ISingleton<FriendList>.instance();
					if (fList.requested.Count > 0) {
						friendNumBadgeParent_.SetActive(true);
						
						UILabel label = friendNumParent_.GetComponent<UILabel>();
						label.text = fList.requested.Count.ToString();
					}
					else {
						friendNumBadgeParent_.SetActive(false);
					}
				}
				
				/** メッセージバッジの設定 */
				private void setupMessageNumBadge()
				{
					// Counts the messages whose IsAlreadyRead_ is false, including saved history
					// that resultMessageGetList appended.
					PresentMessageList pList = ISingleton<PresentMessageList>.instance();
					int unredMessagecount = 0;
					foreach (var item in pList.MessageList_){
						if(!item.IsAlreadyRead_){
							unredMessagecount++;
						}
					}
					if (unredMessagecount > 0) {
						messageNumBadgeParent_.SetActive(true);
						
						UILabel label = messageNumParent_.GetComponent<UILabel>();
						label.text = unredMessagecount.ToString();
					}
					else {
						messageNumBadgeParent_.SetActive(false);
					}
				}
				
				/// <summary>
				/// Puts every wheel button back on its home coordinate at 0.7 scale, with the
				/// centre at 1.0, and relabels the buttons from selectedMenuButtonLabel_.
				/// </summary>
				private void cleanupMenuButtons () {
					/* 配置の初期化 */
					foreach (var menuButton in Range.array(menuButtons_)) {
						menuButton.value.cachedTransform.localPosition = menuButtonCoords_[menuButton.index];
						menuButton.value.cachedTransform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
					}
					menuButtons_[2].cachedTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

					/* ラベルの初期化 */
					int menuButtonLabelSpriteCount = menuButtonLabelSprites_.Count;
					// Each side label takes sprite 2 or 0 by parity. With 4 label sprites and a
					// selection of 2, slots 0 and 4 get sprite 2 and slots 1 and 3 get sprite 0.
					menuButtonLabels_[0].sprite2D = menuButtonLabelSprites_[(selectedMenuButtonLabel_ + menuButtonLabelSpriteCount - 2) % 2 == 0 ? 2 : 0];
					menuButtonLabels_[1].sprite2D = menuButtonLabelSprites_[(selectedMenuButtonLabel_ + menuButtonLabelSpriteCount + 1) % 2 == 0 ? 2 : 0];
					menuButtonLabels_[3].sprite2D = menuButtonLabelSprites_[(selectedMenuButtonLabel_ + menuButtonLabelSpriteCount - 1) % 2 == 0 ? 2 : 0];
					menuButtonLabels_[4].sprite2D = menuButtonLabelSprites_[(selectedMenuButtonLabel_ + menuButtonLabelSpriteCount - 2) % 2 == 0 ? 2 : 0];
					menuButtons_[2].sprite2D = centerButtonSpriteList_[0];
					menuButtonLabels_[2].sprite2D = menuButtonLabelCenterSprites_[selectedMenuButtonLabel_ % 2 == 0 ? 2 : 0];
					
					/* そのほか */
					StartCoroutine(fadeIn(menuButtonLight_, 0.1f)); /* ライト */
					
					/* ラベルの順番を戻す */
					int idx = menuButtonLabels_.Count - 1;
					// Every label gets the same 120 × 38 rect, centred on its button.
					foreach (var menuButtonLabel in menuButtonLabels_) {
						var savedIdx = (selectedMenuButtonLabel_ + idx) % menuButtonLabelSpriteCount;
						menuButtonLabel.SetRect (-60, -19, 120, 38);
						--idx;
					}

					//"COMING SOON"の非表示
					idx = menuButtonLabels_.Count - 1;
					// Every "coming soon" object is hidden.
					foreach (var parent in commingSoonParentList_) {
						parent.SetActive(false);
						--idx;
					}
				}
				
				/** ボタンを左に動かす：閉じてるほうを右に */
				private IEnumerator moveButtonToLeft() {
					// Rotates the wheel toward higher slots over 0.3 s. Buttons 0 to 3 glide to
					// the next coordinate, while button 4 leaves past slot 4 and re-enters from
					// before slot 0 so the wheel looks continuous. At the end the selection
					// advances, and cleanup snaps every button back home.
					isMovingButton_ = true;
					
					float time = 0.3f;
					cleanupMenuButtons();
					// The light is hidden during the move. cleanupMenuButtons fades it back in
					// afterwards.
					menuButtonLight_.gameObject.SetActive (false);
					
					bool updateFlg = false;
					
					while (time > 0.0f) {
						float t = Easing.ease(Easing.time (time, 0.3f));
						
						/* 移動 */
						for (var i = 0; i < 4; ++i) {
							// Button i moves from coordinate i toward coordinate i + 1.
							var position = Vector2.Lerp (menuButtonCoords_[i], menuButtonCoords_[i + 1], t);
							menuButtons_[i].cachedTransform.localPosition = position;
						}
						
						
						Vector2 startCoord;
						Vector2 endCoord;
						if (t < 0.5f) {
							startCoord = menuButtonCoords_[4];
							// The exit target extends the last step. (96, -482) + ((96, -482) -
							// (250, -397)) gives (-58, -567).
							endCoord = startCoord + (menuButtonCoords_[4] - menuButtonCoords_[3]);
						} else {
							/* 板の入れ替えは途中で */
							if (!updateFlg) {
								// The label of the wrapping button is swapped once at t = 0.5,
								// while it is off-screen. It takes the parity that slot 0 will
								// show after the selection advances.
								int index = (selectedMenuButtonLabel_ + 3) % 2 == 0 ? 2 : 0;
								menuButtonLabels_[4].sprite2D = menuButtonLabelSprites_[index];
								menuButtonLabels_[4].SetRect(-60, -19, 120, 38);
								updateFlg = true;
							}
							// The re-entry start mirrors slot 0 outward. (806, -77) - ((640, -177)
							// - (806, -77)) gives (972, -177).
							startCoord = menuButtonCoords_[0] - (menuButtonCoords_[1] - menuButtonCoords_[0]);
							endCoord = menuButtonCoords_[0];
						}
						var position2 = Vector2.Lerp (startCoord, endCoord, t);
						menuButtons_[4].cachedTransform.localPosition = position2;
						
						/* 大きさ */
						float scale = 0.3f * t + 0.7f;
						// Button 1 grows from 0.7 to 1.0 as it becomes the centre, and the old
						// centre shrinks from 1.0 to 0.7.
						menuButtons_[1].cachedTransform.localScale = new Vector3(scale, scale, scale);
						scale = 1f - 0.3f * t;
						menuButtons_[2].cachedTransform.localScale = new Vector3(scale, scale, scale);
						
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}
					
					// The selection wraps modulo the label sprite count, for example 3 → 0 with
					// four sprites.
					++selectedMenuButtonLabel_;
					selectedMenuButtonLabel_ = selectedMenuButtonLabel_ % menuButtonLabelSprites_.Count;
					
					cleanupMenuButtons();
					isMovingButton_ = false;
				}
				
				/** ボタンを右に動かす：閉じてるほうを左に */
				private IEnumerator moveButtonToRight()
				{
					// Mirror of moveButtonToLeft. Buttons 1 to 4 glide to the previous slot,
					// button 0 wraps from the top end to the bottom end, and the selection steps
					// back by one.
					isMovingButton_ = true;
					
					float time = 0.3f;
					cleanupMenuButtons();
					menuButtonLight_.gameObject.SetActive (false);
					
					bool updateFlg = false;
					
					while (time > 0.0f) {
						float t = Easing.ease(Easing.time (time, 0.3f));
						
						/* 移動 */
						for (var i = 1; i < 5; ++i) {
							var position = Vector2.Lerp (menuButtonCoords_[i], menuButtonCoords_[i - 1], t);
							menuButtons_[i].cachedTransform.localPosition = position;
						}
						
						
						Vector2 startCoord;
						Vector2 endCoord;
						if (t < 0.5f) {
							startCoord = menuButtonCoords_[0];
							// The exit target goes past slot 0. (806, -77) + ((806, -77) - (640,
							// -177)) gives (972, 23).
							endCoord = startCoord + (menuButtonCoords_[0] - menuButtonCoords_[1]);
						} else {
							/* 板の入れ替えは途中で */
							if (!updateFlg) {
								// The wrapping label is swapped at the midpoint to the parity that
								// slot 4 will show after the selection decrements.
								int index = (selectedMenuButtonLabel_+1) % 2 == 0 ? 2 : 0;
								menuButtonLabels_[0].sprite2D = menuButtonLabelSprites_[index];
								menuButtonLabels_[0].SetRect(-60, -19, 120, 38);
								updateFlg = true;
							}
							// The re-entry start is (96, -482) - ((250, -397) - (96, -482)), which
							// is (-58, -567).
							startCoord = menuButtonCoords_[4] - (menuButtonCoords_[3] - menuButtonCoords_[4]);
							endCoord = menuButtonCoords_[4];
						}
						var position2 = Vector2.Lerp (startCoord, endCoord, t);
						menuButtons_[0].cachedTransform.localPosition = position2;
						
						/* 大きさ */
						float scale = 0.3f * t + 0.7f;
						menuButtons_[3].cachedTransform.localScale = new Vector3(scale, scale, scale);
						scale = 1f - 0.3f * t;
						menuButtons_[2].cachedTransform.localScale = new Vector3(scale, scale, scale);
						
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}
					
					--selectedMenuButtonLabel_;
					// The count is added before the modulo so 0 - 1 wraps to Count - 1 instead of
					// going negative.
					selectedMenuButtonLabel_ = (selectedMenuButtonLabel_ + menuButtonLabelSprites_.Count) % menuButtonLabelSprites_.Count;
					
					cleanupMenuButtons();
					isMovingButton_ = false;
				}
				
				/**
				 * 読み込み完了時の処理
				 */
				private void onLoadComplete()
				{
					// MainSceneBg was loaded additively in onStart. Its background transform
					// becomes the target of the tilt offset from here on.
					background_ = SceneBase<MainSceneBg>.instance().background;
					SceneBase<MainSceneBg>.instance().setupLeaderImage();
					
					endTransition();
				}
				
				/**
				 * 毎フレーム行われる処理
				 */
				protected override void onUpdate()
				{	
					// Nothing runs, not even the guard removal, until the login bonus has
					// finished.
					if(!isLoginBonusEnd){
						return;
					}
					
					// The guard is removed and Loading hidden once, after the preload has finished
					// and no request is in flight.
					if(!isLoadEnd_ && !isConnecting_ && isPreloadEnd_){
						removeButtonGuarder();
						Loading.hide();
						isLoadEnd_ = true;
					}
					
					/* ジャイロのしきい値 */
					float threshold = 0.03f;
					// Idle detection uses 0.05 in both cases. Only the movement deadband drops
					// from 0.03 to 0.01 when the gyro is valid.
					float scrollThreshold = 0.05f;
					if(Gyro.instance().validGyro){
						threshold = 0.01f;
						scrollThreshold = 0.05f;
					}
					
					// Drift mode. The background swings between -0.6 and 1.0 at a speed that slows
					// near the ends, and it stops as soon as the gyro x reading exceeds the
					// threshold.
					if (isSlopeAnimation_) {
						/* 傾きを修正してる */
						float slopeX = nowSlope_.x;
						// Negative x is divided by 0.6 so that the left limit -0.6 counts like
						// +1.0 in the slowdown curve.
						if (nowSlope_.x < 0) {
							slopeX /= 0.6f;
						}
						// speed = 1 - x⁴ + 0.1. At x = 0.5 that is 1.0375, and at x = 1.0 it is
						// 0.1, so the swing slows near each end.
						float speed = 1.0f - (Mathf.Pow(slopeX, 4) ) + 0.1f;
						var distance = 0.5f * Time.deltaTime * speed;
						
						//x
						slopeVelocity_.y = 0;
						// The sign of the current velocity is kept, and only its size is replaced
						// with this frame's distance.
						if (slopeVelocity_.x < 0) {
							slopeVelocity_.x = -distance;
						} else {
							slopeVelocity_.x = distance;
						}
						// Past either limit while still heading out, the velocity flips direction.
						if (nowSlope_.x < -0.6f && slopeVelocity_.x < 0) {
							slopeVelocity_.x = distance;
						} else if (nowSlope_.x > 1.0f && slopeVelocity_.x > 0) {
							slopeVelocity_.x = -distance;
						}

						/* 動いてると終了 */
						var value = Gyro.instance().value;
						if (Mathf.Abs(value.x) > threshold) {
							isSlopeAnimation_ = false;
							waitTime_ = 0.0f;
							slopeVelocity_ = Vector2.zero;
						}
						// The target is set exactly one step ahead, so the overshoot snap below
						// never stops the drift.
						slope_ = nowSlope_ + slopeVelocity_;
					} else {
						/* ジャイロによる傾きを取得 */
						var value = Gyro.instance().value;
						// Gyro mode. The raw reading becomes the target after NaN or infinite
						// values are zeroed and each axis is clamped to ±1.
						slope_ = value;
						if (float.IsNaN(slope_.x) || float.IsInfinity(slope_.x) || float.IsNaN(slope_.y) || float.IsInfinity(slope_.y)) {
							slope_ = Vector2.zero;
						}
						slope_.x = Mathf.Clamp(slope_.x, -1.0f, 1.0f);
						slope_.y = Mathf.Clamp(slope_.y, -1.0f, 1.0f);
						
						/* ベクトル計算による徐々に移動 */
						var diff = slope_ - nowSlope_;
						// The difference is reduced to its sign below, so each frame adds ±0.1 to
						// the velocity whatever the size of the gap.
						var absX = Mathf.Abs(diff.x);
						var absY = Mathf.Abs(diff.y);

						/* x */
						if (absX < threshold && slopeVelocity_.x <= 0) {
							//動かない
						} else {
							// Any movement step resets the idle timer.
							waitTime_ = 0.0f;
							diff.x /= (absX);
							slopeVelocity_.x += diff.x * 0.1f; //0.1はてきとー
							if (slopeVelocity_.x > 2.0f) {
								slopeVelocity_.x = 2.0f;
							} else if (slopeVelocity_.x < -2.0f) {
								slopeVelocity_.x = -2.0f;
							}
						}
						/* y */
						if (absY < threshold && slopeVelocity_.y <= 0) {
							//動かない
						} else {
							waitTime_ = 0.0f;
							diff.y /= (absY);
							slopeVelocity_.y += diff.y * 0.1f; //0.1はてきとー
							if (slopeVelocity_.y > 2.0f) {
								slopeVelocity_.y = 2.0f;
							} else if (slopeVelocity_.y < -2.0f) {
								slopeVelocity_.y = -2.0f;
							}
						}
						
						/* 5秒間動けないとリキャリブレート */
						if (absX < scrollThreshold && absY < scrollThreshold) {
							// Both gaps under 0.05 count as idle. Past 5 s the gyro is
							// recalibrated and drift mode starts.
							waitTime_ += Time.deltaTime;
							
							if (waitTime_ > 5.0f) {
								ISingleton<Gyro>.instance().caliblate();
								isSlopeAnimation_ = true;
							}
						}
					}
					
					// After the step, a velocity that crossed the target snaps nowSlope_ to it and
					// stops. For example, 0.2 plus 0.3 toward 0.4 ends at 0.4 with velocity 0.
					nowSlope_ += slopeVelocity_;
					
					if (slopeVelocity_.x > 0.0f && nowSlope_.x > slope_.x) {
						nowSlope_.x = slope_.x;
						slopeVelocity_.x = 0.0f;
					} else if (slopeVelocity_.x < 0.0f && nowSlope_.x < slope_.x) {
						nowSlope_.x = slope_.x;
						slopeVelocity_.x = 0.0f;
					} else if (float.IsNaN(slope_.x) || float.IsInfinity(slope_.x)) { //エラーとったらリセット
						nowSlope_.x = 0;
						slopeVelocity_.x = 0.0f;
					}
					if (slopeVelocity_.y > 0.0f && nowSlope_.y > slope_.y) {
						nowSlope_.y = slope_.y;
						slopeVelocity_.y = 0.0f;
					} else if (slopeVelocity_.y < 0.0f && nowSlope_.y < slope_.y) {
						nowSlope_.y = slope_.y;
						slopeVelocity_.y = 0.0f;
					} else if (float.IsNaN(slope_.y) || float.IsInfinity(slope_.y)) { //エラーとったらリセット
						nowSlope_.y = 0;
						slopeVelocity_.y = 0.0f;
					}
					
					if (background_ != null) {
						// The background x is nowSlope_.x × 20 - 15, which ranges from -35 to 5
						// for tilt in [-1, 1]. Its y is fixed at 40.
						background_.localPosition = new Vector3(nowSlope_.x * 20 - 15.0f, 40.0f, 0.0f);
					}
					
					/* 遠近法 */
					for (int i = 0; i < 5; i++) {
						// Parallax per slot. The x gain falls from 100 at slot 0 to 36 at slot 4,
						// and the y gain rises from 4 to 16.8, so each slot shifts by a different
						// amount.
						float offsetX = nowSlope_.x * (5.0f - ((float)i * 0.8f)) * 20.0f;
						float offsetY = nowSlope_.y * (5.0f - ((float)(5 - i) * 0.8f)) * 4.0f;
						// Position and scale are rewritten every frame for all five slots, from
						// the base lists plus the tilt offset.
						unitParents_[i].transform.localPosition = new Vector3(unitPositions_[i].x + offsetX, unitPositions_[i].y - offsetY, -20 + i * 2);
						unitParents_[i].transform.localScale = new Vector3(unitScales_[i], unitScales_[i], unitScales_[i]);
					}	
					
					// The enemy uses the slot 2 gains, 68 on x and 10.4 on y.
					float enemyOffsetX = nowSlope_.x * (5.0f - 2 * 0.8f) * 20.0f;
					float enemyOffsetY = nowSlope_.y * (5.0f - (5 - 2) * 0.8f) * 4.0f;
					enemyParent_.transform.localPosition = new Vector3(enemyPosition_.x + enemyOffsetX, enemyPosition_.y - enemyOffsetY, 0);
					enemyParent_.transform.localScale = new Vector3(enemyScale_, enemyScale_, enemyScale_);
				}
				
				/**　
				 * シーン遷移直前の処理
				 */
				protected override void onLeave()
				{
					//背景シーンの破棄
					UnityEngine.Object.Destroy (SceneBase<MainSceneBg>.instance().gameObject);

					//UI破棄
					for (var i = 0; i < 5; i++) {
						// Releases each filled slot's uid texture and wait motion, then the enemy
						// motion, and finally disposes the whole TextureHolder.
						Kajitama kajitama = PlayerParam.instance().takeKajitama(i);
						if (kajitama != null) {
							TextureHolder.instance().remove(kajitama.uid, true);
							spritestudio.unload(kajitama.getWaitMotion());
						}
					}
					
					if (mainEnemy_ != null) {
						spritestudio.unload(mainEnemy_.getWaitMotion());
					}
					
					TextureHolder.instance().dispose();
				}
				
				protected override void onDestroy()
				{
				}
				
				/**
				 * フレンドボタンを押したときに呼ばれるビヘイビア
				 */
				public void onFriendButtonPushed()
				{
					// Passes this scene's moniker under "backSceneName" to the friend scene before
					// changing to it.
					if (!isConnecting_) {
						Parcels parcels = new Parcels ();
						parcels.add(Parcel.create ("backSceneName", moniker));
						
						delivery(UiFriendTopScene.moniker, parcels);
						changeScene(UiFriendTopScene.moniker, false);
					}
				}
				
				/**
				 * メッセージボタンを押したときに呼ばれるビヘイビア
				 */
				public void onMessageButtonPushed()
				{
					if (!isConnecting_) {
						Parcels parcels = new Parcels ();
						parcels.add(Parcel.create ("backSceneName", moniker));
						
						delivery(UiMessageScene.moniker, parcels);
						changeScene(UiMessageScene.moniker, false);
					}
				}
				
				/** リーダーサポートボタンを押したときの処理 */ 
				public void onFrontDollButtonPushed() {
					// Toggles the front unit panel. A fully visible panel fades out and the label
					// shows the chapter number and title; an inactive panel fades in and the label
					// shows the leader again. During a fade neither test passes, so taps are
					// ignored.
					if (!isConnecting_) {
						if(frontUnit_.cachedGameObject.activeInHierarchy && frontUnit_.alpha >= 1.0f){
							StartCoroutine(fadeOut(frontUnit_, 0.3f));
							int worldId;
							int areaId;
							int questId;
							ISingleton<QuestProgress>.instance().getNextQuest(out worldId, out areaId, out questId);
							string questNo = "第" + worldId + "話";
							// The chapter title comes from the quest master indexed by worldId.
							string questName = MasterParam.instance().GetMasterQuestData()[worldId].name;
							leaderName_.text = questNo + "　" + questName;
						} else if (!frontUnit_.cachedGameObject.activeInHierarchy) {
							StartCoroutine(fadeIn(frontUnit_, 0.3f));
							leaderName_.text = "Leader " + PlayerParam.instance().takeKajitama(0).getName();
						}
					}
				}
				
				/** 左ボタンを押したときの処理 */
				public void onMenuLeftButtonPushed () {
					// Ignored while a request is running or the wheel is already turning.
					if (!isConnecting_) {
						if (!isMovingButton_) {
							StartCoroutine (moveButtonToLeft ());
						}
					}
				}
				
				/** 右ボタンを押したときの処理 */
				public void onMenuRightButtonPushed () {
					if (!isConnecting_) {
						if (!isMovingButton_) {
							StartCoroutine (moveButtonToRight ());
						}
					}
				}
				
				/// <summary>
				/// Tapping the centre runs the selected action, tapping button 1 or 3 rotates
				/// toward it, and buttons 0 and 4 do nothing. The sender must be a GameObject, or
				/// the cast throws.
				/// </summary>
				public void onMenuButtonPushed (UnityEngine.Object button) {
					if (!isConnecting_) {
						if (!isMovingButton_) {
							int index = menuButtons_.IndexOf (((GameObject)button).GetComponent<UI2DSprite>());
							if (index == 2) {
								// Parity picks the action: even runs quest (index 2) and odd runs
								// event (index 0).
								menuBehaviours_[selectedMenuButtonLabel_ % 2 == 0 ? 2 : 0]();
							}
							else if (index == 1) {
								StartCoroutine (moveButtonToLeft ());
							}
							else if (index == 3) {
								StartCoroutine (moveButtonToRight ());
							}
						}
					}
				}
				
				private void onEventButtonPushed()
				{
					if (!isConnecting_) {
						// Holding more units or weapons than the maximum opens the matching limit
						// dialog. Being exactly at the maximum still enters the event map.
						int haveDollNum = PlayerParam.instance().GetDolls().Count;
						int maxDollNum = PlayerParam.instance().getHaveMaxDoll();
						
						int haveWeaponNum = PlayerParam.instance().GetWeapons().Count;
						int maxWeaponNum = PlayerParam.instance().getHaveMaxWeapon();
						
						if(haveDollNum > maxDollNum){
							openUnitDialog(); //ユニット上限に達しているか
						}else if(haveWeaponNum > maxWeaponNum){
							openWeaponDialog(); //武器上限に達しているか
						}else{
							Parcels parcels = new Parcels();
							/* マップエリア用のパーセルセット */
							parcels.add (Parcel.create ("areaStatus", UiMapArea.AreaStatus.kEvent));
							delivery(UiMapArea.moniker, parcels);
							changeScene(UiMapArea.moniker, false);
						}
					}
				}
				
				private void onColosseumButtonPushed()
				{
					if (!isConnecting_) {
						/* ドキュメントにないので無視 */
					}
				}
				
				private void onQuestButtonPushed()
				{
					if (!isConnecting_) {
						// The quest map opens with no parcels. The event route passes areaStatus
						// kEvent instead.
						changeScene(UiMapArea.moniker, false);
					}
				}
				
				private void onRaidButtonPushed()
				{
					if (!isConnecting_) {
						/* まだ遷移先がない */
					}
				}
				
				/**
				 * scrollviewでスワイプしたかどうかの判定
				 */
				private void onTouchUp(lib.input.Finger finger, int no)
				{
					// A release starts a wheel rotation only when the touch began inside a fixed
					// triangle and moved more than 60 horizontally.
					if (!isConnecting_) {
						/* スクロールビューでスワイプしたら無視 */
						Vector2 finalTouchPos = finger.getPosition().start;
						
						// Triangle corners in screen-space units.
						Vector2[] inputPos = {
							new Vector2(640,-380),
							new Vector2(0.0f,-755),
							new Vector2(640,-755),
						};
						bool isTouchScrollView = false;
						
						// Half-plane test. With this winding, a point inside gives a positive
						// cross product on all three edges, so any negative one marks the touch as
						// outside the triangle and ignores the swipe. Normalising does not change
						// the signs.
						for (int i = 0; i < 3; ++i) {
							Vector2 edgeVec = inputPos[(i+1)%3] - inputPos[i];
							Vector2 touchVec = finalTouchPos - inputPos[i];
							edgeVec.Normalize();
							touchVec.Normalize();
							float crossProduct = edgeVec.x * touchVec.y - edgeVec.y * touchVec.x;
							if (crossProduct < 0) {
								isTouchScrollView = true;
								break;
							}
						}
						if (!isTouchScrollView) {
							Vector2 dragVec = finger.getPosition().delta;
							// A swipe right rotates the wheel right and a swipe left rotates it
							// left, with a 60-unit dead zone.
							if (dragVec.x > 60) {
								onMenuRightButtonPushed();
							} else if (dragVec.x < -60) {
								onMenuLeftButtonPushed();
							}
						}
					}
				}
				
				/// <summary>
				/// Acts only when the tapped banner is the centred one. nextScene_ values 3 to 8
				/// choose the destination, and any other value does nothing.
				/// </summary>
				private void onBannerButtonPressed(BannerIconParam iconParam)
				{
					if(selectBannerIndex_ == iconParam.id_){
						Parcels parcels = new Parcels();
						// The parcels are filled only for the notice webview (5) and the event map
						// (8).
						switch(iconParam.nextScene_){
							case 3: //mission
								openDialog(UiMission.moniker, 
									delegate() {
										SceneBase<UiMission>.instance().setupBackButtonCallback(
											delegate() {
												// 戻るボタン押下時にメッセージを確認する
												setupConnectMessageGetList(false);
											}
										);
									}
								);
								break;
							case 4: // 招待コード
								changeSceneFade(UiShotaiCodeInput.moniker);
								break;
							case 5: // お知らせ
								parcels.add( Parcel.create ("webviewHost", Constant.Net.kInformationURL) );
								delivery(OneButtonWebviewDialog.moniker, parcels);
								openDialog(OneButtonWebviewDialog.moniker, 
										() => SceneBase<OneButtonWebviewDialog>.instance().setTitle("お知らせ"));
								break;
							case 6: // ガチャ
								changeSceneFade(UiGachaTopScene.moniker);
								break;
							case 7:  //PU
								changeSceneFade(UiGachaTopBScene.moniker);
								break;
							case 8:  //Event
								parcels.add (Parcel.create ("areaStatus", UiMapArea.AreaStatus.kEvent));
								delivery(UiMapArea.moniker, parcels);
								changeScene(UiMapArea.moniker, false);
								break;
						}
					}
				}
				
				/** バナーの設定 */
				private void setupBunnerSprite()
				{
					// Filters the master banners, then waits for pending level loads and downloads
					// the sprites one after another.
					loadingBunnerParent_.SetActive(true);
					
					var list = MasterParam.instance().GetMasterBannerData();
					bannerDataList_  = new List<BannerData>();
					foreach (var key in list.Keys) {
						var banner = list[key];
						
						/* タイトルに表示するバナーであり */
						if(banner.sceneId_ == 1) {
							/* iOSリリースバージョンに限りショトキャンを除く */
							if(Constant.Net.IsApple_ && banner.nextSceneId_ == 4) {
								// When IsApple_ is set, banners whose nextSceneId_ is 4 are left
								// out.
								continue;
							}
							
							/* ずっと表示 */
							if(banner.time_ == 0) {
								// time_ 0 means the banner is always shown.
								bannerDataList_.Add(banner);
							} else {
								//それ以外は期間時間取得
								long startTime = banner.startDate_;
								// The window is open after startDate_ and up to startDate_ +
								// endData_. With start 1000 and length 600, it shows for 1000 <
								// now ≤ 1600.
								long endTime = startTime + banner.endData_;
								//イベント開始前は通らない
								if(startTime < ServerTime.current && ServerTime.current <= endTime){
									bannerDataList_.Add(banner);
								}
							}
						}
					}
					
					bannerSpriteList_  = new List<Sprite>();
					// An empty list only hides the indicator, so no banner objects or centring
					// helper are created.
					StartCoroutine(waitSignal(new WaitLoadLevelSignal(), delegate() {
						if (bannerDataList_.Count > 0) {
							setupBunnerSprite(0);
						} else {
							loadingBunnerParent_.SetActive(false);
						}
					}));
				}
				
				/// <summary>
				/// Downloads banner number count. Each completion starts the next one at the
				/// current sprite count, and after the last it builds the strip. A failure shows an
				/// error dialog and the chain stops there, leaving the indicator visible.
				/// </summary>
				private void setupBunnerSprite(int count)
				{
					string fileName = bannerDataList_[count].textureName_;
					// Banner images are read from the "banner/" folder under kResourceURL.
					string urlHead = Constant.Net.kResourceURL + "banner/"; //Constant.Net.kBannerURLは古いので注意
					string bunnerFullURL = urlHead + fileName + ".png";
					
					loadTextureURL(bunnerFullURL, fileName,
						delegate() { 
							Texture2D tex = TextureHolder.instance().find(fileName);
							// Each banner sprite is cropped to 402 × 82 at (1, 429) of its
							// texture.
							Sprite bunner = createSprite(tex, new Rect(1f, 429f, 402f, 82f), Vector2.zero, 100f, 0 ,true);
							bannerSpriteList_.Add(bunner);
							
							if(bannerSpriteList_.Count < bannerDataList_.Count){
								setupBunnerSprite(bannerSpriteList_.Count);
							} else {
								loadingBunnerParent_.SetActive(false);
								setupBunnerObjAll();
							}
						}, delegate(string error) {
							string message = Language.text(LanguageKey.kInvalidServerResponse);
							openConnectErrorDialog(message, null);
						}
					);
				}
				
				/// <summary>
				/// Lays out banners 440 apart. Copies of the last two banners go in front and
				/// copies of the first two go behind, so the drag handlers can step past either end
				/// and then jump back to the real banner.
				/// </summary>
				private void setupBunnerObjAll(){
					enableWarpRight_ = false;
					enableWarpLeft_ = false;
					resetAutoScroll_ = false;
					
					bannerObjList_ = new List<GameObject>();
					
					//バナー1枚だけは色々特別
					if(bannerSpriteList_.Count <= 1){
						// A single banner gets no dummies, and its scroll view is disabled.
						setupBunnerObj(new Vector3((float)0*440, 0, 0), 0, false);
						
						UIScrollView scrollView = bannerParent_.GetComponent<UIScrollView>();
						scrollView.enabled = false;
					} else {
						// ダミーを最初に追加
						int addPositionX = -880;
						// For N = 3, banners 1 and 2 are copied to -880 and -440, the real banners
						// sit at 0, 440 and 880, and banners 0 and 1 are copied to 1320 and 1760.
						setupBunnerObj(new Vector3((float)addPositionX, 0, 0), bannerSpriteList_.Count-2, true);
						addPositionX = -440;
						setupBunnerObj(new Vector3((float)addPositionX, 0, 0), bannerSpriteList_.Count-1, true);
						
						// 本物
						for(int i = 0; i < bannerSpriteList_.Count; i++){
							addPositionX = 440 * i;
							setupBunnerObj(new Vector3((float)addPositionX, 0, 0), i, false);
						}
						
						// ダミーを最後に追加
						addPositionX = 440 * bannerSpriteList_.Count;
						setupBunnerObj(new Vector3((float)addPositionX, 0, 0), 0, true);
						addPositionX = 440 * (bannerSpriteList_.Count+1);
						setupBunnerObj(new Vector3((float)addPositionX, 0, 0), 1, true);
					}
					
					/* 最初の値を設定するよ */
					selectBannerIndex_ = 0;
					
					//アイコンのセンタリング
					moveToCenter_ = new MoveToCenterScroll(bannerParent_, onScrollDragFinished, onMoveCenterFinished);
					// Centring starts on object 2, the first real banner, or on object 0 when
					// there is only one.
					moveToCenter_.init(bannerObjList_[bannerObjList_.Count > 1 ? selectBannerIndex_ + 2 : 0], new UnityEngine.Vector3(100f, 0f, 0f));
					
					//マーク
					initArrayMark();
					setupArrayMark();
					
					//自動スクロール処理
					if (bannerSpriteList_.Count > 1) {
						// Auto-scroll runs only when there is more than one banner.
						setupAutoScroll();
					}
				}
				
				/// <summary>
				/// Creates one banner under bannerParent_. Real banners get a BannerIconParam and a
				/// tap callback; dummies have their collider and button turned off so that only
				/// real banners respond to taps.
				/// </summary>
				private void setupBunnerObj(Vector3 pos, int index, bool isDummy){
					GameObject bunnerPrefab = Instantiate(bannerPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
					bunnerPrefab.transform.parent = bannerParent_.transform;
					bunnerPrefab.transform.localPosition = pos;
					bunnerPrefab.transform.localScale = Vector3.one;
					
					Utility.setLayer(bunnerPrefab, bannerParent_.layer);
					
					bannerObjList_.Add(bunnerPrefab);
					
					/* Sprite */
					UI2DSprite bunner = bunnerPrefab.GetComponent<UI2DSprite>();
					bunner.sprite2D = bannerSpriteList_[index];
					
					/* ClickCallBack */
					if(!isDummy){
						BannerIconParam param = bunnerPrefab.AddComponent<BannerIconParam>();
						// bannerObjList_.Count - 3 after the Add gives the real index, because two
						// dummies come first. The first real banner gives 3 - 3 = 0.
						param.id_ = bannerSpriteList_.Count > 1 ? bannerObjList_.Count-3 : 0;
						param.nextScene_ = bannerDataList_[index].nextSceneId_;
						
						UIButton button = bunnerPrefab.GetComponent<UIButton>();
						setButtonCallback(button, "onBannerButtonPressed", param);
					}else{
						/* サイトへの遷移機能をはずす */
						BoxCollider collider = bunnerPrefab.GetComponent<BoxCollider>();
						collider.enabled = false;
						UIButton button = bunnerPrefab.GetComponent<UIButton>();
						button.enabled = false;
					}
				}
				private void initArrayMark()
				{
					markPointList_ = new List<GameObject>();
					for (int i = 0; i < bannerSpriteList_.Count; ++i)
					{
						GameObject markPointPrefab = Instantiate(markPointPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
						Utility.setLayer(markPointPrefab, markPointParent_.layer);
						markPointPrefab.transform.parent = markPointParent_.transform;
						Vector3 startPos = Vector3.zero;
						// Marks are 24 apart and centred on zero. For N = 3 they sit at -24, 0 and
						// 24.
						startPos.x += (float)(i*24 - ((bannerSpriteList_.Count - 1) * 12));
						markPointPrefab.transform.localPosition = startPos;
						markPointPrefab.transform.localScale = Vector3.one;
						
						markPointList_.Add(markPointPrefab);
						
						GameObject markOn = markPointPrefab.transform.FindChild("mark_on").gameObject;
						markOn.SetActive(false);
						UI2DSprite markOnSprite = markOn.GetComponent<UI2DSprite>();
						markOnSprite.depth = 10;
						
						GameObject markOff = markPointPrefab.transform.FindChild("mark_off").gameObject;
						markOff.SetActive(true);
						UI2DSprite markOffSprite = markOff.GetComponent<UI2DSprite>();
						markOffSprite.depth = 10;
					}
				}
				/// <summary>
				/// Turns every mark off and then lights only the one at selectBannerIndex_.
				/// </summary>
				private void setupArrayMark()
				{
					GameObject markOn = null;
					GameObject markOff = null;
					foreach (var pm in markPointList_)
					{
						markOn = pm.transform.FindChild("mark_on").gameObject;
						markOn.SetActive(false);
						markOff = pm.transform.FindChild("mark_off").gameObject;
						markOff.SetActive(true);
					}
					markOn = markPointList_[selectBannerIndex_].transform.FindChild("mark_on").gameObject;
					markOn.SetActive(true);
					markOff = markPointList_[selectBannerIndex_].transform.FindChild("mark_off").gameObject;
					markOff.SetActive(false);
				}
				
				/// <summary>
				/// Any pending warp is finished first. The strip's x is then compared with the
				/// resting position of the selected banner, -440 × index + 131. Being more than 50
				/// past it on either side moves one banner; otherwise the current banner is
				/// re-centred.
				/// </summary>
				private void onScrollDragFinished()
				{
					if (!isConnecting_) {
						if(enableWarpRight_ || enableWarpLeft_) {
							onMoveCenterFinished();
						}
						
						// 自動スクロールを復帰
						resetAutoScroll_ = true;
						
						float localPosX = bannerParent_.transform.localPosition.x;
						int selectIndex = selectBannerIndex_;
						
						/* 50px以上ズレていたらスライドさせる */
						if (localPosX < -selectIndex * 440 + 131 - 50){
							// Example: with index 1 the rest position is -309, so x < -359 steps
							// forward and x > -259 steps back.
							onScrollDragFinishedRightMove();
						}
						else if (localPosX > -selectIndex * 440 + 131 + 50){
							onScrollDragFinishedLeftMove();
						}
						else{
							onScrollDragFinishedNotMove();
						}
					}
				}
				
				private void onScrollDragFinishedRightMove()
				{
					// The target object is picked from the old index. On the last real banner this
					// lands on the trailing copy of banner 0.
					int selectIndex = selectBannerIndex_ + 1;
					
					// Count - 5 is the last real index. Past it, the selection wraps to 0 and
					// warp-left is armed, so the strip jumps back once centring ends.
					if(selectBannerIndex_ < bannerObjList_.Count-5) {
						selectBannerIndex_ ++;
					} else {
						selectBannerIndex_ = 0;
						enableWarpLeft_ = true;
					}
					// Object selectIndex + 2, because real banners are offset by the two leading
					// dummies.
					moveToCenter_.update(bannerObjList_[selectIndex+2]);
					
					setupArrayMark();
				}
				
				private void onScrollDragFinishedLeftMove()
				{
					int selectIndex = selectBannerIndex_ - 1;
					
					// At index 0, the target is object 1, the leading copy of the last banner. The
					// selection becomes N - 1 and warp-right is armed.
					if(selectBannerIndex_ > 0) {
						selectBannerIndex_ --;
					} else {
						selectBannerIndex_ = bannerObjList_.Count-5;
						enableWarpRight_ = true;
					}
					moveToCenter_.update(bannerObjList_[selectIndex+2]);
					
					setupArrayMark();
				}
				
				private void onScrollDragFinishedNotMove()
				{
					int selectIndex = selectBannerIndex_;
					moveToCenter_.update(bannerObjList_[selectIndex+2]);
				}
				
				/// <summary>
				/// Jumps the strip from a dummy to the real banner that shows the same sprite.
				/// Position and clipOffset are moved together so the visible content does not
				/// shift.
				/// </summary>
				private void onMoveCenterFinished()
				{
					if (!isConnecting_) {
						if(enableWarpRight_){
							enableWarpRight_ = false;
							
							Vector3 addPos = bannerParent_.transform.localPosition;
							// Rest position of the last real banner, -440 × (N - 1) + 131. For N =
							// 3 that is -749.
							addPos.x = (float)(-440 * (bannerObjList_.Count-5) + 131);
							bannerParent_.transform.localPosition = addPos;
							
							UIPanel uiPanel = bannerParent_.GetComponent<UIPanel> ();
							// The clip offset follows the jump, 440 × (N - 1) - 100, which is 780
							// for N = 3.
							uiPanel.clipOffset = new Vector2((float)(440 * (bannerObjList_.Count - 5)-100), 0.0f);
						}else if(enableWarpLeft_){
							enableWarpLeft_ = false;
							
							Vector3 addPos = bannerParent_.transform.localPosition;
							addPos.x = (float)131;
							bannerParent_.transform.localPosition = addPos;
							
							UIPanel uiPanel = bannerParent_.GetComponent<UIPanel> ();
							uiPanel.clipOffset = new Vector2(-100, 0.0f);
						}
					}
				}
				
				/// <summary>
				/// Loops indefinitely. Each cycle waits 2 s and for any drag to end. If the user
				/// dragged in the meantime, it waits another 2 s and clears the flag; otherwise it
				/// advances one banner to the right. Either way it restarts itself.
				/// </summary>
				private void setupAutoScroll(){
					StartCoroutine(setupAutoScroll(delegate(){
						if(resetAutoScroll_){
							StartCoroutine(waitSignal(new SecondsSignal(2.0f), delegate() {
								resetAutoScroll_ = false;
								setupAutoScroll();
							}));
						}else{
							onScrollDragFinishedRightMove();
							setupAutoScroll();
						}
		       		}));
				}
				
				/// <summary>
				/// Waits kTime seconds frame by frame, then waits while the scroll view reports
				/// dragging, and finally calls finishFunc when it is set.
				/// </summary>
				private IEnumerator setupAutoScroll(System.Action finishFunc){
					float kTime = 2.0f;
					float time = kTime;
					
					while (time > 0.0f) { /* 少し待って */
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}
					
					UIScrollView scrollView = bannerParent_.GetComponent<UIScrollView>();
					while (scrollView.isDragging) { /* 勝手に動いてる間は */
						yield return new WaitForEndOfFrame();
					}
					
					if (finishFunc != null) { /* もう勝手に動いてないので終了 */
						finishFunc();
					}
				}

				/** フェードイン */
				private IEnumerator fadeIn (UIRect sprite, float duration)
				{
					// Activates the target and raises alpha along the eased curve, ending at
					// exactly 1.
					float time = duration;
					
					sprite.cachedGameObject.SetActive (true);
					
					while (time > 0.0f) {
						float t = Easing.ease(Easing.time (time, duration));
						sprite.alpha = t;
						
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}

					sprite.alpha = 1.0f;
				}
	
				/** フェードアウト */
				private IEnumerator fadeOut (UIRect sprite, float duration)
				{
					// Lowers alpha to 0 and then deactivates the object, which is the state
					// onFrontDollButtonPushed checks to fade it back in.
					float time = duration;
					
					sprite.cachedGameObject.SetActive (true);
					
					while (time > 0.0f) {
						float t = Easing.ease(Easing.time (time, duration));
						sprite.alpha = 1.0f - t;
						
						yield return new WaitForEndOfFrame();
						time -= Time.deltaTime;
					}

					sprite.alpha = 0.0f;
					sprite.cachedGameObject.SetActive (false);
				}

				
				/// <summary>
				/// Maps ids in groups of six onto six images: 1–6 give image 1, 7–12 give image 2,
				/// and so on up to 31–36 giving image 6. Any other id falls back to image 1, so id
				/// 14 loads ".../ui_doll_0003".
				/// </summary>
				private Sprite getUnitTexture(int id)
				{
					string pass = "textures/ui_main_chara/ui_doll_{0:0000}";
					
					switch(id)
					{
					case(1):
					case(2):
					case(3):
					case(4):
					case(5):
					case(6):
						return Resources.Load<Sprite>(string.Format(pass, 1));
					case(7):
					case(8):
					case(9):
					case(10):
					case(11):
					case(12):
						return Resources.Load<Sprite>(string.Format(pass, 2));
					case(13):
					case(14):
					case(15):
					case(16):
					case(17):
					case(18):
						return Resources.Load<Sprite>(string.Format(pass, 3));
					case(19):
					case(20):
					case(21):
					case(22):
					case(23):
					case(24):
						return Resources.Load<Sprite>(string.Format(pass, 4));
					case(25):
					case(26):
					case(27):
					case(28):
					case(29):
					case(30):
						return Resources.Load<Sprite>(string.Format(pass, 5));
					case(31):
					case(32):
					case(33):
					case(34):
					case(35):
					case(36):
						return Resources.Load<Sprite>(string.Format(pass, 6));
					}
					
					return Resources.Load<Sprite>(string.Format(pass, 1));
				}
				
				/**
				 * ミッションクリアのポップアップ表示
				 */
			 	private void setupMissionClearDialog(System.Action finishFunc)
				{
					// Requires at least one cleared id, because the single-mission branch reads
					// clearMissions[0]. The caller checks this before it runs.
					int tryMissionSetId = PlayerParam.instance().GetMissionProgress().tryMissionSetId_;
					List<int> clearId = PlayerParam.instance().GetMissionProgress().clearMissionId_;
					
					List<MissionItem> missions = PlayerParam.instance().GetMissionProgress().getTryMissionItemList(tryMissionSetId);
					List<MissionItem> clearMissions = new List<MissionItem>();
					// Each cleared id is used directly as an index into the current set's mission
					// list.
					foreach (var id in clearId) {
						MissionItem clearMission = missions[id];
						clearMissions.Add(clearMission);
					}
					
					string message = string.Empty;
					// One mission shows its text and reward amount. Several show their count, the
					// first mission's item name and the summed amount, so amounts of 5, 5 and 10
					// appear as 20.
					if (clearMissions.Count <= 1) {
						MissionItem clearMission = clearMissions[0];
						string title = clearMission.text_.Replace("\n", string.Empty);
						message = "パネルミッション\n『" + title + "』達成！\n\n"
							+ MasterParam.instance().GetItemName(clearMission.itemType_, clearMission.itemId_) + "を" + clearMission.amount_ + "個\n獲得しました。";
					} else {
					
						int amount = 0;
						foreach (var clearMission in clearMissions) {
							amount += clearMission.amount_;
						}
						message = "パネルミッションを\n" + clearMissions.Count + "つ達成！\n\n"
							+ MasterParam.instance().GetItemName(clearMissions[0].itemType_, clearMissions[0].itemId_) + "を" + amount + "個\n獲得しました。";
					}
					openDialog(
						OneButtonDialog.moniker,
						delegate() {
							OneButtonDialog d = SceneBase<OneButtonDialog>.instance();
							d.setTitle(Language.text(LanguageKey.kAttention));
							d.setText(message);
							d.setOKButtonLabel(Language.text(LanguageKey.kOk));
							// Closing with OK runs finishFunc, which continues the request chain.
							d.onOK += delegate (MonoBehaviour button) {
								if (finishFunc != null) {
									finishFunc();
								}
							};
						}
					);
				}
				
				/**
				 * ステージミッション全クリアのダイアログ
				 */
				private void setupMissionSetClearDialog(System.Action finishFunc)
				{
					// The completed set's reward comes from the mission master, indexed by
					// tryMissionSetId_.
					int clearSetId = PlayerParam.instance().GetMissionProgress().tryMissionSetId_;
					MissionSet missionSet = MasterParam.instance().GetMasterMissionData().missionSet_[clearSetId];
					
					string missionSetName = string.Empty;
					// Only set ids 1 and 2 get a name prefix. Other ids leave the prefix empty.
					switch(clearSetId){
					case 1:
						missionSetName = "初級";
						break;
					case 2:
						missionSetName = "上級";
						break;
					}
					
					string message = missionSetName + "パネルミッションコンプリート！\n\n" +
						MasterParam.instance().GetItemName(missionSet.itemType_, missionSet.itemId_) + "x" + missionSet.amount_ +
						"を獲得しました！\nメッセージから受け取ってください";

					openDialog(
						OneButtonDialog.moniker,
						delegate() {
							OneButtonDialog d = SceneBase<OneButtonDialog>.instance();
							d.setTitle(Language.text(LanguageKey.kAttention));
							d.setText(message);
							d.setOKButtonLabel(Language.text(LanguageKey.kOk));
							d.onOK += delegate (MonoBehaviour button) {
								if (finishFunc != null) {
									finishFunc();
								}
							};
						}
					);
				}
			}
		}
	}
}
