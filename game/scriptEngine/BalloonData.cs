/*
 * One class serves two commands, Balloon (style change) and BalloonMove (shake), and the command
 * recorded on the row decides which fields are parsed. initData resets every field to its default
 * before parsing, so one instance never mixes values from two rows. run fetches the "Balloon"
 * controller. It applies a style change immediately, or starts a shake coroutine that holds the
 * engine's wait count until it finishes. Both paths advance the script index; any other command
 * only logs and leaves the index where it is.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace game.scriptEngine
{
	public class BalloonData : ScenarioData.Data
	{
		/// <summary>
		/// These are the shake defaults, kept only when the matching column is empty or the move
		/// category fails to parse.
		/// </summary>
		private const int kDefaultMoveCount = 3;
		private const int kDefaultMoveLength = 20;
		private const float kDefaultMoveTime = 1.0f;
		
		[SerializeField]
		private BalloonCategory balloon_;
		[SerializeField]
		private BalloonMoveCategory balloonMove_;
		[SerializeField]
		private int moveCount_;
		[SerializeField]
		private int moveLength_;
		[SerializeField]
		private float moveTime_;
		
		public BalloonCategory Balloon_ {
			get {
				return balloon_;
			}
		}
		
		public BalloonMoveCategory BalloonMove_ {
			get {
				return balloonMove_;
			}
		}
		
		public int MoveCount_ {
			get {
				return moveCount_;
			}
		}
		
		public int MoveLength_ {
			get {
				return moveLength_;
			}
		}

		public float MoveTime_ {
			get {
				return moveTime_;
			}
		}
		
		private static readonly ReadOnlyCollection<string> kControllerTag =
			Array.AsReadOnly(new[]{"Balloon"});

		public enum BalloonCategory
		{
			_NONE_ = 0,
			Normal,
			Strength,
			Think,
			Invisible,
		}
		
		public enum BalloonMoveCategory
		{
			_NONE_ = 0,
			X,
			Y,
			Mix,
		}
		
		public override void initData(ScenarioData.CommandData data)
		{
			balloon_ = BalloonCategory._NONE_;
			balloonMove_ = BalloonMoveCategory._NONE_;
			moveCount_ = kDefaultMoveCount;
			moveLength_ = kDefaultMoveLength;
			moveTime_ = kDefaultMoveTime;
			
			// An empty first column logs and leaves every default in place for both commands.
			if (data.param1_ != string.Empty) {
				if (data.command_ == ScenarioData.CommandCategory.Balloon) {
					// 吹き出しの変更
					initBalloon(data);
				} else if (data.command_ == ScenarioData.CommandCategory.BalloonMove) {
					// 吹き出しの揺れ
					initBalloonMove(data);
				}
			} else {
				Debug.LogError("columns[1]が空です：BalloonData");
			}
		}
			
		public override void run(ScriptEngine engine)
		{
			// 前のcontrollerが生きてくれないといけない
			List<string> target = new List<string>();

			// 参照するControllerのTagを記入。
			foreach (var tag in kControllerTag)
			{
				target.Add(tag);
			}
			
			// 参照するcontrollerのリストを取得
			Dictionary<string, ControllerBase> controller = engine.getCommandController(target.ToArray());
		
			BalloonDataController balloonController = (BalloonDataController)controller[target[0]];
		
			// command_ is the field that Data.init copied from the row before initData ran, so it
			// matches the branch that initData took.
			switch (command_) {
			case ScenarioData.CommandCategory.Balloon:
				// 吹き出しの変更
				balloonController.update(this);
				engine.goNextScriptIndex(); // 次に進む
				break;
				
			case ScenarioData.CommandCategory.BalloonMove:
				// 吹き出しの揺れ
				// 吹き出しが揺れ終わるまで待つ
				engine.WaitCount_++;
				engine.StartCoroutine(balloonController.updateCoroutine(this, engine, () => {
					engine.WaitCount_--;
				}));
				// The index moves on at once; only the wait count reflects that the shake is still
				// running.
				engine.goNextScriptIndex();
				break;
				
			// No goNextScriptIndex is called here, so the script index stays on this command.
			default:
				Debug.LogError("コマンドが正しくありません。(runBalloon)");
				break;
			}
		}
		
		/*
		 * BalloonDataの初期化：吹き出し全般
		 */
		private void initBalloon(ScenarioData.CommandData data)
		{
			Type type = typeof(BalloonCategory);
			
			if (Enum.IsDefined(type, data.param1_)) {
				balloon_ = (BalloonCategory)Enum.Parse(type, data.param1_);
			} else {
				Debug.LogError("Enum変換に失敗しました:BalloonCategory");
				Debug.LogError("column = " + data.param1_);
			}
		}
		
		/*
		 * BalloonDataの初期化：吹き出しの揺れ
		 */
		private void initBalloonMove(ScenarioData.CommandData data)
		{
			Type type = typeof(BalloonMoveCategory);
			
			// The count, length and time columns are read only when the move category is valid;
			// otherwise all three keep their defaults.
			if (Enum.IsDefined(type, data.param1_)) {
				balloonMove_ = (BalloonMoveCategory)Enum.Parse(type, data.param1_);
				
				// Int変換
				if (data.param2_ != string.Empty) {
					// On failure TryParse writes 0 into its out argument, so an unparsable column
					// such as "abc" sets moveCount_ to 0 rather than to the default 3.
					if (!int.TryParse(data.param2_, out moveCount_)) {
						Debug.LogError("Int変換に失敗しました");
						Debug.LogError("column = " + data.param2_);
					}
				}
				
				// Int変換
				if (data.param3_ != string.Empty) {
					if (!int.TryParse(data.param3_, out moveLength_)) {
						Debug.LogError("Int変換に失敗しました");
						Debug.LogError("column = " + data.param3_);
					}
				}
				
				// Float変換
				if (data.param4_ != string.Empty) {
					// float.TryParse follows the current culture's decimal separator, and a failed
					// parse leaves moveTime_ at 0 rather than 1.0.
					if (!float.TryParse(data.param4_, out moveTime_)) {
						Debug.LogError("Float変換に失敗しました");
						Debug.LogError("column = " + data.param4_);
					}
				}
			} else {
				Debug.LogError("Enum変換に失敗しました:BalloonMoveCategory");
				Debug.LogError("column = " + data.param1_);
			}
		}
	}
}
