/*
 * Dims a UI hierarchy by pulling every child Graphic's color toward a background color while
 * keeping its alpha, and can undo this. set switches the fade on or off. While the fade is on,
 * LateUpdate reapplies it every frame, so colors changed by other code are faded again.
 */
namespace SuperBoplBattle;

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FlatFade : MonoBehaviour {
    /// <summary>
    /// Weight kept from the original color: with a black background, a red channel of 1 fades to
    /// 0.35.
    /// </summary>
    public float strength = 0.35f;
    public Color background;
    bool faded;

    class Item {
        public Graphic graphic;
        public Color original;
        public Color applied;
    }

    readonly List<Item> items = new List<Item>();

    public void set(bool value)
    {
        if (value == faded) {
            return;
        }
        faded = value;
        if (faded) {
            collect();
            apply();
        }
        else {
            restore();
        }
    }

    void LateUpdate()
    {
        if (faded) {
            apply();
        }
    }

    void collect()
    {
        items.Clear();
        // The true argument includes inactive children, so graphics that are enabled later are
        // faded too.
        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true)) {
            items.Add(new Item { graphic = graphic, original = graphic.color, applied = graphic.color });
        }
    }

    Color blend(Color color)
    {
        return new Color(
            Mathf.Lerp(background.r, color.r, strength),
            Mathf.Lerp(background.g, color.g, strength),
            Mathf.Lerp(background.b, color.b, strength),
            color.a);
    }

    // A graphic recolored since the last fade takes its new color as the
    // original, then is faded again.
    void apply()
    {
        foreach (Item item in items) {
            if (item.graphic == null) {
                continue;
            }
            if (item.graphic.color != item.applied) {
                item.original = item.graphic.color;
            }
            item.applied = blend(item.original);
            if (item.graphic.color != item.applied) {
                item.graphic.color = item.applied;
            }
        }
    }

    void restore()
    {
        foreach (Item item in items) {
            // Only graphics still showing the faded color are restored, so a recolor made after
            // fading is not overwritten.
            if (item.graphic != null && item.graphic.color == item.applied) {
                item.graphic.color = item.original;
            }
        }
        items.Clear();
    }
}
