/*
 * Orbit camera for the builder view. While movement is enabled, LateUpdate runs dragging and then
 * focus easing each frame. It shows a focal-point marker while dragging, while easing, or shortly
 * after a scroll. Left drag orbits around the focal point, right drag pans the focal point across
 * a camera-facing plane, and scrolling zooms; once the zoom limit is reached, further scrolling
 * pushes the focal point instead. Builder events move the focus, toggle movement and choose where
 * OnPostRender draws colored GL grid lines.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class FO_Builder_Camera : MonoBehaviour
{
    [SerializeField]
    private Material temp;
    [SerializeField]
    private CX_GridIndex TEMP_HalfSize;
    [SerializeField]
    private Transform _focalPointVisual;
    [SerializeField]
    private float _cameraSmoothTime = 0.25f;
    /// <summary>
    /// x is the closest and y the farthest allowed camera distance from the focal point.
    /// </summary>
    [SerializeField]
    private Vector2 _zoomDistance = Vector2.zero;
    [SerializeField]
    private float _zoomSpeed = 5f;
    [SerializeField, Range(0, 5f)]
    private float _trackballSpeed = 0.05f;
    /// <summary>
    /// Limits how close the orbit direction may get to straight up or down; 0.95 keeps the camera
    /// about 18 degrees from either pole.
    /// </summary>
    [SerializeField]
    private float _maxDot = 0.95f;
    [SerializeField]
    private int _gridSize = 1;
    [SerializeField]
    private Color _XY;
    [SerializeField]
    private Color _XZ;
    [SerializeField]
    private Color _YZ;
    /// <summary>
    /// Box that every target focal point is clamped into.
    /// </summary>
    [SerializeField]
    private Vector3 _focalPointBoundsMax = Vector3.one;
    [SerializeField]
    private Vector3 _focalPointBoundsMin = -Vector3.one;

    /// <summary>
    /// _focalPoint is the current, smoothed point and _targetFocalPoint the goal; SmoothDamp eases
    /// one toward the other and keeps its state in _movementVelocity.
    /// </summary>
    private Vector3 _focalPoint = Vector3.zero;
    private Vector3 _targetFocalPoint = Vector3.zero;
    private Vector3 _movementVelocity = Vector3.zero;
    private float _distance = 80f;

    //Mouse based movement
    private Vector3 _screenLocation_StartDrag = Vector3.zero;
    private Vector3 _worldLocation_StartDrag = Vector3.zero;
    private Vector3 _startFocalPoint = Vector3.zero;
    private Plane _dragPlane;
    private bool _isAltDrag;
    private bool _cameraDragActive;

    //Enable / Disable movement
    private bool _movementEnabled = true;

    //Grid Handling
    private Vector3 _gridSelectedLocation = Vector3.zero;
    private Vector3 _gridCenter = Vector3.zero;
    private bool _drawGrid;
    /// <summary>
    /// Countdown that keeps the focal marker visible for _scrollTime seconds after the last scroll.
    /// </summary>
    private float _currentScrollTime;
    private float _scrollTime = 0.5f;
    private Material _lineMaterial;

    public Vector3 Target
    {
        get
        {
            return _focalPoint;
        }
        // Setting both points makes the camera jump to the new focus without easing.
        set
        {
            _focalPoint = value;
            _targetFocalPoint = value;
        }
    }
    /// <summary>
    /// Each handler registered here is removed in OnDisable, so a disabled camera receives no
    /// builder events.
    /// </summary>
    private void OnEnable()
    {
        CX_EventSystem.Register<FO_Event_Builder_TargetSelected>(OnTargetSelected);
        CX_EventSystem.Register<FO_Event_Builder_Select>(OnBuilderSelect);
        CX_EventSystem.Register<FO_Event_Builder_UpdateCameraState>(OnCameraStateUpdate);
    }
    private void OnDisable()
    {
        CX_EventSystem.Remove<FO_Event_Builder_TargetSelected>(OnTargetSelected);
        CX_EventSystem.Remove<FO_Event_Builder_Select>(OnBuilderSelect);
        CX_EventSystem.Remove<FO_Event_Builder_UpdateCameraState>(OnCameraStateUpdate);
    }

    private void LateUpdate()
    {
        if (_movementEnabled)
        {
            UpdateDrag();
            UpdateFocus();
        }

        if (_currentScrollTime > 0)
        {
            _currentScrollTime -= Time.deltaTime;
        }
        // Checked after the countdown, so any scroll restarts the full timer.
        if(FO_Input.Instance.ScrollValueThisFrame != 0)
        {
            _currentScrollTime = _scrollTime;
        }

        // The threshold is on squared distance, so the marker stays while the focus is more than
        // about 0.22 units from its goal.
        _focalPointVisual.gameObject.SetActive(_cameraDragActive || ((_targetFocalPoint - _focalPoint).sqrMagnitude > 0.05f) || _currentScrollTime > 0);
        _focalPointVisual.transform.position = _focalPoint;
    }

    private void UpdateFocus()
    {
        float newDistance = _distance;
        float cameraOffset = 0f;

        // Positive scroll zooms in. Example: distance 20, minimum 10, scroll 3, speed 5 gives 5,
        // so distance becomes 10 and the focal point moves forward the leftover 5. Zooming out
        // past the maximum gives a negative offset that moves it back.
        if (FO_Input.Instance.ScrollValueThisFrame > 0)
        {
            newDistance = _distance - FO_Input.Instance.ScrollValueThisFrame * _zoomSpeed;
            if (newDistance < _zoomDistance.x)
            {
                cameraOffset = _zoomDistance.x - newDistance;
                newDistance = _zoomDistance.x;
            }
        }
        else if (FO_Input.Instance.ScrollValueThisFrame < 0)
        {
            newDistance = _distance - FO_Input.Instance.ScrollValueThisFrame * _zoomSpeed;
            if (newDistance > _zoomDistance.y)
            {
                cameraOffset = _zoomDistance.y - newDistance;
                newDistance = _zoomDistance.y;
            }
        }
        _distance = newDistance;
        _targetFocalPoint += transform.forward * cameraOffset;

        _targetFocalPoint = CX_Math.Clamp(_targetFocalPoint, _focalPointBoundsMin, _focalPointBoundsMax); 
        // Clamping happens before smoothing, so the eased point never heads outside the bounds.
        _focalPoint = Vector3.SmoothDamp(_focalPoint, _targetFocalPoint, ref _movementVelocity, _cameraSmoothTime);

        // Only position changes here; the camera keeps its orientation and sits _distance behind
        // the focal point along its own forward axis.
        transform.position = _focalPoint - transform.forward * _distance;
    }
    #region Event Handling
    private void OnTargetSelected(FO_Event_Builder_TargetSelected selection)
    {
        _targetFocalPoint = selection.TargetLocation;
        // Without a request to animate, the camera jumps at once; otherwise only the goal moves
        // and LateUpdate eases toward it.
        if (!selection.PerformActionOverTime)
        {
            _focalPoint = selection.TargetLocation;
        }
    }
    private void OnCameraStateUpdate(FO_Event_Builder_UpdateCameraState stateInfo)
    {
        _movementEnabled = stateInfo.IsActive;
    }
    private void OnBuilderSelect(FO_Event_Builder_Select selectionInfo)
    {

        // Any selection clears the grid; only a selection that carries a ship part turns it back
        // on, at that part's position.
        _drawGrid = false;
        if (selectionInfo.SelectionData != null && selectionInfo.SelectionData.ShipPart != null)
        {
            _drawGrid = true;
            _gridSelectedLocation = selectionInfo.SelectionData.ShipPart.transform.position;
            _gridCenter = selectionInfo.GridCenter;
        }
    }
    #endregion

    //Dragging
    private void UpdateDrag()
    {
        // Left button takes priority when both go down in the same frame; right drag also marks
        // the drag as alternate.
        if (FO_Input.LeftMouseButton.IsDownThisFrame)
        {
            StartDrag();
        }
        else if (FO_Input.RightMouseButton.IsDownThisFrame)
        {
            StartDrag();
            _isAltDrag = true;
        }
        if (_cameraDragActive)
        {
            // The drag continues only while the button that started it is held; releasing it ends
            // the drag.
            if (!_isAltDrag && FO_Input.LeftMouseButton.IsDown)
            {
                UpdateDragLocation();
            }
            else if (_isAltDrag && FO_Input.RightMouseButton.IsDown)
            {
                UpdateAltDragLocation();
            }
            else
            {
                EndDrag();
            }
        }
    }
    private void StartDrag()
    {
        _cameraDragActive = true;
        _screenLocation_StartDrag = Input.mousePosition;
        _worldLocation_StartDrag = transform.position;
        // The pan plane passes through the focal point, facing along the camera's view, and stays
        // fixed for the whole drag.
        _dragPlane = new Plane(transform.forward, _focalPoint);
        _startFocalPoint = _focalPoint;
    }
    private void EndDrag()
    {
        _cameraDragActive = false;
        _isAltDrag = false;
    }
    private void UpdateDragLocation()
    {
        // Orbits from the camera position at the last accepted step; axis1 is the horizontal axis
        // used for pitching.
        Vector3 vToBase = _worldLocation_StartDrag - _focalPoint;
        Vector3 axis1 = Vector3.Cross(Vector3.up, vToBase.normalized).normalized;

        Vector3 delta = (Input.mousePosition - _screenLocation_StartDrag);

        // Mouse movement in pixels becomes a fraction of the orbit's circumference. At distance 80
        // (about 502.7 around), 100 pixels gives about 71.6 degrees, scaled by 0.05 to about 3.6.
        float circumference = 2f * Mathf.PI * _distance;
        float horzAngle = (delta.x / circumference) * 360 * _trackballSpeed;
        float vertAngle = (delta.y / circumference) * 360 * _trackballSpeed;

        Vector3 currentDirection = transform.position - _focalPoint;
        Vector3 newDirection = Quaternion.AngleAxis(horzAngle, Vector3.up) * Quaternion.AngleAxis(vertAngle, axis1) * vToBase;
        // Comparing the horizontal perpendiculars of old and new directions rejects any step that
        // would swing the camera over a pole. A rejected step keeps its baseline, so that mouse
        // movement still counts next frame.
        float dot = Vector3.Dot(Vector3.Cross(Vector3.up, currentDirection), Vector3.Cross(Vector3.up, newDirection));

        // Rotate the point around the pivot
        if (dot > 0)
        {
            Vector3 normalizedDirection = newDirection.normalized;
            // Near a pole, the direction is rebuilt at exactly the _maxDot limit, keeping its
            // length.
            if (Vector3.Dot(normalizedDirection, Vector3.up) > _maxDot)
            {
                Vector3 axis = Vector3.Cross(Vector3.up, newDirection);
                newDirection = Quaternion.AngleAxis(Mathf.Acos(_maxDot) * Mathf.Rad2Deg, axis) * Vector3.up * newDirection.magnitude;
            }
            else if (Vector3.Dot(normalizedDirection, Vector3.up) < - _maxDot)
            {
                Vector3 axis = Vector3.Cross(-Vector3.up, newDirection);
                newDirection = Quaternion.AngleAxis(Mathf.Acos(_maxDot) * Mathf.Rad2Deg, axis) * -Vector3.up * newDirection.magnitude;
            }

            transform.position = _focalPoint + newDirection;
            transform.LookAt(_focalPoint);
            // The baseline moves to the current mouse and camera positions, so each frame applies
            // only the new mouse motion.
            _screenLocation_StartDrag = Input.mousePosition;
            _worldLocation_StartDrag = transform.position;
        }
    }
    private void UpdateAltDragLocation()
    {
        // Both points are measured from the drag's starting mouse position and starting focal
        // point, so panning does not build up error. Subtracting makes the scene follow the
        // cursor, and the focus is set directly, without easing.
        Vector3 startPoint = FindDragPlanePoint(_screenLocation_StartDrag);
        Vector3 currentPoint = FindDragPlanePoint(Input.mousePosition);

        Vector3 delta = startPoint - currentPoint;
        _targetFocalPoint = _startFocalPoint + delta;
        _targetFocalPoint = CX_Math.Clamp(_targetFocalPoint, _focalPointBoundsMin, _focalPointBoundsMax);
        _focalPoint = _targetFocalPoint;
    }

    //Grid Drawing
    private void OnPostRender()
    {
        // The line material is fetched once, on first render.
        if (_lineMaterial == null)
        {
            _lineMaterial = FO_GameData.Instance.GridLineMaterial;
        }
        if (!_drawGrid)
        {
            return;
        }
        // Snaps the selected part's position to the grid: with grid size 2, x = 3.4 rounds 1.7 to
        // 2 and gives 4.
        int xMin = Mathf.RoundToInt(_gridSelectedLocation.x / _gridSize) * _gridSize;
        int yMin = Mathf.RoundToInt(_gridSelectedLocation.y / _gridSize) * _gridSize;
        int zMin = Mathf.RoundToInt(_gridSelectedLocation.z / _gridSize) * _gridSize;

        // Each plane fades by how squarely the camera faces it: an absolute dot of 0.2 or less
        // hides it, and facing it head-on gives (1-0.2)*0.9 = 0.72.
        float yzAlpha = Mathf.Clamp01((Mathf.Abs(Vector3.Dot(Vector3.right, transform.forward)) - 0.2f) * 0.9f);
        float xzAlpha = Mathf.Clamp01((Mathf.Abs(Vector3.Dot(Vector3.up, transform.forward)) - 0.2f) * 0.9f);
        float xyAlpha = Mathf.Clamp01((Mathf.Abs(Vector3.Dot(Vector3.forward, transform.forward)) - 0.2f) * 0.9f);
        
        _lineMaterial.SetPass(0);
        GL.Begin(GL.LINES);

        if (yzAlpha > 0)
        {
            GL.Color(new Color(_YZ.r, _YZ.g, _YZ.b, yzAlpha));

            // Each plane gets two sets of lines spaced by the grid size across the half-size
            // range, offset from the grid center and placed at the snapped coordinate.
            for (int j = -TEMP_HalfSize.y; j <= TEMP_HalfSize.y; j += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(xMin, j, -TEMP_HalfSize.z));
                GL.Vertex(_gridCenter + new Vector3(xMin, j, TEMP_HalfSize.z));
            }
            for (int j = -TEMP_HalfSize.z; j <= TEMP_HalfSize.z; j += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(xMin, -TEMP_HalfSize.y, j));
                GL.Vertex(_gridCenter + new Vector3(xMin, TEMP_HalfSize.y, j));
            }

        }
        if (xzAlpha > 0)
        {
            GL.Color(new Color(_XZ.r, _XZ.g, _XZ.b, xzAlpha));

            for (int i = -TEMP_HalfSize.x; i <= TEMP_HalfSize.x; i += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(i, yMin, -TEMP_HalfSize.z));
                GL.Vertex(_gridCenter + new Vector3(i, yMin, TEMP_HalfSize.z));
            }

            for (int j = -TEMP_HalfSize.z; j <= TEMP_HalfSize.z; j += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(-TEMP_HalfSize.x, yMin, j));
                GL.Vertex(_gridCenter + new Vector3(TEMP_HalfSize.x, yMin, j));
            }
        }
        if (xyAlpha > 0)
        {
            GL.Color(new Color(_XY.r, _XY.g, _XY.b, xyAlpha));

            for (int i = -TEMP_HalfSize.x; i <= TEMP_HalfSize.x; i += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(i, -TEMP_HalfSize.y, zMin));
                GL.Vertex(_gridCenter + new Vector3(i, TEMP_HalfSize.y, zMin));
            }

            for (int j = -TEMP_HalfSize.y; j <= TEMP_HalfSize.y; j += _gridSize)
            {
                GL.Vertex(_gridCenter + new Vector3(-TEMP_HalfSize.x, j, zMin));
                GL.Vertex(_gridCenter + new Vector3(TEMP_HalfSize.x, j, zMin));
            }
        }
        GL.End();
    }
        
    /// <summary>
    /// The raycast result is ignored; a ray parallel to the plane yields distance 0, which returns
    /// the ray origin.
    /// </summary>
    private Vector3 FindDragPlanePoint(Vector3 screenPoint)
    {
        float rayDistance;

        Ray ray = Camera.main.ScreenPointToRay(screenPoint);
        _dragPlane.Raycast(ray, out rayDistance);
        return ray.GetPoint(rayDistance);
    }
}
