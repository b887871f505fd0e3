/*
 * Base for the command controllers: a lookup tag, a pause flag that derived coroutines poll, and
 * an abstract reset.
 */
namespace game.scriptEngine
{
	public abstract class ControllerBase
	{
		protected string tag_;
		private bool isCoroutineStop_;

		public string Tag_ {
			get {
				return tag_;
			}
		}

		public bool IsCoroutineStop_ {
			get {
				return isCoroutineStop_;
			}
			set {
				isCoroutineStop_ = value;
			}
		}

		public abstract void reset();
	}
}
