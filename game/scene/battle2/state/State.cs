/*
 * Base class for battle states: the public startup, update and exit wrappers forward to
 * overridable hooks, only onUpdate being required, and subclasses reach the owning Battle and its
 * touch input through protected properties.
 */
using UnityEngine;
using lib.input;

namespace game.scene.battle2.state {
	public abstract class State {
	
		private Battle system_;
		
		protected Battle system {
			get {
				return this.system_;
			}	
		}
		
		protected TouchGesture touch {
			get {
				return this.system_.touch;
			}
		}
		
		protected State(Battle system) {
			this.system_ = system;
		}
		
		public void update () {
			this.onUpdate();
		}
		
		public void exit () {
			this.onExit();
		}
		
		public void startup() {
			this.onStart();
		}
		
		protected virtual void onExit(){}
		protected virtual void onStart(){}
		protected abstract void onUpdate();
		
	}
}
