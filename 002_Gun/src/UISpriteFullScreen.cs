/*
 * Scales the sprite to the screen's pixel size on enable, in the editor too; 1920 by 1080 gives
 * scale (1920, 1080, 1).
 */
using UnityEngine;

[ExecuteInEditMode]
public class UISpriteFullScreen : MonoBehaviour
{
	private void OnEnable()
	{
		UISprite component = GetComponent<UISprite>();
		if (component != null)
		{
			component.transform.localScale = new Vector3((float)Screen.width, (float)Screen.height, 1f);
		}
	}
}
