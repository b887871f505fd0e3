/*
 * Holds a scenario's commands as an ordered list of Data objects. CommandData carries one CSV row:
 * its id, command, up to five parameter columns and a message. Each Data subclass is built from a
 * row through init, which records the command and names the asset by zero-padded id before calling
 * the subclass's initData. run receives the engine so that the command can act on it.
 */
using System.Collections.Generic;

using UnityEngine;

namespace game.scriptEngine
{
	// コマンドのリストを記述
	// Enumの値と、CSVファイルの記述方法が違うと、エラーが発生する
	public class ScenarioData : ScriptableObject {
		[SerializeField]
		private List<Data> list_;
		
		public void init() 
		{
			list_ = new List<Data>();
		}
		
		/// <summary>
		/// Entries keep the order in which they were added, and that is the order getList returns.
		/// </summary>
		public void addList(Data data)
		{
			list_.Add(data);
		}
		
		public List<Data> getList()
		{
			return list_;
		}
		
		public class CommandData
		{
			public int id_;
			public CommandCategory command_;
			public string param1_;
			public string param2_;
			public string param3_;
			public string param4_;
			public string param5_;
			public string message_;
		}
		
		public enum CommandCategory
		{
			_NONE_ = 0,
			Message,
			MessageAuto,
			MessageSpeed,
			MessageBoxDelete,
			CharaPosition,
			CharaFace,
			CharaEmotion,
			CharaMove,
			CharaSwitch,
			MiniCharaPosition,
			MiniCharaPrio,
			MiniCharaSwitch,
			Balloon,
			BalloonMove,
			BGM,
			SE,
			Voice,
			Bg,
			BgMove,
			ScreenSwitch,
			ScreenSwitchColor,
			ScreenEffect,
			SelectButton,
			BackDropColor,
			WaitTime,
			WaitEnd,
		}

		// Serializeしたいので抽象クラスにして継承させた
		// 継承クラス側でSerializeが有効にならなかった、、
		public abstract class Data : ScriptableObject
		{
			public CommandCategory command_;

			public abstract void initData(CommandData data);

			public abstract void run(ScriptEngine engine);

			public void init(CommandData data)
			{
				// The command is stored before initData so that later run calls can branch on it.
				command_ = data.command_;
				// "{0:D3}" pads to three digits: id 7 becomes "007", while 1234 stays "1234".
				name = string.Format("{0:D3}", data.id_);

				initData(data);
			}
		}
	}
}
