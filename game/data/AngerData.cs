/*
 * Holds one anger record read from a dictionary by lowercase keys; every key must be present as a
 * boxed int.
 */
using System.Collections.Generic;

namespace game.data {
public class AngerData {
	public int id { get; private set; }
	public int angerSetId { get; private set; }	//アングルID
	public int angerFlag { get; private set; }	//アングル発動条件(0:倒されるたび,1:倒されたら発動)
	public int angerFlagPoint { get; private set; }	//倒された時に運命度が一定数下がる
	public int angerEndAttackCount { get; private set; }	//アングル終了条件の攻撃仕掛け回数
	public int angerInterval { get; private set; }	//アングル発動の際にインターバルを入れれる
	/// <summary>
	/// A missing key throws KeyNotFoundException, and a non-int value throws InvalidCastException.
	/// </summary>
	public AngerData(Dictionary<string, object> data) {
		id = (int)data["id"];
		angerSetId = (int)data["angersetid"];
		angerFlag = (int)data["angerflag"];
		angerFlagPoint = (int)data["angerflagpoint"];
		angerEndAttackCount = (int)data["angerendattackcount"];
		angerInterval = (int)data["angerinterval"];
	}
}
}
