/*
 * On each health event, shows one random splatter widget with an alpha that grows as health falls.
 * Update fades every visible splatter down by fadeSpeed per second.
 */
using UnityEngine;

public class BloodSplatters : MonoBehaviour
{
	[SerializeField] UIWidget[] splatters;

	const float fadeSpeed = 0.7f;
	private static int showAnimHash = Animator.StringToHash("Show");

	void Awake()
	{
		EvtBase<EvtDelegate<float>>.Register("CurrentHealthForBloodSplatter", Show);
	}

	void OnDestroy()
	{
		EvtBase<EvtDelegate<float>>.Unregister("CurrentHealthForBloodSplatter", Show);
	}

	void Show(float health)
	{
		int index = Random.Range(0, splatters.Length);
		UIWidget widget = splatters[index];
		widget.gameObject.SetActive(true);
		// Example: health 0.6 gives 0.6; health 0.2 gives 1.0, which is capped to 0.8.
		widget.alpha = Mathf.Min(1.2f - health, 0.8f);
	}

	void Update()
	{
		for(int i = 0; i< splatters.Length; i++)
		{
			if(splatters[i].alpha > 0.0f)
			{
				splatters[i].alpha -= Time.smoothDeltaTime*fadeSpeed;
			}
		}
	}
}
