/*
 * Draws an IMGUI debug overlay that stays alive across scene loads. A button in the top-left
 * corner cycles through three modes: mode 0 lists buttons that load the registered scenes, mode 1
 * shows the current scene name and hands off to per-scene handlers, and mode 2 hides the overlay.
 * Start fills the scene list that OnGUISceneJumper reads on every GUI pass.
 */
using UnityEngine;
using System.Collections;
using game.data;

//====================================================================================================
// シーンランチャー
//====================================================================================================
public class DebugScene : MonoBehaviour {
	
	// 各種検証機能を行うためのプログラム。
	// 非公開にしておいて、必要な時に開発者機能として組み込めるようなイメージで。
	
	//============================================================
	// 変数
	//============================================================
	
	// 画面に表示するジャンプさせたいシーンの名前一覧
	private System.Collections.ArrayList scenes;
	
	/// <summary>
	/// Index into both kTitleText and kButtonText; OnGUI keeps it in 0..2 by wrapping to 0 after
	/// the last title.
	/// </summary>
	private int mode;

	public static readonly string[] kDefineUser = new string[] { "USER_1", "USER_2", "USER_3" };

	public static readonly string[] kDefineDB = new string[] { "DB_TEST", "DB_SANDBOX", "DB_MASTER" };

	//============================================================
	// 定数
	//============================================================
	
	private static readonly string[] kTitleText = { "SceneJumper", "ParamController", string.Empty };
	
	/// <summary>
	/// Each label names the state the next press leads to: in mode 0 the button reads param, in
	/// mode 1 it hides the overlay, and in mode 2 it returns to the scene list.
	/// </summary>
	private static readonly string[] kButtonText = { "param", "非表示", "scene" };
	
	//============================================================
	// Userイベント
	//============================================================
	
	/**
   		@brief 初期化メソッド
	 **/
	void Start ()
	{
		// シーン跨ぎでも生き続けるようにする。
		DontDestroyOnLoad (this);
		
		// シーンリストのインスタンス生成
		this.scenes = new System.Collections.ArrayList ();
		
		// ジャンプ先のシーンを登録する。
		this.scenes.Add ("DebugScene");

		this.scenes.Add ("splash");

		this.scenes.Add ("async_loader");

		this.scenes.Add ("title");

		this.scenes.Add("battlemain");
		
		this.scenes.Add ("main");

		this.scenes.Add("Builder");
	}
	
	/**
	   @brief 更新メソッド
	**/
	void Update ()
	{
		
	}
	
	/**
   		@brief 描画メソッド
	 **/
	void OnGUI ()
	{	
		// With three titles, mode >= 2 resets to 0, so successive presses go 0, 1, 2, 0.
		if (GUI.Button (new Rect (5, 5, 60, 30), DebugScene.kButtonText [mode]))
		{
			if (mode >= DebugScene.kTitleText.Length - 1)
			{
				mode = 0;
			}
			else
			{
				mode++;
			}
		}
		
		// シーンジャンプ
		if (mode != 2)
		{
			// 画面全体にフィルタ（黒い帯）を掛ける。
			GUI.Box (new Rect (0, 0, Screen.width, Screen.height), string.Empty);
			GUIStyle sceneTitle = new GUIStyle (); // スタイル
			sceneTitle.fontSize = 36;
			sceneTitle.fontStyle = FontStyle.Bold;
			sceneTitle.normal.textColor = Color.white;
			GUI.Label (new Rect (10, 60, 600, 600), DebugScene.kTitleText [mode], sceneTitle);
			
			if (mode == 0)
			{
				this.OnGUISceneJumper ();
			}
			else if(mode == 1)
			{
				this.OnGUIParamController ();
			}
		}
	}
	
	/**
   		@brief シーンランチャー専用のシーン
	 **/
	void OnGUISceneJumper()
	{
		for (int i = 0; i < this.scenes.Count; i++)
		{
			// 現在実行中のシーンは除外。
			if (Application.loadedLevelName != (string)this.scenes [i])
			{
				// 配置は３つごとに折り返す
				if (GUI.Button (new Rect (5 + (i % 3 * 105), 100 + (i / 3 * 40), 100, 30), (string)this.scenes [i]))
				{
					Application.LoadLevel ((string)this.scenes [i]);
				}
			}
		}
	}
	
	/**
   		@brief パラメータ操作画面用。現在のシーン名を表示し、シーンごとの操作を呼び出す。
	 **/
	void OnGUIParamController()
	{
		string current = Application.loadedLevelName;
		
		GUIStyle currentScene = new GUIStyle ();
		currentScene.fontSize = 16;
		currentScene.fontStyle = FontStyle.Bold;
		currentScene.normal.textColor = Color.white;
		GUI.Label (new Rect (5, 30, 60, 30), current, currentScene);
		
		// Names are compared exactly, case included, against the loaded scene name; any other
		// scene gets only the name label.
		if (current == "Title")
		{
			this.OnGUIParamControllerTitle ();
		}
		else if (current == "main")
		{
			this.OnGUIParamControllerMain ();
		}
		else if (current == "battlemain")
		{
			this.OnGUIParamControllerBattle ();
		}
	}

	void OnGUIParamControllerTitle()
	{
	}

	void OnGUIParamControllerMain()
	{
	}

	void OnGUIParamControllerBattle()
	{
	}

	// デバッグメッセージ出力用
	public static void Log( object message, string user = "", Object context = null )
	{
	
	}
}
