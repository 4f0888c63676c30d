/*
 * Builds a non-interactive description card on the given parent and drives it every frame. update
 * tracks which option has stayed focused and for how long. show fills in the title, an optional
 * reason, the body text and an optional picture, then sizes the card to fit them. place then puts
 * the card beside the option's row, inside the parent. Options are compared by reference, so a new
 * Focus object counts as a new option even if its key is the same. Fading uses unscaled time, so
 * it runs even while game time is slowed or stopped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle {
    // The description box shown beside a focused option.
    public class HelpPopup {
        /// <summary>
        /// The least width of the box; a wide picture can make it wider.
        /// </summary>
        private const float width = 520f;
        /// <summary>
        /// Space the clamped box always keeps from the parent's edges.
        /// </summary>
        private const float margin = 28f;
        /// <summary>
        /// Space left between the option's row and the box.
        /// </summary>
        private const float gap = 24f;
        /// <summary>
        /// Space kept below the text, and below the picture when there is one.
        /// </summary>
        private const float pad = 20f;
        /// <summary>
        /// Time a full fade between hidden and shown takes.
        /// </summary>
        private const float fadeSeconds = 0.15f;
        /// <summary>
        /// Time an option must stay focused before its box appears, but only when update is asked
        /// to delay.
        /// </summary>
        private const float dwellSeconds = 0.3f;
        // The bounds a picture is scaled to fit.
        private const float maxPictureWidth = 812f;
        private const float maxPictureHeight = 525f;
        // Where the box title sits on its one line.
        private const float titleHeight = 40f;
        // How much a shown reason takes above the description.
        private const float reasonHeight = 34f;

        /// <summary>
        /// The parent, whose rectangle bounds placement and whose space place works in.
        /// </summary>
        private readonly RectTransform root;
        private readonly RectTransform box;
        private readonly CanvasGroup group;
        private readonly TextMeshProUGUI title;
        private readonly TextMeshProUGUI reason;
        private readonly TextMeshProUGUI body;
        private readonly RawImage picture;

        /// <summary>
        /// pending is the option being dwelt on, and hovered is how long it has been focused; shown
        /// is the option whose text the box holds, and shownBlocked says whether that text included
        /// the reason.
        /// </summary>
        private Focus pending;
        private bool shownBlocked;
        private Focus shown;
        private float hovered;
        private float alpha;
        /// <summary>
        /// Reused buffer for corner lookups, so placing the box allocates nothing.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// Set by show and read by place, so show must size the box before place runs.
        /// </summary>
        private float boxWidth = width;

        public HelpPopup(RectTransform parent) {
            root = parent;
            Image fill;
            box = UiKit.frame(parent, "Help", UiKit.cardFill, 4f, out fill, 22, 19);
            // With pivot and anchors at the centre, anchoredPosition is the box centre's offset
            // from the parent's centre, which is what place computes.
            box.pivot = box.anchorMin = box.anchorMax = new Vector2(0.5f, 0.5f);
            // The card neither takes input nor blocks raycasts, so options under it stay
            // clickable.
            group = box.gameObject.AddComponent<CanvasGroup>();
            group.interactable = false;
            group.blocksRaycasts = false;
            group.alpha = 0f;

            title = UiKit.label(fill.transform, "", 32f, UiKit.yellow, TextAlignmentOptions.Top);
            top(title.rectTransform, 14f, titleHeight);
            UiKit.fit(title, 18f, 32f);
            reason = UiKit.label(fill.transform, "", 26f, AbilitiesPage.bannedText, TextAlignmentOptions.Top);
            // The reason line starts just under the title: 14 + 40 + 2 = 56 from the top of the
            // box.
            top(reason.rectTransform, 14f + titleHeight + 2f, 32f);
            UiKit.fit(reason, 14f, 26f);
            // The body's rectangle is not set here; show sets it each time, because it depends on
            // the text's height.
            body = UiKit.label(fill.transform, "", 22f, Color.white, TextAlignmentOptions.TopLeft);
            body.enableWordWrapping = true;

            RectTransform item = UiKit.rect("Picture", fill.transform);
            picture = item.gameObject.AddComponent<RawImage>();
            picture.raycastTarget = false;

            // The box starts inactive; update turns it on once it has something to show.
            box.gameObject.SetActive(false);
        }

        // Places a fixed text area along the top of the box.
        private static void top(RectTransform item, float offset, float height) {
            item.anchorMin = new Vector2(0f, 1f);
            item.anchorMax = new Vector2(1f, 1f);
            item.pivot = new Vector2(0.5f, 1f);
            item.anchoredPosition = new Vector2(0f, -offset);
            item.sizeDelta = new Vector2(-40f, height);
        }

        /// <summary>
        /// Clears everything at once with no fade; the next update starts the dwell timer again
        /// from zero.
        /// </summary>
        public void hide() {
            pending = null;
            shown = null;
            hovered = 0f;
            alpha = 0f;
            group.alpha = 0f;
            box.gameObject.SetActive(false);
        }

        // Called every frame. The focused option and whether its help may be shown are tested anew each time, so a focus swapped underneath an open box, or a reason that stops applying, never leaves the old text behind.
        public void update(Focus target, bool allowed, bool delayed) {
            // A disallowed or keyless focus counts as no focus at all, which starts a fade-out.
            if (!allowed || target == null || target.key == null) {
                target = null;
            }
            // A change of option restarts the dwell timer, and the same option keeps adding to it.
            if (!ReferenceEquals(target, pending)) {
                pending = target;
                hovered = 0f;
            } else {
                hovered += Time.unscaledDeltaTime;
            }

            // Without delay the box shows on the first frame of focus; with delay it waits until
            // hovered reaches 0.3 s, about 18 frames at 60 fps.
            bool showing = pending != null && hovered >= (delayed ? dwellSeconds : 0f);
            // The box is redrawn only for a new option or a change in its blocked state, not on
            // every frame.
            if (showing && (!ReferenceEquals(shown, pending) || blockedOf(pending) != shownBlocked)) {
                shown = pending;
                show(shown);
            }

            // The step per frame is dt / 0.15; at 60 fps that is about 0.11, so a full fade takes
            // about nine frames.
            alpha = Mathf.MoveTowards(alpha, showing ? 1f : 0f, Time.unscaledDeltaTime / fadeSeconds);
            group.alpha = alpha;
            // The box stays active while it fades out, so the old text fades rather than
            // vanishing.
            bool visible = alpha > 0f || showing;
            if (box.gameObject.activeSelf != visible) {
                box.gameObject.SetActive(visible);
            }
            if (!visible) {
                // Forgetting shown once the box is hidden makes the next showing redraw, even for
                // the same Focus.
                shown = null;
            }
        }

        // Whether the focused option has a reason to give and cannot be chosen right now.
        private static bool blockedOf(Focus target) {
            // An option without an enabled test is never counted as blocked, even if it has a
            // reason.
            return target.reason != null && target.enabled != null && !target.enabled.Invoke();
        }

        private void show(Focus target) {
            HelpEntry entry = Help.find(target.key);
            Texture2D image = Help.texture(entry.image);

            // A picture is scaled to fit the bounds, and an entry's own width caps it further.
            float scale = image == null ? 0f : Mathf.Min(maxPictureWidth / image.width, maxPictureHeight / image.height);
            if (image != null && entry.width > 0f) {
                scale = Mathf.Min(scale, entry.width / image.width);
            }
            float picWidth = image == null ? 0f : image.width * scale;
            float picHeight = image == null ? 0f : image.height * scale;
            // The box is at least 520 wide, or as wide as the picture plus 48; the text is
            // measured 48 narrower than the box.
            boxWidth = Mathf.Max(width, picWidth + titleHeight + 8f);
            float textWidth = boxWidth - titleHeight - 8f;

            title.text = target.title ?? target.key;
            // The reason, when shown, goes above the description.
            bool blocked = blockedOf(target);
            shownBlocked = blocked;
            reason.gameObject.SetActive(blocked);
            if (blocked) {
                reason.text = target.reason();
            }
            float reasonRoom = blocked ? reasonHeight : 0f;
            body.text = entry.text;
            // The body's height is measured with the text wrapped at textWidth, and the box height
            // is built on that.
            float textHeight = body.GetPreferredValues(entry.text, textWidth, 0f).y;
            // The body starts 60 below the top, or 94 when the 34-high reason is shown.
            top(body.rectTransform, 60f + reasonRoom, textHeight);
            // Height before any picture: 60, plus the reason's room, plus the text, plus the
            // bottom pad.
            float height = 60f + reasonRoom + textHeight + pad;

            picture.gameObject.SetActive(image != null);
            if (image != null) {
                picture.texture = image;
                RectTransform item = picture.rectTransform;
                item.pivot = item.anchorMin = item.anchorMax = new Vector2(0.5f, 1f);
                // The picture's top sits 12 below the text's bottom edge, which is height - pad.
                item.anchoredPosition = new Vector2(0f, -(height - pad + 12f));
                item.sizeDelta = new Vector2(picWidth, picHeight);
                // The height grows by the gap and the picture, so the pad stays below the picture.
                height += 12f + picHeight;
            }
            box.sizeDelta = new Vector2(boxWidth, height);
            // place needs the final height to keep the box inside the parent.
            place(target, height);
        }

        // Puts the box on the side of the row that leaves it clear of the row and nearest the option, falling back on the first side when none does.
        private void place(Focus target, float height) {
            // The hover rectangle is used when the option has one; otherwise the option's own
            // rectangle is used.
            RectTransform zone = target.hover != null ? target.hover : target.rect;
            CardFrame home = zone.GetComponentInParent<CardFrame>();
            // The row is the nearest CardFrame above the option, or the option itself when there
            // is none.
            RectTransform row = home != null ? (RectTransform) home.transform : zone;
            extent(row, out Vector2 rowLow, out Vector2 rowHigh);
            extent(zone, out Vector2 lowLeft, out Vector2 highRight);
            Rect bounds = root.rect;
            Vector2 half = new Vector2(boxWidth * 0.5f, height * 0.5f);
            Vector2 spot = (lowLeft + highRight) * 0.5f;
            // Candidates, in order: right of the row, left of it, below it and above it, each
            // lined up with the option's centre on the other axis.
            Vector2[] wanted = {
                new Vector2(rowHigh.x + gap + half.x, spot.y),
                new Vector2(rowLow.x - gap - half.x, spot.y),
                new Vector2(spot.x, rowLow.y - gap - half.y),
                new Vector2(spot.x, rowHigh.y + gap + half.y)
            };

            // The fallback is the right-hand spot, clamped into the parent.
            Vector2 chosen = clamp(wanted[0], bounds, half);
            float least = float.MaxValue;
            foreach (Vector2 candidate in wanted) {
                Vector2 center = clamp(candidate, bounds, half);
                // The overlap test runs after clamping, because clamping can push a candidate back
                // over the row.
                bool hits = center.x - half.x < rowHigh.x && center.x + half.x > rowLow.x
                    && center.y - half.y < rowHigh.y && center.y + half.y > rowLow.y;
                if (hits) {
                    continue;
                }
                // Per axis, this is the gap between the box and the option, or zero where they
                // overlap; e.g. a box 24 to the right at the same height gives across 24, along 0,
                // distance 576.
                float across = Mathf.Max(0f, Mathf.Max(center.x - half.x - highRight.x, lowLeft.x - center.x - half.x));
                float along = Mathf.Max(0f, Mathf.Max(center.y - half.y - highRight.y, lowLeft.y - center.y - half.y));
                float distance = across * across + along * along;
                // The strict less-than keeps the earlier candidate on a tie, so right wins over
                // left.
                if (distance < least) {
                    least = distance;
                    chosen = center;
                }
            }
            box.anchoredPosition = chosen;
        }

        // The corners of an item, in the root's space.
        private void extent(RectTransform item, out Vector2 low, out Vector2 high) {
            // Unity gives world corners as bottom-left, top-left, top-right, bottom-right, so
            // entries 0 and 2 are the low and high corners.
            item.GetWorldCorners(corners);
            low = root.InverseTransformPoint(corners[0]);
            high = root.InverseTransformPoint(corners[2]);
        }

        /// <summary>
        /// Keeps the whole box, plus margin, inside the bounds by clamping its centre.
        /// </summary>
        private static Vector2 clamp(Vector2 spot, Rect bounds, Vector2 half) {
            return new Vector2(
                Mathf.Clamp(spot.x, bounds.xMin + margin + half.x, bounds.xMax - margin - half.x),
                Mathf.Clamp(spot.y, bounds.yMin + margin + half.y, bounds.yMax - margin - half.y));
        }
    }
}
