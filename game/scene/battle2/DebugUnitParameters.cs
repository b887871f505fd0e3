/*
 * A Unity component holding debug-mode values that are set in the Inspector through serialized
 * private fields, each exposed as a property. All properties except uis can also be written from
 * code, and no setter checks or clamps the value it receives.
 */
using UnityEngine;

namespace game.scene.battle2 {
/**
* デバッグモードで表示する指定パラメータ
**/
public class DebugUnitParameters : MonoBehaviour {

	//! 物体ID
	[SerializeField]
	private int unitId_;
	//! 武器ID
	[SerializeField]
	private int weaponId_;
	//! エネミーID
	[SerializeField]
	private int enemyId_;
	//! クエストID
	[SerializeField]
	private int questId_;
	//! ループするかどうかのフラグ
	[SerializeField]
	private bool loop_;
	//! モーション速度
	[SerializeField]
	private float motionSpeed_;
	//! UIの参照
	[SerializeField]
	private GameObject uis_;
	
	public int unitId {
		get {
			return unitId_;
		}
		set {
			unitId_ = value;
		}
	}

	public int weaponId {
		get {
			return weaponId_;
		}
		set {
			weaponId_ = value;
		}
	}

	public int enemyId {
		get {
			return enemyId_;
		}
		set {
			enemyId_ = value;
		}
	}

	public int questId {
		get {
			return questId_;
		}
		set {
			questId_ = value;
		}
	}
	
	public bool loop {
		get {
			return loop_;
		}
		set {
			loop_ = value;
		}
	}
	
	public float motionSpeed {
		get {
			return motionSpeed_;
		}
		set {
			motionSpeed_ = value;
		}
	}

	/// <summary>
	/// There is no setter, so code outside this class cannot replace the UI reference.
	/// </summary>
	public GameObject uis {
		get {
			return uis_;
		}
	}
}

}
