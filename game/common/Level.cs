using System.Collections.ObjectModel;

namespace game.common
{
	/// <summary>
	/// A level worked out from total experience with a table of cumulative totals: entry
	/// level - 1 is the total at which that level starts, so entry 0 (level 1) is normally 0 and
	/// the table's length is the highest level. Example: [0, 100, 250] with 180 is level 2 of 3.
	/// </summary>
	public class Level
	{
		private ReadOnlyCollection<long> table_;
		private long experience_;
		private int level_;

		public Level(ReadOnlyCollection<long> table)
		{
			table_ = table;
			setExperience(0);
		}

		/// <summary>
		/// A copy that moves on its own; the table is shared.
		/// </summary>
		public Level(Level level)
		{
			table_ = level.table_;
			experience_ = level.experience_;
			level_ = level.level_;
		}

		public int level
		{
			get { return level_; }
		}

		public int max
		{
			get { return table_.Count; }
		}

		public long totalExperience
		{
			get { return experience_; }
		}

		/// <summary>
		/// Total experience at which the level starts. Levels past the highest give the highest
		/// level's total, so the span above the highest level is 0.
		/// </summary>
		public long calculateLevelToExperience(int level)
		{
			if (level > max) {
				level = max;
			}
			if (level < 1) {
				level = 1;
			}
			return table_[level - 1];
		}

		/// <summary>
		/// Sets the total and the level it reaches. Experience past the highest level is kept.
		/// </summary>
		public void setExperience(long experience)
		{
			experience_ = experience;
			level_ = 1;
			while (level_ < max && table_[level_] <= experience_) {
				++level_;
			}
		}

		/// <summary>
		/// Puts the total at the start of the level.
		/// </summary>
		public void setLevel(int level)
		{
			setExperience(calculateLevelToExperience(level));
		}

		public void add(int experience)
		{
			setExperience(experience_ + experience);
		}
	}
}
