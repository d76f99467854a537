/*
 * Each time it is enabled, shows a random entry of texts, turning literal backslash-n sequences
 * into line breaks.
 */
using UnityEngine;

[RequireComponent(typeof(UIText))]
public class BossTextRandomizer : MonoBehaviour
{
	public RandomBossTexts texts;

	private void OnEnable()
	{
		if (texts != null && texts.texts.Length > 0)
		{
			string text = texts.texts[Random.Range(0, texts.texts.Length)];
			text = text.Replace("\\n", "\n");
			GetComponent<UIText>().text = text;
		}
	}
}
