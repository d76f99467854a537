/*
 * Lays out one page dot per mission set between the previous-world and next-world buttons, and
 * highlights the current world's dot after every frame's updates.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PaginationScript : MonoBehaviour {
	[SerializeField]
	private UISprite dot;
	private List<UISprite> dotsList = new List<UISprite>();
	[SerializeField]
    private GameObject nextWorld;
	[SerializeField]
    private GameObject previousWorld;
    private const float separationWidth = 0.15f;
	void Start () {		
		SetupDots (Gun.Map.MapView.AllSets.missionSets.Count);
	}


	void LateUpdate () {
		MatchCurrentWorldWithDots();
	}

	void MatchCurrentWorldWithDots(){
		for (int i = 0; i<dotsList.Count; i++) {
			// The dot whose index equals the current world gets full alpha; every other dot is
			// dimmed to 0.3.
			dotsList [i].alpha = Gun.Map.MapView.CurrentWorld == i ? 1.0f : 0.3f;
		}
	}

	/// <summary>
	/// The serialized dot becomes dot 0 and is reused rather than cloned, so at least one dot
	/// always exists. Example: three sets with the previous button at x=0 give dots at 0.15, 0.30
	/// and 0.45, and the next button at 0.60.
	/// </summary>
	void SetupDots(int dots) {
		dotsList.Clear ();
		if (dots < 1) {
			dots = 1;
		}
		dotsList.Add(dot);
		dot.transform.position = new Vector3(previousWorld.transform.position.x + separationWidth, dot.transform.position.y, dot.transform.position.z);
		for (int i = 1; i < dots; i++) {
			UISprite dotInstance = Instantiate<UISprite>(dot, new Vector3(dot.transform.position.x + separationWidth * i, dot.transform.position.y, dot.transform.position.z), Quaternion.identity);
			dotInstance.transform.parent = this.gameObject.transform;
			// Scale is reset after reparenting, since assigning a parent keeps world scale and
			// changes local scale.
			dotInstance.transform.localScale = new Vector3(1f, 1f, 1f);
			dotsList.Add(dotInstance);
		}
		nextWorld.transform.position = new Vector3(dot.transform.position.x + separationWidth * dots, previousWorld.transform.position.y, previousWorld.transform.position.z);
	}
}
