/*
 * Sizes a UIPanel's soft clip region to the screen width in NGUI units. On Start it shifts the
 * clip center right and the panel left by the same amount, half the gap between that width and one
 * element, then sets the clip width to the full computed width.
 */
using UnityEngine;

[RequireComponent (typeof (UIPanel))]
public class FullScreenClipSetter : MonoBehaviour 
{
	public int elementSize = 226;

	void Start () 
	{
		ApplyClipRange();
		ApplyWidth();
	}
	
	private float ComputeWidth(){
		float width = Screen.width;	
		
		// compensate for the ui scaling
		float adjust = UIRoot.GetPixelSizeAdjustment(gameObject);
		float width2 = Mathf.Ceil(width * adjust);
		
		UICamera nguiCamera = NGUITools.FindInParents<UICamera>(gameObject);
		
		float cameraAdjustX = (nguiCamera.transform.localScale.x);
		
		width2 /= cameraAdjustX;
		
		return width2;
	}
	
	private void ApplyClipRange()
	{
		int width = (int)ComputeWidth();
		
		// Integer division happens before the float conversion: width 1081 with elementSize 226
		// gives 855 / 2 = 427.
		float halfChuck = (width - elementSize) / 2;
		
		UIPanel panel = GetComponent<UIPanel>();
		panel.clipping = UIDrawCall.Clipping.SoftClip;
		panel.clipSoftness = Vector2.zero;
		Vector4 cr = panel.clipRange;
		cr.x = halfChuck;
		panel.clipRange = cr;
		
		Vector3 pos = transform.localPosition;
		pos.x = -halfChuck;
		transform.localPosition = pos;
	}
	
	private void ApplyWidth()
	{
		float width = ComputeWidth();
		
		UIPanel panel = GetComponent<UIPanel>();

		Vector4 cr = panel.clipRange;
		cr.z = width;
		panel.clipRange = cr;
	}
}
