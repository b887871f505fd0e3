/*
 * Base class for map area states. It holds the owning UiMapArea and its touch input, and passes
 * public startup, update and exit calls to hooks that subclasses can override. Only onUpdate must
 * be implemented.
 */
using lib.input;

namespace game.scene.map.state {
	public abstract class MapAreaState {
		private UiMapArea system_;
		
		protected MapAreaState(UiMapArea system) {
			system_ = system;
		}
		
		protected UiMapArea system {
			get { return system_; }
		}
		
		protected TouchGesture touch {
			get { return system_.touch; }
		}
		
		public void update() {
			onUpdate();
		}
		public void exit() {
			onExit();
		}
		public void startup() {
			onStart ();
		}

		protected abstract void onUpdate();
		protected virtual void onExit() {}
		protected virtual void onStart() {}
	}
}
