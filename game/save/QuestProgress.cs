/*
 * Records a status for each quest under a key made of "i." plus the quest id, stored as the
 * integer from QuestStatusOperator.toInt. setup fills these from the "p" array of a define
 * dictionary. getNextQuest combines the stored statuses with the master quest list to choose a
 * story quest and its area and world.
 */
using System.Collections.Generic;
using game.common;
using game.util;
using game.data;
using game.data.types;
using System.Linq;
using UnityEngine;


namespace game.save
{
public sealed class QuestProgress : Data<QuestProgress>
{
	private const string kFileName = "3";

	public QuestProgress() : base(kFileName) {
	}

	public void setProgress(int id, QuestStatus status) {
		this.set("i." + id, QuestStatusOperator.toInt(status));
	}

	public QuestStatus getProgress(int id) {
		var cleared = this.get<int>("i." + id);
		return QuestStatusOperator.fromInt(cleared);
	}
	
	public Dictionary<string, object> getProgresses() {
		// getNextQuest looks up entries in this dictionary by the quest id as a string and
		// compares each to toInt(kCleared).
		return this.get<Dictionary<string, object>>("i");
	}

	public void setup(Dictionary<string, object> define) {
		// If "p" is not a dictionary array, the as cast yields null and the foreach throws.
		var progress = define["p"] as Dictionary<string, object>[];
		foreach (var one in progress) {
			var id     = (int)one["qi"];
			var status = (string)one["ss"];

			this.set("i." + id, QuestStatusOperator.toInt(QuestStatusOperator.fromString(status)));
		}
	}

	/// <summary>
	/// Finds the lowest story id (first), the highest (last) and the highest cleared one (top). If
	/// nothing is cleared, it points at first and returns false. If top is the last story id, it
	/// points at last and returns true. Otherwise it points at the smallest story id above top.
	/// Example: story ids 1, 2, 3 with 1 cleared gives quest 2 and false.
	/// </summary>
	public bool getNextQuest(out int world, out int area, out int quest) {
		var       progresses = this.getProgresses();
		var       qd         = MasterParam.instance().GetMasterQuestList();
		QuestData first      = null;
		QuestData last       = null;
		var       top        = 0;
		foreach (var pair in qd) {
			if (pair.Value.isStory) {
				if (progresses != null) {
					object status;
					if (progresses.TryGetValue(pair.Value.id.ToString(), out status) && (int)status == QuestStatusOperator.toInt(QuestStatus.kCleared)) {
						top = Mathf.Max(top, pair.Value.id);
					}
				}

				if (first == null || pair.Value.id < first.id) {
					first = pair.Value;
				}
				if (last == null || pair.Value.id > last.id) {
					last = pair.Value;
				}
			}
		}
		var isFinish = false;

		if (top != 0) {
			if (last.id == top) {
				isFinish = true;
			}
			else {
				// The loop narrows last each time a story id lies between top and the current
				// last. It therefore ends on the smallest story id above top, whatever the
				// iteration order.
				foreach (var pair in qd) {
					if (pair.Value.isStory && pair.Value.id > top && pair.Value.id < last.id) {
						last = pair.Value;
					}
				}
			}

			first = last;
		}

		// Needs at least one story quest in the master list; with none, first is still null here.
		quest   = first.id;
		area    = first.areaId;
		world   = MasterParam.instance().GetMasterQuestAreaList()[area].worldId;

		return isFinish;
	}
}
}
