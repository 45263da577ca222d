/*
 * Plays a one-shot burst. DoEffect tints and sizes both particle systems, emits one particle from
 * each, and destroys its own object once neither system is alive.
 */
using UnityEngine;
using System.Collections;

public class PawnSolvedEffect : MonoBehaviour {
	public ParticleSystem scaleUp;
	public ParticleSystem scaleDown;
	
	public Color color = Color.red;
	public float scale = 44.44444f;
	
	public void DoEffect (Color color, float scale) {
		this.color = color;
		this.scale = scale;
		scaleUp.startSize = scaleDown.startSize = scale;
		scaleDown.startColor = scaleUp.startColor = color;
		
		StartCoroutine (DoEffect ());
	}
	
	IEnumerator DoEffect () {
		scaleUp.Emit (1);
		scaleDown.Emit (1);
		while (scaleDown.IsAlive () || scaleUp.IsAlive ()) {
			yield return true;
		}
		Destroy (gameObject);
	}
}
