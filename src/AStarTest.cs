/*
 * When the component starts, measures the gap between two back-to-back DateTime.Now reads 1000
 * times, then logs their total, average, maximum and minimum in milliseconds.
 */
using UnityEngine;
using System;
using System.Linq;

public class AStarTest : MonoBehaviour {
	public AStarTest() {
	}
	
	void Start () {
		DoTest();
		return;
	}
	
	void DoTest() {
		double[] v = new double[1000];
		for (int i = 0; i < v.Length; i++) {
			DateTime d1 = DateTime.Now;
			TimeSpan tt =  DateTime.Now - d1;
			v[i] = tt.TotalMilliseconds;
		}
		
		Debug.Log("Total time: " + v.Sum().ToString() + "ms");
		Debug.Log("Average time: " + (v.Sum()/v.Length) + "ms");
		Debug.Log("Max: " + v.Max() + "ms");
		Debug.Log("Min: " + v.Min() + "ms");
	}
}
