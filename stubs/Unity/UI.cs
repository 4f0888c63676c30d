/*
 * Stand-in for UnityEngine.UI (Graphic, MaskableGraphic, Image, RawImage, Selectable, Button,
 * ColorBlock, CanvasScaler, GraphicRaycaster, HorizontalLayoutGroup, ContentSizeFitter,
 * LayoutElement, LayoutRebuilder, LayoutUtility, Mask, RectMask2D), written from the plug-in's
 * callers; no renderer, so looks are plain fields. A Button invokes onClick on a left click when
 * active, enabled and interactable (a parent CanvasGroup with interactable off blocks it); a
 * Selectable selects itself on a left pointer down. Layout: LayoutUtility gives preferred widths
 * from LayoutElement, a TMP text's preferred size, or a HorizontalLayoutGroup's children plus
 * spacing; LayoutRebuilder.ForceRebuildLayoutImmediate only applies a ContentSizeFitter on the
 * rect it is given (children are not moved).
 */
using System;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    [RequiresRect]
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        // The nearest active and enabled Canvas on this object or a parent.
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; (object)t != null; t = t.parentTransform)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas found && found.isActiveAndEnabled) return found;
                return null;
            }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled,
        }

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public Type type { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    [RequiresRect]
    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        /// <summary>
        /// Only stored: no colour transition ever tints targetGraphic here, whereas Unity applies
        /// these colours as the selectable changes state.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (interactableNow() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // Unity's IsInteractable: interactable, and no enabled CanvasGroup above with it off.
        internal bool interactableNow()
        {
            if (!interactable) return false;
            for (Transform t = transform; (object)t != null; t = t.parentTransform)
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        internal virtual void selected()
        {
        }

        internal virtual void deselected()
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !interactableNow()) return;
            onClick.Invoke();
        }
    }

    [RequiresRect]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize,
            ConstantPhysicalSize,
        }

        /// <summary>
        /// These settings are only stored: no scale factor is applied, so a canvas keeps scale 1 in
        /// every mode, unlike Unity's CanvasScaler.
        /// </summary>
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }

    [RequiresRect]
    public class HorizontalLayoutGroup : UIBehaviour
    {
        /// <summary>
        /// These settings are only stored: the group never positions or sizes its children, unlike
        /// Unity's, and LayoutUtility reads only spacing from it.
        /// </summary>
        public float spacing { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
    }

    [RequiresRect]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize,
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }

    [RequiresRect]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public static class LayoutRebuilder
    {
        // Sets the rect's size on each axis its ContentSizeFitter fits to the preferred size.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            ContentSizeFitter fitter = layoutRoot.GetComponent<ContentSizeFitter>();
            if (fitter == null || !fitter.enabled) return;
            Vector2 size = layoutRoot.sizeDelta;
            if (fitter.horizontalFit == ContentSizeFitter.FitMode.PreferredSize) size.x = LayoutUtility.preferred(layoutRoot, 0);
            if (fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize) size.y = LayoutUtility.preferred(layoutRoot, 1);
            layoutRoot.sizeDelta = size;
        }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect) => preferred(rect, 0);

        // axis 0 = width, 1 = height.
        internal static float preferred(RectTransform rect, int axis)
        {
            LayoutElement element = rect.GetComponent<LayoutElement>();
            if (element != null && element.enabled)
            {
                float size = Math.Max(axis == 0 ? element.preferredWidth : element.preferredHeight, axis == 0 ? element.minWidth : element.minHeight);
                if (size >= 0f) return size;
            }
            TMP_Text text = rect.GetComponent<TMP_Text>();
            if (text != null && text.enabled)
            {
                Vector2 wanted = text.GetPreferredValues();
                return axis == 0 ? wanted.x : wanted.y;
            }
            HorizontalLayoutGroup row = rect.GetComponent<HorizontalLayoutGroup>();
            if (row != null && row.enabled)
            {
                float total = 0f;
                int count = 0;
                foreach (Transform child in rect.children)
                {
                    if (!child.gameObject.activeSelf || !(child is RectTransform item)) continue;
                    float size = preferred(item, axis);
                    total = axis == 0 ? total + size : Math.Max(total, size);
                    count++;
                }
                return axis == 0 && count > 1 ? total + row.spacing * (count - 1) : total;
            }
            return 0f;
        }
    }

    /// <summary>
    /// No clipping happens in this stub, whereas Unity's Mask and RectMask2D hide the parts of
    /// child graphics outside the rectangle.
    /// </summary>
    [RequiresRect]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    [RequiresRect]
    public class RectMask2D : UIBehaviour
    {
    }
}
