/*
 * Counts down the player's stone status once per visit and then hands over to EnemyDamage. While
 * turns remain it switches at once. On the last turn it clears the stone flags and zooms the rear
 * view in. It then shows the release status text, resets each forward character's stone shader
 * value, resumes its animation, waits, zooms back out, and only then changes state. The work runs
 * as a coroutine on the Battle object, so onUpdate stays empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace game.scene.battle2.state {
public class StoneCheck : State {
	public StoneCheck(Battle system) : base(system) {
	}
	protected override void onStart()
	{
		// Decremented on every entry, so a stoneTurn of 1 reaches 0 here and takes the release
		// path in wait(); a value already at 0 or below also releases and is clamped back to 0.
		system.player.stoneTurn--;
		system.StartCoroutine(wait());
	}
	
	protected override void onUpdate() {
	}
	
	/// <summary>
	/// Started from onStart through Battle's StartCoroutine; the remaining-turns branch has no
	/// yield, so its state change happens during that first start call.
	/// </summary>
	private IEnumerator wait()
	{		
		if(system.player.stoneTurn > 0)
		{
			system.StartCoroutine(system.waitTime(0.5f));
			system.changeState(new EnemyDamage(system));
		}else{
			system.player.stoneTurn = 0;
			system.player.isStone = false;
			// Yielding on the started coroutine makes this one wait until the zoom-in finishes
			// before the status text and shader reset begin.
			yield return system.StartCoroutine(zoomin());
			system.StartCoroutine(system.statusUpAnimating("石化解除",true));
			foreach(CharacterObject p in system.forardTargetPlayerCharacters())
			{
				SsSprite ss = p.sprite;
				Material[] mats = ss._materials;
				foreach(Material m in mats)
				{
					if(m != null)
					{
						// Sets the shader property _Stone to 0 on every material of the
						// character's sprite, skipping null slots in the array.
						m.SetFloat("_Stone",0);
					}
				}
				ss.Play();
			}
			yield return system.StartCoroutine(system.waitTime(1.0f));
			yield return system.StartCoroutine(zoomout());
			system.changeState(new EnemyDamage(system));
		}
	}
	/// <summary>
	/// Animates rearRoot over kTime (0.5 seconds) from its current scale and position to scale 1.2
	/// at (10, 90), keeping z unchanged.
	/// </summary>
	private IEnumerator zoomin()
	{
		float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
		float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
		float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
		float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
		float startScale = system.inspector.rearRoot.transform.localScale.x;
		float endScale = 1.2f;
		float endPositionX = 10f;
		float endPositionY =90f;
		float rearScale = 1f;
		float kTime = 0.5f;
		float time = kTime;
		while(time > 0.0f) {
			float t = util.Easing.ease(util.Easing.time(time,kTime));
			// Linear blend start + (end - start) * t: with startScale 1 and t 0.5 this gives 1 -
			// 0.5 + 0.6 = 1.1.
			rearScale = startScale - (startScale * t) + (endScale * t);
			rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
			rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);
			
			system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX,rearPositionY,system.inspector.rearRoot.transform.localPosition.z);
			
			yield return new WaitForEndOfFrame();
			// Time is counted down by frame time multiplied by battleSpeed, so a battleSpeed of 2
			// finishes the 0.5 second zoom in about 0.25 seconds; the loop ends only once time
			// reaches zero, which needs a positive battleSpeed.
			time -= Time.deltaTime * system.inspector.battleSpeed;
		}
		// The last frame's t may stop short of the target, so the end scale and position are
		// written exactly after the loop.
		system.inspector.rearRoot.transform.localScale = new Vector3(endScale,endScale,system.inspector.rearRoot.transform.localScale.z);
		system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX,endPositionY,system.inspector.rearRoot.transform.localPosition.z);
	}
	
	/// <summary>
	/// Reverse of zoomin with the same timing and blend, returning rearRoot to scale 1 at the
	/// origin from wherever it currently is.
	/// </summary>
	private IEnumerator zoomout()
	{
		float rearPositionX = system.inspector.rearRoot.transform.localPosition.x;
		float rearPositionY = system.inspector.rearRoot.transform.localPosition.y;
		float startPositionX = system.inspector.rearRoot.transform.localPosition.x;
		float startPositionY = system.inspector.rearRoot.transform.localPosition.y;
		float startScale = system.inspector.rearRoot.transform.localScale.x;
		float endScale = 1f;
		float endPositionX = 0f;
		float endPositionY =0f;
		float rearScale = 1.2f;
		float kTime = 0.5f;
		float time = kTime;
		
		while(time > 0.0f) {
			float t = util.Easing.ease(util.Easing.time(time,kTime));
			rearScale = startScale - (startScale * t) + (endScale * t);
			rearPositionX = startPositionX - (startPositionX * t) + (endPositionX * t);
			rearPositionY = startPositionY - (startPositionY * t) + (endPositionY * t);
			
			system.inspector.rearRoot.transform.localScale = new Vector3(rearScale,rearScale,system.inspector.rearRoot.transform.localScale.z);
			system.inspector.rearRoot.transform.localPosition = new Vector3(rearPositionX,rearPositionY,system.inspector.rearRoot.transform.localPosition.z);
			yield return new WaitForEndOfFrame();
			time -= Time.deltaTime * system.inspector.battleSpeed;
		}
		system.inspector.rearRoot.transform.localScale = new Vector3(endScale,endScale,system.inspector.rearRoot.transform.localScale.z);
		system.inspector.rearRoot.transform.localPosition = new Vector3(endPositionX,endPositionY,system.inspector.rearRoot.transform.localPosition.z);
	}
}
}
