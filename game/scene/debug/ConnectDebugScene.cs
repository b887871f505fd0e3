/*
 * Debug screen whose buttons grant money, dolls, weapons, summon beasts and amity through server
 * calls. Each handler reads an integer from a UILabel, checks doll or weapon limits in PlayerParam
 * where it applies, and passes the value to a connect method. A connect method shows the
 * connecting indicator, registers one request on an API wrapper bound to a fresh WebAPI, and sends
 * it to Constant.Net.kAPIURL. On success it waits for a WaitLoadLevelSignal, then gives the
 * wrapper's named result to a handler that updates PlayerParam; on failure it shows an error
 * dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using game.character;
using game.common;
using game.data;
using game.net;
using game.net.api;
using game.common.language;
using game.scene.loading;
using game.dialog;
using game.scene.coach;
using game.scene.main;
using game.common.signal;

namespace game.scene.debug
{
	public class ConnectDebugScene : SceneBase<ConnectDebugScene>
	{
		/// <summary>
		/// Scene name for this screen, the same kind of value onBackButtonPressed passes to
		/// changeScene for CoachTop.
		/// </summary>
		public static readonly SceneName moniker = "connectDebug";

		/// <summary>
		/// Each of these objects must carry a UILabel; its text is the number the matching button
		/// handler parses.
		/// </summary>
		[SerializeField] GameObject getMoneyLabelParent_;

		[SerializeField] GameObject addDollIDLabelParent_;

		[SerializeField] GameObject addRandomDollNumParent_;

		[SerializeField] GameObject addWeaponIDLabelParent_;

		[SerializeField] GameObject addRandomWeaponNumParent_;

		[SerializeField] GameObject addSummonBeastIDParent_;

		[SerializeField] GameObject mikoIDParent_;

		/// <summary>
		/// Returns true; resultAddMoney later calls UiResidentScene.instance() to refresh the money
		/// display.
		/// </summary>
		protected override bool isRequireResident
		{
			get { return true; }
		}

		/// <summary>
		/// The delivered parcels are ignored; setup goes through init, which does nothing.
		/// </summary>
		protected override void onStart(game.common.delivery.Parcels parcels)
		{
			init ();
		}

		protected override void onUpdate()
		{

		}

		protected override void onLeave()
		{

		}

		public void onBackButtonPressed()
		{
			changeScene (CoachTop.moniker);
		}

		/// <summary>
		/// Empty, non-numeric, out-of-range, zero or negative text sends nothing, since TryParse
		/// must succeed and the value must be above zero.
		/// </summary>
		public void onGetMoneyButtonPressed()
		{
			UILabel label = getMoneyLabelParent_.GetComponent<UILabel>();
			string text = label.text;

			int num = 0;

			if (int.TryParse(text, out num) && num > 0)
			{
				connectAddMoney (num , resultAddMoney);
			}
		}

		/// <summary>
		/// Only checks that at least one free slot remains before adding one doll of the given ID.
		/// When the count has reached the limit, a one-button dialog appears instead and the label
		/// is not read.
		/// </summary>
		public void onCreateDollIDButtonPressed()
		{
			int haveNum = PlayerParam.instance ().GetDolls ().Count;
			int maxNum = PlayerParam.instance ().getHaveMaxDoll ();

			if (haveNum < maxNum)
			{
				UILabel label = addDollIDLabelParent_.GetComponent<UILabel>();
				string text = label.text;

				int num = 0;
				
				if (int.TryParse(text, out num) && num > 0)
				{
					connectCreateDollID (num , resultCreateDollID);
				}
			}
			else
			{
				openDialog(OneButtonDialogS.moniker, 
				           () => {
								var dialog = SceneBase<OneButtonDialogS>.instance();
								dialog.setTitle(Language.text(7)); // 確認
								dialog.setText("ドールの所持数が限界です");
								dialog.setOKButtonLabel(Language.text(2)); // OK
				           });
			}
		}

		/// <summary>
		/// Asks for several random dolls but clamps the count to the free slots. With 48 held, a
		/// limit of 50 and 5 requested, 48 + 5 = 53 exceeds 50, so 2 are sent.
		/// </summary>
		public void onCreateDollRandomButtonPressed()
		{
			int haveNum = PlayerParam.instance ().GetDolls ().Count;
			int maxNum = PlayerParam.instance ().getHaveMaxDoll ();
			
			if (haveNum < maxNum)
			{
				UILabel label = addRandomDollNumParent_.GetComponent<UILabel>();
				string text = label.text;
				
				int num = 0;
				
				if (int.TryParse(text, out num) && num > 0)
				{
					if((haveNum + num) > maxNum)
					{
						num = maxNum - haveNum;
					}

					connectCreateDollRandom (num , resultCreateDollRandom);
				}
			}
			else
			{
				openDialog(OneButtonDialogS.moniker, 
				           () => {
								var dialog = SceneBase<OneButtonDialogS>.instance();
								dialog.setTitle(Language.text(7)); // 確認
								dialog.setText("ドールの所持数が限界です");
								dialog.setOKButtonLabel(Language.text(2)); // OK
				           });
			}
		}

		/// <summary>
		/// Needs no input; the request goes straight to connectLevelMax.
		/// </summary>
		public void onDollLevelMaxButtonPressed()
		{
			connectLevelMax (resultLevelMax);
		}

		public void onCreateWeaponIDButtonPressed()
		{
			int haveNum = PlayerParam.instance ().GetWeapons ().Count;
			int maxNum = PlayerParam.instance ().getHaveMaxWeapon ();
			
			if (haveNum < maxNum)
			{
				UILabel label = addWeaponIDLabelParent_.GetComponent<UILabel>();
				string text = label.text;

				int num = 0;

				if (int.TryParse(text, out num) && num > 0)
				{
					connectCreateWeaponID (num , resultCreateWeaponID);
				}
			}
			else
			{
				openDialog(OneButtonDialogS.moniker, 
				           () => {
								var dialog = SceneBase<OneButtonDialogS>.instance();
								dialog.setTitle(Language.text(7)); // 確認
								dialog.setText("武器所持数オーバーです");
								dialog.setOKButtonLabel(Language.text(2)); // OK
				           });
			}
		}

		/// <summary>
		/// Clamps to the free weapon slots the same way as random dolls: 18 held, a limit of 20 and
		/// 4 requested gives 2.
		/// </summary>
		public void onCreateWeaponRandomButtonPressed()
		{
			int haveNum = PlayerParam.instance ().GetWeapons ().Count;
			int maxNum = PlayerParam.instance ().getHaveMaxWeapon ();

			if (haveNum < maxNum)
			{
				UILabel label = addRandomWeaponNumParent_.GetComponent<UILabel>();
				string text = label.text;

				int num = 0;

				if (int.TryParse(text, out num) && num > 0)
				{
					if((haveNum + num) > maxNum)
					{
						num = maxNum - haveNum;
					}

					connectCreateWeaponRandom (num , resultCreateWeaponRandom);
				}
			}
			else
			{
				openDialog(OneButtonDialogS.moniker, 
				           () => {
								var dialog = SceneBase<OneButtonDialogS>.instance();
								dialog.setTitle(Language.text(7)); // 確認
								dialog.setText("武器所持数オーバーです");
								dialog.setOKButtonLabel(Language.text(2)); // OK
				           });
			}
		}

		/// <summary>
		/// Unlike dolls and weapons, no possession limit is checked here.
		/// </summary>
		public void onCreateSummonBeastIDButtonPressed()
		{
			UILabel label = addSummonBeastIDParent_.GetComponent<UILabel>();
			string text = label.text;

			int num = 0;

			if (int.TryParse(text, out num) && num > 0)
			{
				connectCreateSummonBeastID (num , resultCreateSummonBeastID);
			}
		}

		/// <summary>
		/// Only requires the text to parse, so zero or negative IDs are sent too; the amount added
		/// is fixed in connectIncreaseAmity.
		/// </summary>
		public void onMikoAmityMaxButtonPressed()
		{
			UILabel label = mikoIDParent_.GetComponent<UILabel>();
			string text = label.text;

			int id = 0;

			if (int.TryParse(text, out id))
			{
				connectIncreaseAmity (id, resultIncreaseAmity);
			}
		}

		private void init()
		{

		}

		/// <summary>
		/// The addMoney call is registered on the wrapper before connect sends it. The success
		/// callback ignores its own arguments and reads the wrapper's addMoney result instead.
		/// </summary>
		private void connectAddMoney(int money , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();

			WebAPI webApi = new WebAPI();
			game.net.api.User user = new game.net.api.User (webApi);
			user.addMoney (money);

			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			{
				// Both callbacks remove the indicator first, so it is gone whether the call
				// succeeds or fails.
				Loading.destroy();

				// onFinish runs only after the WaitLoadLevelSignal completes, through a coroutine
				// started on this component.
				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {

					if (onFinish != null)
					{
						onFinish(user.result ("addMoney"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			{
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(User.getErrorData.ContainsKey(code))
				{
					msg = User.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		/// <summary>
		/// Passes the whole result dictionary to setMoney, then redraws the resident money display
		/// so the new amount shows.
		/// </summary>
		private void resultAddMoney(Dictionary<string, object> result)
		{
			PlayerParam.instance ().setMoney (result);

			// マネー更新
			UiResidentScene scene = SceneBase<UiResidentScene>.instance ();
			scene.updateMoneyNum ();
		}

		private void connectCreateDollID(int id , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();

			WebAPI webApi = new WebAPI();
			game.net.api.Unit unit = new game.net.api.Unit(webApi);

			// A single doll object built from the requested ID is the whole request.
			Kajitama kajitama = new Kajitama(id);
			
			unit.add (kajitama);
			
			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			               {
				Loading.destroy();

				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {

					if (onFinish != null)
					{
						onFinish(unit.result ("add"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			               {
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(Unit.getErrorData.ContainsKey(code))
				{
					msg = Unit.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		/// <summary>
		/// A result without an id key means no new doll was created. In that case the handler reads
		/// the extend count e and the series ID sid, then stores the count on the first held doll
		/// whose data.id_ matches, doing nothing if none matches. With an id key, the dictionary
		/// becomes a new unit in PlayerParam.
		/// </summary>
		private void resultCreateDollID(Dictionary<string, object> result)
		{
			if (!result.ContainsKey ("id"))
			{
				Debug.Log ("extend!");

				// These casts need boxed int values; any other boxed numeric type throws
				// InvalidCastException.
				int extendNum = (int)result ["e"];
				int sid = (int)result ["sid"];//MasterDataUnitSeries.model.Unitの{series_id}のこと

				foreach (Kajitama doll in PlayerParam.instance().GetDolls())
				{
					if(doll.data.id_ == sid)
					{
						doll.extend = extendNum;
						break;
					}
				}
			}
			else
			{
				Debug.Log ("add!");

				PlayerParam.instance ().addUnit (result);
			}
		}

		private void connectCreateDollRandom(int num , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();

			WebAPI webApi = new WebAPI();
			game.net.api.Unit unit = new game.net.api.Unit(webApi);
			
			List<Kajitama> dollList = new List<Kajitama> ();

			for(int i = 0;i < num;++i)
			{
				// Range with int arguments excludes the maximum, so IDs run from 1 to 251.
				int dollId = UnityEngine.Random.Range(1, 252);

				Debug.Log ("dollId = " + dollId);

				Kajitama kajitama = new Kajitama(dollId);

				dollList.Add (kajitama);
			}
			
			// All random dolls go in one addAny request and come back together under addAny.
			unit.addAny (dollList);
			
			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			               {
				Loading.destroy();

				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {

					if (onFinish != null)
					{
						onFinish(unit.result ("addAny"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			               {
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(Unit.getErrorData.ContainsKey(code))
				{
					msg = Unit.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		private void resultCreateDollRandom(Dictionary<string, object> result)
		{
			// The ss entry must be an array of dictionaries. Each is handled as in
			// resultCreateDollID, so one batch may mix new dolls and extensions.
			Dictionary<string, object>[] resultArray = (Dictionary<string, object>[])result["ss"];

			foreach(Dictionary<string, object> dollDic in resultArray)
			{
				Debug.Log ("dump = " + WebAPI.dump (dollDic));

				if (!dollDic.ContainsKey ("id"))
				{
					Debug.Log ("extend!");
					
					int extendNum = (int)dollDic ["e"];
					int sid = (int)dollDic ["sid"];//MasterDataUnitSeries.model.Unitの{series_id}のこと
					
					foreach (Kajitama doll in PlayerParam.instance().GetDolls())
					{
						if(doll.data.id_ == sid)
						{
							doll.extend = extendNum;
							break;
						}
					}
				}
				else
				{
					Debug.Log ("add!");

					PlayerParam.instance ().addUnit (dollDic);
				}
			}
		}

		/// <summary>
		/// Only logs; onFinish is never invoked, so resultLevelMax is not reached through this
		/// path.
		/// </summary>
		private void connectLevelMax(System.Action<Dictionary<string, object>> onFinish)
		{
			Debug.Log("NOT_DEBUG");
		}

		/// <summary>
		/// Reads exp as a boxed long and sets it as the experience of the doll returned by
		/// takeKajitama(0).
		/// </summary>
		private void resultLevelMax(Dictionary<string, object> result)
		{
			long exp = (long)result ["exp"];

			Kajitama kajitama = PlayerParam.instance ().takeKajitama(0);

			kajitama.level.setExperience (exp);
		}

		private void connectCreateWeaponID(int id , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();
			
			WebAPI webApi = new WebAPI();
			// The weapon API wrapper is held in a variable named unit; its add result is what
			// reaches resultCreateWeaponID.
			game.net.api.Weapon unit = new game.net.api.Weapon(webApi);
			
			game.character.Weapon weapon = new game.character.Weapon (id);
			
			unit.add (weapon);
			
			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			{
				Loading.destroy();
				
				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {
					
					if (onFinish != null)
					{
						onFinish(unit.result ("add"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			{
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(game.net.api.Weapon.getErrorData.ContainsKey(code))
				{
					msg = game.net.api.Weapon.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		/// <summary>
		/// The single add result dictionary becomes one weapon in PlayerParam.
		/// </summary>
		private void resultCreateWeaponID(Dictionary<string, object> result)
		{
			PlayerParam.instance ().addWeapon (result);
		}

		private void connectCreateWeaponRandom(int num , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();
			
			WebAPI webApi = new WebAPI();
			game.net.api.Weapon weapon = new game.net.api.Weapon(webApi);
			
			List<game.character.Weapon> weaponList = new List<game.character.Weapon> ();
			
			// Each pass builds one ID as a type times 1000 plus a small offset. Range(1, 13) gives
			// 1 to 12 and Range(1, 12) gives 1 to 11, so draws of 7 and 3 yield 7003, and IDs span
			// 1001 to 12011.
			for(int i = 0;i < num;++i)
			{
				//　武器IDは1XYZ*****
				//　XYZ000は種類（1000から12000）
				//　ZZZ000は武器によってランダム（試作型シリーズは（データ部分が）ないので今回は参照しない）

				int weaponID = UnityEngine.Random.Range(1, 13) * 1000 + UnityEngine.Random.Range(1, 12);

				Debug.Log ("weaponID = " + weaponID);
				
				game.character.Weapon weaponTemp = new game.character.Weapon (weaponID);
				
				weaponList.Add (weaponTemp);
			}
			
			// The whole list goes in one addAny request and is read back under addAny.
			weapon.addAny (weaponList);
			
			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			{
				Loading.destroy();
				
				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {
					
					if (onFinish != null)
					{
						onFinish(weapon.result ("addAny"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			{
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(game.net.api.Weapon.getErrorData.ContainsKey(code))
				{
					msg = game.net.api.Weapon.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		private void resultCreateWeaponRandom(Dictionary<string, object> result)
		{
			// Expects the ww entry to be an array of weapon dictionaries, each added to
			// PlayerParam in order.
			Dictionary<string, object>[] resultArray = (Dictionary<string, object>[])result["ww"];
			
			foreach(Dictionary<string, object> weaponDic in resultArray)
			{
				PlayerParam.instance ().addWeapon (weaponDic);
			}
		}

		private void connectCreateSummonBeastID(int id , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();
			
			WebAPI webApi = new WebAPI();
			game.net.api.SummonBeast unit = new game.net.api.SummonBeast(webApi);

			// Takes the raw ID directly, with no client-side object built first, unlike dolls and
			// weapons.
			unit.add (id);

			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			{
				Loading.destroy();
				
				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {
					
					if (onFinish != null)
					{
						onFinish(unit.result ("add"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			{
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(game.net.api.SummonBeast.getErrorData.ContainsKey(code))
				{
					msg = game.net.api.SummonBeast.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		/// <summary>
		/// The add result becomes one summon beast in PlayerParam.
		/// </summary>
		private void resultCreateSummonBeastID(Dictionary<string, object> result)
		{
			PlayerParam.instance ().addSummonBeast (result);
		}

		private void connectIncreaseAmity(int id , System.Action<Dictionary<string, object>> onFinish)
		{
			Loading.showConnecting();

			WebAPI webApi = new WebAPI();
			game.net.api.Shrine shrine = new game.net.api.Shrine(webApi);

			Debug.Log ("id = " + id);
			// Two requests share this connect: an amity increase of 999999 for the ID, then visit.
			// Only the increaseAmity result is passed on.
			shrine.increaseAmity (id , 999999);
			shrine.visit ();

			// 通信実行
			webApi.connect(Constant.Net.kAPIURL,null,
			               (int code, Dictionary<string, object> result, byte[] raw) =>
			               {
				Loading.destroy();

				StartCoroutine(waitSignal (new WaitLoadLevelSignal (), () => {

					if (onFinish != null)
					{
						onFinish(shrine.result ("increaseAmity"));
					}
				}));
			},
			               (int code, string error, Dictionary<string, object> result) =>
			               {
				Loading.destroy();
				
				string msg = string.Empty;
				
				// ResultCode定義済みならそれを
				if(Shrine.getErrorData.ContainsKey(code))
				{
					msg = Shrine.getErrorData[code];
				}
				// なきゃ共通エラー
				else
				{
					msg = Language.text(8);
				}
				
				// エラーは共通ダイアログ
				openConnectErrorDialog(msg);
			}
			               );
		}

		private void resultIncreaseAmity(Dictionary<string, object> result)
		{
			// The result only goes to the log; PlayerParam is not updated here.
			Debug.Log ("result = " + WebAPI.dump (result));
		}
	}
}
