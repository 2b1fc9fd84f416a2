/*
 * Gathers what a selection ray hit, each object paired with its selection data, then picks one of
 * part, component or connection pair by distance, giving components a fixed margin over an already
 * chosen part.
 */
using UnityEngine;

public class FO_Selection
{
    // Slection classes
    public FO_PG_ShipPart ShipPart;
    public FO_PG_ConnectionPair ConnectionPair;
    public FO_PG_ConnectionPair ConnectionPairGhost;
    public FO_PG_Connection ShipConnection;
    public FO_ComponentManager ShipComponentManager;
    public FO_ShipComponent ShipComponent;
    public FO_ShipComponentVisual ShipComponentVisual;

    // slection data
    public FO_SelectionData ShipPart_SD = new FO_SelectionData();
    public FO_SelectionData ConnectionPair_SD = new FO_SelectionData();
    public FO_SelectionData ConnectionPairGhost_SD = new FO_SelectionData();
    public FO_SelectionData ShipComponentManager_SD = new FO_SelectionData();
    public FO_SelectionData ShipComponent_SD = new FO_SelectionData();
    public FO_SelectionData ShipComponentVisual_SD = new FO_SelectionData();

    public FO_BuilderSelectable FindClosest(out SelectionOptions selectedType, SelectionOptions options)
    {
        // Defaults to Parts, so if no enabled kind is nearer than float.MaxValue this still reads
        // Parts while null is returned.
        selectedType = SelectionOptions.Parts;
        FO_BuilderSelectable closest = null;

        float distance = float.MaxValue;

        // options is tested as bit flags, so several kinds can compete in one call.
        if ((options & SelectionOptions.Parts) > 0)
        {
            if (ShipPart_SD.Distance < distance)
            {
                distance = ShipPart_SD.Distance;

                closest = ShipPart;
                selectedType = SelectionOptions.Parts;
            }
        }

        if ((options & SelectionOptions.Components) > 0)
        {
            if (closest == ShipPart)
            {
                // A component beats the chosen part if it lies less than 5 units beyond it: part
                // at 12, component at 15 gives 10 < 12, so the component wins.
                if (ShipComponent_SD.Distance -5.0f < distance)
                {
                    // distance is left at the part's value here, so a connection pair must still
                    // be nearer than 12 in that example.
                    closest = ShipComponent;
                    selectedType = SelectionOptions.Components;
                }
            }
            else
            {
                if (ShipComponent_SD.Distance < distance)
                {
                    distance = ShipComponent_SD.Distance;

                    closest = ShipComponent;
                    selectedType = SelectionOptions.Components;
                }
            }
        }

        if ((options & SelectionOptions.ConnectionPairs) > 0)
        {
            // Checked last, so a pair wins only by being strictly nearer than the stored distance.
            if (ConnectionPair_SD.Distance < distance)
            {
                distance = ConnectionPair_SD.Distance;

                closest = ConnectionPair;
                selectedType = SelectionOptions.ConnectionPairs;
            }
        }

        return closest;
    }
}
