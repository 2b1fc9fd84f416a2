// Stand-in for the Unity engine: UnityEngine.UI (Graphic, Text, Image, Selectable, Button, ColorBlock) and UnityEngine.Events, written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Runtime listeners only; they are not copied by Instantiate (as in Unity, where only persistent ones are).
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { if (call != null) _listeners.Add(call); }
        public void Invoke()
        {
            // A copy, so listeners may add or remove listeners while it runs.
            UnityAction[] calls = _listeners.ToArray();
            for (int i = 0; i < calls.Length; i++) calls[i]();
        }
    }
}

namespace UnityEngine.UI
{
    // Base of the drawn UI elements. raycastTarget (default true, as in Unity) makes it catch the pointer.
    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _raycastTarget = true;

        public virtual Color color { get { return _color; } set { _color = value; } }
        public virtual bool raycastTarget { get { return _raycastTarget; } set { _raycastTarget = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string _text = "";

        public virtual string text { get { return _text; } set { _text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    [Serializable]
    public struct ColorBlock
    {
        [SerializeField] private Color _normalColor, _highlightedColor, _pressedColor, _disabledColor;
        [SerializeField] private float _colorMultiplier, _fadeDuration;

        public Color normalColor { get { return _normalColor; } set { _normalColor = value; } }
        public Color highlightedColor { get { return _highlightedColor; } set { _highlightedColor = value; } }
        public Color pressedColor { get { return _pressedColor; } set { _pressedColor = value; } }
        public Color disabledColor { get { return _disabledColor; } set { _disabledColor = value; } }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                ColorBlock c = new ColorBlock();
                c._normalColor = new Color(1f, 1f, 1f, 1f);
                c._highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f);
                c._pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f);
                c._disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f);
                c._colorMultiplier = 1f;
                c._fadeDuration = 0.1f;
                return c;
            }
        }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] private ColorBlock _colors = ColorBlock.defaultColorBlock;

        public ColorBlock colors { get { return _colors; } set { _colors = value; } }

        public virtual bool IsInteractable() { return _interactable; }
    }

    // onClick runs on a left click (from the EventSystem) while the button is active, enabled and interactable.
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return _onClick; } set { _onClick = value ?? new ButtonClickedEvent(); } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        private void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            _onClick.Invoke();
        }
    }
}
