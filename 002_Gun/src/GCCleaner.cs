using UnityEngine;
using System;

public class GCCleaner : MonoBehaviour {

	public int cleanFrameInterval = 30;
	private int currentFrame;
	// Update is called once per frame
	void Update () {
		// With the default of 30, a full collection runs every 31st frame, because the counter has
		// to go above the interval.
		if(++currentFrame > cleanFrameInterval){
			currentFrame = 0;
			GC.Collect();
		}
	}
}
