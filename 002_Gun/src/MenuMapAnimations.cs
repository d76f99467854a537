/*
 * Replays a staggered drop-in animation for a fixed set of UI objects each time the component is
 * re-enabled. Start records each object's local position once, and OnEnable animates only after
 * that. Because Unity runs the first OnEnable before Start, the first enable shows no animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuMapAnimations : MonoBehaviour {
	[SerializeField]
	GameObject[] dropDownObjects;
	Vector3[] StartPosdropDownObjects;
	public AnimationCurve dropDownCurve;
	
	bool inited = false;

	public int dropDownCountTimer = 10;
	
	// Use this for initialization
	void Start () {
		if (!inited)
		{
			inited = true;
			StartPosdropDownObjects = new Vector3[dropDownObjects.Length];

			for (int i = 0; i < dropDownObjects.Length; ++i)
			{
				StartPosdropDownObjects[i] = dropDownObjects[i].transform.localPosition;
			}	
		}
	}

	void OnEnable()
	{
		if (inited)
			AnimateObjects();
	}

	public void AnimateObjects()
	{
		StopAllCoroutines();
		for(int i = 0; i < dropDownObjects.Length; i++)
		{
			StartCoroutine(DropDownAnim2(dropDownObjects[i], i));
		}
	}

	IEnumerator DropDownAnim2(GameObject o, int value)
	{
		o.SetActive(false);
		Vector3 pos = StartPosdropDownObjects[value];
		o.transform.localPosition = pos;
		UIWidget sprite = o.GetComponent<UIWidget>();
		sprite.alpha = 0;
		o.transform.localPosition += Vector3.up * 150;
		// The delay grows with the index, so object 4 waits 4/20 = 0.2 s.
		yield return new WaitForSeconds((float)value / 20);
		o.SetActive(true);
		// Runs dropDownCountTimer + 1 frames, and each frame closes 40% of the remaining gap. With
		// the default of 10, about 0.5 of the 150-unit offset is left when the final assignment
		// snaps the object into place.
		for(int i = 0; i <= dropDownCountTimer; i++)
		{
			sprite.alpha = (float)i / dropDownCountTimer;
			o.transform.localPosition = Vector3.Lerp(o.transform.localPosition, pos, 0.4f);
			yield return null;
		}
		o.transform.localPosition = pos;
	}
}
