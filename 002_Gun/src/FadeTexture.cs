/*
 * Fades a color-tinted UITexture in and out with LeanTween: Start hides it at zero scale, and each
 * fade re-enables and enlarges it, then tweens alpha from its current value.
 */
using UnityEngine;

public class FadeTexture : MonoBehaviour {
	public Color color;

	UITexture texture;

	void Start () {
		texture = this.gameObject.GetComponent<UITexture> ();
		texture.color = color;
		texture.enabled = false;
		texture.gameObject.transform.localScale = Vector3.zero;

	}

	public void StartFadeIn()
	{
		UITexture texture = this.gameObject.GetComponent<UITexture> ();
		texture.enabled = true;
		texture.gameObject.transform.localScale = new Vector3 (10000, 10000, 1);
		LeanTween.value (this.gameObject, setAlpha, texture.alpha, 1, 1);
	}

	public void StartFadeOut()
	{
		UITexture texture = this.gameObject.GetComponent<UITexture> ();
		texture.enabled = true;
		texture.gameObject.transform.localScale = new Vector3 (10000, 10000, 1);
		LeanTween.value (this.gameObject, setAlpha, texture.alpha, 0, 0.5f);
		// The delay matches the 0.5 second fade-out, so the texture turns off just as alpha
		// reaches 0.
		LeanTween.delayedCall (this.gameObject, 0.5f, disableTexture);
	}

	/// <summary>
	/// Writes to the field assigned in Start, so a fade relies on Start having run.
	/// </summary>
	private void setAlpha(float alpha){
		texture.alpha = alpha;
	}

	private void disableTexture(){
		texture.enabled = false;
	}
	

}
