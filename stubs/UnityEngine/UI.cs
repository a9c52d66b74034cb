// Stand-in for UnityEngine.UI (Graphic, Text, Image, Button, Toggle, InputField, RectMask2D, GraphicRaycaster), UnityEngine.Canvas and FontStyle.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }

    public sealed class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
        [field: SerializeField] public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class Text : Graphic
    {
        [field: SerializeField] public virtual string text { get; set; } = "";
        [field: SerializeField] public Font font { get; set; }
        [field: SerializeField] public FontStyle fontStyle { get; set; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1;
        [field: SerializeField] public Sprite sprite { get; set; }

        /// <summary>Reads as the override when set, else the sprite (as Unity).</summary>
        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : sprite;
            set => m_OverrideSprite = value;
        }

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the rect to the shown sprite's pixel size.</summary>
        public virtual void SetNativeSize()
        {
            var s = overrideSprite;
            var rt = rectTransform;
            if (s != null && rt != null) rt.sizeDelta = s.rect.size;
        }
    }

    public class Button : MonoBehaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [field: SerializeField] public bool interactable { get; set; } = true;
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A tap (stand-in's own call): when interactable and active, selects this object and invokes onClick.</summary>
        public void Press()
        {
            if (!interactable || !isActiveAndEnabled) return;
            EventSystem.current.currentSelectedGameObject = gameObject;
            onClick.Invoke();
        }
    }

    public class Toggle : MonoBehaviour
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>No keyboard on the stand-in: text is set by code; the label shows it, the placeholder shows when empty.</summary>
    public class InputField : MonoBehaviour
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [field: SerializeField] public Text textComponent { get; set; }
        [field: SerializeField] public Graphic placeholder { get; set; }
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
                UpdateLabel();
            }
        }

        /// <summary>Where the caret stands in the text; set by typing (here: by the host).</summary>
        public int caretPosition { get; set; }

        /// <summary>Draws the caret after the text before it: a caret past the text's end throws, as the engine's does.</summary>
        protected virtual void LateUpdate()
        {
            string beforeCaret = m_Text.Substring(0, caretPosition);
            if (textComponent != null && textComponent.text != m_Text) UpdateLabel();
        }

        protected void UpdateLabel()
        {
            if (textComponent != null) textComponent.text = m_Text;
            if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
        }
    }

    public class RectMask2D : MonoBehaviour { }

    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>Appends the active raycast-target graphics under this object whose world rect holds the position, last drawn first.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = new Vector3[4];
            var graphics = GetComponentsInChildren<Graphic>();
            var p = eventData.position;
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                var rt = g.rectTransform;
                if (!g.raycastTarget || !g.isActiveAndEnabled || rt == null) continue;
                rt.GetWorldCorners(c);
                if (p.x >= Mathf.Min(c[0].x, c[2].x) && p.x <= Mathf.Max(c[0].x, c[2].x) &&
                    p.y >= Mathf.Min(c[0].y, c[2].y) && p.y <= Mathf.Max(c[0].y, c[2].y))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, index = resultAppendList.Count });
                }
            }
        }
    }
}
