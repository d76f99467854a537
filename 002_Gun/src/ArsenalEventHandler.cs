/*
 * Connects two global events to the serialized ArsenalWeaponController: items becoming available
 * in the arsenal, and items being equipped to a slot. It registers the handlers in Start and
 * removes the same pair in OnDestroy, so a destroyed handler object stops receiving these events.
 */
using UnityEngine;

public class ArsenalEventHandler : MonoBehaviour 
{
    [SerializeField]
	private ArsenalWeaponController _controller;
	
	private void Start() 
    {
        EvtBase<EvtDelegate<GearItem>       >.Register( "GearItem.BECAME_AVAILABLE_IN_ARSENAL",   new EvtDelegate<GearItem>       ( _controller.OnItemBecameAvailableInArsenal ));
        EvtBase<EvtDelegate<string, string> >.Register( "PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", new EvtDelegate<string, string>( _controller.OnItemEquippedToSlot      ));
    }

	private void OnDestroy() 
    {
        // The event names and delegate types here must stay identical to those used in Start, or
        // the handlers registered there will not be matched for removal.
        EvtBase<EvtDelegate<GearItem>       >.Unregister( "GearItem.BECAME_AVAILABLE_IN_ARSENAL",     new EvtDelegate<GearItem>       ( _controller.OnItemBecameAvailableInArsenal ));
        EvtBase<EvtDelegate<string, string> >.Unregister( "PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT",   new EvtDelegate<string, string>( _controller.OnItemEquippedToSlot      ));
	}
}
