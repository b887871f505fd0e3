/*
 * For each forward player whose specialRaito has reached 1.0, starts a one-shot effect with two
 * sounds. After half a second it moves on to CombackPanel, which is given a non-shuffle
 * SetupPanels that leads to BattleMain.
 */
using System;
using System.Collections;
using UnityEngine;
using game.character;
using game.util;

namespace game.scene.battle2.state
{
	public class SpecialBlowFixedness : State
	{
		public SpecialBlowFixedness (Battle system) : base (system) {
		}

		override protected void onStart ()
		{
			system.StartCoroutine (wait ());
		}

		override protected void onUpdate ()
		{
		}

		IEnumerator wait () {
			foreach (CharacterObject player in system.forardTargetPlayerCharacters()) {
				Kajitama kajitama = player.character.toKajitama ();
				if (kajitama.specialRaito >= 1.0f) {
					system.StartCoroutine(setSpEffect(player));
				}
			}
			// This wait does not wait for setSpEffect, so the effect for a character still in
			// another animation can start after the state has changed.
			yield return new WaitForSeconds (0.5f);
			system.changeState (new CombackPanel (system, new SetupPanels(system, new BattleMain(system), false)));
		}

		IEnumerator setSpEffect(CharacterObject p)
		{
			while (p.sprite.Animation.name.IndexOf ("wait") < 0) {
				yield return new WaitForEndOfFrame ();
			}
			system.onSe ("se_0067.akb");
			system.onSe ("sse_0024.akb");
			Vector3 position = p.sprite.transform.localPosition;
			SsSprite effect = system.playEffect ("sp_set_sp_set_ssa", new Vector2 (0f, 0f), 1);
			// Parenting to the sprite makes the effect follow the character, 135 units up in the
			// sprite's local space; it plays once at battle speed and destroys itself at the end.
			effect.transform.parent = p.sprite.transform;
			effect.transform.localPosition = new Vector3 (0.0f, 135.0f, 2.0f);
			effect.transform.localScale = new Vector3 (1f, 1f, 1f);
			effect.PlayCount = 1;
			effect.DestroyAtEnd = true;
			effect.Speed = system.inspector.battleSpeed;
		}
	}
}
