/*
 * Shows a discount label, truncating the percent: 25.9 displays "-25%".
 */
using UnityEngine;

public class PromoCloud : MonoBehaviour {

	[SerializeField]
	private UILabel _Label;

	public void Awake(){

	}

	public void SetPromo(float percent){		
		_Label.text = ("-" + ((int)percent).ToString() + "%");
	}
}
