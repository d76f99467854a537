/*
 * Keeps a UISprite's atlas matched to its sprite name by picking the first listed atlas that
 * contains the name. It rechecks every frame, including in edit mode, whenever the name changes.
 */
using UnityEngine;

[RequireComponent(typeof(UISprite))]
[ExecuteInEditMode]
public class AutoAtlas : MonoBehaviour
{
	public UIAtlas[] atlases;
	private UISprite sprite;
	private string lastSpriteName = string.Empty;
		
	void Awake() 
	{
		sprite = GetComponent<UISprite >();
		Refresh();
	}
	
	public bool Refresh()
	{
		if (sprite == null)
		{
			sprite = GetComponent<UISprite >();
		}
		// The name is recorded before the search, so a name found in no atlas is not searched
		// again every frame.
		lastSpriteName = sprite.spriteName;

		foreach (var atlas in atlases)
		{
			if (atlas.GetSprite(lastSpriteName) != null)
			{
				sprite.atlas = atlas;
				return true;
			}
		}
		return false;
	}
	
	void Update ()
	{
		if (lastSpriteName != sprite.spriteName)
		{
			Refresh();
		}
	}
}
