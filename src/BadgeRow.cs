/*
 * Builds single-line menu hints in which tokens such as {A} become coloured controller button
 * badges. The line method adds a BadgeRow to the target area and creates a horizontal layout box.
 * It then splits the text into labels and badges, and fits the row once. After that, BadgeRow
 * rechecks the area's width every late update and scales the row down whenever it would overflow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SuperBoplBattle;

// Button badges for menu text. The hint is a horizontal row inside a child box, scaled down to fit
// the width of its area.
public class BadgeRow : MonoBehaviour
{
    public RectTransform row;
    /// <summary>
    /// The last width the row was fitted to; while the width stays the same, fit does nothing.
    /// </summary>
    private float fitted = -1f;

    private void LateUpdate()
    {
        fit();
    }

    public void fit()
    {
        float width = ((RectTransform)transform).rect.width;
        if (width == fitted)
        {
            return;
        }
        fitted = width;
        // The layout is rebuilt first, so the preferred width includes any children added since
        // the last layout pass.
        LayoutRebuilder.ForceRebuildLayoutImmediate(row);
        float preferred = LayoutUtility.GetPreferredWidth(row);
        // The row only ever shrinks: a width of 200 and a preferred width of 250 give a scale of
        // 0.8. A zero width, or a row that already fits, keeps a scale of 1.
        float scale = width > 0f && preferred > width ? width / preferred : 1f;
        row.localScale = new Vector3(scale, scale, 1f);
    }
}

public static class Badges
{
    /// <summary>
    /// The names, colors and roundness arrays are parallel and indexed by the same badge index.
    /// </summary>
    private static readonly string[] names = new string[] { "A", "B", "X", "Y", "LB", "RB", "LT", "RT" };
    private static readonly Color gray = new Color(0.30f, 0.33f, 0.38f);
    private static readonly Color[] colors = new Color[]
    {
        new Color(0.27f, 0.70f, 0.30f), new Color(0.86f, 0.24f, 0.22f),
        new Color(0.20f, 0.48f, 0.93f), new Color(0.93f, 0.73f, 0.10f),
        gray, gray, gray, gray,
    };
    private static readonly float[] roundness = new float[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.22f, 0.22f, 0.4f, 0.4f };
    /// <summary>
    /// These shares are fractions of the font size: the badge height, the letter size inside a
    /// badge, and the extra width for two-letter names.
    /// </summary>
    private const float badgeShare = 1.25f;
    private const float letterShare = 0.62f;
    private const float wideShare = 1.8f;
    private const float spacing = 6f;

    /// <summary>
    /// The side value sets both the horizontal anchor and the pivot, so 0 pins the hint to the
    /// left, 1 to the right, and 0.5 centres it.
    /// </summary>
    public static RectTransform line(RectTransform area, string text, float size, Color color, float side)
    {
        BadgeRow component = area.gameObject.AddComponent<BadgeRow>();
        var box = UiKit.rect("Hint", area);
        box.pivot = new Vector2(side, 0.5f);
        box.anchorMin = box.anchorMax = new Vector2(side, 0.5f);
        box.anchoredPosition = Vector2.zero;
        var layout = box.gameObject.AddComponent<HorizontalLayoutGroup>();
        layout.spacing = spacing;
        layout.childControlWidth = true;
        layout.childControlHeight = true;
        layout.childForceExpandWidth = false;
        layout.childForceExpandHeight = true;
        var fitter = box.gameObject.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        component.row = box;
        string remaining = text;
        // "Press {A} to jump" becomes the label "Press", an A badge, and the label "to jump". An
        // unknown token such as "{Q}", or a missing brace, ends the loop and shows the rest as
        // plain text, braces included.
        while (remaining.Length > 0)
        {
            int start = remaining.IndexOf('{');
            int end = start < 0 ? -1 : remaining.IndexOf('}', start);
            int index = end < 0 ? -1 : System.Array.IndexOf(names, remaining.Substring(start + 1, end - start - 1));
            if (index < 0)
            {
                words(box, remaining, size, color);
                break;
            }
            if (start > 0)
            {
                words(box, remaining.Substring(0, start), size, color);
            }
            badge(box, index, size);
            remaining = remaining.Substring(end + 1);
        }
        component.fit();
        return box;
    }

    private static void words(RectTransform row, string text, float size, Color color)
    {
        // Whitespace around badges is dropped, because the layout spacing already separates items;
        // pieces that are only blanks make no label.
        string trimmed = text.Trim();
        if (trimmed.Length == 0)
        {
            return;
        }
        UiKit.label(row, trimmed, size, color, TextAlignmentOptions.Center);
    }

    private static void badge(RectTransform row, int index, float size)
    {
        float side = size * badgeShare;
        // At size 24 the badge is 30 high, one-letter badges are 30 wide, "LB" is 54 wide, and the
        // letter size is 18.6.
        float width = names[index].Length == 1 ? side : side * wideShare;
        var box = UiKit.rect(names[index], row);
        var layout = box.gameObject.AddComponent<LayoutElement>();
        layout.preferredWidth = layout.minWidth = width;
        layout.preferredHeight = layout.minHeight = side;
        UiKit.fill(box, colors[index], Mathf.RoundToInt(side * roundness[index]));
        var letter = UiKit.label(box, names[index], side * letterShare, Color.white, TextAlignmentOptions.Center);
        UiKit.stretch(letter.rectTransform, Vector2.zero, Vector2.one);
    }
}
