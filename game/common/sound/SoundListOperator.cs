/*
 * Extension method that returns a SoundList value as its int id.
 */
namespace game.common.sound {
public static class SoundListOperator {
	public static int id(this SoundList self) { return (int)self; }
}
}
