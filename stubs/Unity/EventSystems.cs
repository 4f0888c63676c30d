/*
 * Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem, BaseEventData, PointerEventData
 * and the pointer handler interfaces), written from the plug-in's callers. EventSystem.current is
 * the first enabled EventSystem component. There is no raycasting: the host and tests send pointer
 * events to a GameObject through the stand-in statics on EventSystem:
 *   Click(target, button = Left), Down(target, button = Left, position = centre of target),
 *   Drag(target, position) (with the button of the last Down), Up(target, button = Left,
 *   position = centre), Enter(target), Exit(target).
 * Each finds the first GameObject, the target or a parent, with an active and enabled handler of
 * that interface, calls every such handler there (as Unity's ExecuteEvents.ExecuteHierarchy) and
 * returns that GameObject (null when none). Down first clears the selection when the pressed object
 * is not the selected Selectable (a Selectable then selects itself on its own OnPointerDown).
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        // Screen-space overlay canvases press without a camera.
        public Camera pressEventCamera => null;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        static PointerEventData.InputButton held;

        GameObject selected;
        bool selecting;

        public static EventSystem current => systems.Count > 0 ? systems[0] : null;

        public GameObject currentSelectedGameObject => selected;

        void OnEnable() => systems.Add(this);

        void OnDisable() => systems.Remove(this);

        internal static void reset()
        {
            systems.Clear();
            held = PointerEventData.InputButton.Left;
        }

        // Deselects the old object and selects the new one (Selectables see both).
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting || ReferenceEquals(selected, this.selected)) return;
            selecting = true;
            try
            {
                GameObject old = this.selected;
                this.selected = selected;
                if (!Object.isNull(old))
                    foreach (Selectable s in old.GetComponents<Selectable>()) s.deselected();
                if (!Object.isNull(selected))
                    foreach (Selectable s in selected.GetComponents<Selectable>()) s.selected();
            }
            finally
            {
                selecting = false;
            }
        }

        // ----- stand-in pointer events -----

        public static GameObject Click(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            return send<IPointerClickHandler>(target, data(button, centre(target)), (h, e) => h.OnPointerClick(e));
        }

        public static GameObject Down(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left, Vector2? position = null)
        {
            held = button;
            EventSystem system = current;
            if (system != null && !Object.isNull(system.selected))
            {
                GameObject pressed = null;
                for (Transform t = target?.transform; (object)t != null && pressed == null; t = t.parentTransform)
                    if (t.gameObject.GetComponent<Selectable>() != null) pressed = t.gameObject;
                if (!ReferenceEquals(pressed, system.selected)) system.SetSelectedGameObject(null);
            }
            return send<IPointerDownHandler>(target, data(button, position ?? centre(target)), (h, e) => h.OnPointerDown(e));
        }

        public static GameObject Drag(GameObject target, Vector2 position)
        {
            return send<IDragHandler>(target, data(held, position), (h, e) => h.OnDrag(e));
        }

        public static GameObject Up(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left, Vector2? position = null)
        {
            return send<IPointerUpHandler>(target, data(button, position ?? centre(target)), (h, e) => h.OnPointerUp(e));
        }

        public static GameObject Enter(GameObject target)
        {
            return send<IPointerEnterHandler>(target, data(PointerEventData.InputButton.Left, centre(target)), (h, e) => h.OnPointerEnter(e));
        }

        public static GameObject Exit(GameObject target)
        {
            return send<IPointerExitHandler>(target, data(PointerEventData.InputButton.Left, centre(target)), (h, e) => h.OnPointerExit(e));
        }

        static PointerEventData data(PointerEventData.InputButton button, Vector2 position)
        {
            return new PointerEventData(current) { button = button, position = position };
        }

        // The screen point at the middle of the target's rect (its position for plain transforms).
        static Vector2 centre(GameObject target)
        {
            if (Object.isNull(target)) return Vector2.zero;
            if (target.transform is RectTransform rect) return rect.TransformPoint(rect.rect.center);
            return target.transform.position;
        }

        static GameObject send<T>(GameObject target, PointerEventData eventData, Action<T, PointerEventData> call) where T : class
        {
            if (Object.isNull(target)) return null;
            for (Transform t = target.transform; (object)t != null; t = t.parentTransform)
            {
                List<T> handlers = new List<T>();
                foreach (Component c in t.gameObject.components)
                    if (c is T handler && !c.destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)) handlers.Add(handler);
                if (handlers.Count == 0) continue;
                foreach (T handler in handlers)
                {
                    try { call(handler, eventData); }
                    catch (Exception e) { Engine.report(e); }
                }
                return t.gameObject;
            }
            return null;
        }
    }
}
