// Stand-in for the Unity engine: RectTransform, a rectangle in screen pixels, written from the game's calls.
namespace UnityEngine
{
    // Kept simple: the (world) position is the rectangle's centre in screen pixels, origin bottom-left like
    // Input.mousePosition; sizeDelta is its size in pixels (parents' scale is not applied).
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }

        // Local rectangle around the centre.

        // Screen-pixel rectangle; setting it moves the centre and sets the size.
        public Rect ScreenRect
        {
            get
            {
                Vector3 p = position;
                return new Rect(p.x - _sizeDelta.x * 0.5f, p.y - _sizeDelta.y * 0.5f, _sizeDelta.x, _sizeDelta.y);
            }
            set
            {
                _sizeDelta = new Vector2(value.width, value.height);
                position = new Vector3(value.x + value.width * 0.5f, value.y + value.height * 0.5f, position.z);
            }
        }
    }
}
