using UnityEngine;

/// <summary>
/// What a grid layout group does in the Unity UI: lays the active children of its RectTransform out in
/// rows from the top left, so the inventory's buttons (added at run time) get their own place on screen.
/// </summary>
public class HostGridLayout : MonoBehaviour
{
    public Vector2 CellSize = new Vector2(100f, 100f);
    public Vector2 Spacing = new Vector2(10f, 10f);

    void LateUpdate()
    {
        Arrange();
    }

    public void Arrange()
    {
        RectTransform rect = transform as RectTransform;
        if (rect == null) return;
        Rect area = rect.ScreenRect;
        int columns = Mathf.Max(1, (int)((area.width + Spacing.x) / (CellSize.x + Spacing.x)));
        int index = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            RectTransform child = transform.GetChild(i) as RectTransform;
            if (child == null || !child.gameObject.activeSelf) continue;
            int column = index % columns;
            int row = index / columns;
            child.sizeDelta = CellSize;
            child.position = new Vector3(area.xMin + CellSize.x * 0.5f + column * (CellSize.x + Spacing.x),
                area.yMax - CellSize.y * 0.5f - row * (CellSize.y + Spacing.y), 0f);
            index++;
        }
    }
}
