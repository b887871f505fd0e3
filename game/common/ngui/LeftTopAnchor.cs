using UnityEngine;

namespace game.common.ngui
{
    /// <summary>
    /// アンカーが左か上から見た位置のアンカーを指すクラス
    /// </summary>
    [ExecuteInEditMode]
    public class LeftTopAnchor : MonoBehaviour
    {

    }
}
