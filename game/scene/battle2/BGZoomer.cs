/*
 * Animates a battle zoom by moving and scaling the background sprite and the player and enemy
 * roots read from the Battle's inspector parameters. Both methods are coroutines for a Unity
 * coroutine runner. zoomOut waits briefly, then snaps the characters to the wide layout and leaves
 * the background as it is. zoomIn eases background and characters together over about half a
 * second, then snaps the characters to the close layout.
 */
using UnityEngine;
using System.Collections;

namespace game.scene.battle2
{
	/// <summary>
	/// 背景ズーマー
	/// </summary>
	public class BGZoomer
	{
		//---------------------------------------
		//	定数
		//---------------------------------------
		private const float kBGZoomOutSize = 1.0f;
		private const float kBGZoomInSize = 1.2f;
		private const float kBGZoomOutY = 0.0f;
		private const float kBGZoomInY = -60.0f;
		private const float kCharacterZoomOutScale = 0.5f;
		private const float kCharacterZoomInScale = 0.7f;
		private const float kCharacterZoomOutY = -396.0f;
		private const float kCharacterZoomInY = -278.0f;
		private const float kCharacterZoomOutX = 84.0f;
		private const float kCharacterZoomInX = 0.0f;

		//---------------------------------------
		//	変数
		//---------------------------------------
		private Battle system_;

		public BGZoomer( Battle system )
		{
			this.system_ = system;
		}

		private BattleUnityParameters inspector
		{
			get
			{
				return this.system_.inspector;
			}
		}

		public IEnumerator zoomOut()
		{
			var player = this.inspector.playerRoot;
			var enemy = this.inspector.enemyRoot;

			{
				// Counts down frame time, so the snap happens at the first end of frame after at
				// least 0.05 seconds have passed.
				float time = 0.05f;
				while( time > 0.0f )
				{
					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}

				// The negative y scale flips the characters vertically; zoomIn keeps the same
				// sign.
				player.transform.localScale = new Vector3( kCharacterZoomOutScale, -kCharacterZoomOutScale, 1.0f );
				enemy.transform.localScale = new Vector3( kCharacterZoomOutScale, -kCharacterZoomOutScale, 1.0f );
			
				{
					Vector3 position = player.transform.localPosition;
					position.x = kCharacterZoomOutX;
					position.y = kCharacterZoomOutY;
					player.transform.localPosition = position;
					// The enemy takes the player's x and y but keeps its own z.
					enemy.transform.localPosition = new Vector3( position.x, position.y, enemy.transform.localPosition.z );
				}
			}
		}

		public IEnumerator zoomIn()
		{
			var bg = this.inspector.backgroundSprite;
			var player = this.inspector.playerRoot;
			var enemy = this.inspector.enemyRoot;

			{
				float time = 0.5f;
				while( time > 0.0f )
				{
					float t = game.util.Easing.ease( game.util.Easing.time( time, 0.5f ) );
					// Each value blends linearly from its zoom-out constant to its zoom-in
					// constant by t; for example t = 0.5 gives a background scale of 1.1 and a
					// character y of -337.
					float bgValue = kBGZoomOutSize + ( kBGZoomInSize - kBGZoomOutSize ) * t;
					float bgYValue = kBGZoomOutY + ( kBGZoomInY - kBGZoomOutY ) * t;
					float characterScale = kCharacterZoomOutScale + ( kCharacterZoomInScale - kCharacterZoomOutScale ) * t;
					float characterY = kCharacterZoomOutY + ( kCharacterZoomInY - kCharacterZoomOutY ) * t;
					float characterX = kCharacterZoomOutX + ( kCharacterZoomInX - kCharacterZoomOutX ) * t;

					// The y is offset from -480, so it runs from -480 at t = 0 to -420 at t = 1.
					bg.transform.localPosition = new Vector3( bg.transform.localPosition.x, -480.0f - bgYValue, bg.transform.localPosition.z );
					bg.transform.localScale = new Vector3( bgValue, bgValue, bg.transform.localScale.z );
					player.transform.localScale = new Vector3( characterScale, -characterScale, 1.0f );
					enemy.transform.localScale = new Vector3( characterScale, -characterScale, 1.0f );
					{
						Vector3 position = player.transform.localPosition;
						position.x = characterX;
						position.y = characterY;
						player.transform.localPosition = position;
						enemy.transform.localPosition = new Vector3( position.x, position.y, enemy.transform.localPosition.z );
					}

					yield return new WaitForEndOfFrame();
					time -= Time.deltaTime;
				}

				// The loop's last pass computed t before the final time step, so the characters
				// are set to their exact end values here.
				player.transform.localScale = new Vector3( kCharacterZoomInScale, -kCharacterZoomInScale, 1.0f );
				enemy.transform.localScale = new Vector3( kCharacterZoomInScale, -kCharacterZoomInScale, 1.0f );
			
				{
					Vector3 position = player.transform.localPosition;
					position.x = kCharacterZoomInX;
					position.y = kCharacterZoomInY;
					player.transform.localPosition = position;
					enemy.transform.localPosition = new Vector3( position.x, position.y, enemy.transform.localPosition.z );
				}
			}
		}
	}
}
