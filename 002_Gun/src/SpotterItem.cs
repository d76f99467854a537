/*
 * A powerup item that adds no members to PowerupItem.
 */
using UnityEngine;

public class SpotterItem : PowerupItem
{		
}
