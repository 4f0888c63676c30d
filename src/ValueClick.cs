/*
 * Clicks on an editable value. ValueClick runs press on a left click, which opens the value
 * field, and reset on a right click, which restores the entry's default; hovering lights the
 * value's box. ValueBox is the box drawn behind the value: a framed box for the inline values
 * beside a lane, and a plain one that only shows on hover for the readouts above a row.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SuperBoplBattle
{
    public class ValueClick : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public TextMeshProUGUI label;
        public ValueBox box;
        public Action press;
        public Action reset;

        public void OnPointerClick(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left) { press(); }
            else if (data.button == PointerEventData.InputButton.Right) { reset(); }
        }

        public void OnPointerEnter(PointerEventData data)
        {
            box.hover(true);
        }

        public void OnPointerExit(PointerEventData data)
        {
            box.hover(false);
        }
    }

    public class ValueBox : MonoBehaviour
    {
        Image line;
        Image fill;
        bool inline;

        /// <summary>
        /// Puts the box on the label's parent just behind the label, over the label's own area.
        /// </summary>
        public static ValueBox attach(TextMeshProUGUI label, bool inline)
        {
            RectTransform area = UiKit.frame(label.transform.parent, "Value box", Color.white, 2f, out Image fill, 10, 8);
            cover(area, label.rectTransform);
            area.SetSiblingIndex(label.rectTransform.GetSiblingIndex());
            ValueBox box = area.gameObject.AddComponent<ValueBox>();
            box.line = area.GetComponent<Image>();
            box.line.raycastTarget = false;
            box.fill = fill;
            box.inline = inline;
            box.hover(false);
            return box;
        }

        /// <summary>
        /// Gives area the place and size of another rect under the same parent.
        /// </summary>
        public static void cover(RectTransform area, RectTransform place)
        {
            area.anchorMin = place.anchorMin;
            area.anchorMax = place.anchorMax;
            area.pivot = place.pivot;
            area.anchoredPosition = place.anchoredPosition;
            area.sizeDelta = place.sizeDelta;
        }

        public void hover(bool on)
        {
            Color clear = new Color(0f, 0f, 0f, 0f);
            line.color = on ? UiKit.yellow : inline ? UiKit.border : clear;
            fill.color = inline ? UiKit.cardFill : clear;
        }
    }
}
