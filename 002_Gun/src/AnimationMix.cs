/*
 * An asset that pairs an animation state set with bone paths, a layer and a weight.
 * AnimationStateController.Play uses it to layer a clip over part of a skeleton.
 */
using UnityEngine;
[System.Serializable]
public class AnimationMix : ScriptableObject{

	public AnimationStateSet animationSet;
	public string[] bonesPaths;
	public int layer = 1;
	public float weight = 0.5f;
	public bool recursive = false;
	public bool isClone = false;
	
	/// <summary>
	/// The copy gets its own cloned state set, but it shares the same bonesPaths array reference as
	/// this asset.
	/// </summary>
	public AnimationMix Clone(){
		AnimationMix test = ScriptableObject.CreateInstance<AnimationMix>();
		test.animationSet = animationSet.Clone();
		test.bonesPaths = bonesPaths;
		test.layer = layer;
		test.weight = weight;
		test.recursive = recursive;
		test.isClone = true;
		return test;
	}
	
	public void Destroy(){
		if(animationSet){
			animationSet.Destroy();
			animationSet = null;
		}
		Destroy(this);
	}
	
	public void InitRuntime() {
		animationSet.InitRuntime();
	}
}
