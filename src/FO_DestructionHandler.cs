/*
 * Drains the shared destroy queue one object per frame, oldest first, while its flag tells other
 * code that a handler is alive.
 */
using UnityEngine;

public class FO_DestructionHandler : MonoBehaviour
{

    private void Awake()
    {
        CX_Utility.DestructionHandlerActive = true;
    }

    private void OnDestroy()
    {
        CX_Utility.DestructionHandlerActive = false;
    }

    // Update is called once per frame
    void Update()
    {
        if( CX_Utility.QueuedForDestroy.Count > 0)
        {
            Transform t = CX_Utility.QueuedForDestroy[0];
            CX_Utility.QueuedForDestroy.RemoveAt(0);
            // Destroy is not allowed outside play mode, so editor-time removals use
            // DestroyImmediate.
            if(Application.isPlaying)
            {
                Destroy(t.gameObject);
            }
            else
            {
                DestroyImmediate(t.gameObject);
            }

        }
    }
}
