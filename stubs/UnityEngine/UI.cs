// Stand-in for Unity's UGUI (UnityEngine.UI), UnityEvent and the pointer-click part of the event
// system. Layout is not computed and nothing is drawn: the components hold what the scripts set.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);
        public void RemoveAllListeners() => _listeners.Clear();

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray()) listener();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
    }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        /// <summary>
        /// Starts as an all-zero block here; Unity's Selectable starts with
        /// ColorBlock.defaultColorBlock, whose colorMultiplier is 1.
        /// </summary>
        public ColorBlock colors;
        public Graphic targetGraphic;
        public bool interactable = true;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick = new UnityEvent();

        /// <summary>Does nothing while the button is inactive, disabled or not interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's button also requires the left mouse button and no non-interactable parent
            // CanvasGroup; neither is checked here.
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable
    {
        public Graphic graphic;
    }

    public class Scrollbar : Selectable { }

    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset(0, 0, 0, 0);
        public float spacing;
        public TextAnchor childAlignment;
        public bool childControlWidth, childControlHeight, childForceExpandWidth, childForceExpandHeight;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit, verticalFit;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor;
        public Vector2 effectDistance;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth, preferredHeight;
    }

    public static class LayoutRebuilder
    {
        // Layout is not computed here.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
