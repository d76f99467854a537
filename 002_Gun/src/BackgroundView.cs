/*
 * Tints both ray textures and the blob with one color, set at Start and through
 * SetBackgroundColor. When lifeUpdate is on, Update reapplies the inspector color whenever it
 * changes, and hippyMode also steps its hue each frame.
 */
using UnityEngine;

public class BackgroundView : MonoBehaviour
{

	[SerializeField] UITexture LeftRotatingRays;
	[SerializeField] UITexture RightRotatingRays;
	[SerializeField] UITexture ColoredBlob;
	[SerializeField] Color color;

	[SerializeField] bool lifeUpdate;
	[SerializeField] bool hippyMode;

	Color lastColor;

	void Start()
	{
		SetBackgroundColor(color);
		lastColor = color;
	}
	
	void Update()
	{
		if(lifeUpdate)
		{
			if(hippyMode)
			{
				float h,s,v;
				
				Color.RGBToHSV(color, out h, out s, out v);
				
				// Hue rises 0.01 per frame, so a full cycle takes about 100 frames; once it passes
				// 1 it wraps to 0.
				h += 0.01f;
				if(h > 1.0f)
				{
					h = 0.0f;
				}
				
				color = Color.HSVToRGB(h, s, v);
			}
			
			if(color != lastColor)
			{
				SetBackgroundColor(color);
				lastColor = color;
			}
		}
	}

	public void SetBackgroundColor(Color color)
	{
		this.color = color;
		lastColor = color;

		LeftRotatingRays.color = color;
		RightRotatingRays.color = color;
		ColoredBlob.color = color;
	}
}
