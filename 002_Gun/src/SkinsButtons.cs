/*
 * Data holder linking one weapon skin to its button, label, border, texture and display objects;
 * the constructor sets only the number.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinsButtons
{
	public WeaponSkin Skin;

	public string SkinStatus;

	public int SkinNumber;

	public Button SkinButton;

	public Text SkinNameText;

	public Image BorderImage;

	public Texture skinTexture;

	public GameObject PlaceForWeapon;

	public GameObject ScreenContainer;

	public SkinsButtons(int number)
	{
		SkinNumber = number;
	}
}
