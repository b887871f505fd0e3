using UnityEngine;

namespace game.scene.battle2 {
/**
 * ドロップ品の箱の中身
 */
public class DropBoxItem : MonoBehaviour {

	/// <summary>
	/// Plain fields read from the box object; the meaning of the values is decided by whatever
	/// reads them.
	/// </summary>
	public int type;	//!< タイプ

	public int id;		//!< id

	public int rare;	//!< レアリティ
}

}
