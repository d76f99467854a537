using UnityEngine;

/// <summary>
/// A piece of gear the player holds: its model (whose skin texture is swapped) and the animation
/// states it adds to the player's body.
/// </summary>
public class GearObject : MonoBehaviour
{
    public GameObject meshObject;
    public AnimationStateSet animations;
}
