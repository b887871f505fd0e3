/*
 * Works as a pass-through scene that builds pools of icon and party-frame objects under one
 * inactive root kept across scene loads, then moves straight on to the next scene. On start it
 * records the next scene from the parcels, or the main menu if there are none. It creates the root
 * once and destroys any pools from an earlier run. It then builds five pools, each a parent for
 * objects in use and a sibling parent for set-aside objects, registered in a static dictionary by
 * tag. Other scenes get a pool through getMasterParent and hand it back to the root with
 * saveMasterParent before leaving.
 */
using System.Collections.Generic;
using game.common;
using game.data;
using UnityEngine;
namespace game.scene.loader {
	public class GameObjectLoader : SceneBase<GameObjectLoader > {
		[SerializeField]
		private  GameObject dollIconPrefab_;
		[SerializeField]
		private  GameObject weaponIconPrefab_;
		[SerializeField]
		private  GameObject summonBeastIconPrefab_;
		[SerializeField]
		private  GameObject partyWakuPrefab_;
		[SerializeField]
		private  GameObject questPartyWakuPrefab_;

		public static readonly SceneName moniker = "gameobject_loader";
		/** 
		* GameObjectの親を識別するタグ名
		*/
		public static readonly string kTagDoll = "dollIcon";
		/// <summary>
		/// Each tag is both the dictionary key of its pool and the name of the pool's parent
		/// object; the set-aside parent gets the name "unused_" plus the tag.
		/// </summary>
		public static readonly string kTagWeapon = "weaponIcon";
		public static readonly string kTagSummon = "summonBeastIcon";
		public static readonly string kTagParty = "partyWaku";
		public static readonly string kTagQuestParty = "questPartyWaku";

		/// <summary>
		/// Set in onStart and used as the target of changeScene once every pool is built.
		/// </summary>
		private SceneName nextSceneName_;

		//GameObjectの全部の親にするゲームオブジェクト
		private static GameObject masterParent_;
		//GameObjectのリスト
		private static Dictionary<string,GameObjectPreItem> gameObjectParentList_;
		//常駐が必要かどうか
		protected override bool isRequireResident {
			get { return false; }
		}
			
		protected override void onStart(game.common.delivery.Parcels parcels) {
			Resources.UnloadUnusedAssets();
			//次に遷移するシーン名を取っておく。
			if (parcels != null) {
				var nextSceneName = parcels.get ("nextSceneName");
				// The argument to obtain is the fallback scene name for a parcel that carries no
				// value.
				nextSceneName_ = nextSceneName.obtain<SceneName> (new SceneName(string.Empty));
			}
			else {
				// With no parcels at all, the loader goes on to the main menu.
				nextSceneName_ = game.scene.mainmenu.MainScene2.moniker;
			}

			//初期化
			init();
		}
		protected override void onUpdate() {
		}
		protected override void onLeave () {

		}
		//tagで指定されたGameObjectの親を返す
		static public GameObjectPreItem getMasterParent(string tag){
			// Throws KeyNotFoundException for an unknown tag, and NullReferenceException if init
			// has never run and the dictionary is still null.
			return gameObjectParentList_[tag];
		}
		//GameObjectのListを消去する
		static public void destraction(){
			// Only values are touched inside the loop, so reading through Keys is allowed. Destroy
			// only takes effect at the end of the frame.
			foreach(string key in gameObjectParentList_.Keys){
				gameObjectParentList_[key].destraction();
			}
			// Clearing lets the setup methods Add the same tags again without a duplicate-key
			// exception.
			gameObjectParentList_.Clear ();
		}
		//所属するScene以外のシーンに移るときにセーブする
		static public void saveMasterParent(string tag){
			// An unknown tag is only logged, with no error.
			if (gameObjectParentList_.ContainsKey (tag)) {
				var gameObjectPreItem = gameObjectParentList_ [tag];
				// Moving the pool's parent back under the inactive root takes it out of the scene
				// being left and hides it with the root.
				gameObjectPreItem.Parent_.transform.parent = masterParent_.transform;
				// Objects trimmed away by getUseList go back to the active list, so the next user
				// sees the full pool again.
				gameObjectPreItem.resetUnusedList ();

				Debug.Log (tag+":save!");
			}
			else {
				Debug.Log (tag+":not save");
			}
		}
		//初期化(Startの開始時)
		private void init() {
			//GameObjectの親を生成
			if (masterParent_ == null) {
				// The root is static and built only on the first run. It must have no parent for
				// DontDestroyOnLoad to apply, and keeping it inactive makes every pooled child
				// inactive in the hierarchy.
				masterParent_ = new GameObject ();
				masterParent_.name = "masterParent";
				//非アクティブにして
				masterParent_.SetActive(false);
				//一番上の親にして
				masterParent_.transform.parent = null;
				//シーンを跨いでも破棄しない
				DontDestroyOnLoad (masterParent_);
			}

			if (gameObjectParentList_ == null) {
				gameObjectParentList_ = new Dictionary<string, GameObjectPreItem> ();
			} else {
				// On later runs the old pools are destroyed first, so the Add calls in the setup
				// methods do not meet existing tags.
				destraction ();
			}

			//ロード
			load();
		}
		//ゲームオブジェクトのロード
		private void load() {
			//ドールのアイコンの生成
			setupDollIconAll();
			//武器のアイコンの生成
			setupWeaponIconAll();
			//召喚獣のアイコンの生成
			setupShokanIconAll();

			//メインメニューのパーティのGameObject
			setupPartyWakuObjAll();
			//クエストのパーティのGameObject
			setupQuestPartyWakuObjAll();

			//次のシーンに遷移
			changeScene(nextSceneName_, false);
		}
		//ドールのアイコンのGameObjectをすべて生成する
		private void setupDollIconAll() {
			//タグ
			string tag = kTagDoll;
			//GameObjectの生成
			GameObject parentObj = new GameObject();
			parentObj.name = tag;
			// Both parents hang under the root with zero local position and unit scale, so
			// children placed under them share that frame.
			parentObj.transform.parent = masterParent_.transform;
			parentObj.transform.localPosition = Vector3.zero;
			parentObj.transform.localScale = Vector3.one;

			List<GameObject> objList = new List<GameObject>();

			//一時的に使わないGameObjectの親の生成
			GameObject unusedParentObj = new GameObject();
			unusedParentObj.name = "unused_" + tag;
			unusedParentObj.transform.parent = masterParent_.transform;
			unusedParentObj.transform.localPosition = Vector3.zero;
			unusedParentObj.transform.localScale = Vector3.one;

			//所持できるドールの最大数分ループする
			int haveMaxDoll = PlayerParam.instance ().getHaveMaxDoll ();
			// One icon per doll the player can hold; a maximum of zero leaves an empty pool.
			for (var i = 0; i < haveMaxDoll; ++i) {
				GameObject iconObj = Instantiate (dollIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				iconObj.transform.parent = parentObj.transform;
				objList.Add (iconObj);
			}
			//情報の追加
			var gopi = new GameObjectPreItem (parentObj, objList, unusedParentObj);
			// Add throws if the tag is already present, which is why init clears the dictionary
			// first.
			gameObjectParentList_.Add (tag, gopi);

			// Marked as set up only after it is registered.
			gopi.IsSetting_ = true;
		}

		//武器のアイコンのGameObjectをすべて生成する
		private void setupWeaponIconAll() {
			//タグ
			string tag = kTagWeapon;
			//GameObjectの生成
			GameObject parentObj = new GameObject();
			parentObj.name = tag;
			parentObj.transform.parent = masterParent_.transform;
			parentObj.transform.localPosition = Vector3.zero;
			parentObj.transform.localScale = Vector3.one;

			List<GameObject> objList = new List<GameObject>();

			//一時的に使わないGameObjectの親の生成
			GameObject unusedParentObj = new GameObject();
			unusedParentObj.name = "unused_" + tag;
			unusedParentObj.transform.parent = masterParent_.transform;
			unusedParentObj.transform.localPosition = Vector3.zero;
			unusedParentObj.transform.localScale = Vector3.one;

			//所持できる武器の最大数分ループする
			int haveMaxWeapon = PlayerParam.instance ().getHaveMaxWeapon ();
			// One icon per weapon the player can hold.
			for (var i = 0; i < haveMaxWeapon; ++i) {
				GameObject iconObj = Instantiate (weaponIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				iconObj.transform.parent = parentObj.transform;
				objList.Add (iconObj);
			}
			//情報の追加
			var gopi = new GameObjectPreItem (parentObj, objList, unusedParentObj);
			gameObjectParentList_.Add (tag, gopi);

			gopi.IsSetting_ = true;
		}

		//召喚獣のアイコンのGameObjectをすべて生成する
		private void setupShokanIconAll() {
			//タグ
			string tag = kTagSummon;
			//GameObjectの生成
			GameObject parentObj = new GameObject();
			parentObj.name = tag;
			parentObj.transform.parent = masterParent_.transform;
			parentObj.transform.localPosition = Vector3.zero;
			parentObj.transform.localScale = Vector3.one;

			List<GameObject> objList = new List<GameObject>();

			//一時的に使わないGameObjectの親の生成
			GameObject unusedParentObj = new GameObject();
			unusedParentObj.name = "unused_" + tag;
			unusedParentObj.transform.parent = masterParent_.transform;
			unusedParentObj.transform.localPosition = Vector3.zero;
			unusedParentObj.transform.localScale = Vector3.one;

			//所持できる召喚獣の最大数分ループする
			int haveMaxSummon = PlayerParam.instance ().getHaveMaxSummon ();
			// One icon per summon the player can hold.
			for (var i = 0; i < haveMaxSummon; ++i) {
				GameObject iconObj = Instantiate (summonBeastIconPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				iconObj.transform.parent = parentObj.transform;
				objList.Add (iconObj);
			}
			//情報の追加
			var gopi = new GameObjectPreItem (parentObj, objList, unusedParentObj);
			gameObjectParentList_.Add (tag, gopi);

			gopi.IsSetting_ = true;
		}

		//パーティのオブジェクトをすべて生成する
		private void setupPartyWakuObjAll() {
			//タグ
			string tag = kTagParty;
			//GameObjectの生成
			GameObject parentObj = new GameObject();
			parentObj.name = tag;
			parentObj.transform.parent = masterParent_.transform;
			parentObj.transform.localPosition = Vector3.zero;
			parentObj.transform.localScale = Vector3.one;

			List<GameObject> objList = new List<GameObject>();

			//一時的に使わないGameObjectの親の生成
			GameObject unusedParentObj = new GameObject();
			unusedParentObj.name = "unused_" + tag;
			unusedParentObj.transform.parent = masterParent_.transform;
			unusedParentObj.transform.localPosition = Vector3.zero;
			unusedParentObj.transform.localScale = Vector3.one;

			//パーティの数分ループする
			int partyMax = PlayerParam.instance ().GetParties ().Count;
			// Builds two more frames than there are parties: 5 parties give 7 objects.
			for (var i = 0; i < partyMax+2; ++i) {
				GameObject iconObj = Instantiate (partyWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				iconObj.transform.parent = parentObj.transform;
				objList.Add (iconObj);
			}
			//情報の追加
			var gopi = new GameObjectPreItem (parentObj, objList, unusedParentObj);
			gameObjectParentList_.Add (tag, gopi);

			gopi.IsSetting_ = true;
		}

		//クエストのパーティのオブジェクトをすべて生成する
		private void setupQuestPartyWakuObjAll() {
			//タグ
			string tag = kTagQuestParty;
			//GameObjectの生成
			GameObject parentObj = new GameObject();
			parentObj.name = tag;
			parentObj.transform.parent = masterParent_.transform;
			parentObj.transform.localPosition = Vector3.zero;
			parentObj.transform.localScale = Vector3.one;

			List<GameObject> objList = new List<GameObject>();

			//一時的に使わないGameObjectの親の生成
			GameObject unusedParentObj = new GameObject();
			unusedParentObj.name = "unused_" + tag;
			unusedParentObj.transform.parent = masterParent_.transform;
			unusedParentObj.transform.localPosition = Vector3.zero;
			unusedParentObj.transform.localScale = Vector3.one;

			//パーティの数分ループする
			int partyMax = PlayerParam.instance ().GetParties ().Count;
			// Uses the same count as the main-menu party pool, parties plus two.
			for (var i = 0; i < partyMax+2; ++i) {
				GameObject iconObj = Instantiate (questPartyWakuPrefab_, Vector3.zero, Quaternion.identity) as GameObject;
				iconObj.transform.parent = parentObj.transform;
				objList.Add (iconObj);
			}
			//情報の追加
			var gopi = new GameObjectPreItem (parentObj, objList, unusedParentObj);
			gameObjectParentList_.Add (tag, gopi);

			gopi.IsSetting_ = true;
		}
	}
}
