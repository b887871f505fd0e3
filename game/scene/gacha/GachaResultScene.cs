/*
 * Plays the summon result reveal. onStart reads the premium flag and the drawn dolls, then wait
 * builds the animation names, setupPreloadProduction loads the ones not yet in TextureHolder, and
 * its callback creates four SsSprite objects under productionParent_. setupProductionStart steps
 * ssIndex_ through them: each step plays one sprite, destroys the previous one, and starts a
 * coroutine that runs the shared nextSerifUpdate action after a tap or, at step 1, when the
 * animation ends. Step 2 also shows the doll image with its motion sprite, and the step after it
 * changes to the gacha top scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using game.scene.gacha;
using game.save;
using game.common.spritestudio;

namespace game.scene.gacha {

public class GachaResultScene : game.common.SceneBase<GachaResultScene> {
	
	/// <summary>
	/// このシーンを識別するための名前
	/// </summary>
	public static readonly game.common.SceneName moniker = "gacha_result";
	
	/// <summary>
	/// 瞬きアニメーションのssaファイル名の一式。この配列のindex番目の瞬きアニメーションを再生する
	/// </summary>
	private static readonly string[] startSs = {
		"gacha_r_ssa",
		"gacha_sr_ssa",
		"gacha_ssr_ssa"
	};

	/// <summary>
	/// フィナーレアニメーションのssaファイル名の一式。この配列のindex番目のフィナーレアニメーションを再生する
	/// </summary>
	private static readonly string[] endSs = {
		"gacha_end_n_ssa",
		"gacha_end_hn_ssa",
		"gacha_end_r_ssa",
		"gacha_end_sr_ssa",
		"gacha_end_ssr_ssa"
	};

	/// <summary>
	/// 召喚結果画面に個別のパーツを写すオブジェクトの親オブジェクト。演出の内容もシーンに持たせなければいけないので、Prefab化できない。
	/// </summary>
	[SerializeField] private GameObject productionParent_;

	/// <summary>
	/// 人形の画像を写すオブジェクトの親オブジェクト。演出の内容もシーンに持たせなければいけないので、Prefab化できない。
	/// </summary>
	[SerializeField] private GameObject dollImageParent_;
	
	/// <summary>
	/// 人形の改造を開始した後に召喚結果画面に写すオブジェクトの親オブジェクト。演出の内容もシーンに持たせなければいけないので、Prefab化できない。
	/// </summary>
	[SerializeField] private GameObject dollSSParent_;

	/// <summary>
	/// 召喚された人形
	/// </summary>
	private game.character.Kajitama drawingDoll_ { get; set; }
	
	/// <summary>
	/// 召喚された人形リスト
	/// </summary>
	private List<game.character.Kajitama> kajitamas_ { get; set; }

	/// <summary>
	/// 瞬きアニメーション以外で必要となるアニメーションのファイル名リスト
	/// </summary>
	private List<string> ssNameList_ { get; set; }

	/// <summary>
	/// 瞬きアニメーションを含んだアニメーションのリスト
	/// </summary>
	private List<SsSprite> ssSpriteList_ { get; set; }

	/// <summary>
	/// 召喚演出の進行度
	/// </summary>
	private int ssIndex_ { get; set; }

	/// <summary>
	/// 読み込んだアニメーションファイルの一式。シーンが消滅する時にアンロードする
	/// </summary>
	private List<string> spriteFiles_ { get; set; }

	/// <summary>
	/// スキップ処理用
	/// </summary>
	private bool isTap_ { get; set; }

	/// <summary>
	/// スキップ処理用
	/// </summary>
	private bool isAnimating_ { get; set; }

	/// <summary>
	/// プレミアム召喚時はtrue
	/// </summary>
	private bool isPremium_ { get; set; }
	
	/// <summary>
	/// シーンマネージャーの初期化が必要かどうか
	/// </summary>
	protected override bool isRequireResident { get {
			return false; 
	} }
	
	/// <summary>
	/// シーン開始時に１度実行される
	/// </summary>
	/// <param name="parcels">シーンを跨いでデータを受けとるための受け皿</param>
	protected override void onStart(game.common.delivery.Parcels parcels)
	{
		// BGM is halved while this scene runs; onLeave sets it back to 1.0.
		game.common.SceneBase<game.scene.main.UiResidentScene>.instance().setBgmVolume(0.5f);
		
		var isPremiumParcel = parcels.get("isPremium");
		// The flag defaults to false when the parcel gives no value.
		isPremium_ = isPremiumParcel.obtain<bool>(false);

		var dolls = parcels.get("dolls");
		kajitamas_ = dolls.obtain<List<game.character.Kajitama>>(null);
		// The reveal shows the first drawn doll.
		drawingDoll_ = kajitamas_[0];
		foreach (var doll in kajitamas_)
		{
			Debug.Log("id:" + doll.data.id_);
			Debug.Log("name:" + doll.name);
			Debug.Log("extend:" + doll.extend);
			Debug.Log("level:" + doll.level.level);
		}
		
		spriteFiles_ = new List<string>();
		// All setup continues asynchronously from here; nothing plays until the preload finishes.
		StartCoroutine(wait());
	}

	/// <summary>
	/// 更新処理
	/// </summary>
	protected override void onUpdate () {

	}
	
	/// <summary>
	/// シーンが終了する時に実行される
	/// </summary>
	protected override void onLeave()
	{
		game.common.SceneBase<game.scene.main.UiResidentScene>.instance().setBgmVolume(1.0f);
		// Releases each animation file recorded in spriteFiles_ when the scene ends.
		foreach (string file in spriteFiles_)
		{
			spritestudio.unload(file);
		}
	}

	/// <summary>
	/// スキップ処理用
	/// </summary>
	public void onBackGroundButtonPressed()
	{
		// Taps count once the reveal has started.
		if (isAnimating_)
		{
			playMetaSe("sse_0063", true);
			playMetaSe("sse_0026", true);
			playMetaSe("sse_0030", true);
			// Read by waitTap and waitPlayingAnimeAndTap, and cleared again in nextSerifUpdate
			// before the next step.
			isTap_ = true;
		}
	}

	/// <summary>
	/// se制御のための処理
	/// </summary>
	public void onSe(string file)
	{
		// The saved se setting is divided by 5, so a setting of 3 plays at 0.6 and a setting of 0
		// plays nothing.
		var seVolume = game.common.ISingleton<SaveData>.instance().se / 5f;
		if (seVolume <= 0f) return;
		
		daltalor.SDSoundManager.PlayingParameter oPlayingParameter = new daltalor.SDSoundManager.PlayingParameter();
		oPlayingParameter.setVolume(seVolume);
		playSe(file, oPlayingParameter, false);
	}

	/// <summary>
	/// シーンの寿命が終わるまで待つ
	/// </summary>
	/// <returns>コルーチン用返り値</returns>
	private IEnumerator wait()
	{
		ssNameList_ = new List<string>();
		ssNameList_.Add(isPremium_
			? "gacha_pickup_open_ssa"
			: "gacha_pickup_decide_ssa");

		// Each doll appends a start and an end name after the opening. Two dolls with rare 4 and 0
		// give: opening, gacha_ssr_ssa, gacha_end_ssr_ssa, gacha_r_ssa, gacha_end_n_ssa.
		foreach (game.character.Kajitama doll in kajitamas_)
		{
			// rare counts from 0 (n), as endSs's entries do. startSs begins at r (2), so n and
			// hn take the r opening.
			ssNameList_.Add(startSs[Mathf.Max(0, (int)doll.rare - 2)]);
			ssNameList_.Add(endSs[(int)doll.rare]);
		}
		
		// The whole list, for every doll, is preloaded, but the callback below builds sprites only
		// from the first entries.
		setupPreloadProduction(() =>
		{
			// The fourth sprite is the drawn doll's own (blink) motion.
			ssNameList_.Insert(3, drawingDoll_.getWaitMotion());
			ssSpriteList_ = new List<SsSprite>();

			// Exactly four sprites are built from the first four names: the opening, the first
			// doll's start and end, and its motion.
			for (int i = 0; i < 4; i++)
			{
				GameObject productionRoot = new GameObject();
				productionRoot.transform.parent = productionParent_.transform;
				productionRoot.transform.localPosition = new Vector3(0, 0, 0);
				productionRoot.transform.localScale = new Vector3(1, 1, 1);
				productionRoot.SetActive(false);

				ssSpriteList_.Add(productionRoot.AddComponent<SsSprite>());
				game.common.TextureHolder.instance().replaceDictionaryKey(
					ssNameList_[i],
					spritestudio.CustomSsSpriteCreater.assetName
				);
				// The frame rate is then set to 60 on a High budget and 50 otherwise.
				productionRoot.GetComponent<SsSprite>()._Set(ssNameList_[i]);
				((SsAnimation)ssSpriteList_[i]._animedata).settings.frameRate = (game.budget.get() == game.BudgetSetup.High) ? 60 : 50;

				// On premium draws, key frames of two parts of the opening sprite trigger sound
				// effects.
				if (isPremium_)
				{
					UISetting.uiDisable();
					SsPart pickupPreOpen = ssSpriteList_[0].FindPart("pickup_pre_open");
					pickupPreOpen.keyFrameCallbackDelegate = (part, value) =>
					{
						// Keeps the text after ", String: " in the key value, splits it by line,
						// and plays "<line>.akb" for each line containing "se".
						string data = ", String: ",
							str = value.ToString(),
							valueStr = str.Remove(0, str.IndexOf(data) + data.Length);

						string[] seList = valueStr.Split('\n');
						foreach (var se in seList)
						{
							if (se.Contains("se")) onSe(se + ".akb");
						}
					};

					SsPart weaponPreOpen = ssSpriteList_[0].FindPart("weapon_pre_open_0");
					weaponPreOpen.keyFrameCallbackDelegate = (part, value) =>
					{
						string data = ", String: ",
							str = value.ToString(),
							valueStr = str.Remove(0, str.IndexOf(data) + data.Length);

						string[] seList = valueStr.Split('\n');
						foreach (var se in seList)
						{
							if (se.Contains("se")) onSe(se + ".akb");
						}
					};
				}
			}

			// ssIndex_ starts at 0, so the opening sprite plays first.
			setupProductionStart();
		});

		// The coroutine ends at once; the reveal is driven by the callbacks above.
		yield break;
	}

	/// <summary>
	/// 召喚演出を終了して紋章台の召喚一覧へ遷移する
	/// </summary>
	private void resultEnd()
	{
		changeScene(UiGachaTopScene.moniker);
	}

	/// <summary>
	/// 召喚演出に必要な材料はここで全てダウンロードして画面に表示する
	/// </summary>
	private void setupPreloadProduction(System.Action onPreloadFinish)
	{
		List<game.common.AsyncLoader.Information> infoList = new List<game.common.AsyncLoader.Information>();
		List<game.common.AsyncLoader.TexturePack> textureList = new List<game.common.AsyncLoader.TexturePack>();

		// 瞬きアニメーション以外のアニメーションを読み込む
		for (int i = 0; i < ssNameList_.Count; i++)
		{
			// A placeholder is registered right away, so a name listed twice, such as two dolls of
			// the same rarity, is queued only once.
			if (game.common.TextureHolder.instance().find(ssNameList_[i]) == null)
			{
				infoList.Add(new game.common.AsyncLoader.Information(
					CustomSsAssetDataBase.getPath(ssNameList_[i]), typeof(SsAnimation), true));
				game.common.TextureHolder.instance().add(ssNameList_[i],
					game.common.AsyncLoader.TexturePack.defaultTexture);
			}
		}

		// 瞬きアニメーションを読み込む
		string weaponName = "gacha";
		// drawingDoll_ is the first drawn doll (onStart).
		drawingDoll_.uid = weaponName;
		// The doll's wait motion is tracked under the fixed key "gacha", which is also set as the
		// doll's uid.
		if (game.common.TextureHolder.instance().find(weaponName) == null)
		{
			infoList.Add(new game.common.AsyncLoader.Information(
				CustomSsAssetDataBase.getPath(drawingDoll_.getWaitMotion()), typeof(SsAnimation), true));
			game.common.TextureHolder.instance().add(weaponName, game.common.AsyncLoader.TexturePack.defaultTexture);

			textureList.Add(makePackedTipsTextureRule(drawingDoll_));
		}

		// With nothing to load, the callback runs synchronously.
		if (infoList.Count > 0)
		{
			Debug.Log("begin preload.");
			loadAsync(infoList, textureList, () =>
			{
				if (onPreloadFinish != null) onPreloadFinish();
			});
		}
		else
		{
			if (onPreloadFinish != null) onPreloadFinish();
		}
	}

	/// <summary>
	/// 中間アニメを再生します
	/// </summary>
	private void setupProductionStart()
	{
		// From now on background taps count as skips.
		isAnimating_ = true;
		//animation
		ssSpriteList_[ssIndex_].gameObject.SetActive(true);
		ssSpriteList_[ssIndex_].Play();

		// 前のアニメーションを削除する
		if (ssIndex_ > 0)
		{
			// Each step removes the sprite of the step before, so at most the current sprite and
			// the motion sprite remain.
			if (ssSpriteList_[ssIndex_ - 1] != null)
			{
				GameObject go = ssSpriteList_[ssIndex_ - 1].gameObject;
				if (go != null)
				{
					GameObject.Destroy(go);
				}
			}
		}

		// Step 2 plays the end animation and also reveals the doll image and the motion sprite at
		// index 3, which no later step destroys.
		if (ssIndex_ == 2)
		{
			setupDollImage();
			dollImageParent_.SetActive(true);
			ssSpriteList_[3].gameObject.SetActive(true);
		}


		// スキップ用コールバック関数
		var nextSerifUpdate = new System.Action(() =>
		{
			// After step 2 the index reaches 3 and the scene leaves instead of playing a fourth
			// step.
			isTap_ = false;
			ssIndex_++;
			if (ssIndex_ < 3)
			{
				setupProductionStart();
			}
			else
			{
				resultEnd();
			}
		});

		// Steps 0 and 2 wait for a tap only; step 1 also advances when its animation finishes.
		if (ssIndex_ == 0)
		{
			StartCoroutine(waitTap(nextSerifUpdate));
		}
		else if (ssIndex_ == 1)
		{
			StartCoroutine(waitPlayingAnimeAndTap(nextSerifUpdate));
		}
		else
		{
			StartCoroutine(waitTap(nextSerifUpdate));
		}
	}

	/// <summary>
	/// スキップ処理用
	/// </summary>
	private IEnumerator waitTap(System.Action finishFunc)
	{
		// Polls once per frame until a tap sets isTap_.
		while (!isTap_)
		{
			yield return new WaitForEndOfFrame();
		}

		if (finishFunc != null) finishFunc();
	}

	/// <summary>
	/// 召喚演出が終わるのを待つ
	/// </summary>
	private IEnumerator waitPlayingAnime(System.Action finishFunc)
	{
		// Polls once per frame until the current step's sprite stops playing.
		while (ssSpriteList_[ssIndex_].IsPlaying())
		{
			yield return new WaitForEndOfFrame();
		}

		if (finishFunc != null) finishFunc();
	}
	
	/// <summary>
	/// スキップ処理用の待機
	/// </summary>
	private IEnumerator waitPlayingAnimeAndTap(System.Action finishFunc)
	{
		// Stops waiting when either the current sprite stops or a tap arrives.
		while (ssSpriteList_[ssIndex_].IsPlaying() && !isTap_)
		{
			yield return new WaitForEndOfFrame();
		}

		if (finishFunc != null) finishFunc();
	}

	/// <summary>
	/// 出た人形の画像を描画する
	/// </summary>
	private void setupDollImage()
	{
		UI2DSprite dollImage = dollImageParent_.GetComponent<UI2DSprite>();
		// An id of 7 gives "doll_0007_real".
		string dollName = "doll_" + string.Format("{0:0000}", drawingDoll_.data.id_) + "_real";
		// Takes a 682 by 1022 region, starting at x 180 and y 1, from a 1024 texture.
		Sprite sprite = createTexAndSprite(1024, dollName, new Rect(180, 1, 682, 1022));
		dollImage.sprite2D = sprite;
	}
}
}
