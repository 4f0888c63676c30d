/*
 * A one-handle track slider, the twin of RangeInput. A left press or drag maps the pointer's x
 * position across the lane, inset at both ends, to one of count steps and calls set when the step
 * changes; a right press calls reset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SuperBoplBattle
{
	public class TrackInput : MonoBehaviour, IPointerDownHandler, IDragHandler
	{
		public int count;
		public float inset;
		public System.Func<int> get;
		public System.Action<int> set;
		public System.Action reset;

		public void OnPointerDown(PointerEventData data)
		{
			if (data.button == PointerEventData.InputButton.Right && reset != null) { reset(); }
			apply(data);
		}

		public void OnDrag(PointerEventData data)
		{
			apply(data);
		}

		void apply(PointerEventData data)
		{
			if (data.button != PointerEventData.InputButton.Left) { return; }
			var index = RangeInput.step((RectTransform)transform, data, inset, count);
			if (index >= 0 && index != get()) { set(index); }
		}
	}
}
