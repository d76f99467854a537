/*
 * Shows exactly one of two currency icons, soft or hard, according to the soft flag. SetSoft
 * changes the flag and refreshes the icons, and HideAll turns both off. If either icon is
 * unassigned at Start, the component removes itself.
 */
using UnityEngine;
using UnityHelpers;

public class CurrencyIcon : MonoBehaviour
{
	public GameObject iconSoft;
	public GameObject iconHard;
	public bool soft;

	public CurrencyIcon()
	{
	}

	private void Start()
	{
		if(iconSoft == null || iconHard == null)
		{
			// Destroys only this component, not its GameObject, so the icons stay in whatever
			// state they had.
			Destroy (this);
			return;
		}
		UpdateIcon ();
	}

	public void UpdateIcon()
	{
		if(soft)
		{
			iconSoft.SetActive (true);
			iconHard.SetActive (false);
		}
		else
		{
			iconSoft.SetActive (false);
			iconHard.SetActive (true);
		}
	}

	public void SetSoft(bool isSoft)
	{
		soft = isSoft;
		UpdateIcon ();
	}

	public void HideAll()
	{
		iconSoft.SetActive (false);
		iconHard.SetActive (false);
	}
}
