/*
 * On an NGUI click, adds one star to the bonus box through StarBonusManager.
 */
using UnityEngine;
using UnityHelpers;

public class HelpStars : MonoBehaviour
{
    void OnClick()
    {
        StarBonusManager.AddStarInBox();
    }
}
