/*
 * Stand-in for Unity's rendering-side types (Texture, Texture2D and its enums, ImageConversion,
 * Sprite, Material, Camera, Renderer, SpriteRenderer, Canvas, RenderMode, CanvasGroup,
 * ParticleSystem, ForceMode2D), written from the plug-in's callers; no renderer. Textures hold
 * their pixels (row 0 at the bottom, as in Unity); LoadImage decodes PNG/JPG data through
 * StbImageSharp. Cameras map world points to the screen unchanged.
 */
using System;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight,
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    public enum ForceMode2D
    {
        Force,
        Impulse,
    }

    public class Texture : Object
    {
        internal int w;
        internal int h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        internal Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
                throw new ArgumentException("SetPixels32 needs width * height colours.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        // Uploading to the GPU has no stand-in.
        public void Apply()
        {
        }
    }

    public static class ImageConversion
    {
        // Decodes the image into the texture, resizing it; false (texture unchanged) on bad data.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null) return false;
            Color32[] pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                // The decoder gives the top row first; Unity keeps the bottom row first.
                int from = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int i = from + x * 4;
                    pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            tex.w = image.Width;
            tex.h = image.Height;
            tex.pixels = pixels;
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }
        internal float pixelsPerUnit;

        // Unity's overloads in one: the optional parameters take Unity's defaults.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }
    }

    public class Material : Object
    {
    }

    public class Camera : Behaviour
    {
        // The first active and enabled camera.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.find<Camera>(false))
                    if (camera.isActiveAndEnabled) return camera;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => position;
    }

    public class Renderer : Component
    {
        // Centred on the transform; a sprite renderer spans its sprite (pixels / pixelsPerUnit,
        // scaled by lossyScale), anything else has no size.
        public Bounds bounds => new Bounds(transform.position, Transform.scale(transform.lossyScale, extent()));

        internal virtual Vector3 extent() => Vector3.zero;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override Vector3 extent()
        {
            if (sprite == null || sprite.pixelsPerUnit <= 0f) return Vector3.zero;
            return new Vector3(sprite.rect.width / sprite.pixelsPerUnit, sprite.rect.height / sprite.pixelsPerUnit, 0f);
        }
    }

    [RequiresRect]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }

        // The topmost enabled canvas among this one and its parents.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parentTransform; (object)t != null; t = t.parentTransform)
                    if (t.gameObject.GetComponent<Canvas>() is Canvas above && above.enabled) root = above;
                return root;
            }
        }

        internal bool isRoot => ReferenceEquals(rootCanvas, this);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class ParticleSystem : Component
    {
        float shapeRadius = 1f;

        // A copy that writes through to the system, as Unity's module structs do.
        public ShapeModule shape => new ShapeModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float radius
            {
                get => system.shapeRadius;
                set => system.shapeRadius = value;
            }
        }
    }
}
