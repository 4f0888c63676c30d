/*
 * A two-handle range slider. A left press or drag maps the pointer's x position to one of count
 * steps and moves the nearer handle, reading and writing values through the four delegates. A
 * right press calls reset, and a left release calls release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle
{
	public class RangeInput : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
	{
		public int count;
		public float inset;
		public System.Func<int> getLow;
		public System.Func<int> getHigh;
		public System.Action<int> setLow;
		public System.Action<int> setHigh;
		public System.Action release;
		public System.Action reset;
		/// <summary>
		/// The handle grabbed in this drag: -1 for none, 0 for low, 1 for high. It is kept until
		/// the pointer goes up.
		/// </summary>
		int active = -1;

		public void OnPointerDown(PointerEventData data)
		{
			active = -1;
			if (data.button == PointerEventData.InputButton.Right && reset != null) { reset(); }
			apply(data);
		}

		public void OnDrag(PointerEventData data)
		{
			apply(data);
		}

		public void OnPointerUp(PointerEventData data)
		{
			active = -1;
			if (data.button != PointerEventData.InputButton.Left) { return; }
			release();
		}

		/// <summary>
		/// The step under the pointer, or -1 when it cannot be placed in the area.
		/// </summary>
		public static int step(RectTransform area, PointerEventData data, float inset, int count)
		{
			Vector2 local;
			if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(area, data.position, data.pressEventCamera, out local)) { return -1; }
			// inset trims both ends of the rect. With width 200, inset 10 and count 5, a pointer
			// 100 past the left edge gives (100-10)/180 = 0.5, times 4, which is step 2.
			return Mathf.RoundToInt(Mathf.Clamp01((local.x - area.rect.xMin - inset) / Mathf.Max(area.rect.width - 2 * inset, 1f)) * (count - 1));
		}

		void apply(PointerEventData data)
		{
			if (data.button != PointerEventData.InputButton.Left) { return; }
			var index = step((RectTransform)transform, data, inset, count);
			if (index < 0) { return; }
			var low = getLow();
			var high = getHigh();
			if (active < 0)
			{
				var onLow = Mathf.Abs(index - low);
				var onHigh = Mathf.Abs(index - high);
				if (onLow < onHigh) { active = 0; }
				else if (onHigh < onLow) { active = 1; }
				else if (low == high && index != low) { active = index >= low ? 1 : 0; }
				else { return; }
			}
			if (active == 0 && index != low) { setLow(index); return; }
			if (active == 1 && index != high) { setHigh(index); return; }
		}
	}
}
