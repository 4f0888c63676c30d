/*
 * The widget kit and colours the overlay is built from. rect makes a child with a RectTransform
 * and stretch anchors it; label makes a text in the kit's font and fit auto-sizes it; frame, fill
 * and outline draw rounded outlines, fills and rings from sprites the kit makes itself; button,
 * colorButton and repeatButton make themed buttons with a caption, tint colours a button from one
 * base colour, deselect clears the UI selection and infinity is the text for unlimited uses.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    public static class UiKit
    {
        /// <summary>
        /// Set from the game's localization table before the overlay is built.
        /// </summary>
        public static TMP_FontAsset font;
        public static Color yellow = new Color(1f, 0.8f, 0.2f);
        public static Color green = new Color(0.3f, 0.78f, 0.42f);
        public static Color dark = new Color(0.09f, 0.1f, 0.13f);
        public static Color border = new Color(0.42f, 0.47f, 0.56f);
        public static Color track = new Color(0.26f, 0.29f, 0.35f);
        public static Color pillFill = new Color(0.84f, 0.86f, 0.9f);
        public static Color cardFill = new Color(0.14f, 0.16f, 0.21f);
        public static Color panelFill = new Color(0.08f, 0.09f, 0.12f, 0.97f);
        public static Color hover = new Color(0.55f, 0.85f, 1f);
        /// <summary>
        /// Rounded sprites by radius and ring width (0 for a filled shape), made once.
        /// </summary>
        static readonly Dictionary<(int, int), Sprite> sprites = new Dictionary<(int, int), Sprite>();

        /// <summary>
        /// An always-on-top screen canvas at the given sorting order, scaled from 1920 by 1080,
        /// whose CanvasGroup leaves clicks and input to whatever lies underneath.
        /// </summary>
        public static GameObject overlay(string name, int order)
        {
            GameObject root = new GameObject(name, typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
            Canvas canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = order;
            CanvasScaler scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;
            CanvasGroup group = root.GetComponent<CanvasGroup>();
            group.interactable = false;
            group.blocksRaycasts = false;
            return root;
        }

        public static RectTransform rect(string name, Transform parent)
        {
            RectTransform rect = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            return rect;
        }

        public static void stretch(RectTransform rect)
        {
            stretch(rect, Vector2.zero, Vector2.one);
        }

        public static void stretch(RectTransform rect, Vector2 anchorMin, Vector2 anchorMax)
        {
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        public static TextMeshProUGUI label(Transform parent, string text, float size, Color color, TextAlignmentOptions alignment)
        {
            TextMeshProUGUI label = rect("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.text = text;
            label.fontSize = size;
            label.color = color;
            label.alignment = alignment;
            label.raycastTarget = false;
            label.enableWordWrapping = false;
            return label;
        }

        public static void fit(TMP_Text text, float min, float max)
        {
            text.enableAutoSizing = true;
            text.fontSizeMin = min;
            text.fontSizeMax = max;
        }

        /// <summary>
        /// A rounded outline of radius outerRadius in the border colour (the returned rect's own Image,
        /// which callers may recolour) with a fill of radius innerRadius inset by border inside it.
        /// </summary>
        public static RectTransform frame(Transform parent, string name, Color fill, float border, out Image inner, float outerRadius = 16, float innerRadius = 13)
        {
            RectTransform outer = rect(name, parent);
            Image line = outer.gameObject.AddComponent<Image>();
            line.color = UiKit.border;
            shape(line, Mathf.RoundToInt(outerRadius), 0);
            RectTransform body = rect("Fill", outer);
            stretch(body);
            body.offsetMin = new Vector2(border, border);
            body.offsetMax = new Vector2(-border, -border);
            inner = UiKit.fill(body, fill, Mathf.RoundToInt(innerRadius));
            return outer;
        }

        /// <summary>
        /// A fill that takes no clicks, rounded when radius is above 0.
        /// </summary>
        public static Image fill(RectTransform rect, Color color, int radius = 0)
        {
            Image image = rect.gameObject.AddComponent<Image>();
            image.color = color;
            image.raycastTarget = false;
            shape(image, radius, 0);
            return image;
        }

        /// <summary>
        /// A ring of the given width that takes no clicks, such as the pad focus ring.
        /// </summary>
        public static Graphic outline(RectTransform parent, string name, Color color, float radius, float width)
        {
            Image ring = rect(name, parent).gameObject.AddComponent<Image>();
            ring.color = color;
            ring.raycastTarget = false;
            shape(ring, Mathf.RoundToInt(radius), Mathf.Max(1, Mathf.RoundToInt(width)));
            return ring;
        }

        public static RectTransform button(Transform parent, string name, string text, float size, UnityAction onClick)
        {
            return colorButton(parent, name, text, size, pillFill, onClick);
        }

        /// <summary>
        /// A rounded white face tinted with color through the button's colour block, with a
        /// caption stretched over it; the returned rect carries the Button.
        /// </summary>
        public static RectTransform colorButton(Transform parent, string name, string text, float size, Color color, UnityAction onClick)
        {
            RectTransform root = rect(name, parent);
            Image face = fill(root, Color.white, 12);
            face.raycastTarget = true;
            Button button = root.gameObject.AddComponent<Button>();
            button.targetGraphic = face;
            tint(button, color);
            if (onClick != null) { button.onClick.AddListener(onClick); }
            TextMeshProUGUI caption = label(root, text, size, dark, TextAlignmentOptions.Center);
            stretch(caption.rectTransform);
            return root;
        }

        /// <summary>
        /// An arrow button that acts on press and repeats while held, through RepeatInput.
        /// </summary>
        public static RectTransform repeatButton(Transform parent, string name, string text, float size, System.Action action)
        {
            RectTransform root = button(parent, name, text, size, null);
            root.gameObject.AddComponent<RepeatInput>().action = action;
            return root;
        }

        public static void tint(Button button, Color normal)
        {
            Cards.soft(button, normal);
        }

        public static void deselect()
        {
            if (EventSystem.current != null) { EventSystem.current.SetSelectedGameObject(null); }
        }

        public static string infinity()
        {
            return "∞";
        }

        /// <summary>
        /// Gives the image the rounded sprite for radius and ring width, sliced so the corners
        /// keep their size; a radius of 0 leaves it a plain rectangle.
        /// </summary>
        static void shape(Image image, int radius, int ring)
        {
            if (radius <= 0) { return; }
            if (!sprites.TryGetValue((radius, ring), out Sprite sprite))
            {
                int side = radius * 2 + 2;
                Color32[] pixels = new Color32[side * side];
                for (int y = 0; y < side; y++)
                    for (int x = 0; x < side; x++)
                    {
                        // Distance from the square inset by radius: the shape's edge is at radius all
                        // round, and a ring keeps only the outer width of it.
                        float dx = x + 0.5f - Mathf.Clamp(x + 0.5f, radius, side - radius);
                        float dy = y + 0.5f - Mathf.Clamp(y + 0.5f, radius, side - radius);
                        float distance = (float)System.Math.Sqrt(dx * dx + dy * dy);
                        bool inside = distance <= radius && (ring == 0 || distance >= radius - ring);
                        pixels[y * side + x] = inside ? new Color32(255, 255, 255, 255) : new Color32(255, 255, 255, 0);
                    }
                Texture2D texture = new Texture2D(side, side, TextureFormat.RGBA32, false);
                texture.SetPixels32(pixels);
                texture.Apply();
                sprite = Sprite.Create(texture, new Rect(0, 0, side, side), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(radius, radius, radius, radius));
                sprites[(radius, ring)] = sprite;
            }
            image.sprite = sprite;
            image.type = Image.Type.Sliced;
        }
    }
}
