/*
 * A powerup item type that adds no members of its own.
 */
using UnityEngine;

public class DieHardItem : PowerupItem
{
}
