/*
 * Active skill record; all parsing is done by SkillCommonData's constructor.
 */
using System.Collections.Generic;

namespace game.data {
public class ActiveSkillData : SkillCommonData {
	public ActiveSkillData(Dictionary<string, object> data) : base(data) {
	}
}
}
