/*
 * Repeats a callback while the UIButton on the same object is held down. OnPress is called with
 * the press state, records it and schedules the next call intervalAction_ seconds ahead. Update
 * fires the callback each time real time passes that mark. SetActionHoldPress supplies the
 * callback and the GameObject passed to it, and SetIntervalActionTime changes the interval.
 */
using UnityEngine;
using game.util;
using System;


/// <summary>
/// ボタン長押し表現をするクラス
/// </summary>
[RequireComponent( typeof( UIButton ) )]
public class HoldPressButton : MonoBehaviour
{
	/// <summary>
	/// 一定期間ごとのイベントを送るボタンを押されているかの取得
	/// </summary>
	public bool Pressed { get { return pressed_; } }

	/// <summary>
	/// 1秒間の回数指定をしたメソッド呼び出し用の方法
	/// </summary>
	[SerializeField]
    private float intervalAction_ = 0.2f;

	/// <summary>
	/// ボタンを押して最初にAction］を呼ぶか
	/// </summary>
	[SerializeField]
	private bool callActionFirstPress_ = false;

    private float nextTime_; //次のアクション時間
    private System.Action< GameObject > actionHoldPress_; //一定期間ごとに呼び出したいメソッド
    private bool pressed_;
    private GameObject parent_ = null;

    void Update()
    {
        //一定期間ごとに
        if(pressed_ && nextTime_ < Time.realtimeSinceStartup) {
            // Scheduling from the current time rather than from the previous mark means a long
            // frame triggers no catch-up calls; at 0.2 s the callback runs at most once per frame,
            // roughly five times a second, and realtimeSinceStartup ignores Time.timeScale.
            nextTime_ = Time.realtimeSinceStartup + intervalAction_;

            //引数で指定したイベントを発動
            if(actionHoldPress_ != null) {
                actionHoldPress_( parent_ );
            }
        }
    }

    /// <summary>
    /// 押されたり押されてなかったりしたら
    /// </summary>
    void OnPress( bool pressed )
    {
        // Resetting nextTime_ on both press and release means a new press always waits a full
        // interval before Update makes its first repeated call.
        pressed_ = pressed;
        //押された場合
        nextTime_ = Time.realtimeSinceStartup + intervalAction_;
        // With callActionFirstPress_ set, the callback also runs at once on press, so the sequence
        // is now, then every interval.
        if( pressed && callActionFirstPress_ && actionHoldPress_ != null )
            actionHoldPress_( parent_ );
    }

    /// <summary>
    /// 一定期間ごとに呼び出したいメソッドを設定
    /// </summary>
    public void SetActionHoldPress( System.Action< GameObject > action, GameObject obj )
    {
        actionHoldPress_ = action;
        parent_ = obj;
    }

    public void SetIntervalActionTime( float time )
    {
        intervalAction_ = time;
    }
}
