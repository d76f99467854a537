/*
 * Publishes the inspector-assigned SlotSelection statically from Start; reads before Start get
 * null.
 */
using UnityEngine;

public class MenuPopups : MonoBehaviour
{
    public static SlotSelection SlotSelection { get; private set; }

    public SlotSelection slotSelection;

    void Start()
    {
        SlotSelection = slotSelection;
    }
}
