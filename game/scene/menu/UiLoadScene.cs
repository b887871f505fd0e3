/*
 * Frees memory and cached textures, reads the battle settings handed in through parcels, then
 * preloads the wait animations and packed textures for the characters the battle will use before
 * passing the same settings on to the battle scene. onStart does the cleanup and parcel reads,
 * then starts the preload coroutine. The coroutine waits for loadAsync's callback and calls
 * onPreloadEnd. onPreloadEnd hides the connecting indicator, re-packs the four stored fields under
 * the same keys and changes to Battle. The fields written in onStart are the only state carried
 * along that path.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using game.character;

using game.common;
using game.common.delivery;

using game.icons;

using game.scene.loading;
using game.scene.battle2;

using game.data;


namespace game.scene.menu
{
	public class UiLoadScene : SceneBase<UiLoadScene>
	{
		public static readonly SceneName moniker = "ui_load";

		Kajitama friendDoll_ = null;
		int questType_ = 0;
		string nonce_ = null;

		bool isTutorial_ = false;

		protected override bool isRequireResident { get { return false; } }

		protected override void onStart(Parcels parcels)
		{
			// Memory is reclaimed first, and the icon map and held textures are dropped, so the
			// preload below starts from a trimmed asset set.
			GC.Collect();
			Resources.UnloadUnusedAssets();
			
			var iconMap = ISingleton<IconMap>.instance();
			iconMap.dispose();

			TextureHolder.instance().disposeFindTexture("enemy");
			TextureHolder.instance().disposeFindTexture("sozai");
			TextureHolder.instance().disposeFindTexture("banner");

			// 値
			if(parcels != null)
			{
				// フレンド
				var friendDollParcel = parcels.get("friendDoll");
				// Each obtain call is given a default: a Kajitama built from 1, quest type 0, an
				// empty nonce and tutorial off. When parcels itself is null, the fields keep their
				// initializers instead, so nonce_ stays null rather than empty.
				friendDoll_ = friendDollParcel.obtain<Kajitama>(new Kajitama(1));

				// クエストタイプ
				var questTypeParcel = parcels.get("questType");
				questType_ = questTypeParcel.obtain<int>(0);
				
				// なんか
				var nonceParcel = parcels.get("nonce");
				nonce_ = nonceParcel.obtain<string>(string.Empty);
				
				// チュートリアル
				var tutorialParcel = parcels.get("isTutorial");
				isTutorial_ = tutorialParcel.obtain<bool>(false);
			}
			
			// Preloading runs as a coroutine, so frames keep running while the connecting
			// indicator is shown.
			StartCoroutine(preload());
		}

		IEnumerator preload()
		{
			Loading.showConnecting();

			// データで使うアニメを先読み
			var targets = new List<AsyncLoader.Information>();

			// これはパーティーから持ってくる
			var packs = new List<AsyncLoader.TexturePack>();

			// With at least one party, the characters come from the party picked by GetUsePartyID,
			// and slots whose doll id is zero or below are skipped.
			if (PlayerParam.instance().GetParties().Count > 0)
			{
				var usePartyId = PlayerParam.instance().GetUsePartyID();
				var party = PlayerParam.instance().GetParties()[usePartyId];
				var partyIds = party.getDollIDs();
				for (int i = 0; i < partyIds.Count; i++)
				{
					if(i < partyIds.Count)
					{
						var id = partyIds[i];
						if (id <= 0)
						{
							continue;
						}
					}

					// The character is taken by slot index i, and a null result adds nothing for
					// that slot.
					var kajitama = PlayerParam.instance().takeKajitama(i);
					if (kajitama != null)
					{
						// Each character adds its wait-motion animation to the load list and
						// registers a placeholder texture under its uid. For slot 2 the uid is
						// "chara:2" and the texture name is "chara2". It also adds a packing rule
						// built from the character itself.
						targets.Add(new AsyncLoader.Information(game.common.spritestudio.CustomSsAssetDataBase.getPath(kajitama.getWaitMotion()), typeof(SsAnimation), true));

						kajitama.uid = "chara:" + i;
						var texture = AsyncLoader.TexturePack.defaultTexture;
						texture.name = "chara" + i;
						TextureHolder.instance().add(kajitama.uid, texture);

						packs.Add(makePackedTextureRule(kajitama));
					}
				}
			}
			else
			{
				// With no party, i runs from 0 to 5, which is six iterations. Each pass builds a
				// fixed character with a set level and weapon, and that character goes through the
				// same registration as a party member.
				for (int i = 0; i <= 5; i++)
				{
					Kajitama kajitama;
					if (i == 0)
					{
						kajitama = new Kajitama(180);
						kajitama.level.setLevel(80);
						var w = new Weapon(6016);
						kajitama.equipWeapon(w);
					}
					else if (i == 1)
					{
						kajitama = new Kajitama(134);
						kajitama.level.setLevel(60);
						var w = new Weapon(10012);
						kajitama.equipWeapon(w);
					}
					else if (i == 2)
					{
						kajitama = new Kajitama(128);
						kajitama.level.setLevel(60);
						var w = new Weapon(4012);
						kajitama.equipWeapon(w);
					}
					else if (i == 3)
					{
						kajitama = new Kajitama(131);
						kajitama.level.setLevel(60);
						var w = new Weapon(8011);
						kajitama.equipWeapon(w);
					}
					else if (i == 4)
					{
						kajitama = new Kajitama(143);
						kajitama.level.setLevel(60);
						var w = new Weapon(11009);
						kajitama.equipWeapon(w);
					}
					else
					{
						kajitama = new Kajitama(53);
						kajitama.level.setLevel(40);
						var w = new Weapon(3010);
						kajitama.equipWeapon(w);
					}
					if (kajitama != null)
					{
						targets.Add(new AsyncLoader.Information(game.common.spritestudio.CustomSsAssetDataBase.getPath(kajitama.getWaitMotion()), typeof(SsAnimation), true));
						
						kajitama.uid = "chara:" + i;
						var texture = AsyncLoader.TexturePack.defaultTexture;
						texture.name = "chara" + i;
						TextureHolder.instance().add(kajitama.uid, texture);
						
						packs.Add(makePackedTextureRule(kajitama));
					}
				}
			}

			// 少しだったら進める！
			var isPreloadEnd = false;
			// Completion is seen only through the callback, which sets the captured flag. The
			// half-second wait always runs first, so the load screen lasts at least 0.5 s even if
			// the callback fires sooner. After that the flag is checked once per frame.
			loadAsync(targets, packs, () => { isPreloadEnd = true; });
			yield return new WaitForSeconds(0.50f);
			while (!isPreloadEnd) yield return new WaitForEndOfFrame();

			// データのロード完了したよ！
			onPreloadEnd();
		}

		void onPreloadEnd()
		{
			Loading.hide();

			// The four values from onStart are sent on under the same keys they arrived with, and
			// delivery happens before changeScene, as in the other transitions here.
			var parcels = new Parcels();
			parcels.add(Parcel.create("friendDoll", friendDoll_));
			parcels.add(Parcel.create("questType", questType_));
			parcels.add(Parcel.create("nonce", nonce_));
			parcels.add(Parcel.create("isTutorial", isTutorial_));

			delivery(Battle.moniker, parcels);
			changeScene(Battle.moniker, true);
		}

		protected override void onUpdate()
		{

		}

		protected override void onLeave()
		{

		}
	}
}
