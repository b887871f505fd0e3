using UnityEngine;
using game.common;
using game.common.scene;
using game.payment;
using game.save;
using game.scene.title;
using daltalor;
using lib.net;

namespace game.scene.splash
{
	/// <summary>
	/// The first scene: sets up the saves and the objects that live across scenes, then changes to
	/// the title.
	/// </summary>
	public class Splash : MonoBehaviour
	{
		public static readonly SceneName moniker = "splash";

		/// <summary>
		/// The fade screen of the scene file; it leaves the scene and lives on by itself.
		/// </summary>
		[SerializeField]
		private Fader fader_ = null;

		private void Start()
		{
			SaveSystem.setup();

			// The saves no scene loads; a corrupted one starts empty.
			try
			{
				ISingleton<SaveData>.instance().load();
			}
			catch (DataCorruptedException)
			{
			}

			try
			{
				ISingleton<QuestProgress>.instance().load();
			}
			catch (DataCorruptedException)
			{
			}

			try
			{
				ISingleton<ItemSaveData>.instance().load();
			}
			catch (DataCorruptedException)
			{
			}

			Title.loadHeavySaveData();

			Connector.create();
			DontDestroyOnLoad(new GameObject("ResourceLoader", typeof(game.net.ResourceLoader)));
			DontDestroyOnLoad(SDSoundManager.create());
			fader_.transform.parent = null;
			DontDestroyOnLoad(new GameObject("PaymentSystem", typeof(PaymentSystem)));

			Application.LoadLevel(Title.moniker.name);
		}
	}
}
