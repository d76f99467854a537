/*
 * Gives component-level access to MenuScreenBlocker's static Block and Unblock.
 */
using UnityEngine;

public class MenuScreenBlockerAccess : MonoBehaviour
{
    public void Block()
    {
        MenuScreenBlocker.Block();
    }

    public void Unblock()
    {
        MenuScreenBlocker.Unblock();
    }
}
