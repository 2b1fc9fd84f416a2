// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem, pointer event data, handler interfaces), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { eligibleForClick = false; }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public List<GameObject> hovered { get; } = new List<GameObject>();
    }

    // Each frame finds the top-most UI element under Input.mousePosition and sends the handler calls
    // (enter/exit, down/up/click for the three mouse buttons, begin-drag/drag/end-drag) to its MonoBehaviours.
    // UI elements: live active objects whose transform is a RectTransform (ScreenRect holds the mouse) and that
    // carry an enabled Graphic with raycastTarget or an enabled handler MonoBehaviour. Top-most = last in hierarchy order.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold = 10;

        private readonly PointerEventData[] _pointers = new PointerEventData[3];
        private Vector2 _lastPosition;
        private bool _hasLastPosition;

        protected virtual void OnEnable()
        {
            if (current == null || current == this || !current.isActiveAndEnabled) current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this) current = null;
        }

        public bool IsPointerOverGameObject()
        {
            return RaycastTop(Input.mousePosition) != null;
        }

        /// <summary>
        /// This stub's EventSystem polls the mouse itself in Update and ignores touches. In Unity,
        /// an EventSystem sends no pointer events unless it has an input module such as
        /// StandaloneInputModule.
        /// </summary>
        protected virtual void Update()
        {
            if (current == null) current = this;
            if (current != this) return;

            Vector2 pos = Input.mousePosition;
            Vector2 delta = _hasLastPosition ? pos - _lastPosition : Vector2.zero;
            _lastPosition = pos; _hasLastPosition = true;

            GameObject hit = RaycastTop(pos);
            for (int b = 0; b < 3; b++)
            {
                if (_pointers[b] == null) _pointers[b] = new PointerEventData(this) { button = (PointerEventData.InputButton)b };
                PointerEventData p = _pointers[b];
                p.position = pos;
                p.delta = delta;
            }

            HandleEnterExit(_pointers[0], hit);
            for (int b = 0; b < 3; b++) ProcessButton(_pointers[b], b, hit);
        }

        private void HandleEnterExit(PointerEventData p, GameObject hit)
        {
            List<GameObject> newChain = new List<GameObject>();
            for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent) newChain.Add(t.gameObject);

            List<GameObject> old = new List<GameObject>(p.hovered);
            foreach (GameObject g in old)
                if (g != null && !newChain.Contains(g)) Execute<IPointerExitHandler>(g, h => h.OnPointerExit(p));
            p.pointerEnter = hit;
            p.hovered.Clear();
            p.hovered.AddRange(newChain);
            foreach (GameObject g in newChain)
                if (!old.Contains(g)) Execute<IPointerEnterHandler>(g, h => h.OnPointerEnter(p));
        }

        private void ProcessButton(PointerEventData p, int button, GameObject hit)
        {
            if (Input.GetMouseButtonDown(button))
            {
                p.pressPosition = p.position;
                p.eligibleForClick = true;
                p.dragging = false;
                p.rawPointerPress = hit;
                GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(hit, h => h.OnPointerDown(p));
                p.pointerPress = pressed ?? GetEventHandler<IPointerClickHandler>(hit);
                // Unity's input module takes the drag target only from IDragHandler. This stub
                // also falls back to an object that has just an IBeginDragHandler.
                p.pointerDrag = GetEventHandler<IDragHandler>(hit) ?? GetEventHandler<IBeginDragHandler>(hit);
            }

            if (Input.GetMouseButton(button) && p.pointerDrag != null)
            {
                if (!p.dragging && (p.position - p.pressPosition).sqrMagnitude >= (float)pixelDragThreshold * pixelDragThreshold)
                {
                    Execute<IBeginDragHandler>(p.pointerDrag, h => h.OnBeginDrag(p));
                    p.dragging = true;
                }
                if (p.dragging)
                {
                    // A drag taken over by another object than the pressed one cancels the press.
                    if (p.pointerPress != null && p.pointerPress != p.pointerDrag)
                    {
                        GameObject pressed = p.pointerPress;
                        Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(p));
                        p.eligibleForClick = false;
                        p.pointerPress = null;
                        p.rawPointerPress = null;
                    }
                    if (p.delta.sqrMagnitude > 0f && p.pointerDrag != null) Execute<IDragHandler>(p.pointerDrag, h => h.OnDrag(p));
                }
            }

            if (Input.GetMouseButtonUp(button))
            {
                if (p.pointerPress != null) Execute<IPointerUpHandler>(p.pointerPress, h => h.OnPointerUp(p));
                GameObject clickHandler = GetEventHandler<IPointerClickHandler>(hit);
                if (p.eligibleForClick && p.pointerPress != null && p.pointerPress == clickHandler)
                    Execute<IPointerClickHandler>(p.pointerPress, h => h.OnPointerClick(p));
                // Unlike Unity's input module, this stub sends no drop event to the object under
                // the pointer before the end-drag call.
                if (p.dragging && p.pointerDrag != null) Execute<IEndDragHandler>(p.pointerDrag, h => h.OnEndDrag(p));
                p.eligibleForClick = false;
                p.dragging = false;
                p.pointerPress = null;
                p.rawPointerPress = null;
                p.pointerDrag = null;
            }
        }

        // ---- event execution (as Unity's ExecuteEvents) ----

        // Calls the handler on every enabled component of go implementing T; true when one did.
        public static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                T handler = mb as T;
                if (handler == null || mb == null || !mb.isActiveAndEnabled) continue;
                // Unity's ExecuteEvents.Execute catches and logs an exception from each handler.
                // This stub does not, so an exception here leaves the rest of the frame's event
                // handling undone.
                call(handler);
                any = true;
            }
            return any;
        }

        // The first object from go up through its parents with an enabled T handler.
        public static GameObject GetEventHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (HasHandler<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            GameObject target = GetEventHandler<T>(go);
            if (target != null) Execute(target, call);
            return target;
        }

        private static bool HasHandler<T>(GameObject go) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                if (mb is T && mb.isActiveAndEnabled) return true;
            return false;
        }

        // ---- raycast against the RectTransforms ----

        // The top-most UI element under the screen position, or null.
        public static GameObject RaycastTop(Vector2 screenPosition)
        {
            List<GameObject> hits = RaycastAll(screenPosition);
            return hits.Count > 0 ? hits[hits.Count - 1] : null;
        }

        // Every UI element under the screen position, in hierarchy (drawing) order: the last one is on top.
        public static List<GameObject> RaycastAll(Vector2 screenPosition)
        {
            MonoBehaviour[] all = Object.FindObjectsOfType<MonoBehaviour>();
            Dictionary<Transform, int> rootOrder = new Dictionary<Transform, int>();
            List<GameObject> hits = new List<GameObject>();
            List<List<int>> keys = new List<List<int>>();
            foreach (MonoBehaviour mb in all)
            {
                if (mb == null || !mb.isActiveAndEnabled) continue;
                Graphic g = mb as Graphic;
                // Unity's GraphicRaycaster hits only Graphics, ordered by canvas sorting and
                // depth. This stub also counts an enabled handler MonoBehaviour that has no
                // Graphic, and orders hits by hierarchy alone.
                if (g != null ? !g.raycastTarget : !(mb is IEventSystemHandler)) continue;
                GameObject go = mb.gameObject;
                RectTransform rt = go.transform as RectTransform;
                if (rt == null || !go.activeInHierarchy || hits.Contains(go) || !rt.ScreenRect.Contains(screenPosition)) continue;
                hits.Add(go);
                keys.Add(HierarchyKey(go.transform, rootOrder));
            }
            int[] idx = new int[hits.Count];
            for (int i = 0; i < idx.Length; i++) idx[i] = i;
            Array.Sort(idx, (a, b) => CompareKeys(keys[a], keys[b]));
            List<GameObject> sorted = new List<GameObject>(idx.Length);
            foreach (int i in idx) sorted.Add(hits[i]);
            return sorted;
        }

        // Path of sibling indices from the root down; roots ordered by their sibling index, then first appearance.
        private static List<int> HierarchyKey(Transform t, Dictionary<Transform, int> rootOrder)
        {
            List<int> key = new List<int>();
            Transform root = t;
            for (; root.parent != null; root = root.parent) key.Insert(0, root.GetSiblingIndex());
            int order;
            if (!rootOrder.TryGetValue(root, out order)) { order = rootOrder.Count; rootOrder[root] = order; }
            key.Insert(0, order);
            key.Insert(0, root.GetSiblingIndex());
            return key;
        }

        private static int CompareKeys(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i].CompareTo(b[i]);
            return a.Count.CompareTo(b.Count); // a child is drawn after (over) its parent
        }
    }
}
