/*
 * Event payloads for CX_EventSystem: a collection event whose constructors each fill one of part,
 * component or resource amount, and an event reporting whether the inventory panel is open.
 */
using UnityEngine;

public class FO_CollectionEvent : CX_Event
{
    public FO_PG_ShipPart Part;
    public FO_ShipComponent Component;
    public int Resources;

    public FO_CollectionEvent(FO_PG_ShipPart part)
    {
        Part = part;
    }

    public FO_CollectionEvent(FO_ShipComponent component)
    {
        Component = component;
    }

    public FO_CollectionEvent(int resources)
    {
        Resources = resources;
    }
}

public class FO_Event_InventoryActivation : CX_Event
{
    public bool IsOpen = false;

    public FO_Event_InventoryActivation(bool isOpen)
    {
        IsOpen = isOpen;
    }
}
