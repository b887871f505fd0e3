/*
 * Tracks a "new" flag per id for units, weapons, summon beasts and main scenarios. Each kind uses
 * its own key prefix ("u.", "w.", "s.", "msi.") followed by the id. A missing key reads as new.
 * The clear methods store false to mark an id as seen, and the remove methods delete the key, so
 * the id reads as new again.
 */
using game.common;

namespace game.save
{
public sealed class NewContentSaveData : Data<NewContentSaveData>
{
	private const string kFileName = "res/3";

	public NewContentSaveData() : base(kFileName) {
	}

	/// <summary>
	/// Example: id 42 gives key "u.42". The distinct prefixes keep the four kinds apart when they
	/// share the same id.
	/// </summary>
	private static string unit(long id) {
		return "u." + id;
	}

	public bool isNewUnit(long id) {
		var result = this.get(unit(id));

		if (result == null) {
			return true;
		}

		// A stored value that is not a bool makes this unboxing cast throw.
		return (bool)result;
	}

	public void removeUnit(long id) {
		this.remove(unit(id));
	}

	public void clearNewUnit(long id) {
		this.set(unit(id), false);
	}

	private static string weapon(long id) {
		return "w." + id;
	}

	public bool isNewWeapon(long id) {
		var result = this.get(weapon(id));

		if (result == null) {
			return true;
		}

		return (bool)result;
	}

	public void removeWeapon(long id) {
		this.remove(weapon(id));
	}

	public void clearNewWeapon(long id) {
		this.set(weapon(id), false);
	}

	private static string summon(long id) {
		return "s." + id;
	}

	public bool isNewSummonBeast(long id) {
		var result = this.get(summon(id));

		if (result == null) {
			return true;
		}

		return (bool)result;
	}

	public void removeSummonBeast(long id) {
		this.remove(summon(id));
	}

	public void clearNewSummonBeast(long id) {
		this.set(summon(id), false);
	}

	private static string scenario(int id) {
        return "msi."+id;
    }
    public bool isNewMainScenario(int id) {
		var result = this.get(scenario(id));

		if (result == null) {
			return true;
		}

		return (bool)result;
    }
    public void removeMainScenario(int id) {
        this.remove(scenario(id));
    }
    public void clearNewMainScenario(int id) {
		this.set(scenario(id), false);
    }
}
}
