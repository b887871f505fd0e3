using UnityEngine;

namespace game.common.ngui
{
	/// <summary>
	/// 看板用にコンポーネントを載せるクラス
	/// </summary>
	public class LockComponent : MonoBehaviour
	{
	}
}
