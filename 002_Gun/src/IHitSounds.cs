/*
 * Supplies audio clips for impacts on metal, wood or other objects.
 */
using UnityEngine;


public interface IHitSounds
{
    AudioClip GetMetalSound();

    AudioClip GetWoodSound();

    AudioClip GetObjectSound();
}
