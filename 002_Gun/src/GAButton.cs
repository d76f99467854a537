/*
 * Empty MonoBehaviour whose only member is an explicit parameterless constructor.
 */
using UnityEngine;

public class GAButton : MonoBehaviour
{
    public GAButton()
    {
    }

}
