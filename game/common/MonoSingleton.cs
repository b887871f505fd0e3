using UnityEngine;

namespace game.common
{
	/// <summary>
	/// Base of a component that stands once in the loaded scenes. instance() is null until one
	/// exists, so a scene that holds it can be loaded on demand.
	/// </summary>
	public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		public static T instance()
		{
			if (instance_ == null) {
				instance_ = FindObjectOfType<T>();
			}

			return instance_;
		}

		/// <summary>
		/// Called from Start.
		/// </summary>
		protected virtual void onStart()
		{
		}

		private void Awake()
		{
			instance_ = this as T;
		}

		private void Start()
		{
			onStart();
		}

		private void OnDestroy()
		{
			if (instance_ == this) {
				instance_ = null;
			}
		}

		private static T instance_;
	}
}
