/*
 * Turns left-button presses and drags on a row of bars into a whole value from 0 to count. The
 * read method maps the pointer's horizontal position onto the bars, and a change is passed to set
 * only when it differs from get. The owner must assign count, get and set before any pointer event
 * arrives.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle;

// Click or drag row of bars: the value follows the pointer, and a click on the first bar while it
// alone is set clears it.
public class BarsInput : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    public int count;
    public Func<int> get;
    public Action<int> set;

    public void OnPointerDown(PointerEventData data)
    {
        if (data.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        int value = read(data);
        // Pressing the first bar when the value is already 1 clears it to 0.
        if (value == 1 && get() == 1)
        {
            value = 0;
        }
        if (value != get())
        {
            set(value);
        }
    }

    public void OnDrag(PointerEventData data)
    {
        if (data.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        int value = read(data);
        if (value != get())
        {
            set(value);
        }
    }

    private int read(PointerEventData data)
    {
        var area = (RectTransform)transform;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, data.position, data.pressEventCamera, out Vector2 point))
        {
            return get();
        }
        // With 5 bars in a 100-wide area, a point 30 from the left edge gives ceil(1.5) = 2. The
        // exact left edge gives 0. If the point can't be mapped into the rectangle, the current
        // value is kept.
        return Mathf.Clamp(Mathf.CeilToInt((point.x - area.rect.xMin) / area.rect.width * count), 0, count);
    }
}
