/*
 * Handles the battle scene's button callbacks for the result screen, friend requests, continuing
 * after defeat, the pause and retire menus, the speed toggle and the special-boss prompt. Most
 * handlers play sound effects and then pass control to a new state object through changeState, so
 * the battle flow lives in those states. Dialog paths, such as rank-up and crystal purchase, open
 * a dialog by moniker and attach callbacks in the action given to openDialog; those callbacks call
 * changeState later. Two Signal subclasses let a state wait until gauges stop animating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using game.common;
using game.character;
using game.save;
using game.data.friend;
using game.scene.battle2.state;
using game.scene.shop;
using game.scene.mainmenu;
using game.dialog;
using game.scene.loading;

namespace game.scene.battle2 {

public partial class Battle : SceneBase<Battle> {
	/// <summary>
	/// Explicit values pin each quest type to a fixed integer, so reordering the members would not
	/// change stored or compared numbers.
	/// </summary>
	public enum QuestType {
		Normal = 0,		// ノーマル
		Event = 1,
		Raid = 2,		// レイド
		Sub = 3			// サブクエスト
	}

	/// <summary>
	/// Fires once its single gauge is no longer animating. The gauge passed to the constructor must
	/// be non-null.
	/// </summary>
	private class WaitGaugeAnimation : game.common.signal.Signal
	{
		Gauge gauge_ = null;

		public WaitGaugeAnimation(Gauge g) { gauge_ = g; }
		public override bool isFire()
		{
			return gauge_.isAnimating() == false;
		}
	}

	/// <summary>
	/// Fires only when no gauge in the list is animating. An empty list fires at once.
	/// </summary>
	private class WaitGaugeAnimations : game.common.signal.Signal
	{
		List<Gauge> gauge_ = null;

		public WaitGaugeAnimations( List<Gauge> g ) { gauge_ = g; }
		public override bool isFire()
		{
			foreach(Gauge g in gauge_)
			{
				if(g.isAnimating()==true) return false;
			}
			return true;
		}
	}

	// 勝利時の戦闘
	public void onResultOkPressed()
	{
		// This three-sound sequence recurs in most button handlers below.
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		// ボタンをタップ不可にする
		Component cmp = inspector_.resultOkButton.GetComponent<BoxCollider>();
		(cmp as Collider).enabled = false;
		cmp = inspector_.resultOkButton.GetComponent<UIButton>();
		(cmp as UIButton).enabled = false;

		// ランクアップがある場合
		if( isRankup_ )
		{
			openDialog( RankUpDialog.moniker, () => {
				RankUpDialog dialog = SceneBase<RankUpDialog>.instance();
				dialog.setDepth( 1 );
				// The saved player params go in index order 0, 1, 2, 4, 3. The dialog's OK handler
				// then uses the same friend check as the path without a rank-up.
				dialog.play( oldPlayerParams_[0], oldPlayerParams_[1], oldPlayerParams_[2], 
							 oldPlayerParams_[4], oldPlayerParams_[3] );
				dialog.onOK += (button) =>
				{
					// A guest friend that is not an NPC leads to the friend-request prompt. Any
					// other active friend goes straight to the clear-result end.
					Friend af = game.data.PlayerParam.instance().activeFriend;
					if(af.isGuest && af.isNpc==false)
						changeState( new FriendRequest(this) );
					else
						changeState( new ClearResultEnd(this) );
				};
			} );
		}
		else
		{
			Friend af = game.data.PlayerParam.instance().activeFriend;
			if(af.isGuest && af.isNpc==false)
				changeState( new FriendRequest(this) );
			else
				changeState( new ClearResultEnd(this) );
		}
	}

	public void onFriendRequestOk() {
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState( new FriendRequestConnect(this) );
	}

	public void onFriendRequestNo() {
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState( new ClearResultEnd(this) );
	}

	public void onResultItemPressed()
	{
		// The label shows the name of the pressed button's first child transform, so each item
		// button needs at least one child.
		string text = UIButton.current.transform.GetChild(0).name;
		inspector_.resultDropItemLavel.text = text;
		inspector_.resultDropItemLavel.enabled = true;
	}

	// 敗戦時の戦闘
	public void onContinueOkPressed()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		// 所持数確認
		Dictionary<string, object>[] shop = (Dictionary<string, object>[])ISingleton<DefineCache>.instance().defines.shops["shd"];
		// The continue cost is read from the shop entry with id 101 in the "shd" shop table, and
		// its "stone" value must be a boxed int.
		Dictionary<string, object> dic_shop = Array.Find(shop, (Dictionary<string, object> o) => { return (int)o["id"] == 101; });
		int crystal = (int)dic_shop["stone"];

		// With a cost of 5 and 3 crystals held, the purchase dialog opens. Holding exactly 5
		// passes the check and continues.
		if (ISingleton<SaveData>.instance().totalCrystal < crystal)
		{
			// 所持数が足りない場合
			openShopDialog();
			return;
		}

		// 所持数が足りている場合
		changeState(new CotinueConnect(this));
	}

	// 購入確認ダイアログを開く
	private void openShopDialog()
	{
		openDialog(TwoButtonDialog.moniker, () =>
		{
			TwoButtonDialog dialog = SceneBase<TwoButtonDialog>.instance();

			dialog.setDepth(1);
			dialog.setTitle("神晶石購入確認");
			dialog.setText("神晶石の所持数が足りません。\n今すぐ購入しますか?");

			dialog.onOK += (button) =>
			{
				// WaitState is entered before the shop windows open. Both shop branches then move
				// to PlayerDie when their window exits.
				changeState(new WaitState(this));

				// 生年月日登録チェック
				SaveData savedata = ISingleton<SaveData>.instance();
				int year, month;
				// getBirthday reports whether a birthday is registered; the year and month values
				// are not used here. Without a birthday, the age window opens instead of the
				// crystal list.
				if (savedata.getBirthday(out year, out month))
				{
					// 課金ダイアログへ遷移
					openDialog(ShopCrystalList.moniker, () =>
					{
						ShopCrystalList list = SceneBase<ShopCrystalList>.instance();

						// 終了時常に戦闘再開
						list.onExit += () => changeState(new PlayerDie(this));
					});
				}
				// 未登録の場合
				else
				{
					// 年齢確認ダイアログを開く
					openDialog(ShopAgeWindow.moniker, () =>
					{
						ShopAgeWindow age = SceneBase<ShopAgeWindow>.instance();

						// 終了時常に戦闘再開
						age.setOnExit(() => changeState(new PlayerDie(this)));
					});
				}
			};
			// Cancelling registers an empty handler, so the battle stays in its current state.
			dialog.onNG += (button) => {};
		});
	}

	public void onContinueCancelPressed()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new QuestLoseEnd(this));
	}

	public void isSpeedupPressed()
	{
		UI2DSprite sp = inspector_.speedUpBtn.transform.FindChild("double_speed_on").GetComponent<UI2DSprite>();

		// The sound plays only after preloading has finished, so a call made during setup stays
		// silent.
		if (isPreloadEnd_)
			onSe( "sse_0032.akb" );

		UI2DSprite up2xLabelSprite = inspector_.speedUpBtn.transform.FindChild("double_speed_on").FindChild("ui_b_speedup_on").GetComponent<UI2DSprite>();

		// Toggles between exactly 1.5 and 1.0. Any value other than 1.5 switches to 1.5, and the
		// exact float comparison holds because only these literals are assigned.
		if (inspector_.battleSpeed == 1.5f)
		{
			inspector_.battleSpeed = 1.0f;
			up2xLabelSprite.enabled = false;
			sp.enabled = false;
			setCharacterBattleSpeed();
		}
		else
		{
			inspector_.battleSpeed = 1.5f;
			up2xLabelSprite.enabled = true;
			sp.enabled = true;
			setCharacterBattleSpeed();
		}
	}

	// キャラクターのバトルスピード切替
	public void setCharacterBattleSpeed()
	{
		// Nothing changes while isUpdateBattleSpeed_ is false, though inspector_.battleSpeed has
		// already been updated by the caller.
		if (isUpdateBattleSpeed_ == false) return;

		// playerの速度設定
		foreach (CharacterObject character in getPlayerCharacters)
		{
			character.sprite.Speed = inspector_.battleSpeed;
		}

		// Enemyの速度設定
		foreach (CharacterObject character in enemyCharacters)
		{
			// Enemies scale their own motion speed. For example, a motionSpeed of 0.8 at battle
			// speed 1.5 gives a sprite speed of 1.2, while player sprites get 1.5 directly.
			character.sprite.Speed = character.character.toEnemy().motionSpeed * inspector_.battleSpeed;
		}
	}

	// ポーズ切替
	public void setPauseBtnActive(bool active)
	{
		Component cmp = inspector_.pauseBtn.GetComponent<BoxCollider>();
		(cmp as Collider).enabled = active;
		cmp = inspector_.pauseBtn.GetComponent<UIButton>();
		(cmp as UIButton).enabled = active;
	}

	public void pauseMainBack()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		// The speed button is re-enabled here because pressedPauseMain disabled it on entering the
		// pause menu.
		setSppedBtnActive(true);
		changeState(new PauseDialogEnd(this, new BattleMain(this), inspector_.pauseMainWindow));
	}

	public void pauseMainRetire()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new PauseDialogEnd(this, new PauseRetire(this), inspector_.pauseMainWindow));
	}

	public void pressedRetireOk()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		// クエストキャッシュ削除
		ISingleton<QuestBattleCache>.instance().clearData();
		// The cleared quest cache is saved before the scene ends, so the cleared state is also
		// stored.
		ISingleton<QuestBattleCache>.instance().save();

		BattleEnd(MainScene2.moniker, inspector_.retireWindow);
	}

	public void pressedRetireBack()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new PauseDialogEnd(this, new PauseMain(this), inspector_.retireWindow));
	}

	public void pressedJewelBack()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new PauseDialogEnd(this, new PauseMain(this), inspector_.jewelWindow));
	}
	
	public void pressedPauseMain()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		setSppedBtnActive(false);
		changeState(new PauseMain(this));
	}

	// The pause menu's volume arrows are mapped to the scene; the open PauseMain takes them.
	public void onBgmNumberButtonPressed(IconParam iconParam) { (status_ as PauseMain).onBgmNumberButtonPressed(iconParam); }
	/// <summary>
	/// These forwarders depend on status_ currently being a PauseMain. With any other state, the
	/// as-cast gives null and the call throws.
	/// </summary>
	public void onSeNumberButtonPressed(IconParam iconParam) { (status_ as PauseMain).onSeNumberButtonPressed(iconParam); }
	public void onVoiceNumberButtonPressed(IconParam iconParam) { (status_ as PauseMain).onVoiceNumberButtonPressed(iconParam); }

	// 投入一覧ボタン
	public void pauseMainJewel()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new PauseDialogEnd(this, new PauseJewel(this), inspector_.pauseMainWindow));
	}
	
	// はいボタン
	public void isSpecialBossBtnYes()
	{
		// The flag is set before the state change, so CheckSpecialBossEnd and later states can
		// read it.
		isSpecialBossBattle_ = true;
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new CheckSpecialBossEnd(this, true));
	}

	// いいえ
	public void isSpecialBossBtnNo()
	{
		onSe( "se_0011.akb" );
		onSe( "sse_0018.akb" );
		onSe( "sse_0032.akb" );
		
		changeState(new CheckSpecialBossEnd(this, false));
	}
	#region「はい」バトル用
	/// バトル準備
	public void preloadSpecialBoss()
	{
		// Hides the boss HP display and shows the connecting indicator. preloadSpecialBossEnd
		// removes the indicator once loading is done.
		GameObject specialBossHpObj = inspector.bossHpObject;
		specialBossHpObj.SetActive(false);
		Loading.showConnecting();

		List<AsyncLoader.Information> info = new List<AsyncLoader.Information>();

		// Groups are counted from 1. With stageEnd_ at 2, groups 1 and 2 are skipped and enemies
		// from group 3 onward are queued.
		int currentGroup = 1; // Groupは1から
		foreach (List<Enemy> enemies in enemyList_)
		{
			if (currentGroup <= stageEnd_) // ステージ終了は最終ステージではなく、進行中のステージ
			{
				currentGroup++;
				continue; // 倒したステージはロードしません
			}

			foreach (Enemy enemy in enemies)
			{
				// Doll units are left out of the preload.
				if (enemy.isDollUnit) continue; // 人形だったらスキップ
				preloadEnemy(enemy, info, false);
			}
		}

		if (player.isSummon) // 守護者戦
		{    
			// In a summon battle, the player's summon enemy is also queued, with the last argument
			// set to true.
			preloadEnemy(player.summonEnemy, info, true);
		}

		// preloadSpecialBossEnd runs once every queued asset has loaded.
		loadAsync(info, preloadSpecialBossEnd);
	}

	public void preloadSpecialBossEnd()
	{
		Loading.destroy();

		// Advancing stageEnd_ here matches the skip rule in preloadSpecialBoss, and CheckEnemy
		// then continues from the new stage.
		stageEnd_ += 1;

		changeState(new CheckEnemy( this ));
	}
	#endregion
}
}
