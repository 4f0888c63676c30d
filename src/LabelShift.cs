/*
 * Each call takes one of our buttons. It keeps a list of the scene's texts outside our interface,
 * rescanning on a scene change or at most every 30 frames. It picks the texts in the top-right
 * that overlap the button's area, widened leftward and downward, and shifts them all left by one
 * shared amount. Each move is checked by probing with a small step. blocked holds the instance IDs
 * of texts refused for the rest of the scene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SuperBoplBattle {
    // Moves texts of the game's top-right corner that one of our buttons would cover to the left of it. A text that cannot be moved clear is left where it was and not tried again in that scene.
    public static class LabelShift {
        /// <summary>
        /// How far clear of the button, in screen pixels, a text must end up.
        /// </summary>
        private const float gap = 24f;

        private static readonly List<TMP_Text> texts = new List<TMP_Text>();
        private static readonly HashSet<int> blocked = new HashSet<int>();
        private static readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// The starting values make the first call always scan.
        /// </summary>
        private static int scene = -1;
        private static int scanned = -100;

        public static void run(RectTransform button) {
            int handle = SceneManager.GetActiveScene().handle;
            if (handle != scene) {
                blocked.Clear();
            }
            // Rescanning every 30 frames picks up texts created after the last scan.
            if (handle != scene || Time.frameCount - scanned >= 30) {
                scan(handle, button.root);
            }
            button.GetWorldCorners(corners);
            // The zone is the button widened by the gap to its left and below, so a text must
            // clear the button by 24.
            Rect zone = Rect.MinMaxRect(corners[0].x - gap, corners[0].y - gap, corners[2].x, corners[2].y);
            List<TMP_Text> covered = new List<TMP_Text>();
            float shift = 0f;
            foreach (TMP_Text text in texts) {
                Rect box;
                if (text != null && !blocked.Contains(text.GetInstanceID()) && bounds(text, out box) && corner(box) && box.Overlaps(zone)) {
                    covered.Add(text);
                    // The shift is how far the farthest right edge pokes into the zone; e.g. an
                    // xMax of 1700 against a zone.xMin of 1650 gives 50.
                    shift = Mathf.Max(shift, box.xMax - zone.xMin);
                }
            }
            // Every covered text moves by the same, largest amount, so they keep their places
            // relative to each other.
            foreach (TMP_Text text in covered) {
                move(text, shift, zone);
            }
        }

        // Collects every text of the scene that is not part of our own interface.
        private static void scan(int handle, Transform ours) {
            scene = handle;
            scanned = Time.frameCount;
            texts.Clear();
            foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>()) {
                if (!text.transform.IsChildOf(ours)) {
                    texts.Add(text);
                }
            }
        }

        // Whether a small text sits in the top-right part of the screen.
        private static bool corner(Rect box) {
            // Screen y runs upward, so on 1920×1080 a text qualifies with a box under 960×270 and
            // its centre right of 960 and above 648.
            return box.width < Screen.width * 0.5f && box.height < Screen.height * 0.25f
                && box.center.x > Screen.width * 0.5f && box.center.y > Screen.height * 0.6f;
        }

        private static bool overlay(TMP_Text text) {
            // Texts on an overlay canvas already report screen-pixel positions, so they need no
            // camera.
            return text.canvas != null && text.canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay;
        }

        private static Camera camera(TMP_Text text) {
            if (text.canvas != null && text.canvas.rootCanvas.worldCamera != null) {
                return text.canvas.rootCanvas.worldCamera;
            }
            return Camera.main;
        }

        // The screen rectangle a text's letters cover.
        private static bool bounds(TMP_Text text, out Rect box) {
            // Inactive or empty texts have no box.
            box = default(Rect);
            if (!text.isActiveAndEnabled || string.IsNullOrEmpty(text.text)) {
                return false;
            }
            Vector3 low;
            Vector3 high;
            // Canvas texts use the bounds of their letters; other texts use their renderer's
            // bounds.
            if (text.canvas != null) {
                Bounds local = text.textBounds;
                low = text.transform.TransformPoint(local.min);
                high = text.transform.TransformPoint(local.max);
            } else {
                Renderer shape = text.GetComponent<Renderer>();
                if (shape == null) {
                    return false;
                }
                low = shape.bounds.min;
                high = shape.bounds.max;
            }
            if (!overlay(text)) {
                Camera view = camera(text);
                if (view == null) {
                    return false;
                }
                low = view.WorldToScreenPoint(low);
                high = view.WorldToScreenPoint(high);
                // A point at or behind the camera has no meaningful screen position, so it is
                // rejected.
                if (low.z <= 0f || high.z <= 0f) {
                    return false;
                }
            }
            if (float.IsNaN(low.x + low.y + high.x + high.y)) {
                return false;
            }
            // Projection can swap the corners, so min and max are taken per axis.
            box = Rect.MinMaxRect(Mathf.Min(low.x, high.x), Mathf.Min(low.y, high.y), Mathf.Max(low.x, high.x), Mathf.Max(low.y, high.y));
            return true;
        }

        // Moves a text left by the given number of screen pixels, measuring how far one unit of movement carries it first.
        private static void move(TMP_Text text, float pixels, Rect zone) {
            int id = text.GetInstanceID();
            if (pixels <= 0f) {
                return;
            }
            // A shift over 40% of the screen width, 768 px on a 1920-wide screen, is refused for
            // good in this scene.
            if (pixels > Screen.width * 0.4f) {
                blocked.Add(id);
                return;
            }
            Vector3 direction;
            if (overlay(text)) {
                direction = Vector3.left;
            } else {
                Camera view = camera(text);
                if (view == null) {
                    return;
                }
                direction = -view.transform.right;
            }
            Transform item = text.transform;
            Vector3 start = item.position;
            Rect before;
            if (!bounds(text, out before)) {
                return;
            }
            // A probe move of one unit measures how many pixels one unit covers; e.g. 0.5 px per
            // unit and a 50 px shift gives a move of 100 units.
            item.position = start + direction;
            Rect after;
            float step = bounds(text, out after) ? before.xMax - after.xMax : 0f;
            // Written as a negation so that a NaN step is also refused.
            if (!(step > 0.0001f)) {
                item.position = start;
                blocked.Add(id);
                return;
            }
            item.position = start + direction * (pixels / step);
            // The result is checked with 4 px of slack; if it missed, the text is put back.
            if (!bounds(text, out after) || after.xMax > zone.xMin + 4f) {
                item.position = start;
                blocked.Add(id);
            }
        }
    }
}
