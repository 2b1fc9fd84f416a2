/*
 * Switches between the base-building camera and the in-flight game camera, depending on whether
 * the shared instance data says the player is in a base.
 */
using UnityEngine;

public class FO_CameraManager : MonoBehaviour
{
    [SerializeField]
    private FO_Builder_Camera _buildCamera;

    [SerializeField]
    private FO_GameCamera_OTS _gameCamera;

	void Update ()
    {
        if (FO_InstanceData.Instance.IsInBase)
        {
            // Acts only on the frame the wanted camera is still inactive, so targets are assigned
            // once per switch rather than every frame.
            if (!_buildCamera.gameObject.activeSelf)
            {
                _gameCamera.Target = null;
                _gameCamera.gameObject.SetActive(false);
                _buildCamera.gameObject.SetActive(true);
                _buildCamera.Target = FO_InstanceData.Instance.ActiveBase.transform.position;
            }
        }
        else
        {
            if (!_gameCamera.gameObject.activeSelf)
            {
                _buildCamera.gameObject.SetActive(false);
                _gameCamera.gameObject.SetActive(true);
                _gameCamera.Target = FO_InstanceData.Instance.ActiveShip;
            }
        }
    }
}
