using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Custom component for notifications that highlight something ("Kill", "Massacre", ...)
/// </summary>
public class EnemyKilledNotifier : MonoBehaviour
{

	[SerializeField] private Text text;

	/// <summary>
	/// Sets the text.
	/// </summary>
	/// <param name="text">Text.</param>
	public void SetText(string text = "KILL!")
	{
		this.text.text = text;
		this.text.color = Color.white;
	}

	/// <summary>
	/// Sets the color of the text
	/// </summary>
	/// <param name="text">Text.</param>
	/// <param name="col">Color.</param>
	public void SetText(string text, Color col)
	{
		this.text.text = text;
		this.text.color = col;
	}
}
