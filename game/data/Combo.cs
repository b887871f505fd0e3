/*
 * Matches a token sequence against a window of a weapon list. isCoinsided compares token i with
 * weapons[i + offset], and the setters append rather than replace.
 */
using System;
using System.Collections.Generic;
using game.character;

namespace game.data {
// * none (0)
// $offset
// K[0 - 99] : WeaponKindOperatorの値
public class Combo {
	private string name_;
	private List<string> sequence_ = new List<string>();
	public Combo() {}
	public Combo(string name, string raw) {
		name_ = name;
		setSequence(raw);
	}
	public Combo(string name, List<string> sequence) {
		name_ = name;
		setSequence(sequence);
	}
	public string name { get { return name_; } set { name_ = value; } }
	public void addSequence(string token) { sequence_.Add(token); }
	public void setSequence(string raw) { sequence_.AddRange(raw.Split(',')); }
	public void setSequence(List<string> sequence) { sequence_.AddRange(sequence); }
	public bool isCoinsided(List<Weapon> weapons, int offset) {
		if(weapons.Count < (sequence_.Count + offset)) { return false; }
		for(var i = 0; i < sequence_.Count; ++i) {
			var current = sequence_[i];
			var weapon = weapons[i + offset];
			if(current[0] == '*') { continue; }
			// A $n token requires the same kind as the window's n-th weapon: for "K3,$0,*" at
			// offset 1, weapons[1] must map to 3, weapons[2] must share its kind, and weapons[3]
			// can be anything.
			if(current[0] == '$') {
				var offsetIndex = int.Parse(current.Substring(1));
				if(weapon.kind != weapons[offsetIndex + offset].kind) {
					return false;
				}
			} else {
				// Any other prefix is still parsed as a number, but only K is compared.
				var id = int.Parse(current.Substring(1));
				if(current[0] == 'K' &&
				   WeaponKindOperator.toInt(weapon.kind) != id) {return false;}
			}
		}
		return true;
	}
}
}
