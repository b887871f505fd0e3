/*
 * Wraps a scene name string; the implicit conversion lets plain strings be passed directly.
 */
namespace game.common {
public class SceneName {
	private readonly string name_;
	public SceneName(string name) { name_ = name; }
	public string name { get { return name_; } }
	public static implicit operator SceneName(string n) { return new SceneName(n); }
}
}
