/*
 * Steps through a ScenarioData command list one entry at a time, calling each entry's run with
 * this engine. An entry lets the script move on by calling goNextScriptIndex again. isStop_ and
 * waitCount_ are shared with wait commands, which set the stop flag and count themselves while
 * their coroutines run. Controllers are registered by tag after init. They are reset when the list
 * runs out, just before the finish callback fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//============================================
//ScenarioのScriptをC#からインタプリタのように実行するクラス
//コマンドデータを書き換えることにより動作の分岐を実装している
//全体の流れはコチラから制御可能な形にして設計したが
//入力、演出周りは共通UIやアニメーションを使用する型に依存しているため処理をScenarioController
//に動的に置いて、そこから操作している
//============================================
namespace game.scriptEngine
{
	public class ScriptEngine : MonoBehaviour
	{

		ScenarioDataPack pack_;					//再生しているシナリオのデータ
		System.Action scriptEndAction_;			//スクリプト再生終了したよのやつ
		/// <summary>
		/// Index of the current entry; -1 before the first.
		/// </summary>
		int scriptIndex_;
		
		//コントローラー群
		Dictionary<string , ControllerBase> controllerList_;

		//同時待ちのカウント
		public int WaitCount_ {get{return waitCount_;}set{waitCount_=value;}}
		int waitCount_;
			
		//コマンドが止まっている設定
		public bool IsStop_ {get{return isStop_;}set{isStop_=value;}}
		bool isStop_;
		
		System.Action<string, float> playSEFunc_;


		void Start ()
		{
		}
		
		// Update is called once per frame
		void Update ()
		{
		}

		/// <summary>
		/// Must run before addController, which needs the dictionary.
		/// </summary>
		public void init(System.Action<string, float> playSEFunc) {
			controllerList_ = new Dictionary<string, ControllerBase>();

			playSEFunc_ = playSEFunc;
		}

		public void addController(ControllerBase controller) {
			// Dictionary.Add throws on a duplicate tag.
			controllerList_.Add(controller.Tag_, controller);
		}
		
		public void start(ScenarioDataPack datapack , System.Action onFinish)
		{
			// Starting at -1 makes the first advance land on index 0 and skip the sound played
			// when leaving an entry.
			scriptIndex_ = -1;
			
			waitCount_ = 0;
			isStop_ = false;

			pack_ = datapack;
			scriptEndAction_ = onFinish;
			
			//進行開始
			goNextScriptIndex();
		}

		public void finishScenario() {
			// Acts only while the current index is below Count-3. With 10 entries, index 4 jumps
			// to 7, entry 8 is replaced by a WaitEnd, and advancing then runs entry 8 and later
			// the last one.
			if(pack_ != null && scriptIndex_ < pack_.scenario_.getList().Count - 3) {
				isStop_ = false;
				waitCount_ = 0;

				//メッセージ表示中なら、メッセージの表示完了を処理する
				ScenarioData.Data dat = pack_.scenario_.getList()[scriptIndex_];
				if(dat.command_ == ScenarioData.CommandCategory.Message) {
					MessageDataController cont = (MessageDataController)controllerList_["Message"];
					cont.updateMessageWriteFinish();
				}

				//終了待ち開始付近まで飛ぶ
				scriptIndex_ = pack_.scenario_.getList().Count-3;
				WaitEndData waitEnd = new WaitEndData();
				waitEnd.command_ = ScenarioData.CommandCategory.WaitEnd;
				// Overwrites the entry in the scenario list itself, so the replacement stays in
				// the loaded data.
				pack_.scenario_.getList()[scriptIndex_+1] = waitEnd;
				//次を再生
				goNextScriptIndex();
			}
		}


		//接近前提で処理を同時待ちしない
		/// <summary>
		/// 次のスクリプトへ進める
		/// </summary>
		public void goNextScriptIndex()
		{
			if(pack_ != null) {
				//止まってるときは終わる
				if(!isStop_)
				{
					//次の文字送りの前に効果音を入れたくて挿入。
					if(scriptIndex_ >= 0) {
						// When leaving a Message entry, a fixed sound effect plays before the next
						// entry runs.
						ScenarioData.Data dat = pack_.scenario_.getList()[scriptIndex_];
						if(dat.command_ == ScenarioData.CommandCategory.Message) {
							playSEFunc_("sse_0032", 1);
						}
					}

					//次のスクリプトを指し示す
					scriptIndex_ ++;
					
					if( scriptIndex_ < pack_.scenario_.getList().Count )	//残りがあるなら
					{
						ScenarioData.Data dat = pack_.scenario_.getList()[scriptIndex_];
						dat.run(this);
					}
					else
					{//無いなら終了
						endScenario();
					}
				}
				else {
					//スクリプト中止中だったら、メッセージの表示完了を処理する
					ScenarioData.Data dat = pack_.scenario_.getList()[scriptIndex_];
					if(dat.command_ == ScenarioData.CommandCategory.Message) {
						MessageDataController cont = (MessageDataController)controllerList_["Message"];
						cont.updateMessageWriteFinish();
					}
				}
			}
		}

		/// <summary>
		/// バックログ表示
		/// </summary>
		public void showBacklog()
		{
			BackLogController cont = (BackLogController)controllerList_["BackLog"];
			cont.show();
		}

		/// <summary>
		/// バックログ隠す
		/// </summary>
		public void hideBacklog()
		{
			BackLogController cont = (BackLogController)controllerList_["BackLog"];
			cont.hide();
		}
		
		private void endScenario()
		{
			resetController();
			
			// Cleared before the call so the finish callback fires only once per start.
			if(scriptEndAction_ != null) {
				System.Action endAction = scriptEndAction_;
				scriptEndAction_ = null;
				endAction();
			}
		}

		private void resetController()
		{
			// With pack_ null, later goNextScriptIndex calls do nothing until start is called
			// again.
			pack_ = null;
			scriptIndex_ = -1;

			this.waitCount_ = 0;
			this.isStop_ = false;
			
			foreach(string tag in this.controllerList_.Keys) {
				controllerList_[tag].reset();
			}
		}

		/// <summary>
		/// 指定のコントローラーリストを作成して返す
		/// データ側から必要な分だけポインタを渡すため、コンストラクタに挿げずここで生成する
		/// </summary>
		public Dictionary<string, ControllerBase> getCommandController(string[] tags)
		{
			// Unregistered tags are logged and left out, so the result may hold fewer entries than
			// tags.
			Dictionary<string, ControllerBase> res = new Dictionary<string, ControllerBase>();
			foreach(string tag in tags) {
				if(controllerList_.ContainsKey(tag)) {
					res.Add(tag, controllerList_[tag]);
				}
				else {
					Debug.Log("指定されたコントローラーが登録されていません");
				}
			}
			return res;
		}
}
}
