using UnityEngine;

public static class Mathfx {

	/// <summary>
	/// Quadratic ease in and out from start by change over duration; t past duration gives the end.
	/// </summary>
	public static Vector3 QuadraticEase(float t, Vector3 start, Vector3 change, float duration) {
		t = Mathf.Clamp(t, 0, duration) / (duration / 2);
		if (t < 1) {
			return change / 2 * t * t + start;
		}
		t--;
		return -change / 2 * (t * (t - 2) - 1) + start;
	}

	/// <summary>
	/// The damped sine of PawnRenderer.Overshoot on each axis: zero at t = dur, then ringing that
	/// falls by exp(-decay·(t-dur)).
	/// </summary>
	public static float Overshoot(float amp, float startVal, float endVal, float t, float dur, float freq, float decay) {
		float angularFreq = freq * Mathf.PI * 2f;
		float overshoot = amp * ((Mathf.Sin((t - dur) * angularFreq)) / Mathf.Exp(decay * (t - dur)) / angularFreq);
		if (startVal < endVal)
			return endVal + overshoot;
		else
			return endVal - overshoot;
	}

	public static Vector3 Overshoot(float amp, Vector3 startVal, Vector3 endVal, float t, float dur, float freq, float decay) {
		return new Vector3(Overshoot(amp, startVal.x, endVal.x, t, dur, freq, decay), Overshoot(amp, startVal.y, endVal.y, t, dur, freq, decay), Overshoot(amp, startVal.z, endVal.z, t, dur, freq, decay));
	}
}
