/*
 * Applies a set of inspector colours to the border, background, three rays, main icon and two
 * titles of a promotion element. Start applies them once. Because the class runs in edit mode,
 * Update reapplies them on each editor or game update, so colour edits show at once.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TopBarPromotionElement : MonoBehaviour {

	[SerializeField]
	private Image BorderBackground;
	[SerializeField]
	private Image Background;

	[SerializeField]
	private Image BigRay;
	[SerializeField]
	private Image MediumRay;
	[SerializeField]
	private Image SmallRay;

	[SerializeField]
	private Image MainIcon;

	[SerializeField]
	private Text Title;
	[SerializeField]
	private Text TitleSecound;

	public Color BorderBackgroundColor;
	public Color BackgroundColor;

	public Color BigRayColor;
	public Color MediumRayColor;
	public Color SmallRayColor;

	public Color MainIconColor;

	public Color TitleColor;
	public Color TitleSecoundColor;
	void Start () {
		SetColors();	
	}

	void SetColors(){
		BorderBackground.color = BorderBackgroundColor;
		Background.color = BackgroundColor;

		BigRay.color = BigRayColor;
		MediumRay.color = MediumRayColor;
		SmallRay.color = SmallRayColor;

		MainIcon.color = MainIconColor;

		Title.color = TitleColor;
		TitleSecound.color = TitleSecoundColor;
	}

	void Update () {
		SetColors();

	}


  
}
