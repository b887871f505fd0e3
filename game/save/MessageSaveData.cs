/*
 * Keeps one array of dictionaries under tag "m". getAlreadyReadMessage reads it back, and
 * updateAlreadyReadMessage replaces it whole without calling save.
 */
using System;
using System.Collections.Generic;
using game.common;

namespace game.save
{
public sealed class MessageSaveData : Data<MessageSaveData>
{
	private const string kFileName = "4";
    const string kTag = "m";

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public MessageSaveData() : base(kFileName) { }

    /// <summary>
    /// 既読済みのプレゼント情報取得
    /// </summary>
    /// <returns>既読済みのプレゼント情報</returns>
    public Dictionary<string, object>[] getAlreadyReadMessage()
    {
        // The untyped get result is cast directly, so a value of another type stored under "m"
        // throws InvalidCastException.
        var result = (Dictionary<string, System.Object>[])(@get(kTag));
        return result;
    }
    /// <summary>
    /// 既読済みのの情報を更新
    /// </summary>
    /// <param name="presentData">プレゼントデータ</param>
    public void updateAlreadyReadMessage(Dictionary<string, System.Object>[] presentData)
    {
        set(kTag, presentData);
    }

}
}
